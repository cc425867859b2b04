using System;

namespace GalteZa
{
    public interface ITaskRecord
    {
        /// <summary>
        /// Custom column values return as object, so callers cast them per column.
        /// </summary>
        object GetCustomColumnValue(string columnName);
        bool HasEnded { get; }
        bool ShowEntityInGantt { get; }
        /// <summary>
        /// EndTime cannot be null even while HasEnded is false; DisplayableEndTime is the nullable
        /// member that can show no end.
        /// </summary>
        DateTime EndTime { get; }
        DateTime StartTime { get; }
        DateTime? DisplayableEndTime { get; }
        double EndTimeOffset { get; }
        double StartTimeOffset { get; }
        int TaskId { get; }
        string EntityId { get; }
        string EntityName { get; }
        string FacilityLocationId { get; }
        string FacilityLocationName { get; }
        string StationName { get; }
        string TaskName { get; }
        string TaskSequenceName { get; }
    }
}
