namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum MaterialOptions
    {
        None = 0,
        none = None,
        Undefined = None,
        Material = 1,
        Specific = Material,
        BOM = 2,
        BOMGroup = 3,
    }
}
