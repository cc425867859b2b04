namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// FirstInQueue is 0, the default; later members count up to SelectRandom at 9.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TripSelectionGoal
    {
        FirstInQueue = 0,
        Any,
        Closest,
        SmallestDistance,
        LargestDistance,
        ClosestLocationToOrigin,
        FarthestLocationFromOrigin,
        FarthestLocationFromDestination,
        LargestPriority,
        SelectRandom,
    }
}
