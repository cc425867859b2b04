namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which transporter a Pickup or Dropoff step loads or unloads. The values line up with
    /// ElementResolver.ObjectType, which resolves them: the transporter that runs the step (its
    /// parent object, 0), the associated object (1) or a specific transporter (2, the switch value
    /// of the TransporterObject property). The three steps' defaults name one member, the
    /// associated object (Dropoff's AssociatedObject, Pickup's Unitized, SelectDropoff's
    /// Transporter); files before format 72 get the parent object, whose text the steps take from
    /// ResourceType (ParentObject, Specific, Location).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum PickupDropoffTransporterType
    {
        ParentObject = 0,
        Specific = ParentObject,
        Location = ParentObject,
        AssociatedObject = 1,
        Transporter = AssociatedObject,
        Unitized = AssociatedObject,
        SpecificObject = 2,
    }
}
