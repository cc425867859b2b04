/*
 * Compares two strings without regard to case and leaves the string.Compare result as a number:
 * negative, zero or positive. An optional third argument greater than zero selects the current
 * culture instead of the invariant one. Up to three arguments are accepted, and each one counted
 * lowers the result count by one.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

    [Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "CompareIgnoreCase" })]
    class StringCompareIgnoreCase: ParameterizedNode 
    {
        private const int par = 3;
		public StringCompareIgnoreCase(int pos) : base( pos)  
        {
            RequiredParameterCount = 2;
			SetResultCount( 1);
		}

        public override string IncrementParameterCount()
        {
			++CurrentParameterCount; // we do this in case we want to test for exactly how many exist
            if (CurrentParameterCount > StringCompareIgnoreCase.par)
                 return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();

			RequiredParameterCount = CurrentParameterCount;
            var copy = ResultCount;
			SetResultCount( copy - 1);
			return null;  // nothing wrong!
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			bool useLocale = false;
			// The flag is the last argument, so it is popped before either string is read.
			if (RequiredParameterCount > 2)
				useLocale = valueStack[--pos].GetNumber() > 0;
			var comparisonType = useLocale ? System.StringComparison.CurrentCultureIgnoreCase : System.StringComparison.InvariantCultureIgnoreCase;
			--pos;
			int str2Index = pos - 1;
			// "ABC" against "abc" gives 0. The result replaces the first string, and the second
			// string's slot is left above the new top.
			valueStack[str2Index] = (Expressions2.ExpressionValue)(double) string.Compare( valueStack[str2Index].GetString(), valueStack[pos].GetString(), comparisonType);
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
