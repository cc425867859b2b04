namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum CapacityType
    {
        Fixed = 0,
        WorkSchedule,
        /// <summary>
        /// FixedCapacity is an alias with the same value 0 as Fixed.
        /// </summary>
        FixedCapacity = Fixed,
    }
}
