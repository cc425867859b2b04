namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which entity a Batch step hands to its batching logic. The values line up with
    /// ElementResolver.ObjectType, which resolves them: the associated entity (1, the default) or a
    /// specific entity (2, the switch value of the EntityObject property).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum BatchEntityType
    {
        Entity = 1,
        SpecificObject = 2,
    }
}
