/*
 * Pushes the local wall-clock time onto the expression value stack, as hours elapsed since the
 * model start time. It takes no arguments and grows the stack by one. A start time later than now
 * gives a negative value. Exceptions other than cancellation are reported rather than thrown.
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

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "SystemNow")]
	internal class SystemNowHoursFunction : NamedNode
	{

		public SystemNowHoursFunction(int position)
		{
			this.SetArgumentCount(10 * position);
			SetResultCount(1);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{
			try
			{
				// TotalHours is fractional, so 90 minutes past the start gives 1.5.
				valueStack[base1++] = (System.DateTime.Now - objectRunSpace.GetModelContext().StartTime()).TotalHours;
			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				errorReporter.ReportError(ex.Message, attachedExecutionEngine, objectRunSpace, nextStep);
			}
			return Token2.Zero;
		}

	}

}
