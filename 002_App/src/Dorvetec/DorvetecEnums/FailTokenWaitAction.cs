namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum FailTokenWaitAction
    {
        /// <summary>
        /// WaitUntilCompleted is 0, the default; RouteExit is 1.
        /// </summary>
        WaitUntilCompleted = 0,
        RouteExit,
    }
}
