/*
 * For the TimeNow token, pushes the model context's current time in hours onto the shared value
 * stack. The value is passed through FromBaseUnits with the caller's aggregation unit, year and
 * dimension.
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
	[Instruction(NamedInstructionNamespace.Run, new String[] { "TimeNow" })]
	class TimeNowInstruction : NamedNode
	{
		public TimeNowInstruction(Int32 level)
		{
			// Ten arguments per level, so level 2 gives 20. One result covers the single push.
			SetArgumentCount(10 * level);
			SetResultCount(1);
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// This reads the model context directly, so unlike the run-context tokens it needs no
			// ElementRunSpace cast.
			valueStack[vsptop++] = new ExpressionValue(ComponentExtensions.UnitConversions.FromBaseUnits(aggUnit, aggCurrYear, (ICurrencyAware)aggUnitDim, objectRunSpace.GetModelContext().CurrentHours()));
			return Token2.Zero;
		}
		public override Boolean RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
}
