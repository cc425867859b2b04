namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RenegeDecisionType
    {
        /// <summary>
        /// Always is 0, the default; Condition is 1 and Probability is 2.
        /// </summary>
        Always = 0,
        Condition,
        Probability,
    }
}
