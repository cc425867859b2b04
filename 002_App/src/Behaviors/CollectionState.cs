using System;
using System.Collections.Generic;
using DorvetecTypes;

namespace Behaviors
{
    /// <summary>
    /// What a view tells point collectors while points are picked in it. The view supplies it,
    /// because distances are judged as the view shows them.
    /// </summary>
    internal interface CollectionState
    {
        /// <summary>
        /// Nearest point on the segment from start to end to the given point, with its distance
        /// from that point.
        /// </summary>
        ScaledVector ProjectOntoSegment(Vector3 point, Vector3 start, Vector3 end);
        /// <summary>
        /// Corners (minimum, maximum) of the model area the view shows.
        /// </summary>
        Tuple<Vector3, Vector3> GetVisibleArea();
        /// <summary>
        /// Model length of one screen pixel at the view's current zoom.
        /// </summary>
        double GetPixelSize();
        /// <summary>
        /// Asks the user to pick one of the items; chosen gets the item's Tag.
        /// </summary>
        void PromptForChoice(Action<object> chosen, Action cancelled, List<LabelInfo> items);
    }
}
