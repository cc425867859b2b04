/*
 * For the TimeNowUtcOffset token, pushes the time zone's UTC offset at the current model time, in
 * hours, passed through FromBaseUnits. The time zone comes from the object that
 * RandomStreamLocator.GetRandomStream returns for this run space and context.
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
	[Instruction(NamedInstructionNamespace.Run, new String[] { "TimeNowUtcOffset" })]
	class TimeNowUtcOffsetInstruction : NamedNode
	{
		public TimeNowUtcOffsetInstruction(Int32 level)
		{
			// Ten arguments per level; one result for the single push.
			SetArgumentCount(10 * level);
			SetResultCount(1);
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			var model = RandomStreamLocator.GetRandomStream(objectRunSpace, instruction);
			var utcOffset = model.TimeZone().GetUtcOffset(objectRunSpace.GetModelContext().CurrentTime());
			// TotalHours keeps fractions, so an offset of 5 hours 30 minutes yields 5.5 before
			// conversion.
			valueStack[vsptop++] = new ExpressionValue(ComponentExtensions.UnitConversions.FromBaseUnits(aggUnit, aggCurrYear, (ICurrencyAware)aggUnitDim, utcOffset.TotalHours));
			return Token2.Zero;
		}
	}
}
