namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum RegulatorMergeAllocationRule
    {
        /// <summary>
        /// EqualShare is 0, the default; BestMatching is last at 3.
        /// </summary>
        EqualShare = 0,
        FIFOFairShare,
        LimitPerUpstreamLink,
        BestMatching,
    }
}
