/*
 * Fixed display strings for availability-related settings, kept as compile-time constants.
 */
namespace ComponentExtensions
{
    internal static class AvailabilityLabels
    {
        /// <summary>
        /// Because these values are const, each use is inlined where it is compiled, so a text
        /// change takes effect only after the code that reads it is recompiled.
        /// </summary>
        public const string DestinationAvailabilityLabel = "Destination Availability";
        public const string ConditionExpressionLabel = "Condition Expression";
        public const string ResourceAvailabilityLabel = "Resource Availability";
        public const string LinkAvailabilityLabel = "Link Availability";
        public const string MaterialAvailabilityLabel = "Material Availability";
        public const string ResourceArrivalLabel = "Resource Arrival";
        public const string TransporterPickupLabel = "Transporter Pickup";
        public const string StationAvailabilityLabel = "Station Availability";
        public const string NodeAvailabilityLabel = "Node Availability";
    }
}
