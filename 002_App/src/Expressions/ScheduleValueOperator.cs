/*
 * The base for operators that take a schedule and up to two numbers from the expression value
 * stack and replace them with one value computed by a subclass. Subclasses supply the keyword, the
 * parameter count and GetValue. This class reads the operands, turns overflow and argument
 * exceptions into a reported error, writes the result into the schedule's slot and pops the
 * parameters. IncrementParameterCount and ParameterCount track how many parameters were counted,
 * and ToInfixString uses that count to rebuild the text.
 */
namespace Expressions
{
	using System;
	using System.Linq;

	using ComponentExtensions;
	using Localization;
	using LogExpressions;
	using Expressions2;
	using Calendars;
	using Properties;
	using Storage;
	using ModelHelpers;
	using Schedules;
	using Token2 = ModelHelpers.Token2;

	abstract class ScheduleValueOperator : Operation, IParameterCountable
	{

		private int parameterCount;
		protected abstract string Keyword { get; }
		protected virtual bool ErrorOnNullSchedule => true;
		protected abstract ExpressionValue GetValue(TaskSchedule schedule, double p1, double p2, Dorvetec.DorvetecEnums.UnitType unitContext2,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions);
		public abstract int NumberRequiredParameters { get; }

		public ScheduleValueOperator(int position)
		{
			this.SetArgumentCount(10 * position + 9);
			// NumberRequiredParameters is read from the base constructor; the subclasses shown
			// return constants, so the value is already available. The result count is -N because
			// a schedule plus N numbers go in and one value comes out.
			SetResultCount(-NumberRequiredParameters);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{

			// Example with two parameters and base1 at 7: the schedule is in slot 4, p1 in slot 5
			// and p2 in slot 6. The result goes to slot 4 and base1 becomes 5.
			var schedule = valueStack[base1 - (NumberRequiredParameters + 1)].GetSchedule();
			if (schedule == null && ErrorOnNullSchedule)
			{
				// On this path base1 is not changed, so the schedule and its parameters stay on
				// the stack.
				errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), attachedExecutionEngine, objectRunSpace, thisStep);
				return Token2.Zero;
			}
			// Parameters the subclass does not take are passed as NaN.
			double p1 = (NumberRequiredParameters > 0 ? valueStack[base1 - NumberRequiredParameters].GetNumber() : double.NaN);
			double p2 = (NumberRequiredParameters > 1
				? valueStack[base1 - NumberRequiredParameters + 1].GetNumber()
				: double.NaN);
			ExpressionValue value;
			try
			{
				value = GetValue(schedule, p1, p2, unitContext, unitContextTopIndex, unitConversions);
			}
			catch (OverflowException)
			{
				errorReporter.ReportError(ResourceStrings.ErrorScheduleFunctionOverflow(), attachedExecutionEngine, objectRunSpace, nextStep);
				// ExpressionValue.Any is stored so the stack still receives a result after the
				// error.
				value = ExpressionValue.Any;
			}
			catch (ArgumentException)
			{
				errorReporter.ReportError(ResourceStrings.ErrorScheduleFunctionOverflow(), attachedExecutionEngine, objectRunSpace, nextStep);
				value = ExpressionValue.Any;
			}
			valueStack[base1 - (NumberRequiredParameters + 1)] = value;
			base1 = base1 - NumberRequiredParameters;
			return Token2.Zero;

		}

		public override bool RequiresRunSpaceToEvaluate() { return true; }
		public override string ToInfixString(Func<string> popFunc, Operation parentOperation)
		{
			return this.JoinNames(popFunc, () => {
				if (ParameterCount == 0) return Keyword;
				// popFunc returns the last parameter first, so the popped strings are reversed to
				// restore their written order, e.g. "Keyword(a,b)".
				return
				$"{Keyword}({string.Join(",", CollectionHelper.Generate(() => popFunc(), ParameterCount).Reverse())})";
			});
		}

		public override ModelHelpers.InstructionClassification Classification => InstructionClassification.Constant2;
		public string IncrementParameterCount()
		{
			// The counter keeps rising past the limit, so ParameterCount can exceed
			// NumberRequiredParameters once the error has been returned.
			parameterCount++;
			if (parameterCount > NumberRequiredParameters)
			{
				return ResourceStrings.ErrorInvalidNumberOfParameters();
			}
			return null;
		}

		public int ParameterCount
		{
			get
			{
				return parameterCount;
			}
		}

	}

}
