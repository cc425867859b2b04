namespace GalteZa.Extensions
{
    public interface IReplenishmentPolicyContext
    {
        double CurrentGreenZoneSize { get; set; }
        /// <summary>
        /// Inventory and net flow positions are read-only. The zone sizes and spike demand can be
        /// set.
        /// </summary>
        double CurrentInventoryPosition { get; }
        double CurrentNetFlowPosition { get; }
        double CurrentQualifiedSpikeDemand { get; set; }
        double CurrentRedZoneSize { get; set; }
        double CurrentYellowZoneSize { get; set; }
    }
}
