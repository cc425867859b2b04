namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum FindSearchType
    {
        /// <summary>
        /// First is 0, the default; MinimumValue is 1 and MaximumValue is 2.
        /// </summary>
        First = 0,
        MinimumValue,
        MaximumValue,
    }
}
