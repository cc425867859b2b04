using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using App.Geometry;
using App.Tools;
using Behaviors;
using Expressions2;
using Storage;
using Textures;
using Xml;
using BoundTable = Tables.BoundTable;

namespace Nodes
{
    /// <summary>
    /// A table drawn as a box in the model: a header row with the table's column names and one
    /// row per table row, read from the run space during a run. It can be attached to a placed
    /// object, whose definition then holds the table.
    /// </summary>
    internal class StatusTableObject : RotationAwareRectangle, AttachableObject
    {
        internal const string StatusTableElementName = "StatusTable";

        public static readonly Color DefaultBorderColor = Color.Black;
        public static readonly Color DefaultBackColor = Color.White;
        public static readonly Color DefaultTextColor = Color.Black;
        public static readonly Color DefaultHeaderBackColor = Color.LightGray;
        public static readonly Color DefaultHeaderTextColor = Color.Black;

        /// <summary>
        /// Rows and columns of the empty table drawn while the object is being placed.
        /// </summary>
        private const int DefaultRowCount = 3;
        private const int DefaultColumnCount = 2;

        private Color borderColor = DefaultBorderColor;
        private Color backColor = DefaultBackColor;
        private Color textColor = DefaultTextColor;
        private Color headerBackColor = DefaultHeaderBackColor;
        private Color headerTextColor = DefaultHeaderTextColor;
        private double yHeight;
        private string tableName;

        /// <summary>
        /// The placed object the table is attached to; null when it stands alone in the drawing.
        /// </summary>
        public IExportContext2 AttachedTarget;

        public bool IsAttached => this.AttachedTarget != null;

        public IExportContext2 AttachedObject
        {
            get
            {
                return this.AttachedTarget;
            }
            set
            {
                this.AttachedTarget = value;
                // The attached object decides which definition holds the table, so the drawing is
                // refreshed.
                this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        public StatusTableObject(DorvetecTypes.Vector3 minCorner, DorvetecTypes.Vector3 maxCorner, ChartContext chartContext) : base(minCorner, maxCorner, chartContext)
        {
        }

        /// <summary>
        /// Header plus empty rows, the layout of a table that is not bound yet.
        /// </summary>
        public static List<ExpressionValue[]> GetDefaultRows()
        {
            List<ExpressionValue[]> rows = new List<ExpressionValue[]>(DefaultRowCount);
            for (int row = 0; row < DefaultRowCount; row++)
            {
                ExpressionValue[] cells = new ExpressionValue[DefaultColumnCount];
                for (int column = 0; column < DefaultColumnCount; column++)
                {
                    cells[column] = string.Empty;
                }
                rows.Add(cells);
            }
            return rows;
        }

        /// <summary>
        /// The definition of the attached object, which holds the table when it is attached.
        /// </summary>
        public ObjectDefinition LibraryDefinition => this.AttachedTarget?.definition as ObjectDefinition;

        /// <summary>
        /// The shown table, looked up by name in the attached object's definition, else in the
        /// definition of the drawing.
        /// </summary>
        public BoundTable Table
        {
            get
            {
                if (string.IsNullOrEmpty(this.tableName))
                {
                    return null;
                }
                ObjectDefinition definition = this.LibraryDefinition ?? (this.Context as Visuals.ModelContext)?.Definition();
                return definition?.GetScheduleHelper().FindTable(this.tableName);
            }
        }

        public string GetTableName() => this.tableName;

        public void SetTableName(string name)
        {
            this.tableName = name;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public Color GetBorderColor() => this.borderColor;
        public void SetBorderColor(Color color) => this.SetColor(ref this.borderColor, color);
        public Color GetBackColor() => this.backColor;
        public void SetBackColor(Color color) => this.SetColor(ref this.backColor, color);
        public Color GetTextColor() => this.textColor;
        public void SetTextColor(Color color) => this.SetColor(ref this.textColor, color);
        public Color GetHeaderBackColor() => this.headerBackColor;
        public void SetHeaderBackColor(Color color) => this.SetColor(ref this.headerBackColor, color);
        public Color GetHeaderTextColor() => this.headerTextColor;
        public void SetHeaderTextColor(Color color) => this.SetColor(ref this.headerTextColor, color);

        private void SetColor(ref Color field, Color color)
        {
            field = color;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public double GetYHeight() => this.yHeight;

        public void SetYHeight(double height)
        {
            this.yHeight = height;
            this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        /// <summary>
        /// The rows to draw, header first: the column names (properties, then states), then one
        /// row per table row. During a run (tableRunSpace set) the rows are the owner's run-time
        /// rows and states show their current values; otherwise the table's edited rows are shown
        /// with empty state cells. An unbound table gives the default layout.
        /// </summary>
        public List<ExpressionValue[]> BuildTableRows(ObjectRunSpace runSpace, ObjectRunSpace tableRunSpace)
        {
            BoundTable table = this.Table;
            if (table == null)
            {
                return GetDefaultRows();
            }
            Tables.TableModel model = table.GetModel();
            int propertyCount = model.GetColumnCount();
            int stateCount = model.GetStateCount();
            List<ExpressionValue[]> rows = new List<ExpressionValue[]>();
            ExpressionValue[] header = new ExpressionValue[propertyCount + stateCount];
            for (int column = 0; column < propertyCount; column++)
            {
                header[column] = model.GetColumnDefinitions()[column].Name;
            }
            for (int state = 0; state < stateCount; state++)
            {
                header[propertyCount + state] = model.GetState(state).Name;
            }
            rows.Add(header);

            Properties2.RowBindingList propertyRows = table.GetTableInfo().Rows;
            int rowCount = tableRunSpace != null ? table.GetRowCount(tableRunSpace) : propertyRows.Count;
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                ExpressionValue[] cells = new ExpressionValue[propertyCount + stateCount];
                Bindings.TableRow propertyRow = rowIndex < propertyRows.Count ? propertyRows[rowIndex] : null;
                for (int column = 0; column < propertyCount; column++)
                {
                    cells[column] = propertyRow?[column].StringValue ?? string.Empty;
                }
                LogExpressions.ElementRunSpace rowState = tableRunSpace != null ? table.GetRowState(tableRunSpace, rowIndex) : null;
                for (int state = 0; state < stateCount; state++)
                {
                    cells[propertyCount + state] = ToCellValue(rowState != null && state < rowState.StateRunSpaces.Length ? rowState.StateRunSpaces[state]?.ExportTableValue() : null);
                }
                rows.Add(cells);
            }
            return rows;
        }

        private static ExpressionValue ToCellValue(object value)
        {
            if (value is double number)
            {
                return number;
            }
            if (value is int integer)
            {
                return (double)integer;
            }
            return value?.ToString() ?? string.Empty;
        }

        public override DisplayInstance CreateDisplayInstance(IDisplayNode displayNode, ChangeTracker changeTracker, VisualAlignment alignment, DorvetecTypes.Vector3 offset)
        {
            return new Experimentation.SurfaceDisplay(this, displayNode, changeTracker, offset);
        }

        protected override string XmlElementName
        {
            get
            {
                return StatusTableElementName;
            }
        }

        protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter exportWriter)
        {
            base.WriteAttributesToXml(writer, exportWriter);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Table", this.tableName);
            // Colours equal to their defaults are left out, so a loaded table keeps the defaults.
            WriteColor(writer, "BorderColor", this.borderColor, DefaultBorderColor);
            WriteColor(writer, "BackColor", this.backColor, DefaultBackColor);
            WriteColor(writer, "TextColor", this.textColor, DefaultTextColor);
            WriteColor(writer, "HeaderBackColor", this.headerBackColor, DefaultHeaderBackColor);
            WriteColor(writer, "HeaderTextColor", this.headerTextColor, DefaultHeaderTextColor);
            if (this.yHeight != 0.0)
            {
                XmlFormatter.WriteDoubleAttribute(writer, "YHeight", this.yHeight, 0.0);
            }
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
            this.tableName = reader.GetAttribute("Table");
            XmlFormatter.ReadBoolAttribute(reader, "BorderColor", (Color color) => this.borderColor = color);
            XmlFormatter.ReadBoolAttribute(reader, "BackColor", (Color color) => this.backColor = color);
            XmlFormatter.ReadBoolAttribute(reader, "TextColor", (Color color) => this.textColor = color);
            XmlFormatter.ReadBoolAttribute(reader, "HeaderBackColor", (Color color) => this.headerBackColor = color);
            XmlFormatter.ReadBoolAttribute(reader, "HeaderTextColor", (Color color) => this.headerTextColor = color);
            XmlFormatter.ReadBoolAttribute(reader, "YHeight", (double height) => this.yHeight = height);
        }
    }
}
