namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// The values are cast to ElementResolver.ObjectType (AssociatedObject 1, SpecificObject 2; the
    /// Object property shows at 2), so they follow it; the default (Entity) is the token's entity,
    /// its associated object, as Entity is in the other steps' object types.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum InsertObjectType
    {
        Entity = 1,
        SpecificObject = 2,
    }
}
