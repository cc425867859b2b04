namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which transporter a Pickup or Dropoff step loads or unloads. The values line up with
    /// ElementResolver.ObjectType, which resolves them: the transporter that runs the step (its
    /// parent object, 0), the associated object (1) or a specific transporter (2, the switch value
    /// of the TransporterObject property). Unitized is the name the Pickup step's default gives
    /// the parent transporter.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum PickupDropoffTransporterType
    {
        Transporter = 0,
        Unitized = Transporter,
        AssociatedObject = 1,
        SpecificObject = 2,
    }
}
