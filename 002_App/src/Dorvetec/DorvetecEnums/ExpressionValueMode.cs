namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum ExpressionValueMode
    {
        /// <summary>
        /// Numeric is 0, the default; StaticValue is last at 3.
        /// </summary>
        Numeric = 0,
        Text,
        ExpressionText,
        StaticValue,
    }
}
