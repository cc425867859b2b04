namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Property flags are positional, one per member, so the order must not change.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TransferTokenWaitAction
    {
        None = 0,
        ClearTokenFromCurrent = 1,
        LeaveTokenAtCurrentNode = 2,
        WaitUntilTransferring,
        WaitUntilTransferred,
        WaitInputQueue,
        WaitOutputQueue,
        SelectThenWaitOutputQueue,
        KeepSeekingMore,
    }
}
