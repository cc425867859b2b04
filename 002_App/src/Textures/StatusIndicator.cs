using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using App.Geometry;
using App.Tools;
using Behaviors;
using Decorations;
using Expressions;
using Expressions2;
using Storage;
using Xml;

namespace Textures
{
    /// <summary>
    /// The button object of the drawing (ButtonBuilder places it): a flat rectangle showing its
    /// caption, standing alone or attached to a placed object. In XML it is a Button element
    /// with its caption and colours as attributes.
    /// </summary>
    internal class StatusIndicator : RotationAwareRectangle, AttachableObject
    {
        internal const string ButtonElementName = "Button";

        public const string DefaultText = "Button";
        public static readonly Color DefaultBorderColor = Color.Black;
        public static readonly Color DefaultBackColor = Color.LightGray;
        public static readonly Color DefaultTextColor = Color.Black;

        private string text = DefaultText;
        private Color borderColor = DefaultBorderColor;
        private Color backColor = DefaultBackColor;
        private Color textColor = DefaultTextColor;
        private IExportContext2 attachedTarget;

        public StatusIndicator(DorvetecTypes.Vector3 minCorner, DorvetecTypes.Vector3 maxCorner, ChartContext chartContext) : base(minCorner, maxCorner, chartContext)
        {
        }

        public bool IsAttached => this.attachedTarget != null;

        /// <summary>The placed object the button is attached to; null when it stands alone.</summary>
        public IExportContext2 AttachedObject
        {
            get
            {
                return this.attachedTarget;
            }
            set
            {
                this.SetAttachedObject(value);
            }
        }

        public void SetAttachedObject(IExportContext2 target)
        {
            this.attachedTarget = target;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public string GetText() => this.text;

        public void SetText(string value)
        {
            this.text = value ?? string.Empty;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public Color GetBorderColor() => this.borderColor;
        public void SetBorderColor(Color color) => this.SetColor(ref this.borderColor, color);
        public Color GetBackColor() => this.backColor;
        public void SetBackColor(Color color) => this.SetColor(ref this.backColor, color);
        public Color GetTextColor() => this.textColor;
        public void SetTextColor(Color color) => this.SetColor(ref this.textColor, color);

        private void SetColor(ref Color field, Color color)
        {
            field = color;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
        }

        public override DisplayInstance CreateDisplayInstance(IDisplayNode displayNode, ChangeTracker changeTracker, VisualAlignment alignment, DorvetecTypes.Vector3 offset)
        {
            return new ButtonDisplay(this, displayNode, changeTracker, offset);
        }

        protected override string XmlElementName
        {
            get
            {
                return ButtonElementName;
            }
        }

        protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter exportWriter)
        {
            base.WriteAttributesToXml(writer, exportWriter);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Text", this.text);
            // Colours equal to their defaults are left out, so a loaded button keeps the defaults.
            WriteColor(writer, "BorderColor", this.borderColor, DefaultBorderColor);
            WriteColor(writer, "BackColor", this.backColor, DefaultBackColor);
            WriteColor(writer, "TextColor", this.textColor, DefaultTextColor);
        }

        private static void WriteColor(XmlWriter writer, string name, Color color, Color defaultColor)
        {
            if (color.ToArgb() != defaultColor.ToArgb())
            {
                XmlFormatter.WriteColorAttribute(writer, name, color);
            }
        }

        protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext readContext)
        {
            base.ReadAttributesFromXml(reader, readContext);
            this.text = reader.GetAttribute("Text") ?? string.Empty;
            XmlFormatter.ReadBoolAttribute(reader, "BorderColor", (Color color) => this.borderColor = color);
            XmlFormatter.ReadBoolAttribute(reader, "BackColor", (Color color) => this.backColor = color);
            XmlFormatter.ReadBoolAttribute(reader, "TextColor", (Color color) => this.textColor = color);
        }

        /// <summary>
        /// Draws the button as one text face: the caption in a single cell over the rectangle,
        /// turned by the button's rotation.
        /// </summary>
        private class ButtonDisplay : DisplayInstance
        {
            private readonly StatusIndicator button;

            private readonly TextSurfaceGraphic face;

            public ButtonDisplay(StatusIndicator button, IDisplayNode host, ChangeTracker context, DorvetecTypes.Vector3 offset)
            {
                this.button = button;
                Offset = offset;
                face = new TextSurfaceGraphic(button, host);
                UpdateGraphics(UpdateReason.Immediate, host, context, DorvetecTypes.Vector3.UNIT_SCALE, null, null, null);
            }

            public void UpdateGraphics(UpdateReason displayUpdateType, IDisplayNode host, ChangeTracker context, DorvetecTypes.Vector3 scale, DisplayGroup graphics, ObjectRunSpace runSpace, ContextStack contextStack)
            {
                List<ExpressionValue[]> rows = new List<ExpressionValue[]>(1);
                rows.Add(new ExpressionValue[] { button.GetText() });
                DorvetecTypes.Vector3 value = Offset + LocationExtensions.RelativeLocation(button, runSpace);
                // The scale is divided out so the face keeps its world size inside a scaled host.
                DorvetecTypes.Vector3 center = (button.GetCenter() + value) / scale;
                double width = button.GetWidth() / scale.x;
                double length = button.GetLength() / scale.z;
                // The caption is the only row, so it takes the header colours.
                face.Layout(rows, width, length, host, button, button.GetBorderColor(), button.GetBackColor(), button.GetTextColor(), button.GetBackColor(), button.GetTextColor());
                face.SetOrientation(DorvetecTypes.Quaternion.FromRadians(-button.Rotation, 0.0, 0.0));
                face.SetPosition(center);
            }

            public void DestroyGraphics(DisplayGroup graphics)
            {
                face.ClearLabels(graphics);
            }

            public IEnumerable<IVisualTransform> TopLevelDisplays
            {
                get
                {
                    yield return face.GetGroup();
                }
            }

            public DorvetecTypes.Vector3 Offset { get; set; }

            public IEnumerable<DisplayInstance> ChildDisplays => null;

            public IDisplayContainer Source => button;

            public IEnumerable<DorvetecTypes.IMaterial> AppliedMaterials => null;
        }
    }
}
