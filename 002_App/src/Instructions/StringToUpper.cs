/*
 * Uppercases a string on the expression value stack in place. The invariant culture is used unless
 * an optional second argument greater than zero selects the current culture. One or two arguments
 * are accepted, and the result replaces the string.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "ToUpper" })]
    class StringToUpper: ParameterizedNode
    {
        private const int par = 2;
		public StringToUpper(int pos) : base( pos)  
        {

            RequiredParameterCount = 1; 
			SetResultCount(1);

		}

        public override string IncrementParameterCount()
        {
			++CurrentParameterCount; // we do this in case we want to test for exactly how many exist
            if (CurrentParameterCount > StringToUpper.par)
                return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();
			// From the constructor's 1, each argument counted lowers the result count by one, so
			// two arguments end at -1.
			RequiredParameterCount = CurrentParameterCount;
			int copy = ResultCount;
			SetResultCount( copy - 1);
			return null;  // nothing wrong!
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			bool useLocale = false;
			// The flag is the last argument, so it is popped before the string is read.
			if (RequiredParameterCount > 1)
				useLocale = valueStack[--pos].GetNumber() > 0;
			var culture = useLocale ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.InvariantCulture;
			int num = pos - 1;
			// With the invariant culture, "abc" becomes "ABC". The result goes into the slot the
			// string held.
			valueStack[num] = new Expressions2.ExpressionValue(valueStack[num].GetString().ToUpper(culture));
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
