namespace Dorvetec
{
    /// <summary>
    /// Infinite is 0, the default; Terminating is 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum RunEndType
    {
        Infinite = 0,
        Time,
        Length,
        Manual,
        Terminating,
    }
}
