/*
 * Reads the token that a JSON path selects from a JSON object and leaves its text in place of the
 * JSON. The path is popped from above the JSON.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Textures
{
	using ModelHelpers;

	class JsonValue: Instructions.JsonFunctionBase
    {
        public JsonValue(int pos) : base( pos, "Value", 2){}

		public override Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			--pos;
			var path = valueStack[pos].GetString();
			int jsonIndex = pos - 1;
		    var jsonString = valueStack[jsonIndex].GetString();
            try
            {
                var jObject = JObject.Parse(jsonString);

				// A string value comes back without quotes, and an object or array comes back as
				// JSON text. A path that matches nothing gives a null string.
				valueStack[jsonIndex] = new Expressions2.ExpressionValue(jObject.SelectToken(path)?.ToString());

			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				// A parse or path error is reported and leaves the JSON text in its slot.
				errorReporter.ReportError( string.Format( Localization.ResourceStrings.ErrorStringJson(), InfixText, ex.Message), section, objectRunSpace, sectionRunSpace);
			}

			return Token2.Zero;
		}	
    }
}
