/*
 * Holds summary statistic names as static string fields, each value spelled exactly as its field
 * name.
 */
namespace Schedules
{
    internal struct SummaryStatisticNames
    {
        public static readonly string Average = "Average";
        public static readonly string Maximum = "Maximum";
        public static readonly string Minimum = "Minimum";
        public static readonly string HalfWidth = "HalfWidth";
        public static readonly string FinalValue = "FinalValue";
        public static readonly string Total = "Total";
        public static readonly string Observations = "Observations";
        public static readonly string Percent = "Percent";
        public static readonly string Occurrences = "Occurrences";
    }
}
