/*
 * For Math.Pow, pops the exponent from the top of the shared value stack and replaces the base
 * beneath it with the base raised to that exponent.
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
	[Instruction(NamedInstructionNamespace.Math, new String[] {"Pow"})]
	class PowInstruction : ParameterizedNode
	{
		const Int32 TwoParameters = 2;

		public PowInstruction(Int32 level) : base(level)
		{
			RequiredParameterCount = TwoParameters;
			// A result count of -1 means two operands go in and one result comes out.
			SetResultCount(-1);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			--vsptop;
			Int32 value = vsptop - 1;
			// The lower slot holds the base, so Pow(2, 3) with 3 on top yields 8. A negative base
			// with a fractional exponent, such as Pow(-8, 0.5), gives NaN.
			valueStack[value] = new ExpressionValue(Math.Pow(valueStack[value].GetNumber(), valueStack[vsptop].GetNumber()));
			return Token2.Zero;
		}

		public override ModelHelpers.InstructionClassification Classification
		{
			get { return InstructionClassification.Constant2; }
		}
	}
}
