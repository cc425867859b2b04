/*
 * Reads a schedule-valued property from the object referenced on top of the expression value stack
 * and replaces that reference with the matching task schedule. ResolveRowRun resolves the
 * reference to a property group and a row. The entry at the stored property index is looked up in
 * scope as a table entry. The run context's schedule factory then turns that entry into a
 * schedule. A missing property group or entry is reported as a null-reference error, and the slot
 * keeps its input.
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
	using Tables;

	class ObjectPropertyOperator : Operation
	{

		private readonly SchedulePropertyDefinition scheduleProperty;
		public ObjectPropertyOperator(SchedulePropertyDefinition definition, int position)
		{
			scheduleProperty = definition;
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
			// The resolved value is disposed when Evaluate returns, so nothing taken from it
			// should be kept beyond this call.
			using var currentValue = currentResult.ResolveRowRun(attachedExecutionEngine, objectRunSpace, thisStep, scheduleProperty.PropertyIndex,
				errorReporter);
			if (currentValue.PropertyGroup != null)
			{
				// The resolved property's parent run space is used when present, otherwise the
				// current object; RGRowIndex selects the row.
				var propertyValue = ((TableElement)currentValue.PropertyGroup[scheduleProperty.PropertyIndex]).FindEntryInScope(attachedExecutionEngine,
					currentValue.PropertyParentRunSpace ?? objectRunSpace, thisStep, currentValue.RGRowIndex);
				if (propertyValue != null)
				{
					// This cast requires objectRunSpace to be an ElementRunSpace with a run
					// context.
					var equationId = ((ElementRunSpace)objectRunSpace).GetRunContext().GetTaskScheduleFactory().GetSchedule(propertyValue);
					valueStack[i] = new ExpressionValue(equationId);
				}
				else
				{
					errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), attachedExecutionEngine, objectRunSpace, nextStep);
				}
			}
			else
			{
				errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), attachedExecutionEngine, objectRunSpace, nextStep);
			}
			return Token2.Zero;

		}

		public override bool MakesPropertyReference(PropertyDefinition definition) { return scheduleProperty == definition; }
		public override bool RequiresRunSpaceToEvaluate() { return true; }
		public override string ToInfixString(Func<string> popFunc, Operation parentOperation)
		{
			return this.JoinNames(popFunc, GetDisplayName);
		}

		private string GetDisplayName()
		{
			// The display text is the property name, a dot and ReferenceNames.ScheduleKeyword.
			return $"{scheduleProperty.Name}.{ReferenceNames.ScheduleKeyword}";
		}
		public override Operand Scope => Operand.SkippedState;

	}

}
