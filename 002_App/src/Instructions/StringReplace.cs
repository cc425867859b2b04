/*
 * Replaces every occurrence of one string with another inside a source string. All three strings
 * are taken from the expression value stack, and the result is left where the source was.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.String, new[] { "Replace" })]
    class StringReplace: ParameterizedNode
    {

        public StringReplace(int pos) : base( pos)  
        {
            RequiredParameterCount = 3;
			SetResultCount( -2);
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			// After dropping two slots, num2 is the replacement's slot, num2 - 1 holds the search
			// string and num2 - 2 holds the source.
			pos -= 2;
			int num2 = pos + 1;
			try
			{
				// Matching is ordinal, so ("a-b", "-", "+") gives "a+b". An empty search string
				// throws ArgumentException, which is reported, and the source then stays in its
				// slot.
				valueStack[num2 - 2] = new Expressions2.ExpressionValue(valueStack[num2 - 2].GetString().Replace(valueStack[num2 - 1].GetString(), valueStack[num2].GetString()));
			}
			catch (ArgumentException)
			{
				errorReporter.ReportError(Localization.ResourceStrings.ErrorStringReplace(), section, objectRunSpace, sectionRunSpace);
			}
			return ModelHelpers.Token2.Zero;
		}		  
	}
}
