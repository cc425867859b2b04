/*
 * Inserts a point into the nearest existing path. While the pointer moves, AdjustLastPoint snaps a
 * marker to the nearest hit and shows a direction marker at path ends. A click in CollectPoint
 * inserts the snapped point, raises the point-added handlers and ends collection. CancelCollection
 * releases both markers, and FinishCollection only cancels.
 */
using Behaviors;

namespace Experimentation
{
	internal class PointCollectionTool : IPointCollector, ISnapPointCollector
	{
		private App.Geometry.IVisualTransform marker;

		private App.Geometry.IVisualMover directionMarker;

		private App.Tools.ChartContext context;

		private PointAddedHandler pointAdded;

		private global::DorvetecTypes.Vector3 lastDirection;

		public PointCollectionTool(App.Tools.ChartContext chartContext)
		{
			context = chartContext;
		}

		/// <summary>
		/// Adds a subscriber without a lock. The combined delegate is stored only if pointAdded
		/// still holds the value it was built from. Otherwise the loop retries with the newer
		/// value.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void AddPointAddedHandler(PointAddedHandler handler)
		{
			PointAddedHandler current = pointAdded;
			PointAddedHandler previous;
			do
			{
				previous = current;
				PointAddedHandler value = (PointAddedHandler)System.Delegate.Combine(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref pointAdded, value, previous);
			}
			while ((object)current != previous);
		}

		/// <summary>
		/// Uses the same compare-and-retry loop with Delegate.Remove. Removing a handler that is
		/// not subscribed leaves the list unchanged.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void RemovePointAddedHandler(PointAddedHandler handler)
		{
			PointAddedHandler current = pointAdded;
			PointAddedHandler previous;
			do
			{
				previous = current;
				PointAddedHandler value = (PointAddedHandler)System.Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref pointAdded, value, previous);
			}
			while ((object)current != previous);
		}

		private void OnPointAdded(IPath path, int segmentIndex, global::DorvetecTypes.Vector3 point, int pointIndex)
		{
			if (pointAdded != null)
			{
				pointAdded(path, segmentIndex, point, pointIndex);
			}
		}

		public PointCollectionResult CollectPoint(global::DorvetecTypes.Vector3 point, App.Tools.IDisplayContainer container, CollectionState state)
		{
			// FindNearest decides whether the click landed on a path. With no path, nothing is
			// inserted or cancelled.
			Decorations.ItemSet.HitInfo hit = context.Selection().FindNearest(point, state);
			if (hit.Path != null)
			{
				// The snapped hit point is inserted, not the raw click position, and the index it
				// gets in the path is passed on to the handlers.
				int pointIndex = hit.Path.InsertPoint(hit.SegmentIndex, hit.Point);
				this.OnPointAdded(hit.Path, hit.SegmentIndex, hit.Point, pointIndex);
				// The markers are released before FinalSuccess is reported, because one click
				// completes the tool.
				CancelCollection();
				return PointCollectionResult.FinalSuccess;
			}
			return PointCollectionResult.Failure;
		}

		public bool SnapPointCollection => false;

		public void AdjustLastPoint(global::DorvetecTypes.Vector3 point, CollectionState state)
		{
			Decorations.ItemSet.HitInfo hit = context.Selection().FindNearest(point, state);
			// The marker follows the snapped point when a path is near, and the raw pointer
			// position otherwise.
			global::DorvetecTypes.Vector3 vector = point;
			if (hit.Path != null)
			{
				vector = hit.Point;
			}
			// The first call creates the marker from the display, and later calls only move it.
			if (marker == null)
			{
				marker = context.Display.GetNearestDisplay(vector);
			}
			else
			{
				marker.MoveTo(vector);
			}
			// The direction marker is dropped when nothing is hit or the hit direction has changed
			// since the last call. A new one is then created for the new direction below.
			if (hit.Kind == Decorations.ItemSet.HitKind.None || lastDirection != hit.Direction)
			{
				if (directionMarker != null)
				{
					directionMarker.Reset();
					directionMarker = null;
				}
			}
			// Only hits at a path's start or end show a direction marker, which is created from
			// the hit direction and moved by the hit point.
			if (hit.Kind == Decorations.ItemSet.HitKind.AtStart || hit.Kind == Decorations.ItemSet.HitKind.AtEnd)
			{
				if (directionMarker == null)
				{
					directionMarker = context.Display.GetPointAt(hit.Direction);
				}
				directionMarker.MoveBy(hit.Point);
			}
			lastDirection = hit.Direction;
		}

		/// <summary>
		/// Ends collection without adding anything, since points are added only in CollectPoint.
		/// </summary>
		public PointResult FinishCollection(App.Geometry.ChangeTracker tracker, global::DorvetecTypes.Vector3 point)
		{
			CancelCollection();
			return PointResult.SkipResult;
		}

		public void CancelCollection()
		{
			if (marker != null)
			{
				marker.LinkEndpoint();
				marker = null;
			}
			if (directionMarker != null)
			{
				directionMarker.Reset();
				directionMarker = null;
			}
		}

		public delegate void PointAddedHandler(IPath path, int segmentIndex, global::DorvetecTypes.Vector3 point, int pointIndex);
	}
}
