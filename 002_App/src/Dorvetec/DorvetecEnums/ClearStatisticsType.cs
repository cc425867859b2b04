namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// What a ClearStatistics step clears: the statistics of all objects and elements of the model
    /// (0, the default) or only those listed in its ObjectsOrElements repeating property (1, the
    /// switch value that shows the list).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ClearStatisticsType
    {
        ObjectsAndElements = 0,
        SpecificObjectsOrElements = 1,
    }
}
