namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Wait is 0, the default; Repeat is 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TokenProcessingAction
    {
        Wait = 0,
        FireAndForget,
        OnActiveProcessEnded,
        Defer,
        Repeat,
    }
}
