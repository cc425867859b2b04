namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Time is 0, the default; ArrivalTable is 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TimerIntervalType
    {
        Time = 0,
        TimeInState,
        EventCount,
        RateTable,
        ArrivalTable,
    }
}
