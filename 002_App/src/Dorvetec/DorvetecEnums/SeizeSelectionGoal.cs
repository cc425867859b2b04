namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SeizeSelectionGoal
    {
        PreferredOrder = 0,
        First = PreferredOrder,
        Order = PreferredOrder,
        Random = 1,
        SmallestValue = 2,
        Smallest = SmallestValue,
        LargestValue = 3,
        Largest = LargestValue,
        SmallestDistance = 4,
        LargestDistance = 5,
        SpecificMember = 6,
    }
}
