namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NumericFormat
    {
        /// <summary>
        /// Real is 0, the default; Integer is 1.
        /// </summary>
        Real = 0,
        Integer,
    }
}
