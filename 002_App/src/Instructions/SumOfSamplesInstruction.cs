/*
 * Sums samples for Math.SumOfSamples. The stack holds a first sample value with the sample count
 * above it, and the stored sample expression is evaluated again for each further sample. Each
 * extra sample goes through FromBaseUnits before it is added, and the total replaces the
 * first-sample slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Expressions2;
using PropertyGrid;
using Properties;
using ModelHelpers;
using Calendars;
using Storage;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers.Instructions;
using ValueProviders;
using LogExpressions;
using ComponentExtensions;
using Instructions;
using ExecutionContext = Calendars.ExecutionContext;

namespace Instructions
{
	class SumOfSamplesInstruction : ParameterizedNode
	{
		const Int32 TwoParameters = 2;
		readonly IExpressionNode sampleExpression;

		public SumOfSamplesInstruction(IExpressionNode expression, Int32 level) : base(level)
		{
			sampleExpression = expression;
			RequiredParameterCount = TwoParameters;
			// A result count of -1 means the count and the first sample are popped and one sum is
			// pushed.
			SetResultCount(-1);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			--vsptop;
			Int32 value = vsptop - 1;
			Double sum = 0;
			// The count is floored, so 2.7 means two samples: the stacked first value plus one
			// fresh evaluation.
			Int32 sampleCount = (Int32)Math.Floor(valueStack[value + 1].GetNumber());
			// A count of zero or less leaves the sum at 0 and evaluates nothing.
			if (sampleCount > 0)
			{
				// The first sample is taken as it already stands on the stack, without a
				// FromBaseUnits call here.
				sum = valueStack[value].GetNumber();
				for (Int32 index = 1; index < sampleCount; ++index)
				{
					Double sample = sampleExpression.GetForeignExpressionValue(instruction, objectRunSpace, associatedObject, associatedObjectRunSpace, aggUnit, aggCurrYear, aggUnitDim, useParameterValues, errorReporter).GetNumber();
					sum += ComponentExtensions.UnitConversions.FromBaseUnits(aggUnit, aggCurrYear, (ICurrencyAware)aggUnitDim, sample);
				}
			}
			valueStack[value] = new ExpressionValue(sum);
			return Token2.Zero;
		}

		public override IEnumerable<IExpressionNode> Expressions
		{
			get
			{
				return new List<IExpressionNode> { sampleExpression };
			}
		}

		public override String ToInfixString(Func<String> popFunc, Operation ins)
		{
			// The sequence that CollectionHelper.Generate builds from popFunc and ParameterCount
			// is reversed before it is joined with commas.
			return String.Format("Math.SumOfSamples({0})", String.Join(",", Enumerable.Reverse(CollectionHelper.Generate(popFunc, ParameterCount))));
		}

		public override ModelHelpers.InstructionClassification Classification
		{
			get { return InstructionClassification.Constant2; }
		}
	}
}
