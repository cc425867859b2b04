namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// OnSeize is 0, the default; StartWaiting is 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SeizePerUseCostAccrualMethod
    {
        OnSeize = 0,
        OnRelease,
        OnEntityTransfer,
        OnceAtStart,
        StartWaiting,
    }
}
