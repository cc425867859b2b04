using System;

namespace GalteZa
{
    /// <summary>
    /// A work schedule: its day patterns, work day exceptions and work period exceptions.
    /// </summary>
    public interface IWorkSchedule
    {
        bool IsValid { get; }
        DateTime StartDate { get; set; }
        int Days { get; set; }
        string Category { get; }
        string Description { get; set; }
        string Name { get; set; }
        IDayPatternReferences DayPatternReferences { get; }
        IWorkDayExceptions WorkDayExceptions { get; }
        IWorkPeriodExceptions WorkPeriodExceptions { get; }
    }
}
