namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ExtendedSelectionGoal
    {
        /// <summary>
        /// PreferredOrder is 0, the default; LargestValue is 1.
        /// </summary>
        PreferredOrder = 0,
        LargestValue,
    }
}
