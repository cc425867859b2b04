/*
 * Compares two strings as sequence numbers. Each string is passed through
 * SpaceStripper.StripSpaces, parsed by SequenceNumber.TryParse, and the two parsed values are
 * ordered with CompareSequence. The numeric result replaces the first string, so two arguments
 * become one.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

    [Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "CompareSequenceNumbers" })]
    class StringCompareSequenceNumbers: ParameterizedNode 
    {
		public StringCompareSequenceNumbers(int pos) : base( pos)  
        {
            RequiredParameterCount = 2;
			SetResultCount( -1);
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			--pos;
			int firstIndex = pos - 1;
			string firstString = AllocationModel.SpaceStripper.StripSpaces(valueStack[firstIndex].GetString());
			string secondString = AllocationModel.SpaceStripper.StripSpaces(valueStack[pos].GetString());

			AddInLoading.SequenceNumber firstNumber;
			string error;
			// A parse failure is reported through errorReporter. Evaluation does not stop there;
			// it still compares using whatever TryParse wrote to the out variable.
			if (!AddInLoading.SequenceNumber.TryParse(firstString, out firstNumber, out error))
				errorReporter.ReportError(error, section, objectRunSpace, sectionRunSpace);

			AddInLoading.SequenceNumber secondNumber;
			if (!AddInLoading.SequenceNumber.TryParse(secondString, out secondNumber, out error))
				errorReporter.ReportError(error, section, objectRunSpace, sectionRunSpace);

			// pos already points at the second string's slot, which is now above the top, so only
			// the first slot is written.
			valueStack[firstIndex] = (Expressions2.ExpressionValue)(double) firstNumber.CompareSequence(secondNumber);
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
