namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum InterruptedProcessAction
    {
        /// <summary>
        /// Cancel is 0, the default; the other choice is 1.
        /// </summary>
        Cancel = 0,
        WaitingInStateAfterCurrentDelay,
    }
}
