using System.Collections.Generic;

namespace GalteZa
{
    public interface IFixedRuntimeData : IIntelligentObjectRuntimeData
    {
        /// <summary>
        /// Exposed as IEnumerable, so callers get no count or index access.
        /// </summary>
        IEnumerable<INodeRuntimeData> AssociatedNodes { get; }
    }
}
