namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NetworkLinksType
    {
        /// <summary>
        /// AllLinks is the only member and the 0 default.
        /// </summary>
        AllLinks = 0,
    }
}
