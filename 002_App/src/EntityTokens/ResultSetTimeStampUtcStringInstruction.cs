/*
 * For the ResultSetTimeStampUtcString token, pushes the run context's result set UTC timestamp as
 * text onto the shared value stack.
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
using System.Globalization;
using ValueProviders;
using LogExpressions;
using ComponentExtensions;
using ExecutionContext = Calendars.ExecutionContext;

namespace EntityTokens
{
	[Instruction(NamedInstructionNamespace.Run, new String[] { "ResultSetTimeStampUtcString" })]
	class ResultSetTimeStampUtcStringInstruction : NamedNode
	{
		public ResultSetTimeStampUtcStringInstruction(Int32 level)
		{
			// Ten arguments per level, so level 2 gives 20. One result covers the single push.
			SetArgumentCount(10 * level);
			SetResultCount(1);
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// The "o" round-trip format with the invariant culture gives the same ISO 8601 text,
			// fractional seconds included, whatever the current thread's culture is.
			valueStack[vsptop++] = new ExpressionValue(((ElementRunSpace)objectRunSpace).GetRunContext().ResultSetTimeStampUtc().ToString("o", CultureInfo.InvariantCulture));
			return Token2.Zero;
		}
		public override Boolean RequiresRunSpaceToEvaluate()
		{
			return true;
		}
	}
}
