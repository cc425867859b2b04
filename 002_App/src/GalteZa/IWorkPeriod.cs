using System;

namespace GalteZa
{
    /// <summary>
    /// Start and end exist both as TimeSpan and as DateTime, next to a duration and offsets; the
    /// interface does not tie these together.
    /// </summary>
    public interface IWorkPeriod
    {
        TimeSpan Start { get; set; }
        TimeSpan End { get; set; }
        double Value { get; set; }
        DateTime EndTime { get; set; }
        DateTime StartTime { get; set; }
        string CostMultiplier { get; set; }
        string Description { get; set; }
        TimeSpan Duration { get; set; }
        TimeSpan EndOffset { get; set; }
        TimeSpan StartOffset { get; set; }
    }
}
