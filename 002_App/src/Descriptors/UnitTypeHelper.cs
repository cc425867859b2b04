/*
 * Converts statistic values and unit kinds for display: `FormatValue` renders a value in the units
 * chosen by the settings, and the other two methods map a base unit kind to a related kind.
 */
using Dorvetec.DorvetecEnums;

namespace Descriptors
{
	internal static class UnitTypeHelper
	{
		/// <summary>
		/// With a unit, the value is converted from base units into the configured units, written
		/// with round-trip ("R") formatting, and followed by a space and the unit name; otherwise
		/// only the raw "R" text is returned.
		/// </summary>
		public static string FormatValue ( double value, IStatisticsSettings statisticsCalculationContext, UnitType unitType )
		{
			string text = null;
			if (unitType != UnitType.None)
			{
				int unitsFor = statisticsCalculationContext.GetUnitsFor( unitType );
				text = ComponentExtensions.UnitConversions.FromBaseUnits( unitType, unitsFor, (ComponentExtensions.ICurrencyAware)statisticsCalculationContext.UnitConversions, value ).ToString( "R" );
				text = text + " " + ComponentExtensions.UnitConversions.UnitName( unitType, unitsFor );
			}
			else
			{
				text = value.ToString( "R" );
			}
			return text;
		}

		/// <summary>
		/// Maps a quantity to its per-time rate counterpart, such as Volume to VolumeFlowRate; any
		/// other kind yields None.
		/// </summary>
		public static UnitType MapUnitType ( UnitType y )
		{
			switch ( y )
			{
				case UnitType.Volume:
					return UnitType.VolumeFlowRate;
				case UnitType.Length:
					return UnitType.TravelRate;
				case UnitType.Currency:
					return UnitType.CurrencyPerTimeUnit;
				case UnitType.Weight:
					return UnitType.WeightFlowRate;
			}
			return UnitType.None;
		}

		public static UnitType GetSpecialUnit ( UnitType y )
		{
			if ( y == UnitType.Length )
			{
				return UnitType.TravelAcceleration;
			}
			return UnitType.None;
		}
	}
}
