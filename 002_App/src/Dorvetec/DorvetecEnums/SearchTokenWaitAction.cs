namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Wait is 0, the default; later members count up from 1 in order.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SearchTokenWaitAction
    {
        Wait = 0,
        TransferTokenToCreatedObject,
        DoNotWaitForResourcesToSearchAgain,
        WaitForResourcesToSearchAgain,
        WaitForResourcesToBeReleasedAndSearchAgain,
    }
}
