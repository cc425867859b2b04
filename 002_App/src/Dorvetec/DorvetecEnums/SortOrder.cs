namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Explicit values: Ascending is 0 and also the default, and Descending is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SortOrder
    {
        Ascending = 0,
        Descending = 1,
    }
}
