namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum BooleanType
    {
        /// <summary>
        /// False is 0, the default, and True is 1.
        /// </summary>
        False = 0,
        True = 1,
    }
}
