/*
 * For Math.Exp, replaces the number on top of the shared value stack with e raised to that number,
 * in place, leaving vsptop unchanged.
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
	[Instruction(NamedInstructionNamespace.Math, new String[] { "Exp" })]
	class ExpInstruction : ParameterizedNode
	{
		const Int32 OneParameter = 1;

		public ExpInstruction(Int32 level) : base(level)
		{
			// One required parameter makes the result count 1 - 1 = 0: the operand slot is reused,
			// so the stack height does not change.
			RequiredParameterCount = OneParameter;
			SetResultCount(OneParameter - RequiredParameterCount);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			Int32 value = vsptop - 1;
			// Exp(0) gives 1, and large inputs such as 1000 overflow to positive infinity.
			valueStack[value] = new ExpressionValue(Math.Exp(valueStack[value].GetNumber()));
			return Token2.Zero;
		}

		public override ModelHelpers.InstructionClassification Classification
		{
			get { return InstructionClassification.Constant2; }
		}
	}
}
