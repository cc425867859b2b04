/*
 * Draws an object as a symbol whose attachments each get a child display, with a text label node
 * added on demand. Child displays live in childGroup under the base display group. They are offset
 * by the negated element location and scaled by the inverse of the current scale, so they sit
 * relative to the object at their own size. UpdateGraphics runs the base update and re-syncs
 * children with the owner's attachments only when the attachments version changes. It then updates
 * every child and adds, retexts or removes the label. A segmented draw type on a PStat lays the
 * symbol along segment vertices.
 */
namespace Textures
{
    using App.Geometry;
    using App.Tools;
    using Behaviors;
    using Expressions;
    using ModelHelpers;
    using Nodes;
    using Schedules;
    using DorvetecTypes;
    using Storage;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Visuals;

    internal class SegmentedLinkDisplay : SymbolGraphics
    {
        private readonly ObjectRunSpace runSpace;
        private readonly bool isPStat;
        private DisplayGroup childGroup;
        private GraphicsNode labelNode;
        /// <summary>
        /// Maps each attachment to the display built for it; the keys are compared with the owner's
        /// attachments to find additions and removals.
        /// </summary>
        private readonly Dictionary<IDisplayContainer, DisplayInstance> childDisplays = new Dictionary<IDisplayContainer, DisplayInstance>();
        /// <summary>
        /// Version of the owner's attachments at the last sync; it starts at -1, so the first
        /// update syncs unless the owner also reports -1.
        /// </summary>
        private int lastChildrenVersion = -1;

        public SegmentedLinkDisplay(DataSourceInfo drawing, IDisplayNode display2d, ChangeTracker display, ObjectRunSpace runSpace, bool isPStat) : base(drawing, display2d, display, VisualAlignment.Alignment0, Vector3.ZERO, false)
        {
            this.runSpace = runSpace;
            this.isPStat = isPStat;
            // childGroup must exist before CreateAdditionalGraphics, which adds each attachment's
            // display to it.
            this.childGroup = display2d.GetStyle();
            base.displayGroup.AddChild((IVisualTransform)this.childGroup);
            this.CreateAdditionalGraphics(display2d, display);
            (this.displayGroup as IVisualTransform).SetEndpoint((IPositionable)new ObjectMarker(runSpace));
        }

        protected override bool UseLabel
        {
            get
            {
                return false;
            }
        }

        protected override bool UseIndicator
        {
            get
            {
                return false;
            }
        }

        protected override bool DoStaticLocationUpdates
        {
            get
            {
                return false;
            }
        }

        protected override bool UseFlowMaterialEllipse
        {
            get
            {
                return false;
            }
        }

        private Vector3 ChildOffset
        {
            get
            {
                // Negated element location, e.g. a location of (5,0,2) gives (-5,0,-2), which
                // places children relative to the object.
                return -PointFormatter.ToVector(this.owner.GetElement().Location);
            }
        }

        private void AddChildDisplay(IDisplayContainer container, IDisplayNode display2d, ChangeTracker display)
        {
            // Each top-level visual of the new child display joins childGroup.
            DisplayInstance element = container.CreateDisplayInstance(display2d, display, VisualAlignment.Alignment2, this.ChildOffset);
            this.childDisplays[container] = element;
            foreach (IVisualTransform kb in element.TopLevelDisplays)
            {
                this.childGroup.AddChild(kb);
            }
        }

        private void RemoveChildDisplay(IDisplayContainer container)
        {
            DisplayInstance element = null;
            // Containers without a display are ignored.
            if (this.childDisplays.TryGetValue(container, out element))
            {
                element.DestroyGraphics(this.childGroup);
                this.childDisplays.Remove(container);
            }
        }

        protected override ObjectRunSpace GetRunSpace(ObjectRunSpace key)
        {
            return this.runSpace;
        }

        protected override ObjectRunSpace GetParentRunSpace(ObjectRunSpace key)
        {
            if (key != null)
            {
                return key.CurrentParentObjectRunSpace;
            }
            return null;
        }

        protected override SymbolInstance GetInitialStaticSymbol(ChangeTracker display)
        {
            if (this.runSpace != null)
            {
                // Prefers the snapshot's symbol for this object under its current parent, and
                // falls back to the base choice when runSpace is null or the snapshot has no
                // element.
                LinkSnapshot kx = this.owner.GetSymbolSnapshot(this.runSpace, this.GetParentRunSpace(this.runSpace), -1);
                if (kx.Element != null)
                {
                    return kx.Element;
                }
            }
            return base.GetInitialStaticSymbol(display);
        }

        protected override void CreateAdditionalGraphics(IDisplayNode display2d, ChangeTracker display)
        {
            // Null attachments means no child displays, but the base's additional graphics are
            // still built.
            if (this.owner.Attachments != null)
            {
                foreach (IDisplayContainer container in this.owner.Attachments)
                {
                    this.AddChildDisplay(container, display2d, display);
                }
            }
            base.CreateAdditionalGraphics(display2d, display);
        }

        public bool GetLabel()
        {
            return this.owner.ShowsLabel();
        }

        private bool IsSegmented
        {
            get
            {
                // Segmented layout needs both the owner's segmented draw type and the PStat flag.
                return this.owner.GetDrawType() == EvlaRex.EntityDrawType.Segmented && this.isPStat;
            }
        }

        protected override bool PutStaticSymbolInGroup
        {
            get
            {
                // In segmented layout the static symbol is kept out of the group.
                return !this.IsSegmented;
            }
        }

        protected override List<Vector3> LayoutVertices
        {
            get
            {
                if (!this.IsSegmented)
                {
                    return base.LayoutVertices;
                }
                List<LocationData> list = new List<LocationData>(10);
                ((this.runSpace as TravelingEntity))?.AddSegmentVertices(list);
                PopulationAgent vw = this.runSpace as PopulationAgent;
                // When the entity supplies no segment vertices, a PopulationAgent falls back to
                // its back and front edges.
                if (list.Count == 0 && (vw != null))
                {
                    list.Add(vw.BackEdgeLocation);
                    list.Add(vw.FrontEdgeLocation);
                }
                // Two equal points are pushed apart: both at (10,0,0) with front direction (1,0,0)
                // and length 4 move the first point to (6,0,0).
                if ((list.Count == 2) && (list[0] == list[1]))
                {
                    list[0] = list[0] + (-vw.FrontEdgeDirection * this.runSpace.SizeLength());
                }
                // Reversal puts the last vertex first; the fallback [back, front] becomes [front,
                // back].
                list.Reverse();
                List<Vector3> list2 = new List<Vector3>(list.Count);
                foreach (LocationData bb in list)
                {
                    list2.Add(bb.ToVector3());
                }
                return list2;
            }
        }

        protected override IPositionable LinearSourceObject
        {
            get
            {
                return new ObjectMarker(this.runSpace);
            }
        }

        public override void UpdateGraphics(UpdateReason reason, IDisplayNode display2d, ChangeTracker display, Vector3 scale, DisplayGroup ry, ObjectRunSpace k, ContextStack f)
        {
            base.UpdateGraphics(reason, display2d, display, scale, ry, k, f);
            if (this.childGroup != null)
            {
                // Dividing unit scale by currentScale cancels the base scale for attachments.
                this.childGroup.SetScale(Vector3.UNIT_SCALE / this.currentScale);
            }
            if (this.owner != null)
            {
                // Children are re-synced only when the owner's attachments version moves.
                if (this.lastChildrenVersion != this.owner.GetAttachmentsVersion())
                {
                    IEnumerable<IDisplayContainer> added = null;
                    if (this.owner.Attachments != null)
                    {
                        // Except yields attachments with no display yet and displays whose
                        // attachment is gone; null attachments removes every child.
                        added = this.owner.Attachments.Except<IDisplayContainer>(this.childDisplays.Keys);
                    }
                    IEnumerable<IDisplayContainer> removed = null;
                    if (this.owner.Attachments != null)
                    {
                        removed = this.childDisplays.Keys.Except<IDisplayContainer>(this.owner.Attachments);
                    }
                    else
                    {
                        removed = this.childDisplays.Keys;
                    }
                    if (added != null)
                    {
                        // ToArray takes a snapshot first, because adding and removing change
                        // childDisplays, which the lazy Except queries read from.
                        foreach (IDisplayContainer container in added.ToArray<IDisplayContainer>())
                        {
                            this.AddChildDisplay(container, display2d, display);
                        }
                    }
                    if (removed != null)
                    {
                        foreach (IDisplayContainer container in removed.ToArray<IDisplayContainer>())
                        {
                            this.RemoveChildDisplay(container);
                        }
                    }
                    // The version is recorded after both passes, so the next update skips the sync
                    // unless attachments change again.
                    this.lastChildrenVersion = this.owner.GetAttachmentsVersion();
                }
                foreach (DisplayInstance la in this.childDisplays.Values)
                {
                    // The offset is reapplied each update, since the element location can move.
                    la.Offset = this.ChildOffset;
                    la.UpdateGraphics(reason, display2d, display, scale, this.childGroup, this.GetRunSpace(k), f);
                }
                string str = this.owner.GetLabelFor(this.runSpace, this.GetParentRunSpace(this.runSpace));
                // The label node is created on the first non-blank text and removed when the text
                // becomes blank or whitespace.
                if (!string.IsNullOrWhiteSpace(str))
                {
                    if (this.labelNode == null)
                    {
                        this.labelNode = display2d.GetChildDisplays();
                        base.displayGroup.AddChild((IVisualTransform)this.labelNode);
                    }
                    this.labelNode.SetText(str);
                }
                else if (this.labelNode != null)
                {
                    base.displayGroup.RemoveChild(this.labelNode);
                    this.labelNode = null;
                }
            }
        }

        public override void DestroyGraphics(DisplayGroup oldRyGroup)
        {
            // Children are destroyed before childGroup and the label are detached, and the base is
            // torn down last.
            foreach (KeyValuePair<IDisplayContainer, DisplayInstance> pair in this.childDisplays)
            {
                pair.Value.DestroyGraphics(this.childGroup);
            }
            this.childDisplays.Clear();
            if (this.childGroup != null)
            {
                base.displayGroup.RemoveChild(this.childGroup);
                this.childGroup = null;
            }
            if (this.labelNode != null)
            {
                base.displayGroup.RemoveChild(this.labelNode);
                this.labelNode = null;
            }
            base.DestroyGraphics(oldRyGroup);
        }

        public override IEnumerable<DisplayInstance> ChildDisplays
        {
            get
            {
                // Appending the attachment displays lets searches that flatten ChildDisplays reach
                // them.
                return base.ChildDisplays.Concat<DisplayInstance>(this.childDisplays.Values);
            }
        }
    }
}
