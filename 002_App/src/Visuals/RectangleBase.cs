/*
 * Holds a rectangle's center, width and length in the x-z plane, plus its rotation, and provides
 * the shared editing, bounds, material and XML behavior for concrete rectangle types. Edits
 * through the public members and IRectangleShape update the fields and mark the cached bounding
 * box stale; the box is rebuilt from the handle positions on the next read. Materials set per
 * surface key are kept as decorations, pushed to a display by ApplyDecorations and saved in a
 * Decorations element. WriteToXml and ReadFromXml frame one element named by the subclass, with
 * attribute and body steps that subclasses extend by overriding.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xml;
using App.Geometry;
using DorvetecTypes;
using Decorations;
using Behaviors;
using App.Tools;
using Bindings;
using PropertyGrid2;

namespace Visuals
{
    /**
	 * Abstract base class for rectangular objects with a center, width, length and rotation.
     * This class implements the bulk of the selection and movement logic.
	 */
    internal abstract class RectangleBase : IDisplayContainer, IPositionable, IRectangleShape, IBounded, IDeletable, IRotatable, ExternalViewItem, IOwnedByBag, IDeletable2
    {
        /**
		 * The center of the rectangle.
		 */
        private Vector3 center;

        private double width;

        private double length;

        private double rotation;

        private bool editsLocked;
        /// <summary>
        /// Change tracker that receives change, delete, layer and ownership calls. Rotation checks
        /// it for null; the other members here call it directly.
        /// </summary>
        protected ChangeTracker drawingContext;

        /// <summary>
        /// Created on first use by GetHandleController and kept afterwards.
        /// </summary>
        private RectangleHandles handles;

        /**
	     * True while the cached bounding box is up to date.
	     */
        private bool boundsValid;

        private AxisAlignedBox boundingBox;

        /// <summary>
        /// Holds one entry per surface key, because SetMaterial replaces any existing entry for the
        /// same key.
        /// </summary>
        private List<SurfacePathDecoration> decorations = new List<SurfacePathDecoration>();

        /**
		 * True if the rectangle is shown in external views.
		 */
        private bool useInExternalView = true;

        public abstract DisplayInstance CreateDisplayInstance(IDisplayNode o, ChangeTracker context, VisualAlignment position, Vector3 offset);

        protected abstract string XmlElementName { get; }

        /// <summary>
        /// The corners may come in any order. For corner1 (0,0,0) and corner2 (4,0,-2), the center
        /// is (2,0,-1), the width 4 and the length 2; the y difference does not affect the size.
        /// </summary>
        public RectangleBase(Vector3 corner1, Vector3 corner2, ChartContext context)
        {
            var value = corner2 - corner1;
            this.center = corner1 + value * 0.5;
            this.width = Math.Abs(value.x);
            this.length = Math.Abs(value.z);
            this.drawingContext = context;
        }

        public Vector3 GetCenter() => this.center;

        protected void SetCenter(Vector3 value) => this.center = value;

        public double GetWidth() => this.width;

        public double GetLength() => this.length;

        protected virtual double ExtraWidth => 0.0;

        protected virtual double ExtraHeight => 0.0;

        /// <summary>
        /// Both corners are built from the center and half sizes, with y set to 0 and rotation
        /// ignored.
        /// </summary>
        public Vector3 GetMinCorner() => new(this.GetCenter().x - this.GetWidth() / 2.0, 0.0, this.GetCenter().z - this.GetLength() / 2.0);

        public Vector3 GetMaxCorner() => new(this.GetCenter().x + this.GetWidth() / 2.0, 0.0, this.GetCenter().z + this.GetLength() / 2.0);

        /// <summary>
        /// The interface sizes include the subclass's extra border. Setting Width 12 with
        /// ExtraWidth 0.5 stores 11.5, and reading it back gives 12 again.
        /// </summary>
        double IRectangleShape.Width {
            get {
                return this.width + this.ExtraWidth;
            }
            set {
                this.width = value - this.ExtraWidth;
                this.boundsValid = false;
            }
        }

        double IRectangleShape.Length {
            get {
                return this.length + this.ExtraHeight;
            }
            set {
                this.length = value - this.ExtraHeight;
                this.boundsValid = false;
            }
        }

        Vector3 IRectangleShape.Center {
            get {
                return this.center;
            }
            set {
                this.center = value;
                this.boundsValid = false;
            }
        }

        private double GetRotation() => this.rotation;

        private void SetRotation(double value)
        {
            this.rotation = value;
            this.boundsValid = false;
        }

        /// <summary>
        /// Unlike Rotation below, this setter only invalidates the bounds and sends no change
        /// notification.
        /// </summary>
        double IRectangleShape.RectangleRotation {
            get {
                return this.GetRotation();
            }
            set {
                this.SetRotation(value);
            }
        }

        public double Rotation {
            get {
                return this.GetRotation();
            }
            set {
                this.SetRotation(value);
                if (this.drawingContext != null)
                {
                    this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
                }
            }
        }

        public ChangeTracker Context => this.drawingContext;

        public IDisplayContainer InteractionObject => this;

        /// <summary>
        /// Reports the removal only to a context that is passed in, and clears no state of its own.
        /// </summary>
        public virtual void Delete(ChangeTracker context)
        {
            if (context != null)
            {
                context.NotifyDeleted(this, ChangeTracker.DeleteKind.Removed);
            }
        }

        private RectangleHandles GetHandleController()
        {
            // Handles are created lazily with free resizing and a moving anchor. The bounding box
            // also goes through this controller.
            this.handles ??= new RectangleHandles(this, RectangleHandles.ResizeMode.Free, RectangleHandles.AnchorMode.Moving);
            return this.handles;
        }

        public List<IRenderableItem> Handles => GetHandleController().Handles();

        protected virtual double HandleHeight => 0.1;

        protected void MarkBoundsDirty() => this.boundsValid = false;

        /// <summary>
        /// The cached box is rebuilt only when stale. It merges the eight handle positions, then
        /// the first handle raised by HandleHeight, so the box reaches that far above the base.
        /// </summary>
        public AxisAlignedBox BoundingBox {
            get {
                if (!this.boundsValid)
                {
                    this.boundingBox = new AxisAlignedBox();
                    for (var i = 0; i < 8; i++)
                    {
                        this.boundingBox.Merge(this.GetHandleController().HandlePosition(i));
                    }
                    this.boundingBox.Merge(this.GetHandleController().HandlePosition(0) + new Vector3(0.0, this.HandleHeight, 0.0));
                    this.boundsValid = true;
                }
                return this.boundingBox;
            }
        }

        protected void TranslateCenter(Vector3 offset)
        {
            // Moving the center shifts every handle, so the cached bounds must be rebuilt.
            this.center += offset;
            this.boundsValid = false;
        }

        /// <summary>
        /// The mode argument is not used. Every offset moves the center and sends an Appearance
        /// change.
        /// </summary>
        public void Offset(Vector3 offset, ModeKind mode)
        {
            this.TranslateCenter(offset);
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
        }

        public Vector3 Position => this.center;

        /// <summary>
        /// Removes any existing decoration for materialKey and adds a new one with the given
        /// material, which may be null. Returns the replaced material, or null when there was none.
        /// </summary>
        public ResultWrapper? SetMaterial(IList<IDisplayContainer> targets, int materialKey, ResultWrapper material)
        {
            MaterialBase previous = null;
            var num = this.decorations.FindIndex(decoration => decoration.surfaceId == materialKey);
            if (num != -1)
            {
                previous = this.decorations[num].nestedDecoration;
                this.decorations.RemoveAt(num);
            }
            var item = new SurfacePathDecoration
            {
                surfaceId = materialKey,
                nestedDecoration = (MaterialBase)material
            };
            this.decorations.Add(item);
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
            return (ResultWrapper)previous;
        }

        /// <summary>
        /// Each decoration's material is resolved against the node's parent group and applied to
        /// the display by surface key. A null material is applied as null and its entry is then
        /// dropped, so clearing a surface takes effect once and is not saved.
        /// </summary>
        protected void ApplyDecorations(IVisualTransform display, IDisplayNode node)
        {
            var applier = display as ISubpartMaterialApplier;
            foreach (var current in this.decorations)
            {
                var material = current.nestedDecoration != null ? current.nestedDecoration.GetMaterial(node.ParentGroup) : null;
                applier.ApplyMaterial(null, current.surfaceId, material);
            }
            this.decorations.RemoveAll(decoration => decoration.nestedDecoration is null);
        }

        protected virtual void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter exporter)
        {
            // The length is stored under the attribute name Height.
            XmlFormatter.WriteAttribute(writer, "Center", PointFormatter.Format(this.center));
            XmlFormatter.WriteDoubleAttribute(writer, "Width", this.width, 0.0);
            XmlFormatter.WriteDoubleAttribute(writer, "Height", this.length, 0.0);
            XmlFormatter.WriteDoubleAttribute(writer, "Rotation", this.rotation, 0.0);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Layer", this.drawingContext.GetLayerName(this));
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExternallyVisible", this.UseInExternalView);
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "Locked", this.EditsLocked);
        }

        protected virtual void WriteBodyToXml(XmlWriter writer, SymbolExportWriter exporter)
        {
            if (this.decorations != null && this.decorations.Count > 0)
            {
                writer.WriteStartElement("Decorations");
                foreach (var item in this.decorations)
                {
                    item.WriteXml(writer, exporter, this.drawingContext);
                }
                writer.WriteEndElement();
            }
        }

        public void WriteToXml(XmlWriter writer, SymbolExportWriter exporter)
        {
            // Subclass overrides call the base first, so base attributes come before subclass
            // attributes inside the element.
            writer.WriteStartElement(this.XmlElementName);
            this.WriteAttributesToXml(writer, exporter);
            this.WriteBodyToXml(writer, exporter);
            writer.WriteEndElement();
        }

        protected virtual void ReadAttributesFromXml(XmlReader reader, XmlReadContext context)
        {
            var attribute = reader.GetAttribute("Center");
            if (!string.IsNullOrEmpty(attribute))
            {
                var vector = PointFormatter.Parse(attribute);
                this.center = vector;
            }
            XmlFormatter.ReadBoolAttribute(reader, "Width", new Action<double>(this.ApplyWidth));
            XmlFormatter.ReadBoolAttribute(reader, "Height", new Action<double>(this.ApplyLength));
            XmlFormatter.ReadBoolAttribute(reader, "Rotation", new Action<double>(this.ApplyRotation));
            XmlFormatter.ReadBoolAttribute(reader, "Layer", this.ApplyLayer);
            // ExternallyVisible is written only when true, so it is cleared here first and a
            // missing attribute leaves it false.
            this.useInExternalView = false;
            XmlFormatter.ReadBoolAttribute(reader, "ExternallyVisible", this.ApplyExternallyVisible);
            XmlFormatter.ReadBoolAttribute(reader, "Locked", this.ApplyLocked);
        }

        /// <summary>
        /// Each decoration read is appended, and the list is created first if it is null.
        /// </summary>
        protected virtual bool ReadBodyFromXml(XmlReader xmlReader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(xmlReader, "Decorations", null, delegate (XmlReader reader)
            {
                return SurfacePathDecoration.ReadXml(xmlReader, context, () => this.drawingContext, delegate (SurfacePathDecoration decoration)
                {
                    this.decorations ??= [];
                    this.decorations.Add(decoration);
                });
            });
        }

        public void ReadFromXml(XmlReader reader, XmlReadContext context)
        {
            XmlFormatter.ReadSimpleElement(reader, this.XmlElementName, delegate (XmlReader attributeReader)
            {
                this.ReadAttributesFromXml(attributeReader, context);
            }, (XmlReader bodyReader) => this.ReadBodyFromXml(bodyReader, context));
            // The Apply callbacks write the fields directly, bypassing the setters that invalidate
            // the bounds, so the cache is marked stale once here.
            this.MarkBoundsDirty();
        }

        public bool UseInExternalView {
            get {
                return this.useInExternalView;
            }
            set {
                this.useInExternalView = value;
                // Visibility changes are reported as ExternalVisibility rather than Appearance.
                // Reading from XML sets the field without this notification.
                this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.ExternalVisibility, true);
            }
        }

        public bool IsOwnedBy(ObjectDefinition definition) => this.drawingContext.IsAssociatedWith(definition);

        public bool EditsLocked {
            get {
                return this.editsLocked;
            }
            set {
                this.editsLocked = value;
            }
        }

        private void ApplyWidth(double value)
        {
            this.width = value;
        }

        private void ApplyLength(double value)
        {
            this.length = value;
        }

        private void ApplyRotation(double value)
        {
            this.rotation = value;
        }

        private void ApplyLayer(string layer)
        {
            this.drawingContext.SetLayer(this, layer);
        }

        private void ApplyExternallyVisible(bool value)
        {
            this.useInExternalView = value;
        }

        private void ApplyLocked(bool value)
        {
            this.EditsLocked = value;
        }
    }
}
