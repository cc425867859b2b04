namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RemoveTokenWaitAction
    {
        /// <summary>
        /// PassWithFlowTime is 0, the default; the others are 1 and 2.
        /// </summary>
        PassWithFlowTime = 0,
        PassWithoutFlowTime,
        PassWithFlowTimeCancelQueueWait,
    }
}
