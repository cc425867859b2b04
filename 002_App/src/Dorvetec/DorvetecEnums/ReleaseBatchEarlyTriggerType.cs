namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ReleaseBatchEarlyTriggerType
    {
        /// <summary>
        /// Time is 0, the default; Event is 1.
        /// </summary>
        Time = 0,
        Event,
    }
}
