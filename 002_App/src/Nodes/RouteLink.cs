/*
 * Models one link of a facility network as a polyline from startNode through optional interior
 * vertices to endNode, and keeps that polyline's geometry, node link lists, property grid rows and
 * XML form in step. Vertex edits from SetVertex, SetVertices, the grid rows and the nested
 * collection wrapper all reach UpdateGeometry through RefreshLinks. UpdateGeometry rebuilds the
 * segment count, unit directions and cumulative lengths, and while a run has simulation data it
 * pushes drawn or logically scaled lengths into the link's LinkElement2 run space. The run space's
 * SegmentLengths then drive GetPosition, GetDirection, GetVerticesInRange and
 * UpdateVehicleSpacing, which map run distances back onto drawn segments by fraction.
 * ConnectNodes, ReconnectNodes, RebindNodes and DisconnectFromNodes keep this link in
 * startNode.OutboundLinkList and endNode.InboundLinkList, and the property fields stay null until
 * BindPropertyInstanceReferences has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using App.Collections;
using App.Experiments;
using App.Inventory;
using Constraints;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Storage;
using Textures;
using Xml;
using Definitions;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Nodes
{
    /// <summary>
    /// Link object with its own geometry, run-space behaviour and grid rows; IReselectNotifier is
    /// served by the Reselect event, which is raised when the vertex count changes in SetVertices.
    /// </summary>
    internal class RouteLink : FixedObjectInstance, ILinkObject, IReselectNotifier
    {
        /// <summary>
        /// Property instances bound in this exact order by BindPropertyInstanceReferences; they
        /// stay null until that call has run.
        /// </summary>
        private EnumGridProperty linkTypeProperty;
        private NumericExpression initialTravelerCapacityProperty;
        private EnumGridProperty trafficDirectionRuleProperty;
        private EnumGridProperty initialDesiredDirectionProperty;
        private EnumGridProperty entryRankingRuleProperty;
        private NumericExpression entryRankingExpressionProperty;
        private NumericExpression initialDesiredSpeedProperty;
        private EnumGridProperty entityAlignmentProperty;
        private EnumGridProperty cellSpacingTypeProperty;
        private UnitizedNumericProperty numberOfCellsProperty;
        private UnitizedNumericProperty cellSizeProperty;
        private EnumGridProperty autoAlignCellsProperty;
        private NumericExpression selectionWeightProperty;
        private BoolExpression drawnToScaleProperty;
        private UnitizedNumericProperty logicalLengthProperty;
        private EnumGridProperty crossSectionShapeProperty;
        private NumericExpression crossSectionTrapezoidRatioProperty;
        /// <summary>
        /// Cached copy of the link type, refreshed in PropertyUpdated only when the link type
        /// property is edited outside of loading and holds a literal value rather than a reference.
        /// </summary>
        private LinkType linkType;
        /// <summary>
        /// Set together with endNode by ConnectNodes, ReconnectNodes or RebindNodes; while
        /// connected, this link sits in startNode.OutboundLinkList and endNode.InboundLinkList.
        /// </summary>
        public FacilityNode startNode;
        public FacilityNode endNode;
        /// <summary>
        /// Interior points only, in order from start to end; the node locations are not stored
        /// here. SetVertices stores null instead of an empty array, so null means a straight link.
        /// </summary>
        public LocationData[] vertices;
        /// <summary>
        /// One direction per segment, built by UpdateGeometry; a zero-length segment leaves its
        /// slot at the default value instead of dividing by zero.
        /// </summary>
        public Direction3D[] unitDirections;
        /// <summary>
        /// After UpdateGeometry this is the interior vertex count plus one, e.g. 1 for a straight
        /// link and 3 for a link with two interior vertices.
        /// </summary>
        public int segmentCount;
        /// <summary>
        /// Drawn length of the polyline, summed over segments and rounded to two decimals;
        /// UpdateGeometry also copies it into the depth of the base size.
        /// </summary>
        private double totalLength;
        /// <summary>
        /// Entry i is the drawn distance from the start node to the end of segment i, so the last
        /// entry equals totalLength; e.g. segments of 5 and 12 give [5, 17].
        /// </summary>
        private double[] cumulativeLengths;
        /// <summary>
        /// Upper bound on the vertices given their own rows in the property grid; any further
        /// vertices are summarised in one row.
        /// </summary>
        private const int MaxListedVertices = 50;
        /// <summary>
        /// Both wrappers are created on first use by InteriorVertices and Networks and then reused.
        /// </summary>
        private LinkVertexCollection vertexCollection;
        private NetworkCollection networkCollection;

        #region Properties
        /// <summary>
        /// Each property field has a plain public getter and a private setter; the setters are
        /// called only from BindPropertyInstanceReferences.
        /// </summary>
        public EnumGridProperty GetLinkTypeProperty()
        {
            return linkTypeProperty;
        }
        void SetLinkTypeProperty(EnumGridProperty value)
        {
            linkTypeProperty = value;
        }
        public NumericExpression GetInitialTravelerCapacityProperty()
        {
            return initialTravelerCapacityProperty;
        }
        void SetInitialTravelerCapacityProperty(NumericExpression value)
        {
            initialTravelerCapacityProperty = value;
        }
        public EnumGridProperty GetTrafficDirectionRuleProperty()
        {
            return trafficDirectionRuleProperty;
        }
        void SetTrafficDirectionRuleProperty(EnumGridProperty value)
        {
            trafficDirectionRuleProperty = value;
        }
        public EnumGridProperty GetInitialDesiredDirectionProperty()
        {
            return initialDesiredDirectionProperty;
        }
        void SetInitialDesiredDirectionProperty(EnumGridProperty value)
        {
            initialDesiredDirectionProperty = value;
        }
        public EnumGridProperty GetEntryRankingRuleProperty()
        {
            return entryRankingRuleProperty;
        }
        void SetEntryRankingRuleProperty(EnumGridProperty value)
        {
            entryRankingRuleProperty = value;
        }
        public NumericExpression GetEntryRankingExpressionProperty()
        {
            return entryRankingExpressionProperty;
        }
        void SetEntryRankingExpressionProperty(NumericExpression value)
        {
            entryRankingExpressionProperty = value;
        }
        public NumericExpression GetInitialDesiredSpeedProperty()
        {
            return initialDesiredSpeedProperty;
        }
        void SetInitialDesiredSpeedProperty(NumericExpression value)
        {
            initialDesiredSpeedProperty = value;
        }
        public EnumGridProperty GetEntityAlignmentProperty()
        {
            return entityAlignmentProperty;
        }
        void SetEntityAlignmentProperty(EnumGridProperty value)
        {
            entityAlignmentProperty = value;
        }
        public EnumGridProperty GetCellSpacingTypeProperty()
        {
            return cellSpacingTypeProperty;
        }
        void SetCellSpacingTypeProperty(EnumGridProperty value)
        {
            cellSpacingTypeProperty = value;
        }
        public UnitizedNumericProperty GetNumberOfCellsProperty()
        {
            return numberOfCellsProperty;
        }
        void SetNumberOfCellsProperty(UnitizedNumericProperty value)
        {
            numberOfCellsProperty = value;
        }
        public UnitizedNumericProperty GetCellSizeProperty()
        {
            return cellSizeProperty;
        }
        void SetCellSizeProperty(UnitizedNumericProperty value)
        {
            cellSizeProperty = value;
        }
        public EnumGridProperty GetAutoAlignCellsProperty()
        {
            return autoAlignCellsProperty;
        }
        void SetAutoAlignCellsProperty(EnumGridProperty value)
        {
            autoAlignCellsProperty = value;
        }
        public NumericExpression GetSelectionWeightProperty()
        {
            return selectionWeightProperty;
        }
        void SetSelectionWeightProperty(NumericExpression value)
        {
            selectionWeightProperty = value;
        }
        public BoolExpression GetDrawnToScaleProperty()
        {
            return drawnToScaleProperty;
        }
        void SetDrawnToScaleProperty(BoolExpression value)
        {
            drawnToScaleProperty = value;
        }
        public UnitizedNumericProperty GetLogicalLengthProperty()
        {
            return logicalLengthProperty;
        }
        void SetLogicalLengthProperty(UnitizedNumericProperty value)
        {
            logicalLengthProperty = value;
        }
        public EnumGridProperty GetCrossSectionShapeProperty()
        {
            return crossSectionShapeProperty;
        }
        void SetCrossSectionShapeProperty(EnumGridProperty value)
        {
            crossSectionShapeProperty = value;
        }
        public NumericExpression GetCrossSectionTrapezoidRatioProperty()
        {
            return crossSectionTrapezoidRatioProperty;
        }
        void SetCrossSectionTrapezoidRatioProperty(NumericExpression value)
        {
            crossSectionTrapezoidRatioProperty = value;
        }
        #endregion

        #region Construction
        /// <summary>
        /// Width and height are set one after the other: the first call puts in the default height
        /// while keeping the current width, and the second reads Size.Height back, so it keeps that
        /// new height while putting in the default width.
        /// </summary>
        public RouteLink(LinkElement definition, string name, ElementScope scope) : base(definition, name, scope)
        {
            SetSize(new ResizeInfo(Size.Width, definition.GetDefaultHeight(), Size.Depth), false);
            SetSize(new ResizeInfo(definition.GetDefaultWidth(), Size.Height, Size.Depth), false);
        }


        /// <summary>
        /// Reads seventeen entries of propertyGroup starting at the index the base class returns,
        /// casts each to its expected type and returns the next free index. The order here has to
        /// match the layout of propertyGroup; a mismatch fails with an InvalidCastException or
        /// binds the wrong field.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index)
        {
            index = base.BindPropertyInstanceReferences(index);
            SetLinkTypeProperty((EnumGridProperty) propertyGroup[index++]);
            SetInitialTravelerCapacityProperty((NumericExpression) propertyGroup[index++]);
            SetTrafficDirectionRuleProperty((EnumGridProperty) propertyGroup[index++]);
            SetInitialDesiredDirectionProperty((EnumGridProperty) propertyGroup[index++]);
            SetEntryRankingRuleProperty((EnumGridProperty) propertyGroup[index++]);
            SetEntryRankingExpressionProperty((NumericExpression) propertyGroup[index++]);
            SetInitialDesiredSpeedProperty((NumericExpression) propertyGroup[index++]);
            SetEntityAlignmentProperty((EnumGridProperty) propertyGroup[index++]);
            SetCellSpacingTypeProperty((EnumGridProperty) propertyGroup[index++]);
            SetNumberOfCellsProperty((UnitizedNumericProperty) propertyGroup[index++]);
            SetCellSizeProperty((UnitizedNumericProperty) propertyGroup[index++]);
            SetAutoAlignCellsProperty((EnumGridProperty) propertyGroup[index++]);
            SetSelectionWeightProperty((NumericExpression) propertyGroup[index++]);
            SetDrawnToScaleProperty((BoolExpression) propertyGroup[index++]);
            SetLogicalLengthProperty((UnitizedNumericProperty) propertyGroup[index++]);
            SetCrossSectionShapeProperty((EnumGridProperty) propertyGroup[index++]);
            SetCrossSectionTrapezoidRatioProperty((NumericExpression) propertyGroup[index++]);

            return index;
        }
        #endregion

        /// <summary>
        /// Returns the cached value rather than reading the property, so it reflects the last
        /// literal edit seen by PropertyUpdated.
        /// </summary>
        public LinkType GetLinkType()
        {
            return linkType;
        }
        void SetLinkType(LinkType value)
        {
            linkType = value;
        }

        #region FixedObjectInstance overrides
        protected override bool ShowPositionAndOrientationProperties => false;

        protected override bool ShowSizeListIndex => false;
        #endregion

        #region ElementRunSpace Members
        /// <summary>
        /// Each run gets a LinkElement2 bound to this link; FindRunSpace later returns it in
        /// RemoveExistingRunSpace, GetNetworks, RefreshLinks and the traveler methods.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace runSpace, ModelRun run)
        {
            return new LinkElement2(runSpace, run, this);
        }

        /// <summary>
        /// Tears down the link's run state in three steps: pending movement is cleared, every
        /// traveler still queued on the flow queue is destroyed, and then the base class removes
        /// the run space.
        /// </summary>
        public override void RemoveExistingRunSpace(ObjectRunSpace runSpace)
        {
            LinkElement2 link = FindRunSpace(runSpace) as LinkElement2;
            link.ClearMovementSchedule();

            QueueEntry<TravelerEdgeNode> entry = link.GetFlowQueue().Head();
            // The loop ends only when Head() yields null, so each call must take the next entry off
            // the queue.
            while (entry != null)
            {
                TravelingEntity entity = entry.GetItem().Entity;
                entity.GetDisplayPath().DestroyObject(entity, (TokenRunSpace2) null, true);
                entry = link.GetFlowQueue().Head();
            }
            base.RemoveExistingRunSpace(runSpace);
        }
        #endregion

        #region Property Members
        /// <summary>
        /// Only edits made with a parent and outside of loading trigger side effects. A literal
        /// link type is cached and announced through RaiseLinkChanged, and a literal logical length
        /// tells the owner property, if any, that this object was resized. Properties holding a
        /// reference are skipped here, and the base implementation runs in every case and supplies
        /// the result.
        /// </summary>
        public override object PropertyUpdated(PropertyInstance property, bool loading, object value)
        {
            if (Parent != null)
            {
                if (!loading)
                {
                    if (property == GetLinkTypeProperty() && !GetLinkTypeProperty().IsAReference())
                    {
                        SetLinkType((LinkType) GetLinkTypeProperty().GetEnumValue(null, null));
                        Parent.RaiseLinkChanged(this);
                    }
                    else if (property == GetLogicalLengthProperty() && !GetLogicalLengthProperty().IsAReference())
                    {
                        GetOwnerProperty()?.OnReferencedObjectResized(this);
                    }
                }
            }
            return base.PropertyUpdated(property, loading, value);
        }
        #endregion

        #region Networks
        /// <summary>
        /// With useRunSpace and a current run that has simulation data, the networks come from the
        /// link's run space; otherwise they are found by scanning Parent.Connectors for networks
        /// that report a link to this object. NetworkCollection passes false for Count, Contains,
        /// Remove, Clear and enumeration, and true only for CopyTo.
        /// </summary>
        public List<NetworkElement> GetNetworks(bool useRunSpace = true)
        {
            LinkElement2 link = null;

            if (useRunSpace)
            {
                if (Parent?.Coordinator?.currentRun != null && Parent.HasSimulationData())
                {
                    link = FindRunSpace(Parent.Coordinator.currentRun.SiteObjectsRunSpace()) as LinkElement2;
                }
            }

            if (link != null)
            {
                // A run-space element whose instance is not a NetworkElement turns into a null
                // entry because of the as cast.
                return link.GetNetworkRunSpaces().Select(_ => _.MyElementInstance as NetworkElement).ToList();
            }

            // If we don't find the network, just return the elements that reference this link
            List<NetworkElement> networks = new List<NetworkElement>();
            // Without a parent there are no connectors to scan, so the result is an empty list
            // rather than null.
            if (Parent == null)
            {
                return networks;
            }
            foreach (NetworkElement network in Parent.Connectors)
            {
                if (network.IsLinkedTo(this))
                {
                    networks.Add(network);
                }
            }

            return networks;
        }
        #endregion

        /// <summary>
        /// Repositions travelers after a geometry change, but only when the given definition has a
        /// coordinator and simulation data; the run space comes from that definition's current run,
        /// not from Parent.
        /// </summary>
        public void RefreshVehicleSpacing(ObjectDefinition definition)
        {
            if (definition.Coordinator != null && definition.HasSimulationData())
            {
                ObjectRunSpace runSpace = definition.Coordinator.currentRun.SiteObjectsRunSpace();
                if (runSpace != null)
                {
                    UpdateVehicleSpacing(runSpace);
                }
            }
        }

        #region Geometry
        // Assign the length and segment data
        public void RefreshLinks()
        {
            // A run space is looked up only while a run with simulation data exists; otherwise
            // UpdateGeometry recomputes the drawn geometry and skips the run-space step.
            LinkElement2 link = null;

            if (Parent?.Coordinator != null && Parent.HasSimulationData())
            {
                link = FindRunSpace(Parent.Coordinator.currentRun.SiteObjectsRunSpace()) as LinkElement2;
            }

            UpdateGeometry(link, true);

            // Listeners on the parent hear of the move only after the geometry has been
            // recomputed, so they see the new lengths.
            Parent?.RaiseLinkMoved(this);
        }

        /// <summary>
        /// Each NaN component means leave it unchanged. Height and depth go straight into the base
        /// size, but width is taken as a new logical length: it is written as text into the logical
        /// length property and drawn-to-scale is switched off. For example, Resize(12, NaN, NaN)
        /// leaves the base size alone and makes later UpdateGeometry calls with a run scale all
        /// segments to a total of 12.
        /// </summary>
        public void Resize(ResizeInfo size)
        {
            ResizeInfo current = base.Size;
            bool changed = false;

            if (!Double.IsNaN(size.Height))
            {
                current.Height = size.Height;
                changed = true;
            }

            // A depth set here lasts only until the next UpdateGeometry, which writes the total
            // drawn length into the depth.
            if (!Double.IsNaN(size.Depth))
            {
                current.Depth = size.Depth;
                changed = true;
            }

            if (changed)
            {
                // Width is taken from the current size, so the base width never changes through
                // this method.
                base.SetSize(new ResizeInfo(current.Width, current.Height, current.Depth), true);
            }

            if (!Double.IsNaN(size.Width))
            {
                GetLogicalLengthProperty().RawValue = size.Width.ToString();
                GetDrawnToScaleProperty().RawValue = "False";
            }
        }

        /// <summary>
        /// The adjustment from GetOwnerProperty() only applies when a previous vertex exists at that index. An
        /// index past the end grows the array, and any skipped slots stay default until they are
        /// set.
        /// </summary>
        public void SetVertex(int index, LocationData location)
        {
            if (GetOwnerProperty() != null && vertices != null && index < vertices.Length)
            {
                location = GetOwnerProperty().ConstrainLinkVertex(index, location, vertices[index]);
            }

            // Example: with three vertices and index 5, a six-slot array is made, the old three
            // are copied, slots 3 and 4 keep default values, and the new point lands in slot 5.
            if (vertices == null || vertices.Length - 1 < index)
            {
                LocationData[] grown = new LocationData[index + 1];
                vertices?.CopyTo(grown, 0);
                vertices = grown;
            }
            vertices[index] = location.Sanitized();

            // The owner is told first, then RefreshLinks rebuilds the segment data and raises
            // LinkMoved; no Reselect is raised here even when the array grew.
            GetOwnerProperty()?.OnLinkVerticesChanged(this);
            RefreshLinks();
        }

        /// <summary>
        /// If GetOwnerProperty() rejects the new points, nothing changes. A null or empty array clears all
        /// interior vertices. When GetOwnerProperty() is present, the caller's array is overwritten in place with
        /// the adjusted points.
        /// </summary>
        public void SetVertices(LocationData[] locations)
        {
            bool countChanged = false;
            // A null owner counts as accepting, because the null-conditional result is then null
            // rather than false.
            if (GetOwnerProperty()?.AcceptsLinkVertices(locations) == false)
            {
                return;
            }

            // The count counts as changed when going from null to a non-empty array, from an array
            // to null, or between arrays of different lengths. Going from null to null or from
            // null to an empty array leaves countChanged false.
            if (vertices == null && locations != null && locations.Length != 0 || vertices != null && locations == null || vertices != null && locations != null && vertices.Length != locations.Length)
            {
                countChanged = true;
            }

            if (locations == null || locations.Length == 0)
            {
                vertices = null;
            }
            else
            {
                if (GetOwnerProperty() != null && vertices != null)
                {
                    // Only indices present in both the old and new arrays are adjusted, each
                    // against the vertex that sat at the same index; extra new points pass through
                    // as given.
                    for (int index = 0; index < locations.Length && index < vertices.Length; index++)
                    {
                        LocationData location = locations[index];
                        LocationData previous = vertices[index];
                        location = GetOwnerProperty().ConstrainLinkVertex(index, location, previous);
                        locations[index] = location;
                    }
                }

                // The existing array is reused when the length matches, so other references to it
                // see the new values; otherwise a new array replaces it.
                if (vertices == null || vertices.Length != locations.Length)
                {
                    vertices = new LocationData[locations.Length];
                }
                locations.CopyTo(vertices, 0);
                for (int index = 0; index < vertices.Length; index++)
                {
                    vertices[index] = vertices[index].Sanitized();
                }
            }

            // Refresh happens whenever vertices remain or the count changed, so clearing a link
            // that already had no vertices does nothing at all. The non-short-circuit operator
            // makes no difference here because both operands are plain reads.
            if (vertices != null | countChanged)
            {
                GetOwnerProperty()?.OnLinkVerticesChanged(this);
                RefreshLinks();
            }

            // A changed count changes the rows GetGridPropertyItemList builds, and Reselect is
            // raised only in that case; moving points without changing their number raises
            // nothing.
            if (countChanged)
            {
                RaiseReselect();
            }
        }

        /// <summary>
        /// Vector from the start node to the first interior vertex, or to the end node on a
        /// straight link; it is not normalised, so its length is that of the first segment, and
        /// coinciding points give a zero vector.
        /// </summary>
        public Direction3D GetStartDirection()
        {
            LocationData next = endNode.Location;
            if (vertices != null && vertices.Length > 0)
            {
                next = vertices[0];
            }

            return next - startNode.Location;
        }

        /// <summary>
        /// Mirror of GetStartDirection: the unnormalised vector of the last segment, pointing into
        /// the end node.
        /// </summary>
        public Direction3D GetEndDirection()
        {
            LocationData previous = startNode.Location;
            if (vertices != null && vertices.Length > 0)
            {
                previous = vertices[vertices.Length - 1];
            }

            return endNode.Location - previous;
        }

        /// <summary>
        /// Other links at either node, start node first; only this instance is excluded by
        /// reference, so a link that touches both nodes appears once from each node.
        /// </summary>
        public IEnumerable<RouteLink> GetConnectedLinks()
        {
            return startNode.EnumerateLinks().Where(other => !ReferenceEquals(other, this)).Concat(endNode.EnumerateLinks().Where(other => !ReferenceEquals(other, this)));
        }

        /// <summary>
        /// Only adds this link to the new nodes' lists and leaves any earlier connection in place,
        /// so an already connected link has to be moved with ReconnectNodes.
        /// </summary>
        public void ConnectNodes(FacilityNode start, FacilityNode end)
        {
            startNode = start;
            endNode = end;
            startNode.OutboundLinkList.Add(this);
            endNode.InboundLinkList.Add(this);
        }

        /// <summary>
        /// Moves the link to new nodes and returns a Tuple of the old nodes and this link's former
        /// positions in their lists. Passing that tuple back as undoState puts the link at those
        /// stored positions; only Item2 and Item4 are read, the nodes come from the parameters.
        /// Example: a link at position 2 of A's outbound list moved to B returns (A, 2, ...), and
        /// ReconnectNodes(A, ..., thatTuple) inserts it at position 2 again. Null nodes, or an
        /// auto-created link without force, change nothing and return null.
        /// </summary>
        public object ReconnectNodes(FacilityNode start, FacilityNode end, object undoState, bool force = false)
        {
            if (start == null || end == null)
            {
                return null;
            }

            if (AutoCreated && !force)
            {
                return null;
            }

            FacilityNode previousStart = startNode;
            FacilityNode previousEnd = endNode;
            int startIndex = startNode.OutboundLinkList.IndexOf(this);
            int endIndex = endNode.InboundLinkList.IndexOf(this);
            Tuple<FacilityNode, int, FacilityNode, int> previousState = Tuple.Create(previousStart, startIndex, previousEnd, endIndex);

            // A position of -1 means the link was not in that list; it is kept in the returned
            // tuple, and an undo with -1 appends instead of inserting.
            if (startIndex != -1)
            {
                startNode.OutboundLinkList.RemoveAt(startIndex);
            }

            if (endIndex != -1)
            {
                endNode.InboundLinkList.RemoveAt(endIndex);
            }

            int insertStartIndex = -1;
            int insertEndIndex = -1;
            Tuple<FacilityNode, int, FacilityNode, int> state = undoState as Tuple<FacilityNode, int, FacilityNode, int>;
            if (state != null)
            {
                insertStartIndex = state.Item2;
                insertEndIndex = state.Item4;
            }

            // Removal from the old lists happens before insertion, so reconnecting to the same
            // nodes with a stored position restores the original order.
            startNode = start;
            endNode = end;

            if (insertStartIndex == -1)
            {
                startNode.OutboundLinkList.Add(this);
            }
            else
            {
                startNode.OutboundLinkList.Insert(insertStartIndex, this);
            }

            if (insertEndIndex == -1)
            {
                endNode.InboundLinkList.Add(this);
            }
            else
            {
                endNode.InboundLinkList.Insert(insertEndIndex, this);
            }

            // Geometry is recomputed because the node locations that bound the first and last
            // segments have changed.
            RefreshLinks();
            return previousState;
        }

        /// <summary>
        /// With recalculate, rebuilds segment count, unit directions, cumulative lengths and total
        /// length from the node locations and vertices, then stores the total as the depth of the
        /// base size. With a run space, it then hands the run either the drawn lengths or, when
        /// drawn-to-scale is false, the cumulative lengths scaled so the total matches the logical
        /// length. Example: start (0,0,0), vertex (3,4,0), end (3,4,12) give segments 5 and 12,
        /// cumulative [5, 17] and directions (0.6,0.8,0) and (0,0,1); a logical length of 34 hands
        /// the run [10, 34] and a size length of 34.
        /// </summary>
        public void UpdateGeometry(LinkElement2 link = null, bool recalculate = true)
        {
            if (recalculate)
            {
                SetTotalLength(0.0);
                segmentCount = 1;
                if (vertices != null && vertices.Length > 0)
                {
                    segmentCount += vertices.Length;
                }

                SetCumulativeLengths(new double[segmentCount]);
                unitDirections = new Direction3D[segmentCount];

                double length;
                // A straight link has one segment from the start node to the end node, and its
                // single cumulative entry is the whole length.
                if (segmentCount == 1)
                {
                    Direction3D direction = endNode.Location - startNode.Location;
                    length = direction.Magnitude();
                    GetCumulativeLengths()[0] = length;
                    SetTotalLength(length);
                    if (length > 0.0)
                    {
                        unitDirections[0] = direction / length;
                    }
                }
                else if (vertices != null)
                {
                    // The first and last segments are measured before the middle ones; only the
                    // first writes its cumulative entry here, because the last entry is filled
                    // from the rounded total further down.
                    Direction3D direction = vertices[0] - startNode.Location;
                    length = direction.Magnitude();
                    GetCumulativeLengths()[0] = length;
                    SetTotalLength(length);
                    if (length > 0.0)
                    {
                        unitDirections[0] = direction / length;
                    }

                    int lastVertex = vertices.Length - 1;
                    direction = endNode.Location - vertices[lastVertex];
                    length = direction.Magnitude();
                    SetTotalLength(GetTotalLength() + length);
                    if (length > 0.0)
                    {
                        unitDirections[vertices.Length] = direction / length;
                    }

                    // Middle segment index+1 runs from vertex index to vertex index+1, and its
                    // cumulative entry builds on the one before, which is why entry 0 had to be
                    // set first. With one interior vertex there are no middle segments.
                    if (lastVertex > 0)
                    {
                        for (int index = 0; index < lastVertex; index++)
                        {
                            direction = vertices[index + 1] - vertices[index];
                            length = direction.Magnitude();
                            SetTotalLength(GetTotalLength() + length);
                            GetCumulativeLengths()[index + 1] = GetCumulativeLengths()[index] + length;
                            if (length > 0.0)
                            {
                                unitDirections[index + 1] = direction / length;
                            }
                        }
                    }
                }

                // The total is rounded to two decimals and the last cumulative entry is
                // overwritten with it, so the final entry equals the total exactly; e.g. a raw sum
                // of 2.008 is stored as 2.01 in both places.
                SetTotalLength(Math.Round(GetTotalLength(), 2));
                if (segmentCount > 0)
                {
                    GetCumulativeLengths()[segmentCount - 1] = GetTotalLength();
                }
                // The depth of the base size carries the drawn length, which is why Resize cannot
                // keep a depth of its own.
                base.SetSize(new ResizeInfo(Size.Width, Size.Height, GetTotalLength()), true);
            }

            if (link != null)
            {
                // Drawn-to-scale is resolved in the run context, so its value comes from the run
                // rather than from a stored literal.
                if (!GetDrawnToScaleProperty().ResolveBooleanValue(link, link.ParentRunSpace))
                {
                    double length = (double) GetLogicalLengthProperty().Evaluate(link, link.ParentRunSpace);
                    double[] scaledLengths = new double[segmentCount];
                    // Every cumulative entry is multiplied by the same factor, so each segment
                    // keeps its share of the total; a 5 and 12 split scaled to 34 gives entries 10
                    // and 34.
                    double scale = length / GetTotalLength();
                    for (int index = 0; index < segmentCount; index++)
                    {
                        scaledLengths[index] = GetCumulativeLengths()[index] * scale;
                    }
                    ((ObjectRunSpace) link).SetSizeLength(length);
                    link.SetSegmentLengths(scaledLengths);
                    // Returning here skips the unscaled branch below, which hands the run the
                    // drawn values directly.
                    return;
                }

                ((ObjectRunSpace) link).SetSizeLength(GetTotalLength());
                link.SetSegmentLengths(GetCumulativeLengths());
            }
        }

        /// <summary>
        /// Drawn length, not the logical length the run may use.
        /// </summary>
        public double GetTotalLength()
        {
            return totalLength;
        }
        void SetTotalLength(double value)
        {
            totalLength = value;
        }
        public double[] GetCumulativeLengths()
        {
            return cumulativeLengths;
        }
        void SetCumulativeLengths(double[] value)
        {
            cumulativeLengths = value;
        }

        // Returns the index of the segment that contains the given distance along the link
        int GetSegmentIndex(double distance, LinkElement2 link)
        {
            // Distances are in run units from link.SegmentLengths, which may be scaled, not in
            // drawn units. A distance exactly at a segment end belongs to the next segment, and
            // distances past the end are clamped to the last segment; with [10, 34], 0 gives 0, 10
            // gives 1 and 40 gives 1.
            int index = 0;
            while (index < segmentCount && distance >= link.SegmentLengths()[index])
            {
                index++;
            }

            index = Math.Min(index, segmentCount - 1);
            return index;
        }

        /// <summary>
        /// Finds the segment for a run distance, turns the distance into a fraction of that
        /// segment's run length and applies the fraction to the drawn segment, so positions stay on
        /// the drawn polyline even when the run uses a logical length. The returned direction is
        /// the raw segment vector, not normalised. Example with drawn segments 5 and 12 scaled to
        /// [10, 34]: distance 22 is in the last segment at (22 - 10) / (34 - 10) = 0.5, giving 6
        /// units along the 12-unit drawn segment.
        /// </summary>
        Tuple<LocationData, Direction3D> GetPositionAndDirection(double distance, LinkElement2 link)
        {
            int index = GetSegmentIndex(distance, link);

            Direction3D direction = default(Direction3D);
            if (index == 0)
            {
                if (vertices == null)
                {
                    direction = endNode.Location - startNode.Location;
                }
                else
                {
                    direction = vertices[0] - startNode.Location;
                }

                double firstLength = direction.Magnitude();
                double firstFraction = distance / link.SegmentLengths()[0];
                return Tuple.Create(startNode.Location + direction.Normalized() * (firstLength * firstFraction), direction);
            }
            // The last segment runs from the last interior vertex to the end node; a straight link
            // never reaches this branch because its only index, 0, is handled above.
            if (index >= segmentCount - 1)
            {
                direction = endNode.Location - vertices[vertices.Length - 1];
                double lastLength = direction.Magnitude();
                double lastFraction = (distance - link.SegmentLengths()[segmentCount - 2]) / (link.SegmentLengths()[segmentCount - 1] - link.SegmentLengths()[segmentCount - 2]);
                return Tuple.Create(vertices[vertices.Length - 1] + direction.Normalized() * (lastLength * lastFraction), direction);
            }

            // A middle segment index lies between vertices index-1 and index, and its run length
            // is the difference of neighbouring cumulative entries.
            direction = vertices[index] - vertices[index - 1];
            double length = direction.Magnitude();
            double fraction = (distance - link.SegmentLengths()[index - 1]) / (link.SegmentLengths()[index] - link.SegmentLengths()[index - 1]);
            return Tuple.Create(vertices[index - 1] + direction.Normalized() * (length * fraction), direction);
        }

        // Interpolates along the link's path
        public LocationData GetPosition(double distance, LinkElement2 link)
        {
            return GetPositionAndDirection(distance, link).Item1;
        }

        /// <summary>
        /// Returns the unnormalised vector of the segment that holds the distance.
        /// </summary>
        public Direction3D GetDirection(double distance, LinkElement2 link)
        {
            return GetPositionAndDirection(distance, link).Item2;
        }

        /// <summary>
        /// Yields the interior vertices crossed when moving from start to end along the link,
        /// shifted by offset, in travel order. Vertex i is the boundary between segments i and i+1,
        /// so going forward from segment 0 to segment 2 yields vertices 0 and 1, going back from
        /// segment 2 to 0 yields 1 then 0, and a move within one segment yields nothing.
        /// </summary>
        public IEnumerable<LocationData> GetVerticesInRange(double start, double end, Direction3D offset, LinkElement2 link)
        {
            int startIndex = GetSegmentIndex(start, link);
            int endIndex = GetSegmentIndex(end, link);

            if (startIndex < endIndex)
            {
                for (int index = startIndex; index < endIndex; index++)
                {
                    yield return vertices[index] + offset;
                }
            }
            else if (startIndex > endIndex)
            {
                for (int index = startIndex - 1; index >= endIndex; index--)
                {
                    yield return vertices[index] + offset;
                }
            }
        }

        // Geometry of the link as a list of points
        public IEnumerable<LocationData> GetAllVertices()
        {
            // Both node locations are always included, so a straight link gives exactly two
            // points.
            yield return startNode.Location;

            if (vertices != null)
            {
                foreach (LocationData vertex in vertices)
                {
                    yield return vertex;
                }
            }

            yield return endNode.Location;
        }
        #endregion

        #region Travelers
        /// <summary>
        /// Called once per visited traveler with its centre point, its heading and the segment
        /// points the entity returns for the given offset.
        /// </summary>
        public delegate void VertexVisitor(TravelingEntity entity, LocationData location, Direction3D direction, LocationData[] entityVertices);

        // A null filter accepts all travelers.
        public void ForEachTraveler(ObjectRunSpace runSpace, VertexVisitor visitor, Direction3D offset, Func<PopulationAgent, bool> filter = null)
        {
            // Walks the flow queue from tail to head and visits only entries of the default edge
            // type. A traveler the filter rejects is still visited, but its heading comes from
            // FrontEdgeDirection, negated when the entity is reversed, instead of from its back
            // edge to its front edge. A missing run space or visitor throws, and a link without a
            // parent visits nothing.
            if (runSpace == null || visitor == null)
            {
                throw new ArgumentNullException();
            }

            if (Parent == null)
            {
                return;
            }

            LinkElement2 link = (LinkElement2) FindRunSpace(runSpace);
            _ = (double) GetDrawnToScaleProperty().Evaluate(null, runSpace);

            // A link with zero run length visits no travelers.
            if (link.SizeLength() > 0)
            {
                for (QueueEntry<TravelerEdgeNode> entry = link.GetFlowQueue().Tail(); entry != null; entry = entry.GetPrevious())
                {
                    if (entry.GetItem().EdgeType == default(TravelerEdgeType))
                    {
                        TravelingEntity entity = entry.GetItem().Entity;
                        LocationData front = entity.FrontEdgeLocation;
                        Direction3D heading = front - entity.BackEdgeLocation;

                        if (filter != null && !filter(entity))
                        {
                            heading = entity.FrontEdgeDirection;
                            if (entity.IsReversed())
                            {
                                heading = -heading;
                            }
                        }

                        TransporterRunSpace transporter = entity as TransporterRunSpace;
                        // A transporter is handed to the visitor only by the link holding its
                        // tail, so one spanning several links is visited by that link alone.
                        if (transporter == null || transporter.GetTailLink() == link)
                        {
                            // The centre is half the entity length back from its front along the
                            // heading; front (10,0,0), heading (4,0,0) and length 4 give (8,0,0).
                            LocationData center = front - heading.Normalized() * (float) (entity.SizeLength() / 2.0);
                            visitor(entity, center, heading, entity.GetSegmentVertices(offset));
                        }
                    }
                }
            }
        }

        // Re-positions the travelers on the link after its geometry has changed, keeping their order and the
        // fraction of the link each one has covered.
        public void UpdateVehicleSpacing(ObjectRunSpace runSpace)
        {
            if (runSpace == null)
            {
                return;
            }

            LinkElement2 link = (LinkElement2) FindRunSpace(runSpace);
            if (link.SizeLength() > 0)
            {
                // The exit end depends on traffic direction: forward traffic leaves at the end
                // node along the last segment's direction, any other direction leaves at the start
                // node along the first segment's direction reversed.
                int lastSegment = segmentCount - 1;
                QueueEntry<TravelerEdgeNode> entry = link.GetFlowQueue().Tail();

                FacilityNode exitNode;
                int exitIndex;
                Direction3D exitHeading;
                if (link.TrafficDirection() == TrafficDirection.Forward)
                {
                    exitNode = endNode;
                    exitIndex = segmentCount - 1;
                    exitHeading = unitDirections[exitIndex];
                }
                else
                {
                    exitNode = startNode;
                    exitIndex = 0;
                    exitHeading = new Direction3D(-unitDirections[0].X, -unitDirections[0].Y, -unitDirections[0].Z);
                }

                while (entry != null)
                {
                    if (entry.GetItem().EdgeType == default(TravelerEdgeType))
                    {
                        TravelingEntity entity = entry.GetItem().Entity;

                        // An entity still entering is placed at the exit end, with its position
                        // set to the full run length.
                        if (entity.IsEntering())
                        {
                            entity.ShouldReportStatistics().SetPosition(link.SizeLength());
                            entity.linkIndex = exitIndex;
                            entity.ShouldReportStatistics().SetPoint(exitHeading);
                            entity.ShouldReportStatistics().SetBoundary(exitNode.Location);
                        }
                        else
                        {
                            // Fraction of the link covered up to the leading edge of this traveler
                            double fraction = entity.ShouldReportStatistics().Position() / link.SizeLength();
                            // A traveler whose position already reaches the run length is placed
                            // at the exit, and a pooled movement event carrying its leading edge
                            // entry is handled at once and then returned to the pool.
                            if (fraction >= 1.0)
                            {
                                entity.ShouldReportStatistics().SetPosition(link.SizeLength());
                                entity.linkIndex = exitIndex;
                                entity.ShouldReportStatistics().SetPoint(exitHeading);
                                entity.ShouldReportStatistics().SetBoundary(exitNode.Location);

                                CalendarEvent movementEvent = entity.GetRunContext().GetEventPool().Rent();
                                movementEvent.SetPayload(entity.GetLeadingEdgeEntry());
                                link.HandleMovementEvent(movementEvent);
                                entity.GetRunContext().GetEventPool().Return(movementEvent);
                            }
                            else
                            {
                                int segment;
                                double ratio;
                                LocationData from;
                                LocationData to;
                                // Forward traffic measures the fraction from the start node: the
                                // first segment whose cumulative share exceeds it is chosen, and
                                // ratio is the position within that segment. Example with run
                                // lengths [10, 34] and a fraction of 0.5: 0.5 passes 10/34, so
                                // segment 1 is used, ratio = (17 - 10) / 24 ≈ 0.29, and with drawn
                                // points (3,4,0) and (3,4,12) the traveler sits at (3,4,3.5).
                                if (link.TrafficDirection() == TrafficDirection.Forward)
                                {
                                    segment = 0;
                                    // The segment < lastSegment test stops the search at the last
                                    // segment, so a fraction just short of 1 cannot step past it.
                                    while (fraction >= link.SegmentLengths()[segment] / link.SizeLength() && segment < lastSegment)
                                    {
                                        segment++;
                                    }

                                    if (segment == 0)
                                    {
                                        ratio = fraction / (link.SegmentLengths()[segment] / link.SizeLength());
                                        from = startNode.Location;
                                        if (segmentCount > 1)
                                        {
                                            to = vertices[0];
                                        }
                                        else
                                        {
                                            to = endNode.Location;
                                        }
                                    }
                                    else
                                    {
                                        ratio = (fraction - link.SegmentLengths()[segment - 1] / link.SizeLength()) / ((link.SegmentLengths()[segment] - link.SegmentLengths()[segment - 1]) / link.SizeLength());
                                        from = vertices[segment - 1];
                                        if (segment < segmentCount - 1)
                                        {
                                            to = vertices[segment];
                                        }
                                        else
                                        {
                                            to = endNode.Location;
                                        }
                                    }
                                }
                                else if (segmentCount == 1)
                                {
                                    // Reverse traffic on a straight link runs from the end node to
                                    // the start node, so the fraction is the ratio directly.
                                    segment = 0;
                                    ratio = fraction;
                                    from = endNode.Location;
                                    to = startNode.Location;
                                }
                                else
                                {
                                    // Other reverse traffic measures the fraction from the end
                                    // node: starting at the last segment, the search steps toward
                                    // the start while the share of the link beyond vertex
                                    // segment-1 is already covered. With [10, 34] and 0.5, 0.5 is
                                    // below 24/34, so segment 1 stays, ratio = 0.5 / (24/34) ≈
                                    // 0.71, and moving from (3,4,12) toward (3,4,0) gives
                                    // (3,4,3.5).
                                    segment = segmentCount - 1;
                                    while (segment > 0 && fraction >= (link.SizeLength() - link.SegmentLengths()[segment - 1]) / link.SizeLength())
                                    {
                                        segment--;
                                    }

                                    if (segment == 0)
                                    {
                                        ratio = (fraction - (link.SizeLength() - link.SegmentLengths()[0]) / link.SizeLength()) / (link.SegmentLengths()[0] / link.SizeLength());
                                        from = vertices[0];
                                        to = startNode.Location;
                                    }
                                    else
                                    {
                                        ratio = (fraction - (link.SizeLength() - link.SegmentLengths()[segment]) / link.SizeLength()) / ((link.SegmentLengths()[segment] - link.SegmentLengths()[segment - 1]) / link.SizeLength());
                                        if (segment < segmentCount - 1)
                                        {
                                            from = vertices[segment];
                                        }
                                        else
                                        {
                                            from = endNode.Location;
                                        }

                                        if (segment > 0)
                                        {
                                            to = vertices[segment - 1];
                                        }
                                        else
                                        {
                                            to = startNode.Location;
                                        }
                                    }
                                }

                                // Interpolates between from and to; the heading is normalised and
                                // the segment index is stored on the entity alongside it.
                                LocationData location = from + (to - from) * ratio;
                                Direction3D heading = to - from;
                                heading = heading.Normalized();
                                entity.linkIndex = segment;
                                entity.ShouldReportStatistics().SetPoint(heading);
                                entity.ShouldReportStatistics().SetBoundary(location);
                                // When every leading edge is idle, the link's distance-to-end
                                // state is set to the remaining run distance with a velocity of
                                // minus the entity's speed.
                                if (entity.AllLeadingEdgesIdle())
                                {
                                    link.GetDistanceFromFirstEdgeToEndState().SetPositionAndVelocity(link.SizeLength() - entity.ShouldReportStatistics().Position(), -entity.ShouldReportStatistics().Speed());
                                }
                            }
                        }
                        // Every visited entity, whether placed at the exit or moved along a
                        // segment, then checks collisions and notifies neighbours before the walk
                        // steps toward the head.
                        entity.DetectCollisions();
                        entity.NotifyNeighbors();
                    }
                    entry = entry.GetPrevious();
                }
            }
        }
        #endregion

        #region Property Grid
        /// <summary>
        /// Raised with this link when SetVertices changes the vertex count.
        /// </summary>
        public event Action<IGridObject> Reselect;

        void RaiseReselect()
        {
            Reselect?.Invoke(this);
        }

        /// <summary>
        /// Expects vertices to be non-null; the text is built fresh on each call, so it follows the
        /// current count.
        /// </summary>
        string GetVertexCountText()
        {
            return string.Format("{0} Vertices", vertices.Length);
        }

        /// <summary>
        /// Out-of-range indexes give an empty string instead of throwing.
        /// </summary>
        string GetVertexText(int index)
        {
            if (index >= 0 && index < vertices.Length)
            {
                return string.Format(ResourceStrings.LocationValueFormat(), vertices[index].X, vertices[index].Y, vertices[index].Z);
            }

            return string.Empty;
        }

        /// <summary>
        /// After the base rows, adds a hidden vertex-count row under the physical characteristics
        /// category, then for each listed vertex a hidden description row with hidden X, Y and Z
        /// child rows whose edits go through SetVertex. Example: 60 vertices list the first 50 and
        /// add one row showing the remaining count of 10.
        /// </summary>
        public override TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
        {
            base.GetGridPropertyItemList(items, definition);

            // Number of Vertices is not modifiable, but we list it
            if (vertices != null && vertices.Length > 0)
            {
                TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_PhysicalCharacteristics);

                TreeItem verticesItem = new TreeItem(ResourceStrings.VertexPositionsProp(), category, GetVertexCountText(), GetVertexCountText(), PropertyGridFeel.none, ResourceStrings.VertexPositionsPropDesc(), new DelegatedProperty<string>(() => GetVertexCountText(), null, null, null, null, null, null, null, null));
                verticesItem.SetHidden(true);
                items.Add(verticesItem);

                for (int index = 0; index < Math.Min(MaxListedVertices, vertices.Length); index++)
                {
                    TreeItem vertexItem = new TreeItem(string.Format(ResourceStrings.VertexPositionPropFormat(), index + 1), verticesItem, GetVertexText(index), GetVertexText(index), PropertyGridFeel.none, ResourceStrings.VertexPositionPropDesc(), new VertexDescriptionProperty(this, index));
                    vertexItem.SetHidden(true);
                    items.Add(vertexItem);

                    items.Add(new TreeItem(ResourceStrings.LocationXProp(), vertexItem, vertices[index].X, vertices[index].X, PropertyGridFeel.none, ResourceStrings.LocationXPropDesc(),
                        new VertexCoordinateProperty(this, index, (vertex, value) => new LocationData(value, vertex.Y, vertex.Z), vertex => vertex.X)));

                    items.Add(new TreeItem(ResourceStrings.LocationYProp(), vertexItem, vertices[index].Y, vertices[index].Y, PropertyGridFeel.none, ResourceStrings.LocationYPropDesc(),
                        new VertexCoordinateProperty(this, index, (vertex, value) => new LocationData(vertex.X, value, vertex.Z), vertex => vertex.Y)));

                    items.Add(new TreeItem(ResourceStrings.LocationZProp(), vertexItem, vertices[index].Z, vertices[index].Z, PropertyGridFeel.none, ResourceStrings.LocationZPropDesc(),
                        new VertexCoordinateProperty(this, index, (vertex, value) => new LocationData(vertex.X, vertex.Y, value), vertex => vertex.Z)));
                }

                if (vertices.Length > MaxListedVertices)
                {
                    TreeItem moreItem = new TreeItem(string.Format(ResourceStrings.NMoreProperty(), vertices.Length - MaxListedVertices), verticesItem, string.Empty, string.Empty, PropertyGridFeel.edit, string.Empty, null);
                    moreItem.SetHidden(true);
                    items.Add(moreItem);
                }
            }

            // When the owner property's definition is an ObjectReferenceProperty with non-blank
            // length text, the drawn-to-scale row is hidden.
            if (!string.IsNullOrWhiteSpace((GetOwnerProperty()?.GetDefinition() as ObjectReferenceProperty)?.GetLengthText()))
            {
                TreeItem lengthItem = items.Find(_ => _.Name == GetDrawnToScaleProperty().Name);
                if (lengthItem != null)
                {
                    lengthItem.SetHidden(true);
                }
            }

            return items;
        }
        #endregion

        #region Node Members
        /// <summary>
        /// Moves the link onto the nodes of the same names in another definition. The link leaves
        /// each old node's list first; if no node of that name exists, the field keeps pointing at
        /// the old node although the link is no longer in its list.
        /// </summary>
        internal void RebindNodes(ObjectDefinition definition)
        {
            // Get rid of this link in the start node's out links collection
            startNode.OutboundLinkList.Remove(this);
            FacilityNode node = definition.FindProcessByName(startNode.Name);
            if (node != null)
            {
                startNode = node;
                startNode.OutboundLinkList.Add(this);
            }
            // Do the same for the end node
            endNode.InboundLinkList.Remove(this);
            node = definition.FindProcessByName(endNode.Name);
            if (node != null)
            {
                endNode = node;
                endNode.InboundLinkList.Add(this);
            }
        }

        // Delete the start node / end node connection
        internal void DisconnectFromNodes()
        {
            // The node fields are left set, so Begin and End still return the old nodes
            // afterwards.
            startNode.OutboundLinkList.Remove(this);
            endNode.InboundLinkList.Remove(this);
        }
        #endregion

        #region Auto Complete Members
        public override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.LinkInstance;

        public override ValueKind AutoCompleteChoiceIconIndex => ValueKind.Value25;
        #endregion

        #region Loading Members
        /// <summary>
        /// For a file version of 15 or below, cell spacing and auto-align are set to DirectUse and
        /// DoNotAutoAlign before the base class runs.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
        {
            if (context.GetFileVersion() <= 15)
            {
                GetCellSpacingTypeProperty().RawValue = LinkCellSpacingType.DirectUse.ToString();
                GetAutoAlignCellsProperty().RawValue = LinkAutoAlignCellsOption.DoNotAutoAlign.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }
        #endregion

        /// <summary>
        /// Begin and End expose the node fields directly, including after DisconnectFromNodes.
        /// </summary>
        public INodeObject Begin => startNode;

        public INodeObject End => endNode;

        /// <summary>
        /// Created on first access and reused, so all callers share one wrapper per link.
        /// </summary>
        public ILinkVertices InteriorVertices => vertexCollection ?? (vertexCollection = new LinkVertexCollection(this));

        public ILinkNetworks Networks => networkCollection ?? (networkCollection = new NetworkCollection(this));

        #region Xml Members

        /// <summary>
        /// Leaves the name unchanged unless the context maps names. A compound instance name is
        /// split and only its second part is mapped before the parts are rejoined; if splitting
        /// does not give exactly two parts, the name is returned as read.
        /// </summary>
        private static string MapInstanceName(string name, XmlReadContext context)
        {
            if (context.MapsNames())
            {
                if (FacilityNode.HasInstanceSeparator(name))
                {
                    string[] parts = FacilityNode.SplitInstanceName(name);
                    if (parts.Length == 2)
                    {
                        string mapped = context.MapName(parts[1]);
                        return FacilityNode.JoinInstanceName(parts[0], mapped);
                    }
                }
                else
                {
                    return context.MapName(name);
                }
            }

            return name;
        }

        /// <summary>
        /// Reads the Start and End node names, maps them, looks the nodes up in the owner and has
        /// the owner create the connector with private scope. A missing or unresolved name at
        /// either end gives null, and no link is created.
        /// </summary>
        public static RouteLink ReadLinkFromXml(XmlReader reader, XmlReadContext context, LinkElement definition, ObjectDefinition owner)
        {
            FacilityNode start = null;
            FacilityNode end = null;

            string startName = reader.GetAttribute("Start");
            if (!string.IsNullOrEmpty(startName))
            {
                startName = MapInstanceName(startName, context);
                start = owner.FindProcessByName(startName);
            }

            string endName = reader.GetAttribute("End");
            if (!string.IsNullOrEmpty(endName))
            {
                endName = MapInstanceName(endName, context);
                end = owner.FindProcessByName(endName);
            }

            if (start != null && end != null)
            {
                return owner.AddConnector(definition,
                    start,
                    end,
                    ElementScope.Private,
                    null);
            }

            return null;
        }

        /// <summary>
        /// Writes the node instance names under the same Start and End attributes that
        /// ReadLinkFromXml reads.
        /// </summary>
        protected override void WriteAttributesToXml(XmlWriter writer, ItemsDocumentWriter document)
        {
            base.WriteAttributesToXml(writer, document);

            XmlFormatter.WriteAttribute(writer, "Start", startNode.InstanceName);
            XmlFormatter.WriteAttribute(writer, "End", endNode.InstanceName);
        }

        protected override void WriteBodyToXml(XmlWriter writer, ItemsDocumentWriter document)
        {
            base.WriteBodyToXml(writer, document);

            // Only write intermediate vertices to the xml
            if (vertices != null && vertices.Length > 0)
            {
                // Layout: one Points element with a Point child per interior vertex, each holding
                // a Location attribute; a straight link writes no Points element.
                writer.WriteStartElement("Points");
                foreach (LocationData vertex in vertices)
                {
                    writer.WriteStartElement("Point");
                    {
                        XmlFormatter.WriteVector3Attribute(writer, "Location", vertex);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// When the base class reports true, that result is returned and no Points element is read
        /// here. Otherwise the collected points are passed to SetVertices, which runs the owner
        /// checks and geometry refresh like any other edit.
        /// </summary>
        protected override bool ReadBodyFromXml(XmlReader reader, XmlReadContext context)
        {
            if (base.ReadBodyFromXml(reader, context))
            {
                return true;
            }

            List<LocationData> points = new List<LocationData>();
            bool result = XmlFormatter.ReadSimpleElement(reader, "Points", null, pointsReader =>
            {
                // Read point element
                return XmlFormatter.ReadSimpleElement(reader, "Point", pointReader =>
                {
                    // Read location attribute
                    LocationData location = default(LocationData);
                    XmlFormatter.ReadBoolAttribute(pointReader, "Location", (LocationData value) =>
                    {
                        location = value;
                    });

                    points.Add(location);
                }, null);
            });

            // only set these points if there are actually points
            if (points.Count > 0)
            {
                SetVertices(points.ToArray());
            }

            return result;
        }

        /// <summary>
        /// Networks that were waiting for this instance name and share this link's parent are told
        /// of the link; the casts to object make the parent test a reference comparison. Geometry
        /// is then computed without a run space.
        /// </summary>
        protected override void ReadFromXmlDone(XmlReader reader, XmlReadContext context,
            Dictionary<string, string> names)
        {
            base.ReadFromXmlDone(reader, context, names);

            IEnumerable<NetworkElement> networkElements = context.TakeNetworksWaitingFor(InstanceName)?.Where(_ => (object) _.Parent == (object) Parent);
            if (networkElements != null)
            {
                foreach (NetworkElement network in networkElements)
                {
                    network.HandleLinkAdded(this);
                }
            }

            // Assign lengths, etc.
            UpdateGeometry(null, true);
        }
        #endregion

        #region Animation Members
        // This is for animation
        public LinkCrossSectionShape? GetCrossSectionShape()
        {
            // Null when the shape property holds a reference instead of a literal value.
            if (!GetCrossSectionShapeProperty().IsAReference())
            {
                return (LinkCrossSectionShape) GetCrossSectionShapeProperty().enumValue;
            }

            return null;
        }

        // This is for animation
        public PointF[] GetCrossSectionPoints()
        {
            // The shape is built from the base width and height and the trapezoid size from
            // GetCrossSectionSize, then approximated for the base height; a referenced shape gives
            // null.
            if (!GetCrossSectionShapeProperty().IsAReference())
            {
                return LinkElement.CrossSectionFactory.CreateShape((LinkCrossSectionShape) GetCrossSectionShapeProperty().enumValue, base.Size.Width, base.Size.Height, GetCrossSectionSize()).ShapeApproximationForHeight(base.Size.Height);
            }

            return null;
        }


        /// <summary>
        /// Returns the stored ratio when it is a literal that is finite and not negative, and 0.5
        /// otherwise; e.g. a stored -1, NaN or a reference all give 0.5.
        /// </summary>
        public double GetCrossSectionSize()
        {
            if (!GetCrossSectionTrapezoidRatioProperty().IsAReference())
            {
                double size = GetCrossSectionTrapezoidRatioProperty().GetStoredDouble();
                if (!Double.IsNaN(size) && size >= 0 && !Double.IsInfinity(size))
                {
                    return size;
                }
            }

            return 0.5;
        }
        #endregion

        /// <summary>
        /// Read-only row text that re-reads the vertex each time it is asked, so it follows later
        /// vertex edits.
        /// </summary>
        private class VertexDescriptionProperty : DelegatedProperty<string>
        {
            private readonly int index;
            private readonly RouteLink link;

            public VertexDescriptionProperty(RouteLink link, int index) : base(null, null, null, null, null, null, null, null, null)
            {
                this.link = link;
                this.index = index;
            }

            protected override string GetPropertyValue()
            {
                return link.GetVertexText(index);
            }
        }

        /// <summary>
        /// Each row edits one coordinate. The setter rebuilds the whole vertex and goes through
        /// SetVertex, so the geometry and any GetOwnerProperty() adjustments are reapplied.
        /// </summary>
        private class VertexCoordinateProperty : DelegatedProperty<double>
        {
            private readonly int index;
            private readonly RouteLink link;
            private readonly CoordinateSetter setter;
            private readonly CoordinateGetter getter;

            public VertexCoordinateProperty(RouteLink link, int index, CoordinateSetter setter, CoordinateGetter getter) : base(null, null, null, null, null, null, null, null, null)
            {
                this.link = link;
                this.index = index;
                this.setter = setter;
                this.getter = getter;
            }

            protected override double GetPropertyValue()
            {
                // An index outside the current array reads 0, and the setter below likewise
                // ignores it.
                if (index >= 0 && index < link.vertices.Length)
                {
                    return getter(link.vertices[index]);
                }

                return 0.0;
            }

            protected override void SetPropertyValue(double value)
            {
                if (index >= 0 && index < link.vertices.Length)
                {
                    link.SetVertex(index, setter(link.vertices[index], value));
                }
            }
        }

        /// <summary>
        /// Collection view over the link's interior vertices. Reads go straight to link.vertices,
        /// and every change either uses an index through SetVertex or builds a new array for
        /// SetVertices, so owner checks, geometry refresh and, for count changes through
        /// SetVertices, Reselect all apply.
        /// </summary>
        private class LinkVertexCollection : ILinkVertices, IDorvetecCollection<FacilityLocation>, IEnumerable<FacilityLocation>, IEnumerable, IMutableDorvetecCollection<FacilityLocation>
        {
            readonly RouteLink link;
            internal LinkVertexCollection(RouteLink link)
            {
                this.link = link;
            }

            /// <summary>
            /// The index may equal the count, which appends through SetVertex; e.g. with three
            /// vertices SetAt(3, p) adds a fourth.
            /// </summary>
            public void SetAt(int index, FacilityLocation location)
            {
                int count = link.vertices != null ? link.vertices.Length : 0;
                if (index < 0 || index > count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                link.SetVertex(index, (LocationData) location);
            }

            /// <summary>
            /// Inserting at the count appends; the whole list goes to SetVertices, so the count
            /// change raises Reselect.
            /// </summary>
            public void InsertAt(int index, FacilityLocation location)
            {
                int count = link.vertices != null ? link.vertices.Length : 0;
                if (index < 0 || index > count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                List<LocationData> list = link.vertices == null ? new List<LocationData>() : link.vertices.ToList();
                list.Insert(index, (LocationData) location);
                link.SetVertices(list.ToArray());
            }

            public void InsertRange(int index, IEnumerable<FacilityLocation> locations)
            {
                int count = link.vertices != null ? link.vertices.Length : 0;
                if (index < 0 || index > count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                List<LocationData> list = link.vertices == null ? new List<LocationData>() : link.vertices.ToList();
                list.InsertRange(index, locations.Select(_ => (LocationData) _));
                link.SetVertices(list.ToArray());
            }

            /// <summary>
            /// No vertices reads as zero; the indexer and enumerator below follow the same rule.
            /// </summary>
            public int Count
            {
                get
                {
                    if (link.vertices == null)
                    {
                        return 0;
                    }
                    return link.vertices.Length;
                }
            }

            public FacilityLocation this[int index]
            {
                get
                {
                    if (index < 0 || index >= Count)
                    {
                        throw new ArgumentOutOfRangeException(nameof(index));
                    }

                    return (FacilityLocation) link.vertices[index];
                }
            }

            #region System.Collections.IEnumerable
            public IEnumerator<FacilityLocation> GetEnumerator()
            {
                if (link.vertices == null)
                {
                    return Enumerable.Empty<FacilityLocation>().GetEnumerator();
                }
                return link.vertices.Select(_ => (FacilityLocation) _).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
            #endregion

            /// <summary>
            /// Appends a default location as a new last vertex and returns the stored value, which
            /// GetOwnerProperty() may have adjusted.
            /// </summary>
            public FacilityLocation Create()
            {
                // The index is the current count, so SetVertex grows the array by exactly one
                // slot.
                int index = link.vertices != null ? link.vertices.Length : 0;
                link.SetVertex(index, LocationData.Origin);
                return this[index];
            }

            /// <summary>
            /// Removes only the first vertex equal to the given location; returns false when none
            /// matches or there are no vertices.
            /// </summary>
            public bool Remove(FacilityLocation location)
            {
                if (link.vertices != null)
                {
                    for (int index = 0; index < link.vertices.Length; index++)
                    {
                        if (link.vertices[index] == (LocationData) location)
                        {
                            RemoveAt(index);
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Removing the last remaining vertex passes an empty array to SetVertices, which sets
            /// vertices back to null.
            /// </summary>
            public void RemoveAt(int index)
            {
                if (index < 0 || index >= link.vertices.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                List<LocationData> list = link.vertices.ToList();
                list.RemoveAt(index);
                link.SetVertices(list.ToArray());
            }

            /// <summary>
            /// Example: with five vertices, RemoveRange(3, 2) is allowed and RemoveRange(4, 2)
            /// throws because 4 + 2 exceeds 5.
            /// </summary>
            public void RemoveRange(int index, int count)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                if (count < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(count));
                }

                if (index + count > link.vertices.Length)
                {
                    throw new ArgumentException("index and count do not denote a valid range within the collection");
                }

                List<LocationData> list = link.vertices.ToList();
                list.RemoveRange(index, count);
                link.SetVertices(list.ToArray());
            }

            /// <summary>
            /// Clears through SetVertices(null), which refreshes and raises Reselect only if there
            /// were vertices to remove.
            /// </summary>
            public void Clear()
            {
                link.SetVertices(null);
            }
        }

        /// <summary>
        /// Network membership is held by the networks: changes call HandleLinkAdded or
        /// HandleLinkRemoved, and reads go through GetNetworks. While the parent has simulation
        /// data, IsReadOnly is true and Add, Clear and Remove throw NotSupportedException.
        /// </summary>
        private class NetworkCollection : ILinkNetworks
        {
            readonly RouteLink link;
            internal NetworkCollection(RouteLink link)
            {
                this.link = link;
            }

            /// <summary>
            /// Anything other than a NetworkElement throws ArgumentException; nothing checks
            /// whether the network already holds the link.
            /// </summary>
            public void Add(INetworkElementObject item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                NetworkElement network = item as NetworkElement ?? throw new ArgumentException(nameof(item));

                if (link.Parent.HasSimulationData())
                {
                    throw new NotSupportedException();
                }

                network.HandleLinkAdded(link);
            }

            public void Clear()
            {
                if (link.Parent.HasSimulationData())
                {
                    throw new NotSupportedException();
                }
                // GetNetworks(false) scans Parent.Connectors, so each network that reports a link
                // to this object is told to remove it.
                foreach (NetworkElement network in link.GetNetworks(false))
                {
                    network.HandleLinkRemoved(link);
                }
            }

            public bool Contains(INetworkElementObject item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                NetworkElement network = item as NetworkElement ?? throw new ArgumentException(nameof(item));
                return link.GetNetworks(false).Contains(network);
            }

            public void CopyTo(INetworkElementObject[] array, int arrayIndex)
            {
                // Unlike the other members, CopyTo asks for the run-space list when a run is
                // active, so it can differ from Count and the enumerator.
                link.GetNetworks(true).ConvertAll(_ => (INetworkElementObject)_).CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return link.GetNetworks(false).Count; }
            }

            public bool IsReadOnly
            {
                get { return link.Parent.HasSimulationData(); }
            }

            public bool Remove(INetworkElementObject item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }

                NetworkElement network = item as NetworkElement ?? throw new ArgumentException(nameof(item));
                if (link.Parent.HasSimulationData())
                {
                    throw new NotSupportedException();
                }

                // Returns false without calling the network when it does not currently report a
                // link to this object.
                if (!link.GetNetworks(false).Contains(network))
                {
                    return false;
                }

                network.HandleLinkRemoved(link);
                return true;
            }

            #region System.Collections.Generic.IEnumerable<INetworkElementObject> Members

            public IEnumerator<INetworkElementObject> GetEnumerator()
            {
                return link.GetNetworks(false).GetEnumerator();
            }

            #endregion

            #region System.Collections.IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
            #endregion
        }

        /// <summary>
        /// Builds a vertex with one coordinate replaced; each grid lambda keeps the other two
        /// coordinates as they were.
        /// </summary>
        private delegate LocationData CoordinateSetter(LocationData vertex, double value);

        /// <summary>
        /// Reads the one coordinate a grid row shows.
        /// </summary>
        private delegate double CoordinateGetter(LocationData vertex);
    }
}
