namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum SetValueObjectType
    {
        PathNode = 0,
        PathElement,
        AssociatedObject,
        SpecificObject,
        UseEntity,
    }
}
