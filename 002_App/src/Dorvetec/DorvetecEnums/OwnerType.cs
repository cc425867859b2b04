namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Whose request a step makes. The values are cast to ElementResolver.ObjectType (ParentObject
    /// 0, AssociatedObject 1, SpecificObject 2; the OwnerObject property shows at 2.0), so they
    /// follow it. Callers name some members differently; those names are aliases of one value:
    /// a search upgraded from "ObjectsSeizedByParentObject" gets DiscreteEventController and one
    /// from "ObjectsSeizedByAssociatedObject" gets Object; the Seize (Object) and Release
    /// (Resource) defaults name one owner, as Reserve (AssociatedObject) and UnReserve (1) do.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum OwnerType
    {
        ParentObject = 0,
        DiscreteEventController = ParentObject,
        ThisObjectOwner = ParentObject,
        AssociatedObject = 1,
        Object = AssociatedObject,
        Entity = AssociatedObject,
        Resource = AssociatedObject,
        SpecificObject = 2,
    }
}
