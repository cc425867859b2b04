/*
 * Pushes an empty string onto the expression value stack without popping anything, so the net
 * change is one result.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "Empty" })]
    class StringEmpty: NamedNode
    {
        public StringEmpty(int pos)
        {
            SetArgumentCount(10*pos);
			SetResultCount( 1);
        }       

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
            // Writes into the free slot at pos, then advances pos so the new string becomes the
            // top.
            valueStack[pos++]= new Expressions2.ExpressionValue( string.Empty);
			return ModelHelpers.Token2.Zero;
		}

        // Evaluate uses none of its run-space arguments, and this method reports that by returning
        // false.
        public override bool RequiresRunSpaceToEvaluate()
        {
            return false;
        }
    }
}
