/*
 * Wraps one expression node. On Evaluate it evaluates that node with parameter values forced on,
 * converts the number through FromBaseUnits, and pushes the result onto the shared value stack.
 * ToInfixString renders the node as Math.ExpectedValue(...).
 */
using System;
using System.Collections.Generic;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers.Instructions;
using Expressions2;
using PropertyGrid;
using Properties;
using ModelHelpers;
using Calendars;
using Storage;
using LogExpressions;
using ComponentExtensions;
using ExecutionContext = Calendars.ExecutionContext;

namespace Expressions
{
	class ExpectedValueExpression : Operation
	{
		readonly IExpressionNode input;

		public ExpectedValueExpression(IExpressionNode input, Int32 level)
		{
			this.input = input;
			// The argument count is ten per level plus nine, so level 1 gives 19. One result
			// covers the single push.
			SetArgumentCount(10 * level + 9);
			SetResultCount(1);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// The literal true replaces the caller's useParameterValues, so the input is always
			// evaluated with parameter values whatever the caller asked.
			Double result = ComponentExtensions.UnitConversions.FromBaseUnits(aggUnit, aggCurrYear, (ICurrencyAware)aggUnitDim, input.GetForeignExpressionValue(instruction, objectRunSpace, associatedObject, associatedObjectRunSpace, aggUnit, aggCurrYear, aggUnitDim, true, errorReporter).GetNumber());
			valueStack[vsptop++] = new ExpressionValue(result);
			return Token2.Zero;
		}
		#region Overrides
		public override String ToInfixString(Func<String> popFunc, Operation ins)
		{
			// popFunc and ins are not used; the text comes from input.ToString().
			return String.Format("Math.ExpectedValue({0})", input.ToString());
		}
		public override IEnumerable<IExpressionNode> Expressions
		{
			get
			{
				// A new one-element list is built on each read.
				return new List<IExpressionNode> { input };
			}
		}
		public override ModelHelpers.InstructionClassification Classification
		{
			get { return InstructionClassification.Constant2; }
		}
		#endregion
	}
}
