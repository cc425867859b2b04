/*
 * Extends the rectangle with appearance settings: fill and line color as packed ARGB values,
 * border width and style, a vertical height and a texture tiling flag. Every setter stores the
 * value and sends an Appearance change, and the height setter also invalidates the cached bounds.
 * XML writing leaves out some values that equal the defaults, and reading applies each attribute
 * through the same setters. The nested display base turns these settings into one Ellipse graphic
 * and refreshes it from the owner on each update.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Xml;
using App.Geometry;
using Behaviors;
using DorvetecTypes;
using Visuals;
using Storage;
using Expressions;
using EvlaRex;
using App.Tools;

namespace Textures
{
	/**
	 * Base class for rectangles with a fill color, a border line, a height
     * and texture tiling.
	 */
	internal abstract class StyledRectangle : RectangleBase, ILineDisplay, IHasHeight, IDeletable2
    {
        /// <summary>
        /// These constants repeat the field initializers below and are the values XML writing
        /// compares against, so a change to one must be matched in the other.
        /// </summary>
        public const uint DefaultFillColor = 4289331200u;

        public const uint DefaultLineColor = 4278190335u;

        public const LineStyle DefaultLineStyle = LineStyle.Solid;

        public const double DefaultLineWidth = 0.0;

        public const double DefaultHeight = 0.0;

        public const bool DefaultTileTexture = true;

        /**
        * Width of the lines used to draw the border.
        */
        private double lineWidth;

        private LineStyle lineStyle;

        /**
        * Fill color of the rectangle.
        */
        private uint fillColor = 4289331200u;

        private uint lineColor = 4278190335u;

        private double height;

        private bool tileTexture = true;

        public StyledRectangle(Vector3 corner1, Vector3 corner2, ChartContext context) : base(corner1, corner2, context)
        {
        }

        public uint GetFillColor() => this.fillColor;

        public void SetFillColor(uint value)
        {
            this.fillColor = value;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
        }

        public uint GetLineColor() => this.lineColor;

        public void SetLineColor(uint value)
        {
            this.lineColor = value;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
        }

        public double LineWidth {
            get {
                return this.lineWidth;
            }
            set {
                this.lineWidth = value;
                this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
            }
        }

        public LineStyle LineStyle {
            get {
                return this.lineStyle;
            }
            set {
                this.lineStyle = value;
                this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
            }
        }

        public double GetHeight() => this.height;

        /// <summary>
        /// Bounds are marked dirty because RectangleBase builds its bounding box from HandleHeight,
        /// which here returns this height.
        /// </summary>
        public void SetHeight(double value)
        {
            this.height = value;
            this.MarkBoundsDirty();
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
        }

        public bool TileTexture {
            get {
                return this.tileTexture;
            }
            set {
                this.tileTexture = value;
                this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
            }
        }

        double IHasHeight.Height {
            get {
                return this.GetHeight();
            }
            set {
                this.SetHeight(value);
            }
        }

        /// <summary>
        /// The bounding box reaches this far above the first handle. With height 2.0 the box
        /// extends 2.0 upward; with height 0 nothing is added.
        /// </summary>
        protected override double HandleHeight => this.GetHeight();

        /// <summary>
        /// The border width is added to both sizes reported through IRectangleShape. With width 10
        /// and LineWidth 0.5, that interface reports 10.5 while GetWidth still returns 10.
        /// </summary>
        protected override double ExtraWidth => this.LineWidth;

        protected override double ExtraHeight => this.LineWidth;

        protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter exporter)
        {
            base.WriteAttributesToXml(writer, exporter);
            if (this.GetFillColor() != DefaultFillColor)
            {
                // The uint is cast to int to pass the packed ARGB bits to Color.FromArgb.
                // ApplyFillColor turns them back with ToArgb.
                XmlFormatter.WriteColorAttribute(writer, "Color", Color.FromArgb((int)this.GetFillColor()));
            }

            if (this.GetLineColor() != DefaultLineColor)
            {
                XmlFormatter.WriteColorAttribute(writer, "LineColor", Color.FromArgb((int)this.GetLineColor()));
            }

            XmlFormatter.WriteDoubleAttribute(writer, "LineWidth", this.LineWidth, 0.0);
            // The style is written only when it is non-zero and the border has a positive width.
            if (this.LineStyle != 0 && this.LineWidth > 0.0)
            {
                XmlFormatter.WriteAttribute(writer, "LineStyle", this.LineStyle.ToString());
            }

            // The vertical height uses the name YHeight because RectangleBase already writes the
            // length under Height.
            XmlFormatter.WriteDoubleAttribute(writer, "YHeight", this.GetHeight(), 0.0);
            // Only false is written, so the ternary below always yields "False" here. A missing
            // attribute therefore stands for the initial true.
            if (this.TileTexture is false)
            {
                XmlFormatter.WriteAttribute(writer, "TileTexture", this.TileTexture ? "True" : "False");
            }
        }

        protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext context)
        {
            base.ReadAttributesFromXml(reader, context);
            // Each attribute goes to a private callback that applies it through the public setter,
            // so every applied value also sends an Appearance change.
            XmlFormatter.ReadBoolAttribute(reader, "Color", this.ApplyFillColor);
            XmlFormatter.ReadBoolAttribute(reader, "LineColor", this.ApplyLineColor);
            XmlFormatter.ReadBoolAttribute(reader, "LineWidth", new Action<double>(this.ApplyLineWidth));
            XmlFormatter.ReadBoolAttribute<LineStyle>(reader, "LineStyle", this.ApplyLineStyle);
            XmlFormatter.ReadBoolAttribute(reader, "YHeight", new Action<double>(this.ApplyHeight));
            XmlFormatter.ReadBoolAttribute(reader, "TileTexture", this.ApplyTileTexture);
        }

        private void ApplyFillColor(Color color)
        {
            SetFillColor((uint)color.ToArgb());
        }

        private void ApplyLineColor(Color color)
        {
            SetLineColor((uint)color.ToArgb());
        }

        private void ApplyLineWidth(double value)
        {
            this.LineWidth = value;
        }

        private void ApplyLineStyle(LineStyle value)
        {
            this.LineStyle = value;
        }

        private void ApplyHeight(double value)
        {
            this.SetHeight(value);
        }

        private void ApplyTileTexture(bool value)
        {
            this.TileTexture = value;
        }

        /// <summary>
        /// Keeps one Ellipse graphic for a StyledRectangle and rebuilds its placement and shape
        /// from the owner on every update. The owner field is assigned only in the constructor.
        /// </summary>
        protected abstract class StyledDisplayBase : DisplayInstance
        {
            /**
		     * The rectangle this display belongs to.
		     */
            private StyledRectangle owner;

            /**
             * The graphic that shows the rectangle.
             */
            private Ellipse graphic;

            /**
             * Offset of the graphic object.
             */
            private Vector3 offset;

            public StyledDisplayBase(StyledRectangle owner, IDisplayNode node, ChangeTracker tracker, Vector3 offset)
            {
                // Owner and offset must be set before the graphic is created and updated, because
                // UpdateGraphics reads both.
                this.owner = owner;
                this.Offset = offset;
                this.graphic = this.CreateGraphic(node);
                ((IVisualTransform)this.graphic).SetEndpoint(this.owner);
                // The first update runs at once with unit scale and no group, run space or context
                // stack, so the graphic shows the owner's current state from the start.
                UpdateGraphics(UpdateReason.Immediate, node, tracker, Vector3.UNIT_SCALE, null, null, null);
            }

            protected abstract Ellipse CreateGraphic(IDisplayNode node);

            /// <summary> Indicates that the object graphics should be updated such as when object properties have changed.  </summary>
            public void UpdateGraphics(UpdateReason reason, IDisplayNode node, ChangeTracker tracker, Vector3 scale, DisplayGroup group, ObjectRunSpace runSpace, ContextStack contextStack)
            {
                ((IVisualTransform)this.graphic).MoveTo(((RectangleBase)this.owner).GetCenter() + this.Offset);
                // Argument order is width, length, fill color, rotation, line width, line style,
                // line color, height and tiling. The rectangle tool uses the same order for its
                // temporary shape.
                this.graphic.SetShape(this.owner.GetWidth(), this.owner.GetLength(), this.owner.GetFillColor(), this.owner.Rotation, this.owner.LineWidth, this.owner.LineStyle, this.owner.GetLineColor(), this.owner.GetHeight(), this.owner.TileTexture);
                // Decorations are applied after the shape is set. This call also removes
                // decoration entries whose material is null.
                this.owner.ApplyDecorations((IVisualTransform)this.graphic, node);
            }

            /// <summary> Indicates the internal display should be destroyed as it is no longer needed. </summary>
            public void DestroyGraphics(DisplayGroup group)
            {
                // The null check makes a second call do nothing. With a group, the graphic is
                // removed from it; otherwise LinkEndpoint is called on it, as the rectangle tool
                // does for its temporary shape.
                if (this.graphic != null)
                {
                    if (group != null)
                    {
                        group.RemoveChild(this.graphic);
                    }
                    else
                    {
                        ((IVisualTransform)this.graphic).LinkEndpoint();
                    }

                    this.graphic = null;
                }
            }

            public IEnumerable<IVisualTransform> TopLevelDisplays {
                get {
                    yield return this.graphic;
                }
            }

            public Vector3 Offset {
                get {
                    return this.offset;
                }
                set {
                    this.offset = value;
                }
            }

            public IEnumerable<DisplayInstance> ChildDisplays => null;

            public IEnumerable<IMaterial> AppliedMaterials => null;

            public IDisplayContainer Source {
                get {
                    return this.owner;
                }
            }
        }
    }
}
