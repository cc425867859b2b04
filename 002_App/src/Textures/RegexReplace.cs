/*
 * Replaces every match of a regular expression in a string with a replacement. All three values
 * are taken from the expression value stack, and the result is left where the input was.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Textures
{
	using ModelHelpers;

	class RegexReplace: Instructions.RegexFunctionBase
    {
		public RegexReplace( int pos):base( pos, "Replace", 3) {}
	
		public override Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			pos -= 2;
			// num3 is the replacement's slot, num3 - 1 holds the pattern and num3 - 2 holds the
			// input. The replacement may use group references such as $1.
			int num3 = pos + 1;
			try
			{
				// "a1b22" with \d+ and # gives "a#b#". An invalid pattern is reported below, and
				// the input then stays in place.
				valueStack[num3 - 2] = new Expressions2.ExpressionValue( System.Text.RegularExpressions.Regex.Replace( valueStack[num3 - 2].GetString(), valueStack[num3 - 1].GetString(), valueStack[num3].GetString(), System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromSeconds( 5)));

			}
			catch (ArgumentException ex)
			{
				errorReporter.ReportError( string.Format( Localization.ResourceStrings.ErrorStringRegEx(), InfixText, ex.Message), section, objectRunSpace, sectionRunSpace);
			}
			return Token2.Zero;
		}
	}
}
