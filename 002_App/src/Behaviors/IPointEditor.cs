using Visuals;

namespace Behaviors
{
    /// <summary>
    /// A line whose points can be removed through their edit handles.
    /// </summary>
    internal interface IPointEditor
    {
        bool CanRemovePoint(int removalIndex);
        /// <summary>
        /// Removes the point and returns the index and location of the point that becomes
        /// active; IndexedPoint.Missing when nothing was removed.
        /// </summary>
        IndexedPoint RemovePoint(int removalIndex);
        /// <summary>
        /// Index of the point the handle edits; -1 when it edits no point.
        /// </summary>
        int GetRemovalIndexForHandle(IRenderableItem handle);
    }
}
