namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum LinkSelectionPreference
    {
        /// <summary>
        /// Any is 0, the default; BestSLack is last at 8.
        /// </summary>
        Any = 0,
        Available,
        Free,
        Specific,
        Distance,
        Network,
        RandomNumber,
        RandomPercent,
        BestSLack,
    }
}
