namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum DecideType
    {
        /// <summary>
        /// ConditionBased is 0, the default; ByConditions is a distinct value 2.
        /// </summary>
        ConditionBased = 0,
        ProbabilityBased,
        ByConditions,
    }
}
