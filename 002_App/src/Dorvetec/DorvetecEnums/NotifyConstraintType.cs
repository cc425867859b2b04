namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Whether a NotifyConstraint step logs the start or the end of a constraint.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum NotifyConstraintType
    {
        Start,
        End,
    }
}
