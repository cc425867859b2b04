namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// AllTables is the only named value and also the default.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum UnSetRowTableType
    {
        AllTables = 0,
    }
}
