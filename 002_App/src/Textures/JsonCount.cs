/*
 * Counts the children of the token that a JSON path selects in a JSON object. The JSON text and
 * the path are taken from the expression value stack, and the count is left where the text was.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Textures
{
	using ModelHelpers;

	class JsonCount: Instructions.JsonFunctionBase
    {
        public JsonCount(int pos) : base( pos, "Count", 2){}

		public override Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			--pos;
			var path = valueStack[pos].GetString();
			int jsonIndex = pos - 1;
		    var jsonString = valueStack[jsonIndex].GetString();

            try {
                var jObject = JObject.Parse(jsonString);
                
                // A path that matches nothing gives 0. An array counts its elements and an object
                // its properties, so {"a":[1,2,3]} with path a gives 3.
                valueStack[jsonIndex] = new Expressions2.ExpressionValue((double) (jObject.SelectToken(path)?.Count() ?? 0));
                
			}
			catch (Exception ex) when (!(ex is OperationCanceledException))
			{
				// Bad JSON, a root that is not an object, or a path matching several tokens
				// throws. The error is reported and the text stays in its slot.
				errorReporter.ReportError( string.Format( Localization.ResourceStrings.ErrorStringJson(), InfixText, ex.Message), section, objectRunSpace, sectionRunSpace);
			}

			return Token2.Zero;
		}	
    }
}
