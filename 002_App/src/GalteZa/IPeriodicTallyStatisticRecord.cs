using System;

namespace GalteZa
{
    public interface IPeriodicTallyStatisticRecord
    {
        double Average { get; }
        double Minimum { get; }
        double Maximum { get; }
        bool HasEndTime { get; }
        DateTime EndTime { get; }
        DateTime StartTime { get; }
        DateTime? DisplayableEndTime { get; }
        double EndTimeOffset { get; }
        /// <summary>
        /// RawAverage, RawMaximum and RawMinimum are separate from Average, Maximum and Minimum.
        /// Observations is an int, so it cannot be fractional.
        /// </summary>
        double RawAverage { get; }
        double RawMaximum { get; }
        double RawMinimum { get; }
        double StartTimeOffset { get; }
        int Observations { get; }
        string Category { get; }
        string DataItem { get; }
        string DataSource { get; }
        string ObjectName { get; }
        string ObjectType { get; }
        string TimePeriod { get; }
    }
}
