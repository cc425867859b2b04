/*
 * Compares two strings on the expression value stack and leaves the string.Compare result as a
 * number: negative, zero or positive. An optional third argument greater than zero switches from
 * invariant to current-culture comparison. IncrementParameterCount admits up to three arguments
 * and keeps the result count in step with them.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

    [Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "Compare" })]
    class StringCompare: ParameterizedNode 
    {
        private const int par = 3;
		public StringCompare(int pos) : base( pos)  
        {
            RequiredParameterCount = 2;
			SetResultCount( 1);
		}

        public override string IncrementParameterCount()
        {
			++CurrentParameterCount; // we do this in case we want to test for exactly how many exist
            if (CurrentParameterCount > StringCompare.par)
                return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();

			// Each accepted argument lowers ResultCount by one from the constructor's 1. The net
			// stack change therefore stays one result minus the arguments counted.
			RequiredParameterCount = CurrentParameterCount;
            int copy = ResultCount;
			SetResultCount( copy - 1);
			return null;  // nothing wrong!
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			bool useLocale = false;
			if (RequiredParameterCount > 2)
				useLocale = valueStack[--pos].GetNumber() > 0;
			var comparisonType = useLocale ? System.StringComparison.CurrentCulture : System.StringComparison.InvariantCulture;
			--pos;
			int str2Index = pos - 1;
			// The first string sits below the second, so the result overwrites it; for example,
			// "apple" against "banana" gives a negative number.
			valueStack[str2Index] = (Expressions2.ExpressionValue)(double) string.Compare( valueStack[str2Index].GetString(), valueStack[pos].GetString(), comparisonType);
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
