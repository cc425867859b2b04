namespace GalteZa
{
    /// <summary>
    /// Confidence level used for experiment statistics.
    /// </summary>
    public enum ExperimentConfidenceLevelType
    {
        Level90Pct,
        Level95Pct,
        Level98Pct,
        Level99Pct,
        LevelManual,
        Point90 = Level90Pct,
        Point95 = Level95Pct,
        Point98 = Level98Pct,
        Point99 = Level99Pct,
    }
}
