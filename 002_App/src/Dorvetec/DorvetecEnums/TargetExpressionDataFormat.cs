namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TargetExpressionDataFormat
    {
        Standard = 0,
        Number = Standard,
        Real = Standard,
        Independent = Standard,
        Integer = 1,
        Boolean = 2,
        DateTime = 3,
        Time = DateTime,
        Continuous = 4,
    }
}
