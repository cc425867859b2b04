/*
 * For the RandomnessDisabled token, turns the run context's boolean flag into a number on the
 * shared value stack: 1 when the flag is set and 0 otherwise.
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
	[Instruction(NamedInstructionNamespace.Run, new String[] { "RandomnessDisabled" })]
	class RandomnessDisabledInstruction : NamedNode
	{
		public RandomnessDisabledInstruction(Int32 level)
		{
			// Ten arguments per level, so level 2 gives 20. The one result is the single pushed
			// flag.
			SetArgumentCount(10 * level);
			SetResultCount(1);
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// Exactly one of the two branches runs, so vsptop always rises by one. The cast throws
			// if the run space is not an ElementRunSpace.
			if (((ElementRunSpace)objectRunSpace).GetRunContext().RandomnessDisabled())
			{
				valueStack[vsptop++] = new ExpressionValue(1); //true
			}
			else
			{
				valueStack[vsptop++] = new ExpressionValue(0d); //false
			}
			return Token2.Zero;
		}
		public override Boolean RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
}
