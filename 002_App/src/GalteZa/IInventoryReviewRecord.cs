using System;

namespace GalteZa
{
    public interface IInventoryReviewRecord
    {
        DateTime Time { get; }
        double InventoryPosition { get; }
        double QuantityBackordered { get; }
        double QuantityInStock { get; }
        double QuantityOnOrder { get; }
        double QuantityReserved { get; }
        double RecommendedOrderQuantity { get; }
        double TimeOffset { get; }
        /// <summary>
        /// These five nullable values can be absent from a record, so check HasValue before reading
        /// them, unlike the plain quantities above.
        /// </summary>
        double? GreenZoneSize { get; }
        double? NetFlowPosition { get; }
        double? QualifiedSpikeDemand { get; }
        double? RedZoneSize { get; }
        double? YellowZoneSize { get; }
        string MaterialName { get; }
        string SiteId { get; }
        string SiteName { get; }
    }
}
