/*
 * Recognizes and strips the fixed name suffixes that mark value, status, plan and risk columns;
 * every test is a plain EndsWith check on the column name.
 */
using System;

namespace ComponentExtensions
{
    internal static class ColumnSuffixes
    {
        public static readonly string ValueSuffix = "_Value", StatusSuffix = "_Status";
        public static readonly string PlanValueSuffix = "_PlanValue", PlanStatusSuffix = "_PlanStatus";
        public static readonly string RiskAverageSuffix = "_RiskAverage", RiskProbabilitySuffix = "_RiskProbability";

        /// <summary>
        /// A plan column such as "Cost_PlanValue" does not match here, since the character before
        /// "Value" is 'n' rather than the underscore in the suffix.
        /// </summary>
        public static bool IsValueOrStatus(string name)
        {
            return name.EndsWith(ValueSuffix) || name.EndsWith(StatusSuffix);
        }
        public static bool IsPlanValueOrStatus(string name)
        {
            return name.EndsWith(PlanValueSuffix) || name.EndsWith(PlanStatusSuffix);
        }
        public static bool IsRiskColumn(string name)
        {
            return name.EndsWith(RiskAverageSuffix) || name.EndsWith(RiskProbabilitySuffix);
        }
        public static string TrimRiskAverage(string name)
        {
            // Returns the base name, so "Cost_RiskAverage" gives "Cost"; a name without the suffix
            // gives null rather than the input.
            if (name.EndsWith(RiskAverageSuffix)) return name.Substring(0, name.Length - RiskAverageSuffix.Length);
            return null;
        }
        public static string TrimRiskProbability(string name)
        {
            if (name.EndsWith(RiskProbabilitySuffix)) return name.Substring(0, name.Length - RiskProbabilitySuffix.Length);
            return null;
        }
    }
}
