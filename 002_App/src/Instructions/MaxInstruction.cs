/*
 * For Math.Max with two or more arguments, folds the top RequiredParameterCount stack entries into
 * their largest value, which is left in the lowest of those slots. IncrementParameterCount raises
 * the required count as arguments are added and lowers the result count to match.
 */
using System;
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
	[Instruction(NamedInstructionNamespace.Math, new String[] { "Max" })]
	class MaxInstruction : ParameterizedNode
	{
		const Int32 TwoParameters = 2;
		public MaxInstruction(Int32 level) : base(level)
		{
			RequiredParameterCount = TwoParameters;
			SetResultCount(-1);
		}

		public override String IncrementParameterCount()
		{
			CurrentParameterCount++;
			// Each argument beyond two raises the required count and drops ResultCount by one
			// more. Three arguments give -2: three values popped, one pushed.
			if (CurrentParameterCount > RequiredParameterCount)
			{
				RequiredParameterCount = CurrentParameterCount;
				Int32 num = ResultCount;
				SetResultCount(num - 1);
			}
			return null;
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// The loop runs RequiredParameterCount - 1 times and lowers vsptop once per pass.
			for (Int32 index = 1; index < RequiredParameterCount; ++index)
			{
				--vsptop;
				Int32 value = vsptop - 1;
				// With the stack ending [4, 9, 2], the first pass keeps max(2, 9) = 9 in the
				// middle slot and the second keeps max(9, 4) = 9 in the lowest. A NaN operand
				// makes the result NaN.
				valueStack[value] = new ExpressionValue(Math.Max(valueStack[vsptop].GetNumber(), valueStack[value].GetNumber()));
			}
			return Token2.Zero;
		}

		public override ModelHelpers.InstructionClassification Classification
		{
			get { return InstructionClassification.Constant2; }
		}
	}
}
