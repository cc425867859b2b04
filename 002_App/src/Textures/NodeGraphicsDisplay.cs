/*
 * Draws a facility node on the network view and keeps that drawing current during a run. The
 * node's definition supplies a shape type and a color, and the shape is redrawn when the type
 * changes. A label is created or removed depending on flow diagnostics and on whether the node is
 * selected. During a run, UpdateGraphics also places agents waiting in the node's entry queue
 * through an AlignmentPlacer. It also tells the context stack about entities in regulator queues
 * that arrived from another run space. Two pieces of state carry over between calls: a cached "has
 * regulator" flag, cleared whenever an update has no run space, and a flag recording whether the
 * previous update was deferred.
 */
namespace Textures
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using App.Collections;
    using App.Geometry;
    using App.Tools;
    using Behaviors;
    using Bindings;
    using Decorations;
    using Definitions;
    using Expressions;
    using LogExpressions;
    using ModelElements;
    using Nodes;
    using Routing;
    using Schedules;
    using DorvetecTypes;
    using Storage;
    using Visuals;
    using ElementRunSpace = LogExpressions.ElementRunSpace;

    internal class NodeGraphicsDisplay : SymbolGraphics, IAgentDisplayProvider, DisplayInstance
    {
        /// <summary>
        /// Same context the constructor passes to the base class; kept here so label and update
        /// code can ask whether flow diagnostics are shown.
        /// </summary>
        private readonly ChangeTracker changeTracker;
        /// <summary>
        /// Outline currently attached to displayGroup, or null before CreateShape succeeds or after
        /// ShapeChanged detaches it.
        /// </summary>
        private IColorable shapeGraphic;
        /// <summary>
        /// True when the previous UpdateGraphics call had reason Deferred; the first non-deferred
        /// update after that releases all placed agents.
        /// </summary>
        private bool wasDeferred;
        /// <summary>
        /// Cache for UseQueueContentsLabel: null means not yet computed, true or false is the last
        /// scan result; RefreshQueueFlags resets it to null.
        /// </summary>
        private bool? hasRegulator;
        /// <summary>
        /// Shape type that shapeGraphic was built for, compared by ShapeChanged against the node
        /// definition on each update.
        /// </summary>
        private Dorvetec.Containers.NodeShapeType currentShape = NodeObject.DefaultShapeType;
        /// <summary>
        /// Holds the visuals for queued agents placed in UpdateGraphics; DisplayForAgent and
        /// AgentsDisplays read from it, and DestroyGraphics releases everything in it.
        /// </summary>
        private readonly AlignmentPlacer agentPlacer = new AlignmentPlacer();

        public NodeGraphicsDisplay(DataSourceInfo source, IDisplayNode host, ChangeTracker context, VisualAlignment alignment, Vector3 offset, bool createGraphics = true)
            : base(source, host, context, alignment, offset, createGraphics)
        {
            this.changeTracker = context;
        }

        /// <summary>
        /// Returns true only when a shape and a display group both exist and the definition's shape
        /// type differs from currentShape; it then detaches and clears the shape, so the caller
        /// must call CreateShape. With no existing shape it returns false, so a missing shape is
        /// not recreated through this path.
        /// </summary>
        private bool ShapeChanged()
        {
            // Update the graphic for this node if necessary
            if (this.shapeGraphic == null) return false;
            if (this.displayGroup == null) return false;

            // The casts require the owner's element to be a FacilityNode whose Definition is a
            // NodeObject; any other type throws InvalidCastException.
            Dorvetec.Containers.NodeShapeType nodeShapeType = ((NodeObject)((FacilityNode)this.owner.GetElement()).Definition).ShapeType();
            if (this.currentShape != nodeShapeType)
            {
                this.displayGroup.RemoveChild(this.shapeGraphic);
                this.shapeGraphic = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// FlowRegulator nodes get the snapshot outline, and every other shape type gets the plain
        /// outline recorded as Diamond. When a display group exists, the new shape is added to it.
        /// </summary>
        private void CreateShape(IDisplayNode host)
        {
            // Draw the flow gate
            if (((NodeObject)((FacilityNode)this.owner.GetElement()).Definition).ShapeType() == Dorvetec.Containers.NodeShapeType.FlowRegulator)
            {
                this.shapeGraphic = host.GetOutlineSnapshot();
                this.currentShape = Dorvetec.Containers.NodeShapeType.FlowRegulator;
            }
            else
            {
                this.shapeGraphic = host.GetOutline();
                this.currentShape = Dorvetec.Containers.NodeShapeType.Diamond;
            }
            if (this.shapeGraphic != null)
            {
                // Without a display group the shape is still kept, just not attached, and
                // ShapeChanged will skip it because displayGroup is null.
                this.displayGroup?.AddChild((IVisualTransform)this.shapeGraphic);
            }
        }

        protected override void CreateAdditionalGraphics(IDisplayNode host, ChangeTracker context)
        {
            // Draw the flow gate
            this.CreateShape(host);
            // The shape is created before the base class builds its own graphics.
            base.CreateAdditionalGraphics(host, context);
        }

        protected override GraphicsNode CreateInitialLabel(IDisplayNode host)
        {
            // Only nodes with no ParentObject get a label at creation; for nodes with a parent,
            // UpdateGraphics adds and removes the label according to selection.
            if (((FacilityNode)this.owner.GetElement()).ParentObject == null)
            {
                return host.GetParentDisplay();
            }
            return null;
        }

        void RefreshQueueFlags()
        {
            // Forces the next UseQueueContentsLabel call to scan the run spaces again.
            this.hasRegulator = null;
        }

        /// <summary>
        /// Scans the transfer node's element run spaces once for a RegulatorNode and caches the
        /// answer, so later updates skip the scan until RefreshQueueFlags clears it.
        /// </summary>
        bool UseQueueContentsLabel(TransferNode transferNode)
        {
            if (this.hasRegulator.HasValue)
                return this.hasRegulator.Value;

            foreach (ElementRunSpace element in transferNode.ElementRunSpaces)
                if (element is RegulatorNode)
                {
                    this.hasRegulator = true;
                    return true;
                }

            this.hasRegulator = false;
            return false;
        }

        /// <summary>
        /// With flow diagnostics on and a run space that resolves to a TransferNode holding a
        /// RegulatorNode, appends four lines for the first such regulator. Otherwise it returns the
        /// base text unchanged.
        /// </summary>
        protected override string GetLabelContents(ObjectRunSpace runSpace)
        {
            string str = base.GetLabelContents(runSpace);

            if (this.changeTracker?.ShowFlowDiagnostics() == true && runSpace != null)
            {
                TransferNode transferNode = this.GetRunSpace(runSpace) as TransferNode;
                if (transferNode != null)
                {
                    RegulatorNode regulator = transferNode.ElementRunSpaces.OfType<RegulatorNode>().FirstOrDefault();
                    if (regulator != null)
                    {
                        // N2 gives two decimals with group separators in the current culture, e.g.
                        // 1234.5 becomes "1,234.50" in an English culture.
                        str += Environment.NewLine + "V: " + regulator.VolumeStatistic().Value.ToString("N2");
                        str += Environment.NewLine + "W: " + regulator.SecondaryVolumeStatistic().Value.ToString("N2");
                        // "?" is shown when the regulator reports no current inflow or outflow,
                        // instead of reading the rate.
                        str += Environment.NewLine + "InC: " + (regulator.HasCurrentFlow() ? regulator.CurrentFlowRate().ToString("N2") : "?");
                        str += Environment.NewLine + "OutC: " + (regulator.HasOutflowRate() ? regulator.OutflowRate().ToString("N2") : "?");
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// Order per refresh: rebuild the shape if its type changed, recolor it, manage the label,
        /// handle queues when a run space exists, track deferred state, then let the base class
        /// update.
        /// </summary>
        public override void UpdateGraphics(UpdateReason reason, IDisplayNode host, ChangeTracker context, Vector3 scale, DisplayGroup group, ObjectRunSpace runSpace, ContextStack contextStack)
        {
            // Update the graphic for the node if necessary
            if (this.ShapeChanged())
            {
                // Draw a new graphic if necessary
                this.CreateShape(host);
            }

            // Set the proper color
            FacilityNode node = (FacilityNode)this.owner.GetElement();
            if (this.shapeGraphic != null)
            {
                // Opaque (255) in the default display mode; any other mode draws the shape at
                // alpha 128, about half transparent.
                int alpha = 255;
                if (this.displayMode != default)
                {
                    alpha = 128;
                }
                this.shapeGraphic.SetColor(System.Drawing.Color.FromArgb(alpha, ((NodeObject)node.Definition).GetNodeColor()));
            }

            // create and destroy the label, if necessary
            if (this.UseLabel)
            {
                // In diagnostics mode the label is created if absent and never removed here,
                // regardless of selection.
                if (this.changeTracker?.ShowFlowDiagnostics() ?? false)
                {
                    if (this.label == null && this.displayGroup != null)
                    {
                        this.label = host.GetFaceList();
                        if (this.label != null)
                        {
                            ((IVisualTransform)this.label).SetToggleState(true);
                            this.displayGroup.AddChild((IVisualTransform)this.label);
                        }
                    }
                }
                else if (node.ParentObject != null)
                {
                    // For nodes with a parent, the label exists only while the owner is in the
                    // current selection: it is created on selection and removed on deselection.
                    if (this.owner.Context.Selection().Contains((IPositionable)this.owner) && this.label == null && this.displayGroup != null)
                    {
                        this.label = host.GetFaceList();
                        if (this.label != null)
                        {
                            ((IVisualTransform)this.label).SetToggleState(true);
                            this.displayGroup.AddChild((IVisualTransform)this.label);
                        }
                    }
                    else if (!this.owner.Context.Selection().Contains((IPositionable)this.owner) && this.label != null)
                    {
                        this.displayGroup?.RemoveChild(this.label);
                        this.label = null;
                    }
                }
            }

            if (runSpace != null)
            {
                TransferNode transferNode = this.GetRunSpace(runSpace) as TransferNode;
                // Entry-queue agents are placed only when the owner shows queues and the element
                // has a Parent; a null transferNode or queue skips placement.
                if (this.owner.ShowsQueue() && this.owner.GetElement().Parent != null)
                {
                    VolumeWeightRunSpace volumeWeight = transferNode?.GetParkingStation().EntryQueue();
                    if (volumeWeight != null)
                        this.agentPlacer?.PlaceQueue((EntityKind)volumeWeight, null, null, scale, this.owner.Position + this.Offset, Vector3.NEGATIVE_UNIT_Z, ActiveVisual.AlignmentType.None, ActiveVisual.Options.None, context, group, contextStack, null, null);
                }
                // Regulator queues are walked only for transfer nodes that refresh the cost center
                // and contain a regulator (cached via hasRegulator).
                if (transferNode != null && transferNode.RefreshesCostCenter() && this.UseQueueContentsLabel(transferNode))
                {
                    foreach (ElementRunSpace element in transferNode.ElementRunSpaces)
                    {
                        RegulatorNode regulator = element as RegulatorNode;
                        if (regulator != null)
                        {
                            // The using block disposes the queue enumerator even if notification
                            // throws.
                            using (EntryQueue<TransferRequest>.EntryEnumerator entries = regulator.RegulatorQueue().GetItemQueue().CreateEnumerator())
                            {
                                while (entries.MoveNext())
                                {
                                    TravelingEntity entity = entries.Current.GetItem().GetEntity();
                                    // Only tracked entities with a pending link whose CreationTime
                                    // check is false are considered; the cast assumes the entity
                                    // is a PopulationAgent.
                                    if (entity != null && !((PopulationAgent)entity).CreationTime() && entity.IsTracked() && entity.GetPendingLink() != null)
                                    {
                                        // Only entities whose previous node belongs to a different
                                        // run space are reported; those from this node's own run
                                        // space are skipped.
                                        if (entity.GetPreviousNode()?.ParentRunSpace != null && entity.GetPreviousNode().ParentRunSpace != runSpace)
                                        {
                                            // Mapping the previous node's definition to a display
                                            // needs a NetworkModelView context; with any other
                                            // context nothing is notified.
                                            NetworkModelView modelView = context as NetworkModelView;
                                            if (modelView != null)
                                            {
                                                IExportContext2 startObject = (IExportContext2)entity.GetPreviousNode().ParentRunSpace.ElementDefinition;
                                                DataSourceInfo startNode = modelView.GetViewFor(startObject);
                                                if (startNode != null)
                                                {
                                                    SymbolGraphics startDisplay = context.GetDisplay(startNode) as SymbolGraphics;
                                                    if (startDisplay != null)
                                                    {
                                                        Vector3 start = startDisplay.GetSymbolOffset();
                                                        // The entity is reported at the start display's
                                                        // symbol offset, with identity rotation and no path
                                                        // points, inside that display's group.
                                                        contextStack?.Notify((PopulationAgent)entity, LocationData.Origin, start, Quaternion.IDENTITY, Array.Empty<LocationData>(), ((ElementGraphics)startDisplay).GetDisplayGroup());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no run space the regulator cache is reset, so the next run re-scans its run
                // spaces.
                this.RefreshQueueFlags();
            }

            // Placed agents survive a chain of deferred updates and are released on the first
            // update whose reason is not Deferred.
            if (this.wasDeferred && reason != UpdateReason.Deferred)
                this.agentPlacer?.ReleaseAll();
            this.wasDeferred = reason == UpdateReason.Deferred;

            base.UpdateGraphics(reason, host, context, scale, group, runSpace, contextStack);
        }

        public override void DestroyGraphics(DisplayGroup group)
        {
            // Agents are released before the base class tears down the rest of the graphics.
            this.agentPlacer.ReleaseAll();
            base.DestroyGraphics(group);
        }

        public IVisualTransform DisplayForAgent(PopulationAgent agent)
        {
            // Looks up the visual the placer created for this agent.
            return this.agentPlacer.FindNode(agent);
        }

        public IEnumerable<IVisualTransform> AgentsDisplays => this.agentPlacer.AllNodes();

    }
}
