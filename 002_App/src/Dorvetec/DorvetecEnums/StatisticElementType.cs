namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Tally is 0, the default; OutputStatistic is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StatisticElementType
    {
        Tally = 0,
        Counter,
        TimeWeighted,
        OutputStatistic,
    }
}
