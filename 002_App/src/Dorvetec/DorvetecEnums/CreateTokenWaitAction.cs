namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// How a Create step runs the token for each created object: hands the token to the object,
    /// runs the object's token while the creating token waits, or registers the creating token as
    /// a waiter that the object notifies.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum CreateTokenWaitAction
    {
        TransferTokenToCreatedObject = 0,
        TokenWaitsForCreatedObject,
        TokenWaitsForNotifiedObject,
    }
}
