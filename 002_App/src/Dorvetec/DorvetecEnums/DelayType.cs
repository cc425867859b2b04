namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum DelayType
    {
        ByDuration = 0,
        Duration = ByDuration,
        Quantity = ByDuration,
        ByEndTime = 1,
        UntilEndTime = ByEndTime,
        Until = ByEndTime,
    }
}
