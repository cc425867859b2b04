namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum InventorySiteType
    {
        ParentObject = 0,
        AssociatedObject = 1,
        SpecificObject = 2,
        SpecifiedObject = SpecificObject,
        DefaultProcessSite = 3,
        Global = 4,
        Local = 5,
        Repository = 6,
        None = 7,
    }
}
