namespace GalteZa
{
    public interface IShortestPathInformation
    {
        /// <summary>
        /// Each step pairs a link with the node it ends at.
        /// </summary>
        ILinkRuntimeData Link { get; }
        INodeRuntimeData EndingNode { get; }
    }
}
