using App.Geometry;
using App.Tools;
using DorvetecTypes;

namespace Behaviors
{
    /// <summary>
    /// A drawing tool that builds something from points picked one at a time in a view.
    /// </summary>
    internal interface IPointCollector
    {
        /// <summary>
        /// Takes the picked point and the item under it, if any.
        /// </summary>
        PointCollectionResult CollectPoint(Vector3 point, IDisplayContainer container, CollectionState state);
        /// <summary>
        /// Moves the point that follows the cursor.
        /// </summary>
        void AdjustLastPoint(Vector3 point, CollectionState state);
        PointResult FinishCollection(ChangeTracker tracker, Vector3 point);
        void CancelCollection();
    }
}
