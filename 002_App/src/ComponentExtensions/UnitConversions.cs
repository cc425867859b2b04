/*
 * Converts numeric values between display units and the base unit of each unit kind, and maps unit
 * ids to and from their labels. Simple kinds (time, length, travel rate, volume, weight, area)
 * come from the flat Units table, where a unit's factor is its size in the kind's base unit and
 * TryGetFactor finds it by block offset plus id. Compound kinds (flow rates, area rate, currency
 * per time, travel acceleration) pack a base-kind id and a time id into one int and build labels
 * like "Liters per Minute". Their factor is the base factor divided by the time factor. Currency
 * ids, names and factors go to CurrencyCatalog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Buffers;
using GalteZa;
using UnitType = Dorvetec.DorvetecEnums.UnitType;

namespace ComponentExtensions
{
    internal static class UnitConversions
    {
        /// <summary>
        /// Within this class the style is only passed through to
        /// CurrencyCatalog.GetAvailableCurrencyCodes.
        /// </summary>
        public enum UnitNameStyle {
            Default,
            Abbreviated,
        }

        /// <summary>
        /// Each factor is the size of one unit in its kind's base unit: hours, meters, cubic
        /// meters, kilograms or square meters. For example, Minutes is 1/60 of an hour, so 90
        /// minutes times it gives 1.5 hours.
        /// </summary>
        private const double HoursFactor = 1d;
        private const double MinutesFactor = 0.016666666666666666;
        private const double SecondsFactor = 0.0002777777777777778;
        private const double DaysFactor = 24d;
        private const double WeeksFactor = 168d;
        private const double MetersFactor = 1d;
        private const double CentimetersFactor = 0.01;
        private const double KilometersFactor = 1000d;
        private const double FeetFactor = 0.3048;
        private const double YardsFactor = 0.9144;
        private const double InchesFactor = 0.025400000000000002;
        private const double MilesFactor = 1609.344;
        private const double NauticalMilesFactor = 1852d;
        private const double CubicMetersFactor = 1d;
        private const double CubicCentimetersFactor = 1e-06;
        private const double LitersFactor = 0.001;
        private const double GallonsFactor = 0.00378541178;
        private const double CubicFeetFactor = 0.0283168;
        private const double OilBarrelsFactor = 0.158987;
        private const double KilogramsFactor = 1d;
        private const double GramsFactor = 0.001;
        private const double MetricTonsFactor = 1000d;
        private const double PoundsFactor = 0.45359237;
        private const double TonsFactor = 907.18474;
        private const double LongTonsFactor = 1016.0469088000001;
        private const double SquareMetersFactor = 1d;
        private const double SquareKilometersFactor = 1e+06;
        private const double SquareCentimetersFactor = 0.0001;
        private const double SquareInchesFactor = 0.0006451600000000001;
        private const double SquareFeetFactor = 0.09290304;
        private const double SquareYardsFactor = 0.83612736;
        private const double SquareMilesFactor = 2.589988110336e+06;
        private const double HectaresFactor = 10000d;
        private const double AcresFactor = 4046.8564224;

        /// <summary>
        /// Id of the base unit in every table kind. Values in it are already in base units, so
        /// NeedsConversion skips them.
        /// </summary>
        private const int BaseUnitId = 0;

    /// <summary>
    /// Index in Units of the first entry of each kind; Time starts at 0. These must match the
    /// table's order and block sizes: Length's eight entries fill 5 to 12, so TravelRate starts at
    /// 13.
    /// </summary>
    private const int LengthOffset = 5;
    private const int TravelRateOffset = 13;
    private const int VolumeOffset = 22;
    private const int WeightOffset = 28;
    private const int AreaOffset = 34;

        /// <summary>
        /// ParseCompoundUnitId splits labels on the words "per" and "Squared" that these formats
        /// produce, so changing the wording breaks parsing.
        /// </summary>
        internal const string PerFormat = "{0} per {1}";
        internal const string SquaredPerFormat = "{0} per {1} Squared";

        /// <summary>
        /// The numeric property unit kind for an API unit type; the kinds carry the same names.
        /// </summary>
        public static ModelElements.NumericProperty.NumericPropertyUnitType ToPropertyUnitType(GalteZa.DorvetecUnitType unitType)
        {
            switch (unitType)
            {
                case GalteZa.DorvetecUnitType.Time: return ModelElements.NumericProperty.NumericPropertyUnitType.Time;
                case GalteZa.DorvetecUnitType.TravelRate: return ModelElements.NumericProperty.NumericPropertyUnitType.TravelRate;
                case GalteZa.DorvetecUnitType.Length: return ModelElements.NumericProperty.NumericPropertyUnitType.Length;
                case GalteZa.DorvetecUnitType.Currency: return ModelElements.NumericProperty.NumericPropertyUnitType.Currency;
                case GalteZa.DorvetecUnitType.CurrencyPerTimeUnit: return ModelElements.NumericProperty.NumericPropertyUnitType.CurrencyPerTimeUnit;
                case GalteZa.DorvetecUnitType.Volume: return ModelElements.NumericProperty.NumericPropertyUnitType.Volume;
                case GalteZa.DorvetecUnitType.Weight: return ModelElements.NumericProperty.NumericPropertyUnitType.Weight;
                case GalteZa.DorvetecUnitType.VolumeFlowRate: return ModelElements.NumericProperty.NumericPropertyUnitType.VolumeFlowRate;
                case GalteZa.DorvetecUnitType.WeightFlowRate: return ModelElements.NumericProperty.NumericPropertyUnitType.WeightFlowRate;
                case GalteZa.DorvetecUnitType.TravelAcceleration: return ModelElements.NumericProperty.NumericPropertyUnitType.TravelAcceleration;
                case GalteZa.DorvetecUnitType.Area: return ModelElements.NumericProperty.NumericPropertyUnitType.Area;
                case GalteZa.DorvetecUnitType.AreaRate: return ModelElements.NumericProperty.NumericPropertyUnitType.AreaRate;
                default: return ModelElements.NumericProperty.NumericPropertyUnitType.Unspecified;
            }
        }

        /// <summary>
        /// The API unit type of a numeric property unit kind; a unit taken from another property
        /// (PropertyReferenced) has no API counterpart and reads as Unspecified.
        /// </summary>
        public static GalteZa.DorvetecUnitType ToDorvetecUnitType(ModelElements.NumericProperty.NumericPropertyUnitType unitType)
        {
            switch (unitType)
            {
                case ModelElements.NumericProperty.NumericPropertyUnitType.Time: return GalteZa.DorvetecUnitType.Time;
                case ModelElements.NumericProperty.NumericPropertyUnitType.TravelRate: return GalteZa.DorvetecUnitType.TravelRate;
                case ModelElements.NumericProperty.NumericPropertyUnitType.Length: return GalteZa.DorvetecUnitType.Length;
                case ModelElements.NumericProperty.NumericPropertyUnitType.Currency: return GalteZa.DorvetecUnitType.Currency;
                case ModelElements.NumericProperty.NumericPropertyUnitType.CurrencyPerTimeUnit: return GalteZa.DorvetecUnitType.CurrencyPerTimeUnit;
                case ModelElements.NumericProperty.NumericPropertyUnitType.Volume: return GalteZa.DorvetecUnitType.Volume;
                case ModelElements.NumericProperty.NumericPropertyUnitType.Weight: return GalteZa.DorvetecUnitType.Weight;
                case ModelElements.NumericProperty.NumericPropertyUnitType.VolumeFlowRate: return GalteZa.DorvetecUnitType.VolumeFlowRate;
                case ModelElements.NumericProperty.NumericPropertyUnitType.WeightFlowRate: return GalteZa.DorvetecUnitType.WeightFlowRate;
                case ModelElements.NumericProperty.NumericPropertyUnitType.TravelAcceleration: return GalteZa.DorvetecUnitType.TravelAcceleration;
                case ModelElements.NumericProperty.NumericPropertyUnitType.Area: return GalteZa.DorvetecUnitType.Area;
                case ModelElements.NumericProperty.NumericPropertyUnitType.AreaRate: return GalteZa.DorvetecUnitType.AreaRate;
                default: return GalteZa.DorvetecUnitType.Unspecified;
            }
        }

        /// <summary>
        /// Builds the selectable labels for a kind: currencies from CurrencyCatalog (filtered by
        /// the provider's CurrencyFilter when a provider is given), per-time labels for flow and
        /// area rates, and a fixed list for travel acceleration. Every other kind gets table labels
        /// in table order, and a kind with no table entries yields an empty array.
        /// </summary>
        public static string[] UnitNames(UnitType unitType, ICurrencyFilterProvider filter, UnitNameStyle style = UnitNameStyle.Default)
        {
            var names = new List<string>();
            // Both currency kinds list currency codes; a null result from the catalog leaves the
            // list empty.
            if (unitType == UnitType.Currency || unitType == UnitType.CurrencyPerTimeUnit)
            {
                var currencies = CurrencyCatalog.GetAvailableCurrencyCodes(unitType, filter?.CurrencyFilter, style);
                if (currencies != null) names.AddRange(currencies);
            }
            else if (unitType == UnitType.WeightFlowRate)
            {
                // For each base-unit id in SixLevels.Levels, adds one "X per Y" label for every
                // time id in SmallIndexSet.Indexes.
                names.AddRange(SixLevels.Levels.SelectMany(id => PerUnitLabels(UnitName(UnitType.Weight, id))));
            }
            else if (unitType == UnitType.VolumeFlowRate)
            {
                names.AddRange(SixCodes.Phases.SelectMany(id => PerUnitLabels(UnitName(UnitType.Volume, id))));
            }
            else if (unitType == UnitType.AreaRate)
            {
                names.AddRange(ExtendedStates.Steps.SelectMany(id => PerUnitLabels(UnitName(UnitType.Area, id))));
            }
            else if (unitType == UnitType.TravelAcceleration)
            {
                // Hand-picked acceleration labels: Meters per Hour, Minute and Second Squared;
                // Kilometers per Hour Squared; Feet per Hour, Minute and Second Squared; then
                // Miles and Nautical Miles per Hour Squared. These use length ids 0, 1, 4, 6 and 7
                // and time ids 0 to 2.
                string lengthName = UnitName(UnitType.Length, 0);
                names.Add(FormatSquaredPerLabel(lengthName, 0));
                names.Add(FormatSquaredPerLabel(lengthName, 1));
                names.Add(FormatSquaredPerLabel(lengthName, 2));
                lengthName = UnitName(UnitType.Length, 1);
                names.Add(FormatSquaredPerLabel(lengthName, 0));
                lengthName = UnitName(UnitType.Length, 4);
                names.Add(FormatSquaredPerLabel(lengthName, 0));
                names.Add(FormatSquaredPerLabel(lengthName, 1));
                names.Add(FormatSquaredPerLabel(lengthName, 2));
                lengthName = UnitName(UnitType.Length, 6);
                names.Add(FormatSquaredPerLabel(lengthName, 0));
                lengthName = UnitName(UnitType.Length, 7);
                names.Add(FormatSquaredPerLabel(lengthName, 0));
            }
            else
            {
                // TravelRate lands here too, so its labels are the fixed table entries rather than
                // ones built from length and time.
                foreach (var unit in Units)
                {
                    if (unit.UnitKind == unitType) names.Add(unit.UnitLabel);
                }
            }
            
            return names.ToArray();
        }

        /// <summary>
        /// Inverse of UnitName. Compound kinds are parsed into a packed id, currency goes to
        /// CurrencyCatalog, and table kinds are matched by label; -1 means not found.
        /// </summary>
        public static int FindUnitId(UnitType unitType, string name, bool strict = false)
        {
            if (unitType == UnitType.Currency)
            {
                // With strict set, a name that CurrencyCatalog.FindCurrency cannot resolve to a
                // named currency returns -1 before ResolveCurrencyId is asked.
                if (strict)
                {
                    if (CurrencyCatalog.FindCurrency(name).Name == null) return -1;
                }
                return CurrencyCatalog.ResolveCurrencyId(name);
            }
            if (unitType == UnitType.CurrencyPerTimeUnit)
            {
                return ParseCompoundUnitId(name, UnitType.Currency, false, strict);
            }
            if (unitType == UnitType.AreaRate)
            {
                return ParseCompoundUnitId(name, UnitType.Area, false, strict);
            }
            if (unitType == UnitType.VolumeFlowRate)
            {
                return ParseCompoundUnitId(name, UnitType.Volume, false, strict);
            }
            if (unitType == UnitType.WeightFlowRate)
            {
                return ParseCompoundUnitId(name, UnitType.Weight, false, strict);
            }
            if (unitType == UnitType.TravelAcceleration)
            {
                // Travel acceleration is length per time squared, so the label must carry
                // "Squared".
                return ParseCompoundUnitId(name, UnitType.Length, true, strict);
            }
            for (int i = 0; i < Units.Length; i++)
            {
                var unit = Units[i];
                // String.CompareTo is culture-aware and case-sensitive, so "feet" does not find
                // the Feet entry; the label must be spelled as in Units.
                if (unit.UnitKind == unitType && unit.UnitLabel.CompareTo(name) == 0) return unit.UnitId;
            }

            return -1;
        }
        /// <summary>
        /// Label for a unit id. Compound kinds decode the packed id through CompoundUnitName, and
        /// an id missing from the table gives an empty string.
        /// </summary>
        public static string UnitName(UnitType unitType, int unitId)
        {
            if (unitType == UnitType.Currency)
            {
                return CurrencyCatalog.GetCurrencyCode(unitId);
            }
            if (unitType == UnitType.CurrencyPerTimeUnit)
            {
                return CompoundUnitName(unitId, UnitType.Currency);
            }
            if (unitType == UnitType.AreaRate)
            {
                return CompoundUnitName(unitId, UnitType.Area);
            }
            if (unitType == UnitType.VolumeFlowRate)
            {
                return CompoundUnitName(unitId, UnitType.Volume);
            }
            if (unitType == UnitType.WeightFlowRate)
            {
                return CompoundUnitName(unitId, UnitType.Weight);
            }
            if (unitType == UnitType.TravelAcceleration)
            {
                return CompoundUnitName(unitId, UnitType.Length, true);
            }
            for (int i = 0; i < Units.Length; i++)
            {
                var unit = Units[i];
                if (unit.UnitKind == unitType && unit.UnitId == unitId) return unit.UnitLabel;
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the multiplier that turns a value in the given unit into base units. It returns
        /// false when the kind is Undefined or the id is outside its block, leaving factor at 1 for
        /// table kinds. Currency and compound kinds hand off before the table lookup.
        /// </summary>
        public static bool TryGetFactor(UnitType unitType, int unitId, ICurrencyAware currencyContext, out double factor)
        {
            factor = 1;
            
            // Currency factors come only from CurrencyCatalog with the given context; the table
            // holds no currency rows.
            if (unitType == UnitType.Currency)
            {
                return CurrencyCatalog.TryGetConversionFactor(unitId, currencyContext, out factor);
            }
            
            if (unitType == UnitType.CurrencyPerTimeUnit)
            {
                return TryGetCompoundFactor(UnitType.Currency, unitId, currencyContext, out factor);
            }
            
            if (unitType == UnitType.AreaRate)
            {
                return TryGetCompoundFactor(UnitType.Area, unitId, currencyContext, out factor);
            }
            
            if (unitType == UnitType.VolumeFlowRate)
            {
                return TryGetCompoundFactor(UnitType.Volume, unitId, currencyContext, out factor);
            }
            
            if (unitType == UnitType.WeightFlowRate)
            {
                return TryGetCompoundFactor(UnitType.Weight, unitId, currencyContext, out factor);
            }
            
            if (unitType == UnitType.TravelAcceleration)
            {
                return TryGetCompoundFactor(UnitType.Length, unitId, currencyContext, out factor, true);
            }


            int offset = 0;
            switch (unitType)
            {
                case UnitType.Undefined:
                    return false;
                case UnitType.Time:
                    offset = 0;
                    break;
                case UnitType.Length:
                    offset = LengthOffset;
                    break;
                case UnitType.TravelRate:
                    offset = TravelRateOffset;
                    break;
                case UnitType.Volume:
                    offset = VolumeOffset;
                    break;
                case UnitType.Weight:
                    offset = WeightOffset;
                    break;
                case UnitType.Area:
                    offset = AreaOffset;
                    break;
            }

            int blockStart = offset;
            // Block start plus id gives the table index: Feet, Length id 4, reads Units[9] with
            // factor 0.3048.
            offset += unitId;
            // An id outside its kind's block (for example 9 for Length, giving 14, or -1) returns
            // false instead of reading a unit from another block.
            if (unitId >= 0 && offset < Units.Length && Units[offset].UnitKind == Units[blockStart].UnitKind)
            {
                factor = Units[offset].UnitFactor;
                return true;
            }

            return false;
        }

        /// <summary>
        /// No conversion is needed when the kind is Undefined, the value is 0, or the id is the
        /// base id 0 of a non-currency kind; currency ids of 0 still go through the factor lookup.
        /// A packed compound id of 0 means base unit per Hour, which is the base unit, so it is
        /// skipped as well.
        /// </summary>
        private static bool NeedsConversion(UnitType unitType, int unitId, double value)
        {
            if (unitType == UnitType.Undefined || unitId == BaseUnitId && unitType != UnitType.Currency && unitType != UnitType.CurrencyPerTimeUnit || value==0) return false;
            return true;
        }

        /// <summary>
        /// Multiplies by the unit's factor, so 10 Feet becomes 3.048 meters. Values of magnitude
        /// double.Epsilon or less, and units whose factor cannot be found, come back unchanged.
        /// </summary>
        public static double ToBaseUnits(UnitType unitType, int unitId, ICurrencyAware currencyContext, double value)
        {
            if (!NeedsConversion(unitType, unitId, value)) return value;
            if (value > double.Epsilon || value < -double.Epsilon)
            {
                double factor = 1;
                if (TryGetFactor(unitType, unitId, currencyContext, out factor)) return value * factor;
            }
            return value;
        }

        /// <summary>
        /// Divides by the same factor ToBaseUnits multiplies with, so 3.048 meters expressed in
        /// Feet is 10.
        /// </summary>
        public static double FromBaseUnits(UnitType unitType, int unitId, ICurrencyAware currencyContext, double value)
        {
            if (!NeedsConversion(unitType, unitId, value)) return value;
            if (value > double.Epsilon || value < -double.Epsilon)
            {
                double factor = 1;
                if (TryGetFactor(unitType, unitId, currencyContext, out factor)) return value / factor;
            }
            return value;
        }

        /// <summary>
        /// Reciprocal of the unit's factor, about 60 for Minutes, or 1 when no factor is found.
        /// </summary>
        public static double InverseFactor(UnitType unitType, int unitId, ICurrencyAware currencyContext)
        {
            double factor = 1;
            if (TryGetFactor(unitType, unitId, currencyContext, out factor)) return 1 / factor;
            return 1;
        }

        /// <summary>
        /// Parses labels such as "Square Feet per Minute". Words before the first "per" (matched
        /// with IsSameIgnoreCase) name the base unit, and the words after it name the time unit,
        /// which gets an "s" added to match the table's plural. With Area that gives id 4 and
        /// Minutes gives id 1, packed as (4 &lt;&lt; 16) | 1 = 262145. A label without "per"
        /// returns -1.
        /// </summary>
        public static int ParseCompoundUnitId(string text, UnitType baseType, bool squared=false, bool strict=false)
        {
            // A null separator array makes Split break on any whitespace, and RemoveEmptyEntries
            // drops runs of spaces.
            var words = text.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
            int perIndex = CollectionHelper.FindIndex(words, word => StringExtensions.IsSameIgnoreCase(word, "PER"));
            if (perIndex != -1)
            {
                // rest holds the words after "per"; its count is the total word count minus
                // perIndex + 1.
                var rest = CollectionHelper.StartingAt(words, perIndex + 1).Take(words.Length - perIndex - 1).ToArray();
                var unitPart = string.Join(" ", words.Take(perIndex));
                var timePart = string.Join(" ", rest);
                // "Squared" is required when squared is set and rejected otherwise. Only the words
                // before it form the time part, so "Meters per Second Squared" gives "Second",
                // then "Seconds".
                int squaredIndex = CollectionHelper.FindIndex(rest, word => StringExtensions.IsSameIgnoreCase(word, "SQUARED"));
                if (squaredIndex != -1)
                {
                    if (!squared) return -1;
                    timePart = string.Join(" ", rest.Take(squaredIndex));
                }
                else if (squared)
                {
                    return -1;
                }

                int unitId = FindUnitId(baseType, unitPart, strict);
                // If either lookup fails, PackUnitIds turns the result into -1.
                int timeId = FindUnitId(UnitType.Time, timePart + "s", strict);
                return PackUnitIds(unitId, timeId);
            }
            return -1;
        } 
        /// <summary>
        /// Base-unit id goes in the upper 16 bits and time id in the lower 16; -1 from either side
        /// makes the whole result -1.
        /// </summary>
        public static int PackUnitIds(int unitId, int timeId)
        {
            if (unitId != -1 && timeId != -1)
            {
                return (unitId << 16) | timeId;
            }

            return -1;
        }
        /// <summary>
        /// Returns the upper 16 bits, which PackUnitIds fills with the base-unit id: 262145 gives
        /// 4.
        /// </summary>
        public static int UnpackTypeId(int packedId)
        {
            if (packedId != -1)
            {
                return packedId >> 16;
            }

            return -1;
        }

        /// <summary>
        /// Returns the lower 16 bits, which PackUnitIds fills with the time id: 262145 gives 1.
        /// </summary>
        public static int UnpackUnitId(int packedId)
        {
            if (packedId != -1)
            {
                return packedId & ((1 << 16) - 1);
            }

            return -1;
        }


        /// <summary>
        /// Decodes a packed id and builds its label, dropping the trailing "s" of the time name so
        /// Minutes reads "Minute". With Area, 262145 gives "Square Feet per Minute", which
        /// ParseCompoundUnitId turns back into 262145. A packed -1 shifts to a base id of -1 and
        /// returns an empty string.
        /// </summary>
        private static string CompoundUnitName(int packedId, UnitType baseType, bool squared=false)
        {
            int timeId = packedId & ((1 << 16) - 1);
            int unitId = packedId >> 16;
            if (timeId != -1 && unitId != -1)
            {
                string unitName = UnitName(baseType, unitId);
                string timeName = UnitName(UnitType.Time, timeId);
                if (timeName != null && timeName.EndsWith("s")) timeName = timeName.TrimEnd('s');
                if (unitName != null && timeName != null)
                {
                    if (squared) return string.Format(SquaredPerFormat, unitName, timeName);
                    else return string.Format(PerFormat, unitName, timeName);
                }
            }
            
            return string.Empty;
        }
        /// <summary>
        /// One "X per Y" label for each time id in SmallIndexSet.Indexes, in that order. Select is
        /// lazy, so labels are built only when the result is enumerated.
        /// </summary>
        public static IEnumerable<string> PerUnitLabels(string unitName)
        {
            return SmallIndexSet.Indexes.Select(timeId => FormatPerLabel(unitName, timeId));
        }

        private static string FormatPerLabel(string unitName, int timeId)
        {
            string timeName = UnitName(UnitType.Time, timeId);
            if (timeName.EndsWith("s")) timeName = timeName.TrimEnd('s');
            return string.Format(PerFormat, unitName, timeName);
        }


        private static string FormatSquaredPerLabel(string unitName, int timeId)
        {
            string timeName = UnitName(UnitType.Time, timeId);
            if (timeName.EndsWith("s")) timeName = timeName.TrimEnd('s');
            return string.Format(SquaredPerFormat, unitName, timeName);
        }
        /// <summary>
        /// Divides the base unit's factor by the time unit's, and once more when squared. Liters
        /// per Minute is 0.001 / (1/60) = 0.06 cubic meters per hour, and Meters per Second Squared
        /// is 1 / (1/3600) / (1/3600) = 12,960,000 meters per hour squared. It succeeds if either
        /// part is found, and the time lookup passes a null currency context.
        /// </summary>
        public static bool TryGetCompoundFactor(UnitType baseType, int packedId, ICurrencyAware currencyContext, out double factor, bool squared = false)
        {
            factor = 1;
            var timeId = packedId & ((1 << 16) - 1);
            var unitId = packedId >> 16;
            var unitFactor = 1d;
            bool hasUnitFactor = TryGetFactor(baseType, unitId, currencyContext, out unitFactor);
            var timeFactor = 1d;
            var hasTimeFactor = TryGetFactor(UnitType.Time, timeId, null, out timeFactor);
            if (hasUnitFactor || hasTimeFactor)
            {
                factor = unitFactor / timeFactor;
                if (squared) factor = factor / timeFactor;
                return true;
            }

            return false;
        }
        /// <summary>
        /// Pairs a kind with its per-time kind, such as Length with TravelRate and TravelRate with
        /// TravelAcceleration; kinds without one give Undefined.
        /// </summary>
        public static UnitType GetCompanionType(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Currency:
                    return UnitType.CurrencyPerTimeUnit;
                case UnitType.Length:
                    return UnitType.TravelRate;
                case UnitType.Area:
                    return UnitType.AreaRate;
                case UnitType.Volume:
                    return UnitType.VolumeFlowRate;
                case UnitType.Weight:
                    return UnitType.WeightFlowRate;
                case UnitType.TravelRate:
                    return UnitType.TravelAcceleration;
            }
            return UnitType.Undefined;
        }
        /// <summary>
        /// Only Length maps, going straight to TravelAcceleration; every other kind gives
        /// Undefined.
        /// </summary>
        public static UnitType GetLengthRateType(UnitType unitType)
        {
            if (unitType == UnitType.Length) return UnitType.TravelAcceleration;
            return UnitType.Undefined;
        }
        /// <summary>
        /// Combines a length and a time unit into one of nine TravelRateUnit members. A pair with
        /// no member, such as Kilometers and Minutes, returns false with MetersPerHour as the
        /// placeholder result.
        /// </summary>
        public static bool TryGetTravelRate(LengthUnit lengthUnit, TimeUnit timeUnit, out TravelRateUnit travelRateUnit)
        {
            switch (lengthUnit)
            {
                case LengthUnit.Meters:
                    switch (timeUnit)
                    {
                        case TimeUnit.Hours:
                            travelRateUnit = TravelRateUnit.MetersPerHour;
                            return true;
                        case TimeUnit.Minutes:
                            travelRateUnit = TravelRateUnit.MetersPerMinute;
                            return true;
                        case TimeUnit.Seconds:
                            travelRateUnit = TravelRateUnit.MetersPerSecond;
                            return true;
                    }
                    break;
                case LengthUnit.Kilometers:
                {
                    if (timeUnit == TimeUnit.Hours)
                    {
                        travelRateUnit = TravelRateUnit.KilometersPerHour;
                        return true;
                    }
                }
                    break;
                case LengthUnit.Feet:
                {
                    switch (timeUnit)
                    {
                        case TimeUnit.Hours:
                            travelRateUnit = TravelRateUnit.FeetPerHour;
                            return true;
                        case TimeUnit.Minutes:
                            travelRateUnit = TravelRateUnit.FeetPerMinute;
                            return true;
                        case TimeUnit.Seconds:
                            travelRateUnit = TravelRateUnit.FeetPerSecond;
                            return true;
                    }
                }
                    break;
                case LengthUnit.Miles:
                {
                    if (timeUnit == TimeUnit.Hours)
                    {
                        travelRateUnit = TravelRateUnit.MilesPerHour;
                        return true;
                    }
                }
                    break;
                case LengthUnit.NauticalMiles:
                {
                    if (timeUnit == TimeUnit.Hours)
                    {
                        travelRateUnit = TravelRateUnit.NauticalMilesPerHour;
                        return true;
                    }
                }
                    break;
            }
            travelRateUnit = TravelRateUnit.MetersPerHour;
            return false;
        }

        /// <summary>
        /// Inverse of TryGetTravelRate over the same nine pairs, so each accepted pair splits back
        /// into its length and time. Other values give false with Meters and Hours.
        /// </summary>
        public static bool TryGetTravelRateParts(TravelRateUnit travelRateUnit, out LengthUnit lengthUnit, out TimeUnit timeUnit)
        {
            switch (travelRateUnit)
            {
                case TravelRateUnit.MetersPerHour:
                    lengthUnit = LengthUnit.Meters;
                    timeUnit = TimeUnit.Hours;
                    return true;
                case TravelRateUnit.MetersPerSecond:
                    lengthUnit = LengthUnit.Meters;
                    timeUnit = TimeUnit.Seconds;
                    return true;
                case TravelRateUnit.KilometersPerHour:
                    lengthUnit = LengthUnit.Kilometers;
                    timeUnit = TimeUnit.Hours;
                    return true;
                case TravelRateUnit.MilesPerHour:
                    lengthUnit = LengthUnit.Miles;
                    timeUnit = TimeUnit.Hours;
                    return true;
                case TravelRateUnit.MetersPerMinute:
                    lengthUnit = LengthUnit.Meters;
                    timeUnit = TimeUnit.Minutes;
                    return true;
                case TravelRateUnit.FeetPerHour:
                    lengthUnit = LengthUnit.Feet;
                    timeUnit = TimeUnit.Hours;
                    return true;
                case TravelRateUnit.NauticalMilesPerHour:
                    lengthUnit = LengthUnit.NauticalMiles;
                    timeUnit = TimeUnit.Hours;
                    return true;
                case TravelRateUnit.FeetPerMinute:
                    lengthUnit = LengthUnit.Feet;
                    timeUnit = TimeUnit.Minutes;
                    return true;
                case TravelRateUnit.FeetPerSecond:
                    lengthUnit = LengthUnit.Feet;
                    timeUnit = TimeUnit.Seconds;
                    return true;

                default:
                {
                    lengthUnit = LengthUnit.Meters;
                    timeUnit = TimeUnit.Hours;
                    return false;
                }
            }
        }

        /// <summary>
        /// Entries are grouped by kind in the order the offsets assume, and within a kind the id
        /// equals its position in the block. UnitNames lists labels in this order, and FindUnitId
        /// and UnitName scan it linearly. Travel rate factors are in meters per hour, so Feet per
        /// Second is 0.3048 × 3600 = 1097.28.
        /// </summary>
        private static readonly UnitDefinition[] Units = new[]
        {
            new UnitDefinition(UnitType.Time, 0, "Hours", HoursFactor),
            new UnitDefinition(UnitType.Time, 1, "Minutes", MinutesFactor),
            new UnitDefinition(UnitType.Time, 2, "Seconds", SecondsFactor),
            new UnitDefinition(UnitType.Time, 3, "Days", DaysFactor),
            new UnitDefinition(UnitType.Time, 4, "Weeks", WeeksFactor),
            new UnitDefinition(UnitType.Length, 0, "Meters", MetersFactor),
            new UnitDefinition(UnitType.Length, 1, "Kilometers", KilometersFactor),
            new UnitDefinition(UnitType.Length, 2, "Centimeters", CentimetersFactor),
            new UnitDefinition(UnitType.Length, 3, "Inches", InchesFactor),
            new UnitDefinition(UnitType.Length, 4, "Feet", FeetFactor),
            new UnitDefinition(UnitType.Length, 5, "Yards", YardsFactor),
            new UnitDefinition(UnitType.Length, 6, "Miles", MilesFactor),
            new UnitDefinition(UnitType.Length, 7, "Nautical Miles", NauticalMilesFactor),
            new UnitDefinition(UnitType.TravelRate, 0, "Meters per Hour", 1d),
            new UnitDefinition(UnitType.TravelRate, 1, "Meters per Second", 3600d),
            new UnitDefinition(UnitType.TravelRate, 2, "Kilometers per Hour", 1000d),
            new UnitDefinition(UnitType.TravelRate, 3, "Feet per Second", 1097.28),
            new UnitDefinition(UnitType.TravelRate, 4, "Feet per Minute", 18.288),
            new UnitDefinition(UnitType.TravelRate, 5, "Miles per Hour", 1609.344),
            new UnitDefinition(UnitType.TravelRate, 6, "Meters per Minute", 60d),
            new UnitDefinition(UnitType.TravelRate, 7, "Feet per Hour", 0.3048),
            new UnitDefinition(UnitType.TravelRate, 8, "Nautical Miles per Hour", 1852d),
            new UnitDefinition(UnitType.Volume, 0, "Cubic Meters", CubicMetersFactor),
            new UnitDefinition(UnitType.Volume, 1, "Cubic Centimeters", CubicCentimetersFactor),
            new UnitDefinition(UnitType.Volume, 2, "Liters", LitersFactor),
            new UnitDefinition(UnitType.Volume, 3, "Gallons", GallonsFactor),
            new UnitDefinition(UnitType.Volume, 4, "Cubic Feet", CubicFeetFactor),
            new UnitDefinition(UnitType.Volume, 5, "Oil Barrels", OilBarrelsFactor),
            new UnitDefinition(UnitType.Weight, 0, "Kilograms", KilogramsFactor),
            new UnitDefinition(UnitType.Weight, 1, "Grams", GramsFactor),
            new UnitDefinition(UnitType.Weight, 2, "Pounds", PoundsFactor),
            new UnitDefinition(UnitType.Weight, 3, "Tons", TonsFactor),
            new UnitDefinition(UnitType.Weight, 4, "Metric Tons", MetricTonsFactor),
            new UnitDefinition(UnitType.Weight, 5, "Long Tons", LongTonsFactor),
            new UnitDefinition(UnitType.Area, 0, "Square Meters", SquareMetersFactor),
            new UnitDefinition(UnitType.Area, 1, "Square Kilometers", SquareKilometersFactor),
            new UnitDefinition(UnitType.Area, 2, "Square Centimeters", SquareCentimetersFactor),
            new UnitDefinition(UnitType.Area, 3, "Square Inches", SquareInchesFactor),
            new UnitDefinition(UnitType.Area, 4, "Square Feet", SquareFeetFactor),
            new UnitDefinition(UnitType.Area, 5, "Square Yards", SquareYardsFactor),
            new UnitDefinition(UnitType.Area, 6, "Square Miles", SquareMilesFactor),
            new UnitDefinition(UnitType.Area, 7, "Hectares", HectaresFactor),
            new UnitDefinition(UnitType.Area, 8, "Acres", AcresFactor),
        };

        /// <summary>
        /// One table row: kind, id within the kind, display label, and factor to the kind's base
        /// unit.
        /// </summary>
        private readonly struct UnitDefinition
        {
            internal readonly UnitType UnitKind;
            internal readonly int UnitId;
            internal readonly string UnitLabel;
            internal readonly double UnitFactor;

            internal UnitDefinition(UnitType kind, int id, string label, double factor)
            {
                UnitKind = kind;
                UnitId = id;
                UnitLabel = label;
                UnitFactor = factor;
            }
        }
    }
}
