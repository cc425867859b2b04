/*
 * Represents an external node element on the canvas, in the property grid and in XML, delegating
 * most calls to the wrapped element. It also follows the element's node class: when the class
 * reference changes, it moves its change subscription to the class's secondary context. It then
 * re-reads that context's external symbol and reports a graphics change. Position is read from,
 * and Offset written to, the node's stored location in the model definition, converted by
 * PointFormatter. The nested NodeClassDisplay draws an outline shape in the class's color at that
 * location. When the class context has symbols, it adds a symbol group placed by
 * ChildDisplayDataProvider at the node position plus the symbol center.
 */
namespace Visuals
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml;
    using App.Geometry;
    using App.Tools;
    using Behaviors;
    using Decorations;
    using Experimentation;
    using Expressions;
    using ModelElements;
    using Nodes;
    using PropertyGrid;
    using PropertyGrid2;
    using Schedules;
    using DorvetecTypes;
    using Storage;
    using Textures;

    internal class NodeClassVisual : IDisplayContainer, IPositionable, IGridObject, IOwnedByBag, INotifyPropertyChanged, IDeletable, IRotationAware
    {
        /// <summary>
        /// The wrapped element; grid data, ownership, deletion, XML and rotation settings all
        /// delegate to it.
        /// </summary>
        private readonly ExternalNodeElement node;
        /// <summary>
        /// Model context for this node; it is cast to both ChangeTracker (for notifications) and
        /// ModelContext (for the stored location), so it must implement both.
        /// </summary>
        private readonly ExternalInfoProvider provider;
        /// <summary>
        /// Last node class seen; OnNodePropertyChanged compares it to the element's current
        /// NodeReference to detect a real class change.
        /// </summary>
        private NodeObject nodeClass;
        /// <summary>
        /// Secondary context of nodeClass that this visual is subscribed to; null when there is no
        /// class or its context is not an ExternalInfoProvider.
        /// </summary>
        private ExternalInfoProvider nodeClassProvider;
        /// <summary>
        /// External symbol read from nodeClassProvider; null whenever there is no such provider.
        /// </summary>
        private Symbol symbol;

        public NodeClassVisual(ExternalNodeElement node, ExternalInfoProvider provider)
        {
            this.node = node;
            this.provider = provider;
            // Subscribing before RefreshNodeClass means later class renames are picked up.
            this.node.PropertyChanged += new PropertyChangedEventHandler(this.OnNodePropertyChanged);
            this.nodeClass = this.node.NodeReference;
            // No change notification during construction, since the visual is not displayed yet.
            this.RefreshNodeClass(false);
        }

        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to NodeClassName changes that actually point to a different class
            // object; a rename to the same class does nothing.
            if (e.PropertyName == "NodeClassName" && this.nodeClass != this.node.NodeReference)
            {
                this.nodeClass = this.node.NodeReference;
                this.RefreshNodeClass(true);
            }
        }

        /// <summary>
        /// Clears the symbol, unsubscribes from the previous class context, and subscribes to the
        /// new one when it is an ExternalInfoProvider. It reads that context's symbol and, if
        /// asked, raises a graphics change for this visual. With a null class, the symbol stays
        /// null and no subscription is made.
        /// </summary>
        private void RefreshNodeClass(bool notify = true)
        {
            this.symbol = null;

            if (this.nodeClassProvider != null)
            {
                ((ChangeTracker)this.nodeClassProvider).RemoveModelEntityChangedHandler(new EventHandler<ChangeTracker.ModelEntityChangedArgs>(this.OnProviderChanged));
            }
            this.nodeClassProvider = this.nodeClass?.GetSecondaryContext() as ExternalInfoProvider;
            if (this.nodeClassProvider != null)
            {
                ((ChangeTracker)this.nodeClassProvider).AddModelEntityChangedHandler(new EventHandler<ChangeTracker.ModelEntityChangedArgs>(this.OnProviderChanged));
                this.symbol = this.nodeClassProvider.GetExternalSymbol();
            }
            if (notify)
            {
                ((ChangeTracker)this.provider).NotifyChanged((IDisplayContainer)this, ChangeTracker.ChangeKind.Graphics, true);
            }
        }

        private void OnProviderChanged(object sender, ChangeTracker.ModelEntityChangedArgs e)
        {
            // The class context changed, so the symbol is re-read and the display is told to
            // redraw.
            this.symbol = this.nodeClassProvider.GetExternalSymbol();
            ((ChangeTracker)this.provider).NotifyChanged((IDisplayContainer)this, ChangeTracker.ChangeKind.Graphics, true);
        }

        public ExternalNodeElement GetNodeObject()
        {
            return this.node;
        }

        public void Delete(ChangeTracker context)
        {
            // Deletion is routed through the element's parent, which removes the node.
            this.node.Parent.DeleteNode(this.node);
        }

        public List<IRenderableItem> Handles
        {
            get
            {
                return null;
            }
        }

        public DisplayInstance CreateDisplayInstance(IDisplayNode host, ChangeTracker context, VisualAlignment alignment, Vector3 offset)
        {
            // Alignment is not passed on; the display only uses the offset.
            return new NodeClassDisplay(this, host, context, offset);
        }

        public AxisAlignedBox BoundingBox
        {
            get
            {
                // A box grown around the single point Position, so it has no extent.
                AxisAlignedBox box = new AxisAlignedBox();
                box.Merge(this.Position);
                return box;
            }
        }

        /// <summary>
        /// Adds the offset to the node's stored location and writes it back; mode is ignored. For
        /// example, a stored location at (1,0,2) offset by (3,0,0) becomes (4,0,2), up to
        /// PointFormatter's conversion.
        /// </summary>
        public void Offset(Vector3 offset, ModeKind mode)
        {
            LocationData location = ((ModelContext)this.provider).Definition().GetNodeTime(this.node);
            location += PointFormatter.ToLocation(offset);
            ((ModelContext)this.provider).Definition().SetNodeTime(this.node, location);
        }

        public Vector3 Position
        {
            get
            {
                return PointFormatter.ToVector(((ModelContext)this.provider).Definition().GetNodeTime(this.node));
            }
        }

        public string GetGridObjectClassName()
        {
            return this.node.GetGridObjectClassName();
        }

        public string GetGridObjectDescription()
        {
            return this.node.GetGridObjectDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return this.node.InstanceName;
        }

        public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition owner)
        {
            return this.node.GetGridPropertyItemList(items, owner);
        }

        public bool IsOwnedBy(Bindings.ObjectDefinition owner)
        {
            return this.node.IsOwnedBy(owner);
        }

        /// <summary>
        /// Handlers are attached directly to the wrapped element, so subscribers receive its
        /// property changes with the element as sender.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                if (this.node != null)
                {
                    this.node.PropertyChanged += value;
                }
            }
            remove
            {
                if (this.node != null)
                {
                    this.node.PropertyChanged -= value;
                }
            }
        }

        public void WriteToXml(XmlWriter writer, SymbolExportWriter context)
        {
            this.GetNodeObject().WriteElementXml(writer, context);
        }

        public void ReadFromXml(XmlReader reader, Xml.XmlReadContext context)
        {
            // Reads with the UniqueNames load mode; the context is cast to the global
            // Xml.XmlReadContext type.
            this.GetNodeObject().ReadXml(reader, (global::Xml.XmlReadContext)context, ExternalNodeElement.LoadMode.UniqueNames);
        }

        public bool SupportsRotationChangesLocation
        {
            get
            {
                // Parent rotation may move this node; whether it does is stored on the element.
                return true;
            }
        }

        public bool ParentRotationChangesLocation
        {
            get
            {
                return this.node.GetRotationChangesLocation();
            }
            set
            {
                this.node.SetRotationChangesLocation(value);
            }
        }

        public bool SupportsRotationChangesOrientation
        {
            get
            {
                // Orientation never follows parent rotation, and the setter below discards its
                // value.
                return false;
            }
        }

        public bool ParentRotationChangesOrientation
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Draws the node's outline shape and, when available, a symbol group, rebuilding the shape
        /// when the class's shape type changes.
        /// </summary>
        private class NodeClassDisplay : DisplayInstance
        {
            private readonly NodeClassVisual owner;
            private IColorable shape;
            private DisplayInstance symbolDisplay;
            private Vector3 offset;
            /// <summary>
            /// Shape type the current shape was built for; the default type is used when the
            /// element has no class.
            /// </summary>
            private Dorvetec.Containers.NodeShapeType shapeType;

            public NodeClassDisplay(NodeClassVisual owner, IDisplayNode host, ChangeTracker context, Vector3 offset)
            {
                this.shapeType = NodeObject.DefaultShapeType;
                this.owner = owner;
                if (this.owner.GetNodeObject().NodeReference != null)
                {
                    this.shapeType = this.owner.GetNodeObject().NodeReference.ShapeType();
                }
                this.Offset = offset;
                this.CreateShape(host);
                // Runs one immediate update with unit scale and no group, run space or context
                // stack, so color and position are set on creation.
                this.UpdateGraphics(UpdateReason.Immediate, host, context, Vector3.UNIT_SCALE, null, null, null);
            }

            /// <summary>
            /// FlowRegulator uses the snapshot outline and any other type the plain outline; the
            /// shape is then linked to the owner through SetEndpoint.
            /// </summary>
            private void CreateShape(IDisplayNode host)
            {
                if (this.shapeType == Dorvetec.Containers.NodeShapeType.FlowRegulator)
                {
                    this.shape = host.GetOutlineSnapshot();
                }
                else
                {
                    this.shape = host.GetOutline();
                }
                ((IVisualTransform)this.shape).SetEndpoint((IPositionable)this.owner);
            }

            public void UpdateGraphics(UpdateReason reason, IDisplayNode host, ChangeTracker context, Vector3 scale, DisplayGroup group, ObjectRunSpace runSpace, ContextStack contextStack)
            {
                Dorvetec.Containers.NodeShapeType currentShapeType = NodeObject.DefaultShapeType;
                if (this.owner.GetNodeObject().NodeReference != null)
                {
                    currentShapeType = this.owner.GetNodeObject().NodeReference.ShapeType();
                }
                // On a shape type change, DestroyGraphics removes both the shape and any symbol
                // display before the new shape is built; the symbol display is recreated further
                // down if symbols exist.
                if (this.shapeType != currentShapeType)
                {
                    this.shapeType = currentShapeType;
                    this.DestroyGraphics(group);
                    this.CreateShape(host);
                }
                if (this.owner.GetNodeObject().NodeReference != null)
                {
                    // Uses the class color, or NodeObject.DefaultColor when the element has no
                    // class.
                    this.shape.SetColor(this.owner.GetNodeObject().NodeReference.GetNodeColor());
                }
                else
                {
                    this.shape.SetColor(NodeObject.DefaultColor);
                }
                LocationData location = ((ModelContext)this.owner.provider).Definition().GetNodeTime(this.owner.node);
                ((IVisualTransform)this.shape).MoveTo(PointFormatter.ToVector(location) + this.Offset);
                ExternalInfoProvider nodeProvider = this.owner.GetNodeObject().NodeReference?.GetSecondaryContext() as ExternalInfoProvider;
                // With no class context or no symbols, an existing symbol display is destroyed and
                // the method returns; if none existed, the checks below leave it null.
                if (nodeProvider == null || nodeProvider.GetSymbols().Count == 0)
                {
                    if (this.symbolDisplay != null)
                    {
                        this.symbolDisplay.DestroyGraphics(group);
                        this.symbolDisplay = null;
                        return;
                    }
                }
                // The symbol display is created lazily, the first time the class context reports
                // at least one symbol.
                if (this.symbolDisplay == null && nodeProvider?.GetSymbols().Count > 0)
                {
                    this.symbolDisplay = new SymbolInstance.SymbolDisplayGroup(new ChildDisplayDataProvider(this.owner), host, context, VisualAlignment.Alignment1, Vector3.ZERO, null);
                }
                this.symbolDisplay?.UpdateGraphics(reason, host, context, scale, group, runSpace, contextStack);
            }

            /// <summary>
            /// Destroys the symbol display and the shape; with a group the shape is removed from
            /// it, otherwise its endpoint link is undone through LinkEndpoint.
            /// </summary>
            public void DestroyGraphics(DisplayGroup group)
            {
                if (this.symbolDisplay != null)
                {
                    this.symbolDisplay.DestroyGraphics(group);
                    this.symbolDisplay = null;
                }
                if (this.shape != null)
                {
                    if (group != null)
                    {
                        group.RemoveChild(this.shape);
                    }
                    else
                    {
                        ((IVisualTransform)this.shape).LinkEndpoint();
                    }
                    this.shape = null;
                }
            }

            public IEnumerable<IVisualTransform> TopLevelDisplays
            {
                get
                {
                    // Yields the shape even after DestroyGraphics has set it to null.
                    yield return (IVisualTransform)this.shape;
                }
            }

            public Vector3 Offset
            {
                get
                {
                    return this.offset;
                }
                set
                {
                    this.offset = value;
                }
            }

            public IEnumerable<DisplayInstance> ChildDisplays
            {
                get
                {
                    return null;
                }
            }

            public IDisplayContainer Source
            {
                get
                {
                    return this.owner;
                }
            }

            public IEnumerable<IMaterial> AppliedMaterials
            {
                get
                {
                    return null;
                }
            }

            /// <summary>
            /// Supplies the symbol group with the owner's position and current symbol, a fixed zero
            /// rotation about Y, unit scale, and no materials or layout vertices.
            /// </summary>
            private class ChildDisplayDataProvider : SymbolInstance.SymbolHandler
            {
                private readonly NodeClassVisual owner;

                public ChildDisplayDataProvider(NodeClassVisual owner)
                {
                    this.owner = owner;
                }

                public Vector3 Location
                {
                    get
                    {
                        // Node position shifted by the symbol's center, e.g. position (10,0,5)
                        // with center (1,0,1) gives (11,0,6); with no symbol the node position is
                        // used.
                        return this.owner.Position + (this.owner.symbol?.GetCenter() ?? Vector3.ZERO);
                    }
                }

                public List<Vector3> LinearLayoutVertices
                {
                    get
                    {
                        return null;
                    }
                }

                public IDisplayContainer NotifyObject
                {
                    get
                    {
                        return this.owner;
                    }
                }

                public Vector3 RotationDirection
                {
                    get
                    {
                        // The X axis rotated by RotationOrientation; with the zero-angle rotation
                        // below this is Vector3.UNIT_X.
                        return this.RotationOrientation * Vector3.UNIT_X;
                    }
                }

                public Quaternion RotationOrientation
                {
                    get
                    {
                        return new Quaternion(0d, Vector3.UNIT_Y);
                    }
                }

                public bool UseLocalParameters
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsAnimated
                {
                    get
                    {
                        return true;
                    }
                }

                public IEnumerable<SurfacePathDecoration> SurfaceMaterials
                {
                    get
                    {
                        return Enumerable.Empty<SurfacePathDecoration>();
                    }
                }

                public Symbol Symbol
                {
                    get
                    {
                        return this.owner.symbol;
                    }
                }

                public Vector3 SymbolScale
                {
                    get
                    {
                        return Vector3.UNIT_SCALE;
                    }
                }

                public void UpdateMaterials(DisplayBuilder builder, IDisplayNode host, DisplayInstance instance)
                {
                }
            }
        }
    }
}
