using System;

namespace GalteZa
{
    public interface IResourceCapacityRecord
    {
        /// <summary>
        /// EndTime cannot be null, so DisplayableEndTime is the member able to express a missing
        /// end.
        /// </summary>
        bool HasEndTime { get; }
        DateTime EndTime { get; }
        DateTime StartTime { get; }
        DateTime? DisplayableEndTime { get; }
        double CapacityAllocated { get; }
        double CapacityScheduled { get; }
        double CapacityUtilized { get; }
        double EndTimeOffset { get; }
        double StartTimeOffset { get; }
        string ResourceId { get; }
        string ResourceName { get; }
    }
}
