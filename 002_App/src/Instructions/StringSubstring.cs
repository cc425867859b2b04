/*
 * Takes a substring of a string on the expression value stack. The second argument, held in
 * length, is a 1-based start position. The optional third argument, held in start, is the number
 * of characters to take; with only two arguments the rest of the string is taken. The result
 * replaces the source string.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

    [Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "Substring" })]
    class StringSubstring: ParameterizedNode 
    {	
        private const int par = 3;
		public StringSubstring(int pos) : base( pos)  
        {
			RequiredParameterCount = 2;
			SetResultCount( -1);
		}

        public override string IncrementParameterCount()
        {
			++CurrentParameterCount; // we do this in case we want to test for exactly how many exist
			// A third argument switches to the three-argument form, with a net stack change of -2.
			// Any count above the required one is rejected with an error message.
			if (CurrentParameterCount == StringSubstring.par)
			{
				RequiredParameterCount = StringSubstring.par;
				SetResultCount( -2);
			}
            else if (CurrentParameterCount>RequiredParameterCount)
                    return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();
			return null;  // nothing wrong!
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{

			// -1 marks the two-argument form; a third argument of -1 is reported and then also
			// takes that path.
			int start = -1;
			if ( RequiredParameterCount == StringSubstring.par)
			{
				start = (int)valueStack[--pos].GetNumber();
			if (start < 0)
					errorReporter.ReportError(Localization.ResourceStrings.ErrorInvalidStringLength(), section, objectRunSpace, sectionRunSpace);
			}

			int num = pos - 2;
			int length = (int)valueStack[num + 1].GetNumber();
			if (length < 1)
				errorReporter.ReportError(Localization.ResourceStrings.ErrorInvalidStringIndex(), section, objectRunSpace, sectionRunSpace);
			try
			{
				// For "hello", 2 gives "ello", and 2 with 3 gives "ell". Out-of-range values
				// throw, and the exception is reported with the source string left in place.
				if (start == -1)
				valueStack[num] = new Expressions2.ExpressionValue(valueStack[num].GetString().Substring(length - 1));
				else
				valueStack[num] = new Expressions2.ExpressionValue(valueStack[num].GetString().Substring(length - 1, start));
			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				errorReporter.ReportError(ex.Message, section, objectRunSpace, sectionRunSpace);
			}
			pos--; // indicate 1 less token on stack
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
