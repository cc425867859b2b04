/*
 * Pushes Environment.NewLine, the current platform's line break, onto the expression value stack,
 * taking no arguments.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "NewLine" })]
    class StringNewLine: NamedNode
    {
        public StringNewLine(int pos)
        {
            SetArgumentCount(10*pos);
			// Nothing is popped and one string is pushed, a net change of one.
			SetResultCount( 1);
        }       

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
            valueStack[pos++]= new Expressions2.ExpressionValue( Environment.NewLine);
            return ModelHelpers.Token2.Zero;
		}

        // Evaluate reads nothing from the run space, which this method reports by returning false.
        public override bool RequiresRunSpaceToEvaluate()
        {
            return false;
        }
    }
}
