namespace GalteZa
{
    /// <summary>
    /// How the starting time of a run is chosen.
    /// </summary>
    public enum RunStartingTimeType
    {
        CurrentDay,
        CurrentHour,
        CurrentMinute,
        CurrentMonth,
        CurrentSecond,
        CurrentWeek,
        CurrentYear,
        ModelValue,
    }
}
