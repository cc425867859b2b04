/*
 * For the RealTimeClock token, pushes 1 when the run context clock's current state equals
 * TableOption.Option1, and 0 for any other state.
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
using Constraints;
using ComponentExtensions;
using ExecutionContext = Calendars.ExecutionContext;

namespace EntityTokens
{
	[Instruction(NamedInstructionNamespace.Run, new String[] { "RealTimeClock" })]
	class RealTimeClockInstruction : NamedNode
	{
		public RealTimeClockInstruction(Int32 level)
		{
			// Ten arguments per level, so level 1 gives 10. One result covers the single push.
			SetArgumentCount(10 * level);
			SetResultCount(1);
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// This is an equality test against one enum member, so every other clock state maps to
			// 0. The cast throws if the run space is not an ElementRunSpace.
			valueStack[vsptop++] = new ExpressionValue(((ElementRunSpace)objectRunSpace).GetRunContext().Clock().CurrentClockState()== TableOption.Option1 ? 1 : 0);
			return Token2.Zero;
		}
		public override Boolean RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
}
