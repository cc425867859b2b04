namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// None, at 0, is the default; AllPredecessorsCancelled is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TaskAutoCancelTrigger
    {
        None = 0,
        AllPredecessorsCancelled,
    }
}
