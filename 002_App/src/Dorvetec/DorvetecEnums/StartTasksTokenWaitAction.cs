namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// None is 0, the default; Continue is 1 and Block is 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StartTasksTokenWaitAction
    {
        None = 0,
        Continue,
        Block,
    }
}
