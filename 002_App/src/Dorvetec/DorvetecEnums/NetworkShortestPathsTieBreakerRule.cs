namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NetworkShortestPathsTieBreakerRule
    {
        /// <summary>
        /// Random is the only member and the 0 default.
        /// </summary>
        Random = 0,
    }
}
