/*
 * Pushes one number onto the shared value stack for the EndingTime token. While the model context
 * reports it is held, the number is Double.MaxValue. Otherwise it is the context's duration in
 * hours, passed through FromBaseUnits with the caller's aggregation unit, year and dimension.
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
	[Instruction(NamedInstructionNamespace.Run, new String[] { "EndingTime" })]
	class EndingTimeInstruction : NamedNode
	{
		public EndingTimeInstruction(Int32 level)
		{
			// The argument count is ten per level, so level 2 gives 20. The one result matches the
			// single push in Evaluate.
			SetArgumentCount(10 * level);
			SetResultCount(1);
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// Only one branch runs, so vsptop always rises by exactly one.
			if (objectRunSpace.GetModelContext().IsHeld())
			{
				valueStack[vsptop++] = new ExpressionValue(Double.MaxValue);
			}
			else
			{
				valueStack[vsptop++] = new ExpressionValue(ComponentExtensions.UnitConversions.FromBaseUnits(aggUnit, aggCurrYear, (ICurrencyAware)aggUnitDim, objectRunSpace.GetModelContext().DurationHours()));
			}
			return Token2.Zero;
		}
		public override Boolean RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
}
