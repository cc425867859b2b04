/*
 * For Math.Sqrt, replaces the number on top of the shared value stack with its square root in
 * place, leaving vsptop unchanged.
 */
using System;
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
	[Instruction(NamedInstructionNamespace.Math, new String[] { "Sqrt" })]
	class SqrtInstruction : ParameterizedNode
	{
		const int OneParameter = 1;

		public SqrtInstruction(int level) : base(level)
		{
			// One required parameter makes the result count 1 - 1 = 0: the operand slot is reused,
			// so the stack height does not change.
			RequiredParameterCount = OneParameter;
			SetResultCount(OneParameter - RequiredParameterCount);
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			Int32 value = vsptop - 1;
			// Sqrt(9) gives 3, any negative input gives NaN, and positive infinity stays infinity.
			valueStack[value] = new ExpressionValue(Math.Sqrt(valueStack[value].GetNumber()));
			return Token2.Zero;
		}

		public override ModelHelpers.InstructionClassification Classification
		{
			get { return InstructionClassification.Constant2; }
		}
	}
}
