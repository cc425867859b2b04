/*
 * Holds the keyword strings the expression code uses for special reference names, one static field
 * per keyword.
 */
using System.Collections.Generic;

namespace Expressions2
{
    /// <summary>
    /// Each value equals its field name without the Keyword suffix, for example
    /// TimeIndexedRowKeyword is "TimeIndexedRow". The fields are static readonly rather than const,
    /// so they cannot serve as switch case labels.
    /// </summary>
    static class ReferenceNames
    {
        public static readonly string NothingKeyword = "Nothing";
        public static readonly string AvailableRowCountKeyword = "AvailableRowCount";
        public static readonly string RowForKeyKeyword = "RowForKey";
        public static readonly string TimeIndexedRowKeyword = "TimeIndexedRow";
        public static readonly string TimeIndexedIntervalKeyword = "TimeIndexedInterval";
        public static readonly string FunctionKeyword = "Function";
        public static readonly string NameKeyword = "Name";
        public static readonly string HasValueKeyword = "HasValue";
        public static readonly string ColorKeyword = "Color";
        public static readonly string ValueKeyword = "Value";
        public static readonly string TimeOfNextValueKeyword = "TimeOfNextValue";
        public static readonly string AverageValueKeyword = "AverageValue";
        public static readonly string MaximumValueKeyword = "MaximumValue";
        public static readonly string MatrixKeyword = "Matrix";
        public static readonly string RandomRowKeyword = "RandomRow";
        public static readonly string ColumnForNameKeyword = "ColumnForName";
        public static readonly string TimeIndexedValueKeyword = "TimeIndexedValue";
        public static readonly string TimeIndexedOffsetKeyword = "TimeIndexedOffset";
        public static readonly string ListKeyword = "List";
        public static readonly string IsDefinedKeyword = "IsDefined";
        public static readonly string IsKeyword = "Is";
        public static readonly string ScheduleKeyword = "Schedule";
        public static readonly string NextValueKeyword = "NextValue";
        public static readonly string TimeUntilNextValueKeyword = "TimeUntilNextValue";
        public static readonly string MinimumValueKeyword = "MinimumValue";
        public static readonly string RandomValueKeyword = "RandomValue";
    }
}
