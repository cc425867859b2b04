/*
 * Parses text on the expression value stack into a number. The invariant culture is used unless an
 * optional second argument greater than zero selects the current culture. Text that fails to parse
 * is reported and left in its slot.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

    [Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "ToReal" })]
    class StringToReal: ParameterizedNode 
    {
        private const int par = 2;
		public StringToReal(int pos) : base( pos)  
        {
            RequiredParameterCount = 1;
            SetResultCount(1);
		}

        public override string IncrementParameterCount()
        {
			++CurrentParameterCount; // we do this in case we want to test for exactly how many exist
            if (CurrentParameterCount > StringToReal.par)
                return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();

			// Up to two arguments are accepted; each one counted lowers the result count by one.
			RequiredParameterCount = CurrentParameterCount;
            int copy =  ResultCount;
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

			// Determine culture info for number formats.
			var cultureInfo = useLocale ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture;

			// Get number string.
			int numStringIndex = pos - 1;
			string numberString = valueStack[numStringIndex].ToString();

			// Try parse number.
			double value = 0;
			// NumberStyles.Any accepts signs, thousands separators, a decimal point, an exponent,
			// parentheses and currency symbols. Under the invariant culture "1,234.5" gives
			// 1234.5; under a culture with a comma decimal separator the same text reads
			// differently.
			if (!double.TryParse(numberString, System.Globalization.NumberStyles.Any, cultureInfo, out value))
			{
				errorReporter.ReportError(Localization.ResourceStrings.ErrorInvalidNumericString(), section, objectRunSpace, sectionRunSpace);
				// Returning early leaves the text where the number would go, keeping the stack
				// height the same.
				return ModelHelpers.Token2.Zero;
			}

			valueStack[numStringIndex] = (Expressions2.ExpressionValue)value;
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
