/*
 * Formats a model time on the expression value stack as date and time text. It takes the time
 * first, then an optional .NET date format string, then an optional flag greater than zero that
 * selects the current culture over the invariant one. The time is converted to base units and
 * turned into a DateTime by the model context, then formatted. Failures are reported and leave the
 * numeric time in place.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "FromDateTime" })]
    class StringFromDateTime: ParameterizedNode 
    {
        private const int par = 3;
		public StringFromDateTime(int pos) : base( pos)  
        {
            RequiredParameterCount = 1;
            SetResultCount(1);
		}

        public override string IncrementParameterCount()
        {
			++CurrentParameterCount; // we do this in case we want to test for exactly how many exist
            if (CurrentParameterCount > StringFromDateTime.par)
                return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();

			// Up to three arguments are accepted; each one counted lowers the result count by one
			// from 1.
			RequiredParameterCount = CurrentParameterCount;
            int copy = ResultCount;
			SetResultCount( copy - 1);
			return null;  // nothing wrong!
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			// Default to US/English number formatting.
			bool useLocale = false;

			if (RequiredParameterCount > 2)
			{
				// Pop local flag.
				useLocale = valueStack[--pos].GetNumber() > 0;
			}

			// Determine culture info for date/time formats.
			var cultureInfo = useLocale ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture;

			// Get date/time format.
			var dateFormatString = string.Empty;
			// Without a format argument the empty string is used, which DateTime.ToString treats
			// as the general "G" format.
			if (RequiredParameterCount > 1)
			{
				// Pop date/time format.
				dateFormatString = valueStack[--pos].GetString();
			}

			// Get time in base units.
			int timeIndex = pos - 1;
			// The stack number is first converted by ToBaseUnits using the fixed unit type, and
			// that result is what TryHoursToDateTime receives.
			double minutes = ComponentExtensions.UnitConversions.ToBaseUnits(fixedBaseUnitType, fixedBaseUnitTypeIndex, (ComponentExtensions.ICurrencyAware)relativeSequenceLocation, valueStack[timeIndex].GetNumber());

			// Convert time to date/time and format it.
			DateTime dateTime;
			if (objectRunSpace.GetModelContext().TryHoursToDateTime(minutes, out dateTime))
			{
				try
				{
					// An invalid custom format makes ToString throw. The exception is reported
					// below and the slot keeps the number.
					valueStack[timeIndex] = new Expressions2.ExpressionValue(dateTime.ToString(dateFormatString, cultureInfo));
				}
				catch (Exception ex) when (!(ex is OperationCanceledException))
				{
					errorReporter.ReportError(ex.Message, section, objectRunSpace, sectionRunSpace);
				}
			}
			else
			{
				errorReporter.ReportError(string.Format(Localization.ResourceStrings.RuntimeErrorInvalidDateTimeArgumentPassedToFunction(), "String.FromDateTime"), section, objectRunSpace, sectionRunSpace);
			}
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
