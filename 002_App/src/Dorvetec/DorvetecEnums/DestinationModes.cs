namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum DestinationModes
    {
        Specific = 0,
        BySequence = 1,
        ByCondition = 2,
        ByNodeIdNumber = 3,
        ById = ByNodeIdNumber,
        IDNumber = ByNodeIdNumber,
        Name = 4,
        SelectFromList = 5,
    }
}
