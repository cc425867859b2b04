namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum DurationType
    {
        /// <summary>
        /// FixedDuration is 0, the default; the others are 1 and 2.
        /// </summary>
        FixedDuration = 0,
        Changeover,
        SameDifferentDurations,
    }
}
