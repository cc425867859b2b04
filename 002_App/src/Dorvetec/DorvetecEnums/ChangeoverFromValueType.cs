namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ChangeoverFromValueType
    {
        /// <summary>
        /// Any is 0, the default; ValueRange and Range are distinct values 2 and 3.
        /// </summary>
        Any = 0,
        SpecificValue,
        ValueRange,
        Range,
        StateValue,
    }
}
