namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Values are explicit, so reordering members does not change their numbers.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum RunFrequency
    {
        Once = 0,
        PriorToAllTables = 1,
        PriorToEachTable = 2,
    }
}
