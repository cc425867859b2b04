using System;

namespace GalteZa
{
    public interface ITallyObservationRecord
    {
        /// <summary>
        /// Value sits beside RecordedValue, and Time beside TimeOffset, as separate members.
        /// </summary>
        double Value { get; }
        DateTime Time { get; }
        double RecordedValue { get; }
        double TimeOffset { get; }
        string Category { get; }
        string DataItem { get; }
        string DataSource { get; }
        string ObjectName { get; }
        string ObjectType { get; }
    }
}
