/*
 * Groups statistic name strings under one struct; each field's value is spelled exactly as its
 * field name.
 */
namespace Schedules
{
    /// <summary>
    /// The struct holds no instance fields, so a value of it carries nothing and only the static
    /// fields are used. Every entry keeps its string equal to its field name, and new entries
    /// should keep that match.
    /// </summary>
    internal struct ElementStatisticNames
    {
        public static readonly string Count = "Count";
        public static readonly string TimeWaiting = "TimeWaiting";
        public static readonly string NumberWaiting = "NumberWaiting";
        public static readonly string UnitsAllocated = "UnitsAllocated";
        public static readonly string UnitsScheduled = "UnitsScheduled";
        public static readonly string UnitsUtilized = "UnitsUtilized";
        public static readonly string ScheduledUtilization = "ScheduledUtilization";
        public static readonly string NumberCreated = "NumberCreated";
        public static readonly string NumberDestroyed = "NumberDestroyed";
        public static readonly string TimeInStation = "TimeInStation";
        public static readonly string Downtime = "Downtime";
        public static readonly string NumberInStation = "NumberInStation";
        public static readonly string TimeInSystem = "TimeInSystem";
        public static readonly string NumberInSystem = "NumberInSystem";
        public static readonly string NumberOnLink = "NumberOnLink";
        public static readonly string NumberEntered = "NumberEntered";
        public static readonly string NumberExited = "NumberExited";
        public static readonly string NumberBalked = "NumberBalked";
        public static readonly string NumberReneged = "NumberReneged";
        public static readonly string TimeOnLink = "TimeOnLink";
        public static readonly string NumberAccumulated = "NumberAccumulated";
        public static readonly string OutputValue = "OutputValue";
        public static readonly string StateValue = "StateValue";
        public static readonly string TallyValue = "TallyValue";
        public static readonly string OutputValueChange = "OutputValueChange";
        public static readonly string NumberInBatch = "NumberInBatch";
        public static readonly string TimeInBatch = "TimeInBatch";
        public static readonly string CostPerItem = "CostPerItem";
        public static readonly string TotalCost = "TotalCost";
        public static readonly string IdleCost = "IdleCost";
        public static readonly string UsageCostCharged = "UsageCostCharged";
        public static readonly string VolumeFlowIn = "VolumeFlowIn";
        public static readonly string VolumeFlowOut = "VolumeFlowOut";
        public static readonly string WeightFlowIn = "WeightFlowIn";
        public static readonly string WeightFlowOut = "WeightFlowOut";
        public static readonly string QuantityInStock = "QuantityInStock";
        public static readonly string QuantityConsumed = "QuantityConsumed";
        public static readonly string QuantityProduced = "QuantityProduced";
        public static readonly string QuantityBackordered = "QuantityBackordered";
        public static readonly string DistanceTraveled = "DistanceTraveled";
        public static readonly string NumberChangeovers = "NumberChangeovers";
        public static readonly string ChangeoverTime = "ChangeoverTime";
        public static readonly string TimeStockout = "TimeStockout";
        public static readonly string NumberOrders = "NumberOrders";
        public static readonly string QuantityDemanded = "QuantityDemanded";
        public static readonly string QuantityBalked = "QuantityBalked";
        public static readonly string QuantityReneged = "QuantityReneged";
        public static readonly string OrderFillRate = "OrderFillRate";
        public static readonly string QuantityFillRate = "QuantityFillRate";
    }
}
