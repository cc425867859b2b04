using System.Collections.Generic;
using DorvetecTypes;

namespace Behaviors
{
    /// <summary>
    /// A line made of straight segments that points can be inserted into.
    /// </summary>
    internal interface IPath
    {
        IEnumerable<Segment> Segments { get; }
        /// <summary>
        /// True when the last point joins back to the first.
        /// </summary>
        bool Closed { get; }
        /// <summary>
        /// Inserts the point into the segment at segmentIndex and returns the new point's index.
        /// </summary>
        int InsertPoint(int segmentIndex, Vector3 point);
    }
}
