namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// All is 0, the default; Specific is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum UnSubscribeEventType
    {
        All = 0,
        Specific,
    }
}
