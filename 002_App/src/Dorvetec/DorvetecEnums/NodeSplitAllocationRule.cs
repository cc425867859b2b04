namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum NodeSplitAllocationRule
    {
        EqualSplit = 0,
        SplitEvenly = EqualSplit,
        ProportionalBasedOnLinkWeights = 1,
        PriorityBasedOnLinkWeights = 2,
        PreferredOrderBasedOnLinkWeights = 3,
        LimitPerDownstreamLink = 4,
        FirstAvailable = 5,
    }
}
