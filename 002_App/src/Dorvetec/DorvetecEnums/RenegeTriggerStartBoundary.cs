namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RenegeTriggerStartBoundary
    {
        /// <summary>
        /// BeginningOfWaiting is 0, the default; WhenEnteringContents is 2.
        /// </summary>
        BeginningOfWaiting = 0,
        BeginningOfWaitingForResource,
        WhenEnteringContents,
    }
}
