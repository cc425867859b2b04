/*
 * Formats the date represented by a number on the expression value stack as text. Up to two
 * optional arguments follow the date: a format string and then a culture flag. They are popped in
 * reverse order before the date is read. The number goes through the unit context and the model
 * context to become a DateTime. A failed conversion and an exception raised while formatting are
 * both reported, and either way the date slot keeps its input.
 */
namespace EntityTokens
{
	using System;
	using System.Globalization;
	using System.Text;

	using ComponentExtensions;
	using Localization;
	using LogExpressions;
	using Expressions2;
	using Calendars;
	using ValueProviders;
	using ModelHelpers;
	using Properties;
	using Storage;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "ToString")]
	internal class DateToStringFunction : ParameterizedNode
	{

		private const int c_maxArgs = 3;
		public DateToStringFunction(int position) : base(position)
		{
			RequiredParameterCount = 1;
			SetResultCount(1);
		}

		/// <summary>
		/// The result count starts at 1 and drops by one for each accepted argument: 0, -1 and -2
		/// for one, two and three arguments. A fourth call returns the error text.
		/// </summary>
		public override string IncrementParameterCount()
		{
			this.CurrentParameterCount++;
			if (this.CurrentParameterCount > 3)
			{
				return ResourceStrings.ErrorInvalidNumberOfParameters();
			}
			else
			{
				this.RequiredParameterCount = this.CurrentParameterCount;
				var parameterRequiredCount = ResultCount;
				SetResultCount(parameterRequiredCount - 1);
				return null;
			}
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{
			var isCurrentCulture = false;
			// Example with three arguments and base1 at 6: the flag is read from slot 5, the
			// format from slot 4 and the date from slot 3.
			if (this.RequiredParameterCount > 2)
			{
				// A number above zero selects the current culture. Zero, negative numbers and NaN
				// keep the invariant culture.
				isCurrentCulture = valueStack[--base1].GetNumber() > 0.0;
			}
			var culture = isCurrentCulture ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
			// An empty format makes DateTime.ToString use its general "G" pattern.
			string format = string.Empty;
			if (this.RequiredParameterCount > 1)
			{
				format = valueStack[--base1].GetString();
			}
			int i = base1 - 1;
			double ticks = ComponentExtensions.UnitConversions.ToBaseUnits(unitContext, unitContextTopIndex, unitConversions, valueStack[i].GetNumber());
			DateTime result;
			if (objectRunSpace.GetModelContext().TryHoursToDateTime(ticks, out result))
				try
				{
					valueStack[i] = new ExpressionValue(result.ToString(format, culture));
				}
				catch (Exception ex) when (!(ex is OperationCanceledException))
				{
					errorReporter.ReportError(ex.Message, attachedExecutionEngine, objectRunSpace, nextStep);
				}
			else
				errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorInvalidDateTimeArgumentPassedToFunction(), "DateTime.ToString"), attachedExecutionEngine,
					objectRunSpace, nextStep);
			return Token2.Zero;

		}

	}

}
