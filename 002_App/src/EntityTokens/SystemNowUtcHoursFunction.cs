/*
 * Pushes the current UTC clock reading onto the expression value stack, as hours since the model
 * start time. It takes no arguments and grows the stack by one. Exceptions other than cancellation
 * are reported rather than thrown.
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

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "SystemNowUtc")]
	internal class SystemNowUtcHoursFunction : NamedNode
	{

		public SystemNowUtcHoursFunction(int position)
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
				// DateTime subtraction ignores DateTimeKind, so the UTC reading is compared
				// directly with the start time as it is stored.
				valueStack[base1++] = (System.DateTime.UtcNow - objectRunSpace.GetModelContext().StartTime()).TotalHours;
			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				errorReporter.ReportError(ex.Message, attachedExecutionEngine, objectRunSpace, nextStep);
			}
			return Token2.Zero;
		}

	}

}
