namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ObjectSeizeType
    {
        Specific = 0,
        SpecificObject = Specific,
        FromList = 1,
        ResourceList = FromList,
        ParentObject = 2,
        Object = 3,
        Resource = 4,
        DynamicResources = 5,
        FixedResources = 6,
    }
}
