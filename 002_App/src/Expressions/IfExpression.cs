/*
 * Evaluates a Math.If chain held as a list of expression nodes: condition and value pairs followed
 * by one default. Evaluate walks the pairs in order and takes the value of the first condition
 * whose number is nonzero, or else the last node. A numeric result goes through FromBaseUnits
 * before the single push onto the shared value stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
	class IfExpression : Operation
	{
		/// <summary>
		/// Even indices hold conditions, each following odd index holds that condition's value, and
		/// the last entry is the default.
		/// </summary>
		readonly List<IExpressionNode> inputs;

		public IfExpression(List<IExpressionNode> expressions, Int32 level)
		{
			inputs = expressions;
			SetArgumentCount(10 * level + 9);
			SetResultCount(1);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			ExpressionValue result = ExpressionValue.Any;
			Boolean found = false;
			// With five inputs [c0, v0, c1, v1, d] the loop visits i = 0 and i = 2. At i = 4 the
			// test 4 < 4 fails, so d is reached only through the fallback.
			for (Int32 i = 0; i < inputs.Count - 1; i += 2)
			{
				// Any nonzero number counts as true, NaN included, since NaN != 0. Once a branch
				// wins, later conditions and values are not evaluated.
				if (inputs[i].GetForeignExpressionValue(instruction, objectRunSpace, associatedObject, associatedObjectRunSpace, aggUnit, aggCurrYear, aggUnitDim, useParameterValues, errorReporter).GetNumber() != 0)
				{
					result = inputs[i + 1].GetForeignExpressionValue(instruction, objectRunSpace, associatedObject, associatedObjectRunSpace, aggUnit, aggCurrYear, aggUnitDim, useParameterValues, errorReporter);
					result = ConvertNumber(result, aggUnit, aggCurrYear, aggUnitDim);
					found = true;
					break;
				}
			}
			if (!found)
			{
				// When no condition holds, the last node is evaluated and converted the same way
				// as a chosen branch.
				result = inputs[inputs.Count - 1].GetForeignExpressionValue(instruction, objectRunSpace, associatedObject, associatedObjectRunSpace, aggUnit, aggCurrYear, aggUnitDim, useParameterValues, errorReporter);
				result = ConvertNumber(result, aggUnit, aggCurrYear, aggUnitDim);
			}
			valueStack[vsptop++] = result;
			return Token2.Zero;
		}
		/// <summary>
		/// Only Number results are converted; values of other result types are returned unchanged.
		/// </summary>
		ExpressionValue ConvertNumber(ExpressionValue input, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim)
		{
			if (input.ResultType == ExpressionResultType.Number)
			{
				input = new ExpressionValue(ComponentExtensions.UnitConversions.FromBaseUnits(aggUnit, aggCurrYear, (ICurrencyAware)aggUnitDim, input.GetNumber()));
			}
			return input;
		}

		#region Overrides
		public override IEnumerable<IExpressionNode> Expressions
		{
			get
			{
				return inputs;
			}
		}
		public override String ToInfixString(Func<String> popFunc, Operation ins)
		{
			return string.Format("Math.If({0})", string.Join(",", (from input in inputs select input.ToStringWithHighlightedInstructions(ins))));
		}
		public override ModelHelpers.InstructionClassification Classification
		{
			get { return InstructionClassification.Constant2; }
		}
		#endregion
	}
}
