/*
 * Replaces a location on top of the expression value stack with one of its coordinates, chosen by
 * the component fixed at construction. X, Y and Z are read straight from the location. Latitude
 * and longitude are converted from the world position through the run context's expression
 * tracker. One value is read and one written back in the same slot, so the stack height is
 * unchanged.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Expressions
{
	using ModelHelpers;

    class PositionGetter : Operation
    {
        private readonly PositionGetter.XorYorZorLatorLong _component;

		public PositionGetter( int pos, PositionGetter.XorYorZorLatorLong component)
		{
            SetArgumentCount( 10*pos + 9);
            SetResultCount(0);
			_component = component;
		}

		public override ModelHelpers.Token2 Evaluate( Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext section, LogExpressions.ElementRunSpace extendedRunSpace, LogExpressions.ElementRunSpace sectionRunSpace, ref int pos, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType fixedBaseUnitType, int fixedBaseUnitTypeIndex, Calendars.UnitConversions relativeSequenceLocation, bool generateTransferErrors, Properties.IErrorReporter errorReporter)
		{
			// The top of the stack holds the location; its slot is overwritten in place, so pos
			// itself is not moved.
			int num = pos - 1;
			Schedules.LocationData location = valueStack[num].GetLocation();
			double? coordinate;
			switch (_component)
			{
				case XorYorZorLatorLong.X:
					valueStack[num] = new Expressions2.ExpressionValue(location.X);
					break;
				case XorYorZorLatorLong.Y:
					valueStack[num] = new Expressions2.ExpressionValue(location.Y);
					break;
				case XorYorZorLatorLong.Z:
					valueStack[num] = new Expressions2.ExpressionValue(location.Z);
					break;
				case XorYorZorLatorLong.Latitude:
					// If objectRunSpace, the run context or the tracker is null, the
					// null-conditional chain yields null, and GetValueOrDefault below turns that
					// into NaN so evaluation goes on.
					coordinate = ((LogExpressions.ElementRunSpace)objectRunSpace)?.GetRunContext()?.ExpressionTracker()?.FromWorldPosition(location.ToVector3()).Latitude;
					valueStack[num] = (Expressions2.ExpressionValue)coordinate.GetValueOrDefault(double.NaN);
					break;
				case XorYorZorLatorLong.Longitude:
					coordinate = ((LogExpressions.ElementRunSpace)objectRunSpace)?.GetRunContext()?.ExpressionTracker()?.FromWorldPosition(location.ToVector3()).Longitude;
					valueStack[num] = (Expressions2.ExpressionValue)coordinate.GetValueOrDefault(double.NaN);
					break;
			}
			return ModelHelpers.Token2.Zero;
		}

        public override string ToInfixString( Func<string> popFunc, Operation thisToken)
		{
			return JoinNames(popFunc, GetComponentName);
		}

        private string GetComponentName()
        {
            // Gives the enum member name, such as Latitude, as the text for this component in the
            // infix form.
            return _component.ToString();
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public enum XorYorZorLatorLong
        {
            X = 0,
            Y = 1,
            Z = 2,
            Latitude = 3,
            Longitude = 4,
        }
    }
}
