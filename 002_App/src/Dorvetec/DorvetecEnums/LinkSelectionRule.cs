namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// How an outbound link is chosen among the candidates a node's link preference leaves: the
    /// shortest path (0, falling back to link weights when no link rule is given), by link weight
    /// (1), or only the specific link named (the Transfer step's default).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum LinkSelectionRule
    {
        ShortestPath = 0,
        ByLinkWeight = 1,
        SpecificOnly,
    }
}
