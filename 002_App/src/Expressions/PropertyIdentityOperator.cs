/*
 * Compares the element reference on top of the stack with the element held by a reference property
 * of the current object. It leaves 1.0 when both have the same element definition and 0.0
 * otherwise.
 */
namespace Expressions
{
	using System;

	using ComponentExtensions;
	using Localization;
	using LogExpressions;
	using Expressions2;
	using Calendars;
	using Properties;
	using Properties2;
	using Storage;
	using ModelHelpers;
	using ModelElements;

	class PropertyIdentityOperator : Operation
	{

		private readonly ObjectReferenceProperty objectProperty;
		public PropertyIdentityOperator(ObjectReferenceProperty definition, int position)
		{
			this.SetArgumentCount(10 * position + 9);
			SetResultCount(0);
			objectProperty = definition;
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{

			int i = base1 - 1;
			ElementRunSpace value = valueStack[i].GetElement();
			bool result = false;
			// Both a non-null stack element and a current object are needed; otherwise the answer
			// stays 0.0.
			if (value != null && objectRunSpace != null)
			{
				// The property is read from the current object's own definition, not from the
				// stack element. It is evaluated against the parent run space when one exists,
				// otherwise against the object itself.
				var objectTypePROP = (ExpressionValue)objectRunSpace.ElementDefinition.propertyGroup[objectProperty.PropertyIndex].Evaluate(attachedExecutionEngine,
					objectRunSpace.ParentRunSpace ?? objectRunSpace, thisStep, nextStep, isForExpressionEvaluation, -1);
				// A result that is not an element reference leaves the answer at 0.0.
				if (objectTypePROP.ResultType == Dorvetec.ExpressionResultType.ElementReference)
				{
					result = (value.ElementDefinition == objectTypePROP.GetElement()?.ElementDefinition);
				}
			}
			valueStack[i] = result ? 1.0 : 0.0;
			return Token2.Zero;

		}

		public override bool MakesPropertyReference(PropertyDefinition definition) { return objectProperty == definition; }
		public override bool RequiresRunSpaceToEvaluate() { return true; }
		public override string ToInfixString(Func<string> popFunc, Operation parentOperation)
		{
			return this.JoinNames(popFunc, GetDisplayName);
		}

		private string GetDisplayName()
		{
			// The display text is ReferenceNames.IsKeyword, a dot, then the property name.
			return $"{ReferenceNames.IsKeyword}.{objectProperty.Name}";
		}

	}

}
