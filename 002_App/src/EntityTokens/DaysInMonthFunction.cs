/*
 * Replaces two numbers on the expression value stack, a month followed by a year, with the number
 * of days in that month. The stack shrinks by one slot.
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

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "DaysInMonth")]
	internal class DaysInMonthFunction : ParameterizedNode
	{

		public DaysInMonthFunction(int position) : base(position)
		{
			RequiredParameterCount = 2;
			SetResultCount(-1);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{
			// base1 is lowered before any check, so the stack shrinks by one even when an error is
			// reported. After this step, slot base1 holds the year and slot base1 - 1 holds the
			// month, which is where the result goes.
			base1 = base1 - 1;
			int i = base1 - 1;

			int month = 0;
			try
			{
				// The cast truncates toward zero, so 2.9 reads as month 2. If GetNumber throws,
				// month stays 0 and fails the range check below.
				month = (int)(valueStack[i].GetNumber());
			}
			catch
			{
			}

			if ((month < 1) || (month > 12))
			{
				errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorInvalidMonth()), attachedExecutionEngine, objectRunSpace, nextStep);
				return Token2.Zero;
			}

			int year = 0;
			try
			{
				year = (int)(valueStack[base1].GetNumber());
			}
			catch
			{
			}

			// 1 to 9999 is the year range that DateTime.DaysInMonth accepts. Example: month 2 with
			// year 2024 gives 29.
			if ((year < 1) || (year > 9999))
			{
				errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorInvalidYear()), attachedExecutionEngine, objectRunSpace, nextStep);
				return Token2.Zero;
			}

			valueStack[i] = (double)DateTime.DaysInMonth(year, month);
			return Token2.Zero;

		}

	}

}
