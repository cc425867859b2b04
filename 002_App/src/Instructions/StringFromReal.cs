using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "FromReal" })]
    class StringFromReal: ParameterizedNode 
    {
        // Maximum argument count: number, optional format string and optional locale flag.
        private const int par = 3;
		public StringFromReal(int pos) : base( pos)  
        {
			// Starts with one argument and a net stack change of +1 (nothing consumed, one
			// pushed).
			RequiredParameterCount = 1;
            SetResultCount(1);

		}

        public override string IncrementParameterCount()
        {
			++CurrentParameterCount; // we do this in case we want to test for exactly how many exist
            if (CurrentParameterCount > StringFromReal.par)
                return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();

			// Each extra argument raises the required count and lowers the net stack change by
			// one, so three arguments give -1.
			RequiredParameterCount = CurrentParameterCount;
            int copy = ResultCount;
			SetResultCount(copy - 1);
			return null;  // nothing wrong!
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			// Default to US/English number formatting.
			bool useLocale = false;

			// Arguments are popped in reverse order: the locale flag first, then the format. Any
			// value above zero selects the current culture.
			if (RequiredParameterCount > 2)
				// Pop local flag.
				useLocale = valueStack[--pos].GetNumber() > 0;

			// Determine culture info for number formats.
			var cultureInfo = useLocale ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture;

			// Get number format string (empty string is just plain old .ToString()).
			var numberFormatString = string.Empty;
			// With an empty format, the number is formatted as by a plain ToString in the chosen
			// culture.
			if (RequiredParameterCount > 1)
			{
				// Pop number format.
				numberFormatString = valueStack[--pos].GetString();
			}

			// Get real number being formatted.
			int numIndex = pos - 1;
			// The number stays at pos - 1, and the formatted text replaces it in the same slot.
			double realNumber = valueStack[numIndex].GetNumber();

			try
			{
				// Format the number to the correct locale.
				valueStack[numIndex] = new Expressions2.ExpressionValue(realNumber.ToString(numberFormatString, cultureInfo));
			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				// An invalid format string is reported, and the original number is left in its
				// slot.
				errorReporter.ReportError(ex.Message, section, objectRunSpace, sectionRunSpace);
			}

			return ModelHelpers.Token2.Zero;
		}		  
	}
}
