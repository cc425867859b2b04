namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum NodeSelectionGoal
    {
        PreferredOrder = 0,
        Cyclic = 1,
        Random = 2,
        SelectRandomly = Random,
        Closest = 3,
        Furthest = 4,
        SmallestValue = 5,
        LargestValue = 6,
        Minimize = 7,
        BasedOnValue = 8,
        BasedOnEstimates = 9,
        SelectQuickest = 10,
        ShortestWaitForSpaceTime = 11,
    }
}
