using System.Collections.Generic;

namespace GalteZa
{
    public interface INodeRuntimeData : IIntelligentObjectRuntimeData
    {
        /// <summary>
        /// Each item pairs a link with its ending node; the path depends on the network passed.
        /// </summary>
        IEnumerable<IShortestPathInformation> GetShortestPathTo(INodeRuntimeData otherNode, INetworkRuntimeData network);
    }
}
