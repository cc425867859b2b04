namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// FixedCapacity is 0, the default; Closed is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum WorkPeriodExceptionType
    {
        FixedCapacity = 0,
        Closed,
    }
}
