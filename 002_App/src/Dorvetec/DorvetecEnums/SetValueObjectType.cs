namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which entity a SetNode, SetNetwork, Route, SelectVisit or PlanVisit step acts on. The values
    /// are cast to ElementResolver.ObjectType (ParentObject 0, AssociatedObject 1, SpecificObject 2;
    /// the EntityObject property shows at 2.0), so they follow it. Callers name some members
    /// differently; those names are aliases of one value: the builders' SetNode with an object
    /// reference passes PathElement, whose name is used only for SpecificObject, and without one
    /// PathNode, the steps' default (AssociatedObject), as Route's (UseEntity) is; SelectVisit
    /// and PlanVisit give files before format 73 the parent object, by its text in ResourceType
    /// (Location, Specific).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SetValueObjectType
    {
        ParentObject = 0,
        Specific = ParentObject,
        Location = ParentObject,
        AssociatedObject = 1,
        PathNode = AssociatedObject,
        UseEntity = AssociatedObject,
        SpecificObject = 2,
        PathElement = SpecificObject,
    }
}
