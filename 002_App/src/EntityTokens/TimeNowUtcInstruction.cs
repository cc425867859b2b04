/*
 * For the TimeNowUtc token, pushes the current model time shifted to UTC: the current hours minus
 * the time zone's UTC offset at the current time. The difference is passed through FromBaseUnits.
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
	[Instruction(NamedInstructionNamespace.Run, new String[] { "TimeNowUtc" })]
	class TimeNowUtcInstruction : NamedNode
	{
		public TimeNowUtcInstruction(Int32 level)
		{
			// Ten arguments per level; one result for the single push.
			SetArgumentCount(10 * level);
			SetResultCount(1);
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// The time zone comes from the object that RandomStreamLocator.GetRandomStream returns
			// for this run space and context.
			var run = RandomStreamLocator.GetRandomStream(objectRunSpace, instruction);
			var datetime = objectRunSpace.GetModelContext().CurrentHours();
			var utcOffset = run.TimeZone().GetUtcOffset(objectRunSpace.GetModelContext().CurrentTime());
			// Example: current hours 10 with an offset of +2 hours gives 10 - 2 = 8, and an offset
			// of -5 hours gives 15.
			valueStack[vsptop++] = new ExpressionValue(ComponentExtensions.UnitConversions.FromBaseUnits(aggUnit, aggCurrYear, (ICurrencyAware)aggUnitDim, (datetime - utcOffset.TotalHours)));
			return Token2.Zero;
		}
	}
}
