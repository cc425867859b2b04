/*
 * For the Mode token, pushes the run context's RunMode as its integer value onto the shared value
 * stack, so expressions compare it as a number.
 */
using System;
using Expressions2;
using PropertyGrid;
using Properties;
using ModelHelpers;
using Calendars;
using Storage;
using Dorvetec;
using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;
using ValueProviders;
using LogExpressions;
using ComponentExtensions;
using ExecutionContext = Calendars.ExecutionContext;

namespace EntityTokens
{
	[Instruction(NamedInstructionNamespace.Run, new String[] { "Mode" })]
	class ModeInstruction : NamedNode
	{
		public ModeInstruction(Int32 level)
		{
			// Ten arguments per level, level 2 giving 20. One result covers the single push.
			SetArgumentCount(10 * level);
			SetResultCount(1);
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// The (int) cast turns the enum member into its underlying number before it is wrapped
			// in an ExpressionValue.
			valueStack[vsptop++] = new ExpressionValue((int)((ElementRunSpace)objectRunSpace).GetRunContext().RunMode());
			return Token2.Zero;
		}
		public override Boolean RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
}
