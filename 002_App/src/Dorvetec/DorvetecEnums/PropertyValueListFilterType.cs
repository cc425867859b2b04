namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum PropertyValueListFilterType
    {
        /// <summary>
        /// None is 0 and the default; the member named Default is 1, not 0.
        /// </summary>
        None = 0,
        Default,
        PassAway,
    }
}
