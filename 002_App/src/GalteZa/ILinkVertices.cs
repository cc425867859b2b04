using System.Collections.Generic;

namespace GalteZa
{
    public interface ILinkVertices : IMutableDorvetecCollection<FacilityLocation>
    {
        /// <summary>
        /// Adds index-based insert and replace on top of the mutable collection.
        /// </summary>
        void InsertAt(int index, FacilityLocation location);
        void InsertRange(int index, IEnumerable<FacilityLocation> locations);
        void SetAt(int index, FacilityLocation location);
    }
}
