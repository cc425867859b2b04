namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ActivityRange
    {
        /// <summary>
        /// Values are fixed explicitly at 0 to 3, independent of member order.
        /// </summary>
        AllActivities = 0,
        SpecificActivity = 1,
        ExceptSpecificActivity = 2,
        Current = 3,
    }
}
