namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value. The Seize
    /// step's default (Resource), the operation resource's default (Object, which shows the
    /// ObjectName property at 0.0) and the logic's default (SpecificObject) are the specific
    /// object, as the Release (Specific) and Move (default, 0) steps' defaults are.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ObjectSeizeType
    {
        Specific = 0,
        SpecificObject = Specific,
        Object = Specific,
        Resource = Specific,
        FromList = 1,
        ResourceList = FromList,
        ParentObject = 2,
        DynamicResources = 3,
        FixedResources = 4,
    }
}
