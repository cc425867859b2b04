namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which entity a NotifyConstraint step records the constraint for. The values line up with
    /// ElementResolver.ObjectType, which resolves them: the token's associated entity (1, the
    /// default) or a specific entity (2, the switch value of the EntityObject property).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum NotifyConstraintEntityType
    {
        Template = 1,
        SpecificObject = 2,
    }
}
