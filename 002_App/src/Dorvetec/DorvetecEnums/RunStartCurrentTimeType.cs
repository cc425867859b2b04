namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Second is 0, the default, and the rest follow in order, up to Year at 6.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum RunStartCurrentTimeType
    {
        Second = 0,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year,
    }
}
