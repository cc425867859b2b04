/*
 * Three point collectors drive interactive link editing in a network model view. Each one gets
 * clicks through CollectPoint and cursor moves through AdjustLastPoint, and is reset by
 * CancelCollection or FinishCollection. ConstructionLineTool draws a rubber-band polyline from a
 * reference FacilityNode and adds a vertex at each click in open space. When a valid second node
 * is clicked, it adds a RouteLink through the model definition and raises LineCreated.
 * ParallelLineTool previews several existing links together and reports, through ElementMatched, a
 * node picked as their new start or end. SnapLineTool moves a marker along one TexturedPath and
 * reports the snapped point and its segment index through PointCollected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using App.Geometry;
using Behaviors;
using Decorations;
using Expressions;
using Nodes;
using Schedules;
using Dorvetec.DorvetecEnums;
using DorvetecTypes;
using Textures;
using Visuals;

namespace App.Tools
{
    internal class ConstructionLineTool : IPointCollector, IConstructionLineSupplier, ISpecializedCollector
    {
        #region Fields

        /// <summary>
        /// Renderer for the preview polyline; it is null until the first draw and becomes null
        /// again after it is destroyed.
        /// </summary>
        private IShapeRenderer vConstructionLine;
        /// <summary>
        /// Link type for the new connector; while it is null, CollectPoint prompts for one before
        /// creating the line.
        /// </summary>
        private LinkElement vLinkElement;
        private readonly NetworkModelView vVisualizedModel;
        /// <summary>
        /// First node of the link under construction; null means collection has not started.
        /// </summary>
        private FacilityNode vReferenceObject;
        /// <summary>
        /// Second node of the link, set just before the connector is created.
        /// </summary>
        private FacilityNode vPreviousPoint;
        /// <summary>
        /// Becomes true once a click lands anywhere other than the reference node, which allows the
        /// line to close back onto the reference node.
        /// </summary>
        private bool vHasDifferentPoints;
        /// <summary>
        /// Preview polyline: the reference location, then any added vertices, then a final element
        /// that tracks the cursor.
        /// </summary>
        private readonly List<Vector3> vPoints = new();

        #endregion

        #region Public Methods

        public ConstructionLineTool(NetworkModelView visualizedModel, LinkElement linkElement)
        {
            vVisualizedModel = visualizedModel;
            vLinkElement = linkElement;
        }

        /// <summary>
        /// Starts with a reference node already chosen, so the preview appears at once and the
        /// first click can end the line.
        /// </summary>
        public ConstructionLineTool(NetworkModelView visualizedModel, LinkElement linkElement, FacilityNode connectFromPoint) :
            this(visualizedModel, linkElement)
        {
            SetReferenceObject(connectFromPoint);
        }

        public event EventHandler<LineCreatedEventArgs> LineCreated;

        /// <summary>
        /// Only a FacilityNode owned by the model definition counts as a clicked node; anything
        /// else is treated as open space, with a null node.
        /// </summary>
        public PointCollectionResult CollectPoint(Vector3 j, IDisplayContainer obj, CollectionState collectionState)
        {
            // Remove any current start 
            FacilityNode startPoint = null;

            // If this is a point, then set it to the start
            if (obj is DataSourceInfo objPoint)
            {
                startPoint = objPoint.GetElement() as FacilityNode;
            }

            // If the point can not be used, then set the start point back to null
            if (startPoint != null && !startPoint.IsOwnedBy(vVisualizedModel.Definition()))
            {
                startPoint = null;
            }

            // If there is no previous point selected, then this is the first point
            if (vReferenceObject == null)
            {
                // First click: SetReferenceObject ignores a null node, so clicks in open space do
                // nothing until a node is hit.
                SetReferenceObject(startPoint);
            }
            // Else if there was a previous point, then we are potentially adjusting
            // the line to be from the previous point
            else
            {
                FacilityNode updateReferenceFrom = null;

                // If we have a possible connection along a new start point
                if (IsValidPointToConnectAlong(startPoint))
                {
                    updateReferenceFrom = startPoint;
                }

                // Update the last point to this; this will act with either a floating point not 
                // connected to anything or the new start point, but snap to the x/z plane
                j.y = vReferenceObject.Location.Y;
                // The clicked point becomes the end of the current segment, with its height forced
                // to the reference node's Y so every vertex stays level with the start node.
                vPoints[^1] = j;

                // If the start point differs from the collected start point, then different
                // points have been collected
                if (startPoint != vReferenceObject)
                {
                    // An open-space click has a null node, which also differs from the reference.
                    // So after one added vertex the reference node itself is a valid end: clicking
                    // A, then open space, then A again closes a loop from A to A.
                    vHasDifferentPoints = true;
                }

                // If this is a valid object to update the reference to, then do so
                if (updateReferenceFrom != null)
                {
                    vPreviousPoint = updateReferenceFrom;

                    IDisplayContainer connectionLine = null;

                    // If there is no link element yet, then ask for one before the line is created
                    if (vLinkElement == null)
                    {
                        // The line is built later in OnLinkElementChosen, once a link type is
                        // picked; this click returns Success with no view.
                        collectionState.PromptForChoice(OnLinkElementChosen, OnLinkChoiceCancelled, vVisualizedModel.GetLinkItems());
                    }
                    // Otherwise the line is created right away
                    else
                    {
                        connectionLine = TryCreateConnectionLine(null);
                    }

                    // Returns the new link's view when it was created right away, otherwise plain
                    // Success while the prompt is pending.
                    return connectionLine != null ? PointCollectionResult.FromPoint(connectionLine) : PointCollectionResult.Success;
                }
                else
                {
                    // If this is at an open space, then add a new point along the line
                    if (startPoint == null)
                    {
                        // The clicked point stays as a fixed vertex, and this second copy becomes
                        // the new last element that follows the cursor.
                        vPoints.Add(j);
                        DrawConstructionLine();
                    }
                }
            }

            // Reached on the first click and on clicks on a node that cannot end the line, such as
            // the reference node before any other point was clicked.
            return PointCollectionResult.Failure;
        }

        private void OnLinkElementChosen(object linkElement)
        {
            TryCreateConnectionLine(linkElement);
        }

        /// <summary>
        /// Builds the connector from vReferenceObject to vPreviousPoint. The linkElement argument
        /// is used only when no link type was set, and null is returned when AddConnector gives no
        /// link.
        /// </summary>
        private IDisplayContainer TryCreateConnectionLine(object linkElement)
        {
            if (vLinkElement == null)
            {
                vLinkElement = linkElement as LinkElement;
            }

            // The preview is removed before the model is changed.
            DestroyConstructionLine();

            RouteLink line = vVisualizedModel.Definition().AddConnector(vLinkElement, vReferenceObject, vPreviousPoint,
                ElementScope.Public, null);
            if (line != null)
            {
                if (vPoints.Count >= 2)
                {
                    // Inner vertices leave out the first and last points, which lie on the two
                    // nodes. With [A, v1, v2, B], GetRange(1, 2) gives [v1, v2]; with just [A, B]
                    // the range is empty.
                    line.SetVertices(vPoints.GetRange(1, vPoints.Count - 2).ConvertAll(ConvertVector3ToLocation).ToArray());
                }
                ((ChangeTracker)vVisualizedModel).Select(new IDisplayContainer[] { vVisualizedModel.GetNodeView(line) });
                // Listeners receive the new link after it has been selected in the view.
                OnLineCreated(line);
            }

            // State is reset whether or not the connector was created, so the next click starts a
            // new line.
            CancelCollection();

            if (line == null)
            {
                return null;
            }

            return vVisualizedModel.GetNodeView(line);
        }

        /// <summary>
        /// Cancelling the link-type prompt discards the line and raises LineCreated with null,
        /// signalling the end without a link.
        /// </summary>
        private void OnLinkChoiceCancelled()
        {
            vLinkElement = null;
            CancelCollection();
            OnLineCreated(null);
        }

        /// <summary>
        /// Moves only the cursor-tracking last point; before collection starts the list is empty
        /// and nothing is drawn.
        /// </summary>
        public void AdjustLastPoint(Vector3 j, CollectionState collectionState)
        {
            if (vPoints.Count > 0)
            {
                vPoints[^1] = j;
                DrawConstructionLine();
            }
        }

        public void CancelCollection()
        {
            DestroyConstructionLine();
            vPoints.Clear();
            vReferenceObject = null;
            vPreviousPoint = null;
            vHasDifferentPoints = false;
        }

        /// <summary>
        /// Ending collection never creates a link: it resets state, raises LineCreated with null
        /// and tells the caller to skip the result.
        /// </summary>
        public PointResult FinishCollection(ChangeTracker newNetwork, Vector3 j)
        {
            CancelCollection();
            OnLineCreated(null);
            return PointResult.SkipResult;
        }

        /// <summary>
        /// Construction lines are offered only while a line is being drawn from a reference node.
        /// </summary>
        public bool ShouldUseConstructionLines => vReferenceObject != null;

        public IConstructionLineSource CreateProvider() => new ConstructionLineFinder(((Visuals.ModelContext)vVisualizedModel).Definition());

        public CollectionSpecialization Specialization => CollectionSpecialization.LinkSource;

        /// <summary>
        /// A hovered object is valid only if it is a node that CollectPoint would accept as the
        /// line's end.
        /// </summary>
        public bool IsValidObject(IDisplayContainer obj)
        {
            return IsValidPointToConnectAlong((obj as DataSourceInfo)?.GetElement() as FacilityNode);
        }

        #endregion

        #region Private Methods

        // Starts the construction line from a given point.
        private void SetReferenceObject(FacilityNode connectFromPoint)
        {
            // The location is added twice: the first copy is the fixed start and the second is the
            // end that follows the cursor.
            this.vReferenceObject = connectFromPoint;
            if (vReferenceObject != null)
            {
                vPoints.Add(PointFormatter.ToVector(vReferenceObject.Location));
                vPoints.Add(PointFormatter.ToVector(vReferenceObject.Location));
                DrawConstructionLine();
            }
        }

        // Is the start point valid for breaking 
        private bool IsValidPointToConnectAlong(FacilityNode val)
        {
            // True for any node other than the reference, and for the reference itself only after
            // another point has been clicked, so clicking the start node again right away does not
            // end the line.
            return val != null && (val != vReferenceObject || vHasDifferentPoints);
        }

        // Draws the construction line.
        private void DrawConstructionLine()
        {
            // If there is not construction line yet, create a display list
            if (vConstructionLine == null)
            {
                // Create the connection line
                vConstructionLine = vVisualizedModel.Display.GetMaterialSet();
                // The points are the list of points of the line 
                ((IDrawable)vConstructionLine).SetPoints(vPoints);
                // The color is the link element's, or the default link color
                Color color = vLinkElement != null ? vLinkElement.GetColor() : LinkElement.DefaultColor;
                TexturedPath.ApplyStyle(vConstructionLine, null, VisualKind.Kind0, 0d, 1d, color, 0d, true);
                // Styling is applied only when the renderer is created; later calls only replace
                // the points.
                return;
            }
            // Else if the visualized object is already create, update the list of points
            ((IDrawable)vConstructionLine).SetPoints(vPoints);
        }

        // Delete the visualized construction line
        private void DestroyConstructionLine()
        {
            if (vConstructionLine == null)
            {
                return;
            }
            ((IVisualTransform)vConstructionLine).LinkEndpoint();
            // Clearing the field lets the next DrawConstructionLine create a fresh renderer.
            vConstructionLine = null;
        }

        private void OnLineCreated(RouteLink line)
        {
            // Raised with null when collection ends without a new link.
            LineCreated?.Invoke(this, new LineCreatedEventArgs(line));
        }

        // Utility method for converting to location points
        private static LocationData ConvertVector3ToLocation(Vector3 v) => PointFormatter.ToLocation(v);

        #endregion

        public class LineCreatedEventArgs : EventArgs
        {
            public LineCreatedEventArgs(RouteLink line)
            {
                Line = line;
            }

            public RouteLink Line { get; }
        }
    }


    /// <summary>
    /// Previews several existing links at once and lets the user pick a node to become their new
    /// start or end, depending on vCollectingState; the actual change is left to ElementMatched
    /// handlers.
    /// </summary>
    internal class ParallelLineTool : IPointCollector, ISpecializedCollector, IConstructionLineSupplier
    {
        private readonly RouteLink[] vLinks;
        private readonly NetworkModelView vVisualizedModel;
        private readonly EndpointMode vCollectingState;
        /// <summary>
        /// One polyline per link, in the same order as vLinks.
        /// </summary>
        private readonly List<Vector3>[] vPoints;
        /// <summary>
        /// One renderer per link, created lazily by EnsureDrawingObjects.
        /// </summary>
        private IShapeRenderer[] vDrawingObjects;

        public ParallelLineTool(NetworkModelView visualizedModel, RouteLink[] links,
            EndpointMode collectingState)
        {
            vVisualizedModel = visualizedModel;
            vLinks = links;
            vCollectingState = collectingState;

            // With null links the array is empty.
            vPoints = new List<Vector3>[vLinks?.Length ?? 0];
            for (int i = 0; i < vPoints.Length; ++i)
            {
                vPoints[i] = new List<Vector3>();
            }

            if (vLinks != null)
            {
                for (int i = 0; i < vLinks.Length; ++i)
                {
                    var link = vLinks[i];

                    var points = new List<Vector3>();

                    vPoints[i] = points;


                    // Each list runs from the start node, through the stored vertices in order, to
                    // the end node.
                    points.Add(link.startNode.Location.ToVector3());

                    if (link.vertices != null)
                    {
                        foreach (LocationData point in link.vertices)
                        {
                            points.Add(point.ToVector3());
                        }
                    }

                    points.Add(link.endNode.Location.ToVector3());

                    if (vCollectingState == EndpointMode.AtEnd)
                    {
                        // For AtEnd the order is reversed, so the list runs from the end node to
                        // the start node.
                        points.Reverse();
                    }
                }
            }
        }

        /// <summary>
        /// Receives the links and the picked node, passed as the second argument for AtEnd or as
        /// the third for AtStart, with the other one null.
        /// </summary>
        public event Action<RouteLink[], FacilityNode, FacilityNode> ElementMatched;

        private void EnsureDrawingObjects()
        {
            if (vDrawingObjects == null)
            {
                // The first call creates one renderer per link, styled in the color of that link's
                // definition; later calls only refresh the points.
                vDrawingObjects = new IShapeRenderer[vLinks.Length];
                for (int i = 0; i < vLinks.Length; ++i)
                {
                    IShapeRenderer dl = vVisualizedModel.Display.GetMaterialSet();

                    TexturedPath.ApplyStyle(dl, null, VisualKind.Kind0, 0d, 1d, (vLinks[i].Definition as LinkElement).GetColor(), 0d, true);

                    ((IDrawable)dl).SetPoints(vPoints[i]);

                    vDrawingObjects[i] = dl;
                }
            }
            else
            {
                for (int i = 0; i < vLinks.Length; ++i)
                {
                    ((IDrawable)vDrawingObjects[i]).SetPoints(vPoints[i]);
                }
            }
        }

        private void DestroyDrawingObjects()
        {
            if (vDrawingObjects != null)
            {
                for (int i = 0; i < vLinks.Length; ++i)
                {
                    if (vDrawingObjects[i] != null)
                    {
                        ((IVisualTransform)vDrawingObjects[i]).LinkEndpoint();
                        vDrawingObjects[i] = null;
                    }
                }
                // Each renderer is released through LinkEndpoint and the array is dropped, so the
                // next EnsureDrawingObjects builds them again.
                vDrawingObjects = null;
            }
        }

        #region IPointCollector Members

        public void AdjustLastPoint(Vector3 newPoint, CollectionState collectionState)
        {
            for (int i = 0; i < vLinks.Length; ++i)
            {
                if (vPoints[i].Count > 0)
                {
                    // Every preview has its last element replaced by the cursor, so all links move
                    // together; lists emptied by CancelCollection are skipped.
                    vPoints[i][^1] = newPoint;
                }
            }
            EnsureDrawingObjects();
        }

        public void CancelCollection()
        {
            DestroyDrawingObjects();
            for (int i = 0; i < vLinks.Length; ++i)
            {
                vPoints[i].Clear();
            }
        }

        public PointCollectionResult CollectPoint(Vector3 newPoint, IDisplayContainer obj, CollectionState collectionState)
        {
            // A click succeeds only when TryMakeLinks accepts the object and has raised
            // ElementMatched; the preview is cleared afterwards.
            if (TryMakeLinks(obj, ElementMatched))
            {
                CancelCollection();

                return PointCollectionResult.Success;
            }

            return PointCollectionResult.Failure;
        }

        private bool IsColliding(FacilityNode point)
        {
            foreach (RouteLink link in vLinks)
            {
                if (link.endNode == point)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsFrom(FacilityNode point)
        {
            foreach (RouteLink link in vLinks)
            {
                if (link.startNode == point)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shared by IsValidObject and CollectPoint: with a null snapper it only checks the node,
        /// otherwise it also invokes the callback.
        /// </summary>
        private bool TryMakeLinks(IDisplayContainer obj, Action<RouteLink[], FacilityNode, FacilityNode> snapper)
        {
            FacilityNode connectFromPoint = (obj as DataSourceInfo)?.GetElement() as FacilityNode;
            if (connectFromPoint == null || !connectFromPoint.IsOwnedBy(vVisualizedModel.Definition()))
            {
                return false;
            }
            switch (vCollectingState)
            {
                case EndpointMode.AtEnd:

                    // A node that is already the end of any of the links is rejected.
                    if (!IsColliding(connectFromPoint))
                    {
                        if (snapper != null)
                        {
                            snapper(vLinks, connectFromPoint, null);
                        }

                        return true;
                    }
                    break;

                case EndpointMode.AtStart:

                    // A node that is already the start of any of the links is rejected.
                    if (!IsFrom(connectFromPoint))
                    {
                        if (snapper != null)
                        {
                            snapper(vLinks, null, connectFromPoint);
                        }

                        return true;
                    }
                    break;
            }
            return false;
        }

        public PointResult FinishCollection(ChangeTracker newNetwork, Vector3 newPoint)
        {
            CancelCollection();

            return PointResult.SkipResult;
        }

        public bool ShouldUseConstructionLines => true;

        /// <summary>
        /// The construction-line source comes from the first link's parent, so at least one link is
        /// needed here.
        /// </summary>
        public IConstructionLineSource CreateProvider() => new ConstructionLineFinder(vLinks[0].Parent);

        public CollectionSpecialization Specialization => CollectionSpecialization.LinkSource;

        #endregion

        public bool IsValidObject(IDisplayContainer obj)
        {
            // Hover validation runs the same checks as a click without raising ElementMatched.
            return TryMakeLinks(obj, null);
        }

        /// <summary>
        /// Chooses whether the picked node is reported as the links' end (AtEnd) or start
        /// (AtStart).
        /// </summary>
        public enum EndpointMode
        {
            AtEnd = 0,
            AtStart = 1,
        }
    }

    /// <summary>
    /// Lets the user pick a point on one rendered link path, showing a marker at the snapped
    /// position and reporting that point through PointCollected.
    /// </summary>
    internal class SnapLineTool : IPointCollector, ISnapPointCollector
    {
        private readonly RouteLink vLink;
        private readonly TexturedPath vPath;
        private readonly NodeObject vNode;
        private readonly ChartContext vContext;
        /// <summary>
        /// Marker created on the first cursor move and released on cancel.
        /// </summary>
        private IMarkerVisual vMarker;

        public SnapLineTool(ChartContext context, RouteLink link, TexturedPath path, NodeObject node)
        {
            vContext = context;
            vLink = link;
            vPath = path;
            vNode = node;
        }

        public event Action<RouteLink, NodeObject, Vector3, int> PointCollected;

        public void AdjustLastPoint(Vector3 j, CollectionState collectionState)
        {
            // The search covers only vPath; with no hit, the marker follows the raw cursor point.
            ItemSet.HitInfo hit = ItemSet.FindNearestIn(j, collectionState, new TexturedPath[] { vPath });
            Vector3 point = j;
            if (hit.Path != null)
            {
                point = hit.Point;
            }
            if (vMarker == null)
            {
                vMarker = vContext.Display.GetOutline();
                // The marker takes the node's color.
                vMarker.SetColor(vNode.GetNodeColor());
            }
            ((IVisualTransform)vMarker).MoveTo(point);
        }

        public void CancelCollection()
        {
            if (vMarker != null)
            {
                ((IVisualTransform)vMarker).LinkEndpoint();
                vMarker = null;
            }
        }

        public PointCollectionResult CollectPoint(Vector3 j, IDisplayContainer obj, CollectionState collectionState)
        {
            ItemSet.HitInfo hit = ItemSet.FindNearestIn(j, collectionState, new TexturedPath[] { vPath });
            // Only a hit on vPath itself counts; the event carries the link, the node, the snapped
            // point and the index of the segment that was hit.
            if (hit.Path == vPath)
            {
                PointCollected?.Invoke(vLink, vNode, hit.Point, hit.SegmentIndex);
                CancelCollection();
                // FinalSuccess ends collection after this single point.
                return PointCollectionResult.FinalSuccess;
            }
            return PointCollectionResult.Failure;
        }

        public PointResult FinishCollection(ChangeTracker newNetwork, Vector3 j)
        {
            CancelCollection();
            return PointResult.SkipResult;
        }

        public bool SnapPointCollection => false;
    }
}
