using System;

namespace GalteZa
{
    public interface IPeriodicOutputStatisticRecord
    {
        double StartValue { get; }
        double EndValue { get; }
        /// <summary>
        /// EndTime is a plain DateTime even when HasEndTime is false; DisplayableEndTime is
        /// nullable and can show a missing end.
        /// </summary>
        bool HasEndTime { get; }
        DateTime EndTime { get; }
        DateTime StartTime { get; }
        DateTime? DisplayableEndTime { get; }
        double EndAmount { get; }
        double EndTimeOffset { get; }
        double StartAmount { get; }
        double StartTimeOffset { get; }
        double ValueChange { get; }
        string Category { get; }
        string DataItem { get; }
        string DataSource { get; }
        string ObjectName { get; }
        string ObjectType { get; }
        string TimePeriod { get; }
    }
}
