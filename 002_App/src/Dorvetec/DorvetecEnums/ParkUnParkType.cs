namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which entity a Park or UnPark step moves. The values line up with ElementResolver.ObjectType,
    /// which resolves them: the associated entity (1, the default of both steps) or a specific entity
    /// (2, the switch value of the EntityObject property).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ParkUnParkType
    {
        Entity = 1,
        SpecificObject = 2,
    }
}
