namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ReleaseBatchEarlyDecisionType
    {
        /// <summary>
        /// None is 0, the default; Probability is last at 3.
        /// </summary>
        None = 0,
        Yes,
        Condition,
        Probability,
    }
}
