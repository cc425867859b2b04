namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Default (5) tells a statistic to use the run's confidence level. The other names are aliases of the four levels.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StatisticConfidenceIntervalType
    {
        Point90 = 0,
        Point95 = 1,
        Point98 = 2,
        Point99 = 3,
        UserDefined = 4,
        Default = 5,
        Auto = 6,
        BatchMeans = 7,
        Exact = 8,
        Empirical = 9,
        None = 10,
        Unspecified = None,
        NinetyPercent = Point90,
        Ninety = Point90,
        Level90 = Point90,
        NinetyFivePercent = Point95,
        NinetyFive = Point95,
        Level95 = Point95,
        Confidence95 = Point95,
        NinetyEightPercent = Point98,
        Level98 = Point98,
        NinetyNinePercent = Point99,
        Level99 = Point99,
    }
}
