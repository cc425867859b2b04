using DorvetecTypes;

namespace Behaviors
{
    /// <summary>
    /// Finds the construction lines (guides through existing points) near a point being placed.
    /// </summary>
    internal interface IConstructionLineSource
    {
        /// <summary>
        /// Start and end are the nearest guide points along x and along z; either may be unset.
        /// </summary>
        VectorRange GetConstructionLinesFor(Vector3 point, CollectionState state);
    }
}
