/*
 * Replaces the number on top of the expression value stack with the minute of the date it stands
 * for. The value is converted from the unit context to base units and then to a DateTime by the
 * model context. On failure an error naming DateTime.Minute is reported and the slot is left
 * unchanged.
 */
namespace EntityTokens
{
	using System;

	using ComponentExtensions;
	using Localization;
	using LogExpressions;
	using Expressions2;
	using Calendars;
	using ValueProviders;
	using ModelHelpers;
	using Properties;
	using Storage;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "Minute")]
	internal class TimeMinuteFunction : ParameterizedNode
	{

		public TimeMinuteFunction(int position) : base(position)
		{
			RequiredParameterCount = 1;
			// One argument goes in and one result comes out, so the stack depth is unchanged.
			SetResultCount(0);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{
			int i = base1 - 1;
			double ticks = ComponentExtensions.UnitConversions.ToBaseUnits(unitContext, unitContextTopIndex, unitConversions, valueStack[i].GetNumber());
			DateTime result;
			// Minute is a number from 0 to 59.
			if (objectRunSpace.GetModelContext().TryHoursToDateTime(ticks, out result))
				valueStack[i] = new ExpressionValue((double)result.Minute);
			else
				errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorInvalidDateTimeArgumentPassedToFunction(), "DateTime.Minute"), attachedExecutionEngine,
					objectRunSpace, nextStep);
			return Token2.Zero;

		}

	}

}
