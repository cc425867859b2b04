namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum AggregateEfficiencyType
    {
        /// <summary>
        /// None is 0, the default; the rest count up from 1.
        /// </summary>
        None = 0,
        Average,
        Count,
        Maximum,
        Minimum,
        Total,
    }
}
