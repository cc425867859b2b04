using System;

namespace GalteZa
{
    /// <summary>
    /// Start, end and warm-up settings of a run.
    /// </summary>
    public interface IRunSetup
    {
        TimeSpan WarmupPeriod { get; set; }
        DateTime EndingTime { get; set; }
        RunEndingTimeType EndingTimeType { get; set; }
        DateTime StartingTime { get; set; }
        RunStartingTimeType StartingTimeType { get; set; }
    }
}
