namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Which object a Changeover step computes the changeover for. The values line up with
    /// ElementResolver.ObjectType, which resolves them: the token's associated object (1, the
    /// default) or a specific object (2, the switch value of the EntityObject property).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ChangeoverEntityType
    {
        Token = 1,
        SpecificObject = 2,
    }
}
