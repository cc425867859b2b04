/*
 * Tests whether a regular expression matches anywhere in a string and leaves 1 or 0 in place of
 * the string. The pattern is popped from above the string.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Textures
{
	using ModelHelpers;

	// RegEx.IsMatch: s.IsMatch( input, pattern);
	class RegexContains: Instructions.RegexFunctionBase
    {
		public RegexContains( int pos):base( pos, "Contains", 2) {}

		public override Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			--pos;
			int num = pos - 1; // last string (the one being searched in)
			try
			{
				// The five-second timeout bounds how long one match may run; "abc123" with \d+
				// gives 1.
				valueStack[num] = (Expressions2.ExpressionValue)(System.Text.RegularExpressions.Regex.IsMatch( valueStack[num].GetString(), valueStack[pos].GetString(), System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromSeconds( 5)) ? 1d : 0d);
			}
			catch (ArgumentException ex)
			{
				// An invalid pattern throws ArgumentException, which is reported, and the input
				// string then stays in its slot.
				errorReporter.ReportError( string.Format( Localization.ResourceStrings.ErrorStringRegEx(), InfixText, ex.Message), section, objectRunSpace, sectionRunSpace);
			}
			return Token2.Zero;
		}
	}
}
