namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NetworkShortestPathsGraphType
    {
        /// <summary>
        /// Static is 0, the default; Flow is last at 5.
        /// </summary>
        Static = 0,
        Dynamic,
        DynamicWithTrafficDirection,
        Undirected,
        Directed,
        Flow,
    }
}
