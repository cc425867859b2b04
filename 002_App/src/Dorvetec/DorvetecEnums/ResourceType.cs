namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which resource a step names. The values are cast to ElementResolver.ObjectType (ParentObject
    /// 0, AssociatedObject 1, SpecificObject 2; the ResourceObject property shows at 2.0), so they
    /// follow it. Callers name some members differently; those names are aliases of one value:
    /// the Allocate step's default (Tool) is the associated object and its default for files
    /// before format 38 (Worker) the parent object, as the Arrive step's defaults of format 39
    /// are; the SetWorkSchedule and Search defaults (Resource) name the associated object too.
    /// The Dropoff (ParentObject), Pickup (Specific) and SelectDropoff (Location) steps give files
    /// before format 72, and PlanVisit (Specific) and SelectVisit (Location) files before 73, the
    /// parent object as their old default; they set the value's text in an enum of their own,
    /// which knows these three names. The text of an aliased value is one of its names, found by
    /// the place of the members: Location in this order, where Worker stands before it.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ResourceType
    {
        ParentObject = 0,
        Worker = ParentObject,
        Specific = ParentObject,
        Location = ParentObject,
        AssociatedObject = 1,
        Resource = AssociatedObject,
        Tool = AssociatedObject,
        SpecificObject = 2,
    }
}
