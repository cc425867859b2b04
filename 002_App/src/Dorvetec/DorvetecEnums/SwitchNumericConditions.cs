namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Property definitions store these numbers; the paired names are aliases.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SwitchNumericConditions
    {
        Equal = 0,
        EqualTo = Equal,
        NotEqual = 1,
        NotEqualTo = NotEqual,
        LessThan = 2,
        GreaterThan = 3,
        NumericValueIsInList = 4,
        NumericValueIsNotInList = 5,
        AnyNonZero = 6,
        NotZero = AnyNonZero,
        NotEqualToZero = AnyNonZero,
        None = 7,
        NA = None,
        False = 8,
        Priority = 9,
        Maximum = 10,
    }
}
