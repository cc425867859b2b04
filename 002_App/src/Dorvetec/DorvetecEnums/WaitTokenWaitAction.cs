namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// AnyEvent is 0, the default; AllEvents is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum WaitTokenWaitAction
    {
        AnyEvent = 0,
        AllEvents,
    }
}
