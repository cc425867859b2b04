/*
 * Parses date and time text from the expression value stack and replaces it with the time since
 * the model start, in the model's units. An optional second argument greater than zero selects the
 * current culture for parsing instead of the invariant one. Text that does not parse is reported
 * and left on the stack.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

    [Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "ToDateTime" })]
    class StringToDateTime: ParameterizedNode 
    {
        private const int par = 2;
		public StringToDateTime(int pos) : base( pos)  
        {
			RequiredParameterCount = 1;
			SetResultCount( 1);
		}

        public override string IncrementParameterCount()
        {
			++CurrentParameterCount; // we do this in case we want to test for exactly how many exist
            // At most two arguments are accepted; each one counted lowers the result count by one.
            if (CurrentParameterCount > StringToDateTime.par)
                return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();

			RequiredParameterCount = CurrentParameterCount;
            int copy = ResultCount;
			SetResultCount( copy - 1);
			return null;  // nothing wrong!
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			// Default to US/English number formatting.
			bool useLocale = false;

			if (RequiredParameterCount > 1)
				// Pop local flag.
				useLocale = valueStack[--pos].GetNumber() > 0;

			// Determine culture info for date/time formats.
			var cultureInfo = useLocale ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture;

			// Get date/time string.
			int dateIndex = pos - 1;
			// ToString, not GetString, supplies the text that DateTime.TryParse reads.
			string dateString = valueStack[dateIndex].ToString();

			// Try parse date/time.
			DateTime value = DateTime.MinValue;
			if (!DateTime.TryParse(dateString, cultureInfo, System.Globalization.DateTimeStyles.None, out value))
			{
				errorReporter.ReportError(Localization.ResourceStrings.ErrorInvalidNumericString(), section, objectRunSpace, sectionRunSpace);
				// The early return keeps the text in its slot, so the stack height is still
				// correct.
				return ModelHelpers.Token2.Zero;
			}

			// The difference from StartTime is taken in hours and passed to FromBaseUnits. Text
			// naming a moment six hours after the start gives 6 before that conversion.
			valueStack[dateIndex] = (Expressions2.ExpressionValue)ComponentExtensions.UnitConversions.FromBaseUnits(fixedBaseUnitType, fixedBaseUnitTypeIndex, (ComponentExtensions.ICurrencyAware)relativeSequenceLocation, (value - objectRunSpace.GetModelContext().StartTime()).TotalHours);
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
