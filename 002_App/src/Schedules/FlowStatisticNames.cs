/*
 * Holds flow statistic names as static string fields, each value spelled exactly as its field
 * name.
 */
namespace Schedules
{
    internal struct FlowStatisticNames
    {
        public static readonly string Throughput = "Throughput";
        public static readonly string FlowTime = "FlowTime";
        public static readonly string HoldingTime = "HoldingTime";
        public static readonly string Failures = "Failures";
        public static readonly string Capacity = "Capacity";
        public static readonly string Content = "Content";
        public static readonly string Costs = "Costs";
        public static readonly string Travel = "Travel";
        public static readonly string EntryQueue = "EntryQueue";
        public static readonly string UserSpecified = "UserSpecified";
        public static readonly string Changeovers = "Changeovers";
        public static readonly string Demand = "Demand";
    }
}
