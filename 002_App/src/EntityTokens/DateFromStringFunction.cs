/*
 * Parses a string on the expression value stack as a date. It pushes back the hours between that
 * date and the model start time, expressed in the active unit context. An optional second argument
 * picks the culture used for parsing. IncrementParameterCount keeps RequiredParameterCount and the
 * result count in step with the number of arguments given, and Evaluate reads
 * RequiredParameterCount to decide whether to pop the culture flag first.
 */
namespace EntityTokens
{
	using System;
	using System.Globalization;

	using ComponentExtensions;
	using Localization;
	using LogExpressions;
	using Expressions2;
	using Calendars;
	using ValueProviders;
	using ModelHelpers;
	using Support;
	using Properties;
	using Storage;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "FromString")]
	internal class DateFromStringFunction : ParameterizedNode
	{

		private const int c_maxArgs = 2;
		public DateFromStringFunction(int position) : base(position)
		{
			RequiredParameterCount = 1;
			SetResultCount(1);
		}

		/// <summary>
		/// The result count starts at 1. The first call lowers it to 0 (one argument, one result)
		/// and the second to -1 (two arguments, one result). A third call returns the error text
		/// instead.
		/// </summary>
		public override string IncrementParameterCount()
		{
			this.CurrentParameterCount++;
			if (this.CurrentParameterCount > 2)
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
			if (this.RequiredParameterCount > 1)
			{
				// A number above zero selects the current culture. Zero, negative numbers and NaN
				// keep the invariant culture.
				isCurrentCulture = valueStack[--base1].GetNumber() > 0.0;
			}
			var culture = isCurrentCulture ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
			int i = base1 - 1;
			DateTime parsedDateTime = DateTime.MinValue;
			// If parsing fails, the culture flag, when present, has already been popped, and the
			// string slot keeps its input.
			if (!DateTime.TryParse(valueStack[i].ToString(), culture, DateTimeStyles.None, out parsedDateTime))
			{
				errorReporter.ReportError(ResourceStrings.ErrorInvalidNumericString(), attachedExecutionEngine, objectRunSpace, nextStep);
				return Token2.Zero;
			}
			var parsedTime = parsedDateTime - objectRunSpace.GetModelContext().StartTime();
			// The parsed date becomes a span from the model start time. That span is turned into
			// hours and then converted into the unit context.
			valueStack[i] = ComponentExtensions.UnitConversions.FromBaseUnits(unitContext, unitContextTopIndex, unitConversions, TimeConversion.TimeSpanToHours(parsedTime));
			return Token2.Zero;

		}

	}

}
