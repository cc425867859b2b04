namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum MatchingRule
    {
        /// <summary>
        /// Any is 0, the default; Ordered is last at 3.
        /// </summary>
        Any = 0,
        MatchMembers,
        ByAssociation,
        Ordered,
    }
}
