namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum CounterType
    {
        /// <summary>
        /// Values are fixed explicitly: CurrentCount is 0 and NodeCount is 1.
        /// </summary>
        CurrentCount = 0,
        NodeCount = 1,
    }
}
