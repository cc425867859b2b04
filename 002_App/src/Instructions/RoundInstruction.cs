/*
 * Implements Math.Round with one or two arguments; the optional second argument, on top of the
 * stack, is the number of decimal digits. IncrementParameterCount switches to two-argument mode on
 * the second argument and returns an error text for a third. Evaluate pops the digits if present
 * and rounds the value beneath them in place.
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
using Localization;
using ExecutionContext = Calendars.ExecutionContext;

namespace Instructions
{
	[Instruction(NamedInstructionNamespace.Math, new String[] { "Round" })]
	class RoundInstruction : ParameterizedNode
	{
		const int OneParameter = 1, TwoParameters = 2;

		public RoundInstruction(int level) : base(level)
		{
			RequiredParameterCount = OneParameter;
			// Starts in one-argument mode with a result count of 0, so the value is rounded in
			// place.
			SetResultCount(OneParameter - RequiredParameterCount);
		}

		public override String IncrementParameterCount()
		{
			CurrentParameterCount++;
			if (CurrentParameterCount == TwoParameters)
			{
				RequiredParameterCount = TwoParameters;
				SetResultCount(-1);
			}
			else if (CurrentParameterCount > RequiredParameterCount)
			{
				// A third argument makes CurrentParameterCount 3 exceed the required 2, so the
				// invalid parameter count message is returned.
				return ResourceStrings.ErrorInvalidNumberOfParameters();
			}
			return null;
		}
		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			// A value of -1 marks that no digits argument was given.
			Int32 digits = -1;
			if (RequiredParameterCount == TwoParameters)
			{
				var digitsValue = valueStack[--vsptop];
				if(digitsValue.ResultType != ExpressionResultType.Number)
				{
					errorReporter.ReportError(ResourceStrings.ErrorInvalidRoundDigits(), instruction, objectRunSpace, associatedObjectRunSpace);
				}
				Double requestedDigits = digitsValue.GetNumber();
				// The digits must be a finite number from 0 to 15, the range that
				// Math.Round(double, int) accepts.
				if (Double.IsNaN(requestedDigits) || Double.IsInfinity(requestedDigits) || requestedDigits < 0 || requestedDigits > 15)
				{
					errorReporter.ReportError(ResourceStrings.ErrorInvalidRoundDigits(), instruction, objectRunSpace, associatedObjectRunSpace);
				}
				// Convert.ToInt32 rounds halves to even, so 2.5 digits becomes 2.
				digits = Convert.ToInt32(requestedDigits);
			}
			Int32 value = vsptop - 1;
			// Math.Round without a mode rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
			if (digits == -1)
				valueStack[value] = new ExpressionValue(Math.Round(valueStack[value].GetNumber()));
			else
				valueStack[value] = new ExpressionValue(Math.Round(valueStack[value].GetNumber(), digits));

			return Token2.Zero;
		}

		public override ModelHelpers.InstructionClassification Classification
		{
			get { return InstructionClassification.Constant2; }
		}
	}
}
