/*
 * Answers whether a property of the object referenced on top of the stack holds a value, replacing
 * the reference with 1.0 or 0.0. A repeating property counts as having a value when its row count
 * is above zero. Any other property counts when it is not blank. The stored keyword affects only
 * the display text; both keywords evaluate the same way.
 */
namespace Expressions
{
	using Dorvetec;
	using System;

	using ComponentExtensions;
	using Localization;
	using LogExpressions;
	using Expressions2;
	using Calendars;
	using Properties;
	using Properties2;
	using PropertyGrid;
	using Storage;
	using ModelHelpers;
	using ModelElements;
	using Tables;

	class PropertyNameOperator : Operation
	{

		private readonly PropertyDefinition property;
		private readonly string keyword;
		private readonly RepeatingPropertyDefinition repeatingProperty;

		public PropertyNameOperator(PropertyDefinition definition, int position, string requestedKeyword)
		{
			property = definition;
			// This is null for a non-repeating property, which sends Evaluate to the blank test.
			repeatingProperty = property as RepeatingPropertyDefinition;
			// Matching is case-insensitive. Any requested keyword other than HasValueKeyword,
			// including a misspelled one, is stored as IsDefinedKeyword.
			keyword = StringExtensions.IsSameIgnoreCase(requestedKeyword, ReferenceNames.HasValueKeyword) ? ReferenceNames.HasValueKeyword : ReferenceNames.IsDefinedKeyword;
			this.SetArgumentCount(10 * position + 9);
			SetResultCount(0);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{

			int i = base1 - 1;
			var currentResult = valueStack[i];
			// The resolved value is disposed when Evaluate returns.
			using var currentValue = currentResult.ResolveRowRun(attachedExecutionEngine, objectRunSpace, thisStep, property.PropertyIndex,
				errorReporter);
			if (currentValue.PropertyGroup != null)
			{
				if (repeatingProperty != null)
				{
					var logical = (RepeatGroup)currentValue.PropertyGroup[repeatingProperty.PropertyIndex];
					// Example: a repeating property with three rows gives 3 and so 1.0; one with
					// no rows gives 0.0.
					int flScore = logical.GetRowCount(attachedExecutionEngine, currentValue.PropertyParentRunSpace ?? objectRunSpace, null);
					valueStack[i] = (flScore > 0 ? 1.0 : 0.0);
				}
				else
				{
					var propertyValue = currentValue.PropertyGroup[property.PropertyIndex];
					// A plain property has a value when the text in effect for the object is not blank.
					valueStack[i] = (propertyValue.IsBlank(currentValue.PropertyParentRunSpace ?? objectRunSpace) ? 0.0 : 1.0);
				}
			}
			else
			{
				// When no property group resolves, the error is reported and the slot keeps the
				// original reference.
				errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), attachedExecutionEngine, objectRunSpace, nextStep);
			}
			return Token2.Zero;

		}

		public override bool MakesPropertyReference(PropertyDefinition definition) { return property == definition; }
		public override bool RequiresRunSpaceToEvaluate() { return true; }
		public override string ToInfixString(Func<string> popFunc, Operation parentOperation)
		{
			return this.JoinNames(popFunc, GetDisplayName);
		}

		private string GetDisplayName()
		{
			return $"{property.Name}.{keyword}";
		}

	}

}
