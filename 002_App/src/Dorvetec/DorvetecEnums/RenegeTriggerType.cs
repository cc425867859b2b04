namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RenegeTriggerType
    {
        /// <summary>
        /// NA is 0, the default; the two duration triggers are 1 and 2.
        /// </summary>
        NA = 0,
        WaitDuration,
        OnWaitDuration,
    }
}
