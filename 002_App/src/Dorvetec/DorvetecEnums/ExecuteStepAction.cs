namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ExecuteStepAction
    {
        /// <summary>
        /// WaitUntilCompleted is 0, the default; ContinueExecution is 1.
        /// </summary>
        WaitUntilCompleted = 0,
        ContinueExecution,
    }
}
