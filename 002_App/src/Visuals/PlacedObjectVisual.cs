/*
 * Shows an object placed through an object reference property as a symbol. The constructor
 * resolves the referenced object definition and, when its secondary context is an
 * ExternalInfoProvider, reads its symbol and subscribes to that context's changes. Each change
 * re-reads the symbol and raises a graphics change. Position, yaw and size come from the property,
 * and the size is turned into a scale relative to the symbol's own dimensions. InstanceDataAdapter
 * passes these values to the SymbolDisplayGroup created by CreateDisplayInstance.
 */
namespace Visuals
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using App.Geometry;
    using App.Tools;
    using Behaviors;
    using Decorations;
    using Experimentation;
    using Expressions;
    using Expressions2;
    using ModelElements;
    using PropertyGrid;
    using PropertyGrid2;
    using Schedules;
    using DorvetecTypes;
    using Textures;
    using ObjectReferenceProperty = ModelElements.ObjectReferenceProperty;

    internal class PlacedObjectVisual : IDisplayContainer, IPositionable, IGridObject
    {
        /// <summary>
        /// Object definition resolved once from the property with a null argument; later changes to
        /// the property do not update it.
        /// </summary>
        private readonly Storage.ObjectDefinition definition;
        private readonly ObjectReferenceProperty property;
        private readonly ExternalInfoProvider provider;
        /// <summary>
        /// Fixed for this visual's lifetime; null when the definition's secondary context is not an
        /// ExternalInfoProvider, and then no change subscription exists.
        /// </summary>
        private readonly ExternalInfoProvider symbolProvider;
        /// <summary>
        /// Current external symbol; stays null when there is no symbol provider.
        /// </summary>
        private Symbol symbol;

        public PlacedObjectVisual(ExternalInfoProvider provider, ObjectReferenceProperty property)
        {
            this.provider = provider;
            this.property = property;
            this.definition = property.GetObjectDefinition(null);
            this.symbolProvider = this.GetInstanceData().GetSecondaryContext() as ExternalInfoProvider;
            if (this.symbolProvider != null)
            {
                ((ChangeTracker)this.symbolProvider).AddModelEntityChangedHandler(new EventHandler<ChangeTracker.ModelEntityChangedArgs>(this.OnProviderChanged));
                this.symbol = this.symbolProvider.GetExternalSymbol();
            }
        }

        private void OnProviderChanged(object sender, ChangeTracker.ModelEntityChangedArgs e)
        {
            // Re-reads the symbol so scale and display follow edits to the referenced object, then
            // asks for a redraw.
            this.symbol = this.symbolProvider.GetExternalSymbol();
            ((ChangeTracker)this.GetProvider()).NotifyChanged((IDisplayContainer)this, ChangeTracker.ChangeKind.Graphics, true);
        }

        public Storage.ObjectDefinition GetInstanceData()
        {
            return this.definition;
        }

        public ObjectReferenceProperty GetObjectInstance()
        {
            return this.property;
        }

        private ExternalInfoProvider GetProvider()
        {
            return this.provider;
        }

        public Vector3 Position
        {
            get
            {
                // The property's initial offset, or the origin when none is set.
                Direction3D? offset = this.GetObjectInstance().GetInitialObjectOffset();
                if (!offset.HasValue)
                {
                    return Vector3.ZERO;
                }
                return offset.GetValueOrDefault().ToVector3();
            }
        }

        private double GetYaw()
        {
            // A missing yaw defaults to 90 before conversion by ToDisplayAngle.
            return DataSourceInfo.ToDisplayAngle(this.GetObjectInstance().GetYawValue().GetValueOrDefault(90d));
        }

        /// <summary>
        /// Scale that stretches the symbol to the property's size, per axis in width, depth, height
        /// order. For example, size 4×2×3 over a symbol of 2×1×1 gives (2,2,3). Without a size or a
        /// symbol the scale is unit.
        /// </summary>
        private Vector3 GetSymbolScale()
        {
            ResizeInfo? size = this.GetObjectInstance().GetSizeValue();
            if (!size.HasValue)
            {
                return Vector3.UNIT_SCALE;
            }
            if (this.symbol == null)
            {
                return Vector3.UNIT_SCALE;
            }
            Vector3 symbolSize = new Vector3(this.symbol.GetWidth(), this.symbol.GetDepth(), this.symbol.GetHeight());
            return new Vector3(size.Value.Width, size.Value.Depth, size.Value.Height) / symbolSize;
        }

        public AxisAlignedBox BoundingBox
        {
            get
            {
                // Depth spans X and width spans Z, both centered on Position, while height rises
                // from Position along Y. For example, depth 2, width 4 and height 3 at the origin
                // give (-1,0,-2) to (1,3,2); neither yaw nor size scaling is applied.
                double halfDepth = this.symbol.GetDepth() / 2d;
                double halfWidth = this.symbol.GetWidth() / 2d;
                double height = this.symbol.GetHeight();
                return new AxisAlignedBox(new Vector3(-halfDepth, 0d, -halfWidth) + this.Position, new Vector3(halfDepth, height, halfWidth) + this.Position);
            }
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
            // The adapter feeds the display group position, yaw, scale and symbol from this
            // visual.
            return new SymbolInstance.SymbolDisplayGroup(new InstanceDataAdapter(this), host, context, alignment, offset, null);
        }

        public void Delete(ChangeTracker context)
        {
        }

        public string GetGridObjectClassName()
        {
            return this.GetObjectInstance().GetGridObjectClassName();
        }

        public string GetGridObjectDescription()
        {
            return this.GetObjectInstance().GetGridObjectDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return this.GetObjectInstance().GetGridObjectInstanceName();
        }

        public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition owner)
        {
            return this.GetObjectInstance().GetGridPropertyItemList(items, owner);
        }

        public void Offset(Vector3 offset, ModeKind mode)
        {
            // Only the default mode moves the object, and only when it already has an initial
            // offset; a graphics change is reported in every case.
            if (mode == default)
            {
                if (this.GetObjectInstance().GetInitialObjectOffset().HasValue)
                {
                    this.GetObjectInstance().SetInitialObjectOffset(new Direction3D?(this.GetObjectInstance().GetInitialObjectOffset().Value + Direction3D.FromVector3(offset)));
                }
            }
            ((ChangeTracker)this.GetProvider()).NotifyChanged((IDisplayContainer)this, ChangeTracker.ChangeKind.Graphics, true);
        }

        /// <summary>
        /// Reads live values from the owner on every access, so the display picks up changes after
        /// a redraw notification.
        /// </summary>
        private class InstanceDataAdapter : SymbolInstance.SymbolHandler
        {
            private readonly PlacedObjectVisual owner;

            public InstanceDataAdapter(PlacedObjectVisual owner)
            {
                this.owner = owner;
            }

            public Vector3 Location
            {
                get
                {
                    return this.owner.Position;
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
                    return this.RotationOrientation * Vector3.UNIT_X;
                }
            }

            public Quaternion RotationOrientation
            {
                get
                {
                    // Rotation about Y by the display yaw converted to radians; with no stored yaw
                    // this uses the 90 default from GetYaw.
                    return new Quaternion(DataSourceInfo.ToRadians(this.owner.GetYaw()), Vector3.UNIT_Y);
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
                    // Computed on each access through GetSymbolScale, so a new symbol or size
                    // changes the scale.
                    return this.owner.GetSymbolScale();
                }
            }

            public void UpdateMaterials(DisplayBuilder builder, IDisplayNode host, DisplayInstance instance)
            {
            }
        }
    }
}
