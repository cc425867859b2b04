namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RepairTokenWaitAction
    {
        /// <summary>
        /// WaitUntilCompleted is 0, the default; Block is 1.
        /// </summary>
        WaitUntilCompleted = 0,
        Block,
    }
}
