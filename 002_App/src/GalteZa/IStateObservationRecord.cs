using System;

namespace GalteZa
{
    public interface IStateObservationRecord
    {
        /// <summary>
        /// Value, Rate and Acceleration each have an Amount twin, StringValue gives a text form,
        /// and Time sits beside StartTime and EndTime.
        /// </summary>
        double Value { get; }
        double Rate { get; }
        double Acceleration { get; }
        bool HasEndTime { get; }
        DateTime EndTime { get; }
        DateTime StartTime { get; }
        DateTime Time { get; }
        DateTime? DisplayableEndTime { get; }
        double AccelerationAmount { get; }
        double EndTimeOffset { get; }
        double RateAmount { get; }
        double StartTimeOffset { get; }
        double TimeOffset { get; }
        double ValueAmount { get; }
        string Category { get; }
        string DataItem { get; }
        string DataSource { get; }
        string DisplayCategory { get; }
        string ObjectName { get; }
        string ObjectType { get; }
        string StringValue { get; }
    }
}
