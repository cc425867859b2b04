namespace GalteZa
{
    /// <summary>
    /// How a run ends; numbered like the engine run end types.
    /// </summary>
    public enum RunEndingTimeType
    {
        Infinite = 0,
        Time = 1,
        Length = 2,
        Manual = 3,
        Terminating = 4,
    }
}
