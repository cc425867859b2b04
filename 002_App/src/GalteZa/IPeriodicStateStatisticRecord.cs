using System;

namespace GalteZa
{
    public interface IPeriodicStateStatisticRecord
    {
        double StartValue { get; }
        double EndValue { get; }
        /// <summary>
        /// Average, Minimum and Maximum sit beside AverageValue, MinimumValue and MaximumValue;
        /// they are distinct members and each must be implemented.
        /// </summary>
        double Average { get; }
        double Minimum { get; }
        double Maximum { get; }
        /// <summary>
        /// IsOpen takes the place of the HasEndTime flag used by sibling records.
        /// </summary>
        bool IsOpen { get; }
        DateTime EndTime { get; }
        DateTime StartTime { get; }
        DateTime? DisplayableEndTime { get; }
        double AverageValue { get; }
        double EndTimeOffset { get; }
        double FinalValue { get; }
        double InitialValue { get; }
        double MaximumValue { get; }
        double MinimumValue { get; }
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
