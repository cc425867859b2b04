namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Expression is 0, the default; Between is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TallyValueType
    {
        Expression = 0,
        Observation,
        TimeBetweenArrivals,
        Between,
    }
}
