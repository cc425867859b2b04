namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ChangeoverToValueType
    {
        /// <summary>
        /// SameAsFrom is 0, the default; later members count up to StateValue at 5.
        /// </summary>
        SameAsFrom = 0,
        DifferentFromFrom,
        SpecificValue,
        ValueRange,
        Range,
        StateValue,
    }
}
