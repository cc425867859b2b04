/*
 * Gathers points for a polyline tool. The first collected point creates a preview renderer through
 * the subclass, and each collected or adjusted point redraws the preview with the candidate point
 * appended. Finishing with two or more points makes the subclass build the object; finishing and
 * cancelling both drop the preview and start a new point list.
 */
using System.Collections.Generic;
using App.Geometry;
using Behaviors;
using Expressions;
using DorvetecTypes;

namespace App.Tools {
    /// <summary>
    /// Shared implementation for multi-point line collection tools.
    /// </summary>
    internal abstract class LineCollector<T> : IPointCollector where T : ChangeTracker {

        protected List<Vector3> collectedPoints = new List<Vector3>();

        protected Visuals.IShapeRenderer lineObject;

        protected T owner;

        public LineCollector(T owner) {
            this.owner = owner;
        }

        public abstract Visuals.IShapeRenderer CreateLineObject(IDisplayNode node);

        public abstract Visuals.PolylineObject CreateObject(T owner);

        private void UpdatePreview(Vector3 point) {
            if (lineObject != null) {
                // Copied so the candidate point is drawn without being stored in collectedPoints.
                List<Vector3> previewPoints = new List<Vector3>(collectedPoints);
                previewPoints.Add(point);
                ((IDrawable)lineObject).SetPoints(previewPoints);
                lineObject.DrawPolyline(Visuals.PolylineObject.DefaultLineWidth, Visuals.PolylineObject.DefaultLineStyle, Visuals.PolylineObject.DefaultLineColor, null, 1.0, VisualKind.Kind0, Visuals.PolylineObject.DefaultHeight, 0.0, true);
            }
        }

        public PointCollectionResult CollectPoint(Vector3 point, IDisplayContainer container, CollectionState state) {
            // Only the first point of a run creates the renderer; CancelCollection resets the
            // list, so the next run creates a fresh one.
            if (collectedPoints.Count == 0) {
                lineObject = CreateLineObject(owner.Display);
            }

            collectedPoints.Add(point);
            UpdatePreview(point);
            return PointCollectionResult.Failure;
        }

        public void AdjustLastPoint(Vector3 point, CollectionState state) {
            UpdatePreview(point);
        }

        public PointResult FinishCollection(ChangeTracker tracker, Vector3 point) {
            if (collectedPoints.Count >= 2) {
                // CreateObject reads collectedPoints, so it must run before CancelCollection
                // replaces the list; one point or none yields SkipResult.
                Visuals.PolylineObject polyline = CreateObject((T)tracker);
                CancelCollection();
                return PointResult.FromPoint((IDisplayContainer)polyline);
            }
            else {
                CancelCollection();
                return PointResult.SkipResult;
            }
        }

        public void CancelCollection() {
            if (lineObject != null) {
                ((IVisualTransform)lineObject).LinkEndpoint();
                lineObject = null;
            }

            // A new list is assigned rather than clearing the old one, so an object that kept the
            // old list (PolylineObject stores its list as given) keeps its points.
            collectedPoints = new List<Vector3>();
        }
    }
}
