namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum OwnerType
    {
        Object = 0,
        ParentObject = 1,
        AssociatedObject,
        Entity,
        Resource,
        ThisObjectOwner,
        DiscreteEventController,
    }
}
