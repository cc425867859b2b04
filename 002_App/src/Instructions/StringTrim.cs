/*
 * Strips leading and trailing white space from the string on top of the expression value stack.
 * The result is written into the same slot, so both the stack height and the result count show no
 * change.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "Trim" })]
    class StringTrim: ParameterizedNode
    {

        public StringTrim(int pos) : base( pos)  
        {
            RequiredParameterCount = 1;
			SetResultCount( 0);
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			int num = pos - 1;
			// Inner white space is kept: "  a b  " becomes "a b".
			valueStack[num] = new Expressions2.ExpressionValue(valueStack[num].GetString().Trim());
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
