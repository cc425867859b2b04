namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NodeOutputFlowStrategy
    {
        /// <summary>
        /// SingleOutboundFlow is 0, the default; MultipleOutboundFlows is 1.
        /// </summary>
        SingleOutboundFlow = 0,
        MultipleOutboundFlows,
    }
}
