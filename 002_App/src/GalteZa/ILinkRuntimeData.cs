using System.Collections.Generic;

namespace GalteZa
{
    public interface ILinkRuntimeData : IIntelligentObjectRuntimeData
    {
        double Width { get; }
        /// <summary>
        /// Interior points only; the two ends come from Begin and End.
        /// </summary>
        IEnumerable<FacilityLocation> InteriorVertices { get; }
        INodeRuntimeData Begin { get; }
        INodeRuntimeData End { get; }
    }
}
