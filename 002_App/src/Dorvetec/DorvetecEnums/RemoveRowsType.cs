namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum RemoveRowsType
    {
        AllRows = 0,
        All = AllRows,
        SingleRow = 1,
        SpecificRow = SingleRow,
    }
}
