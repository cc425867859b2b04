using System;
using System.Collections.Generic;
using Bindings;
using ModelElements;
using Properties2;

namespace Tables
{
    /// <summary>
    /// Value of a repeating property: a list of rows, each holding an instance of every
    /// definition of the repeating property's group.
    /// </summary>
    internal class RepeatGroup : PropertyInstance
    {
        private readonly List<TableRow> rows = new List<TableRow>();

        public RepeatGroup(RepeatingPropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        public RepeatingPropertyDefinition GetRepeatingDefinition() => (RepeatingPropertyDefinition)BU();

        /// <summary>
        /// The live list of rows.
        /// </summary>
        public List<TableRow> DRl => rows;

        public IReadOnlyList<TableRow> Rows => rows;

        public int Count => rows.Count;

        public TableRow this[int index] => rows[index];

        /// <summary>
        /// Model-side view of the rows, set by the table that shows them.
        /// </summary>
        public object ViewModel { get; set; }

        /// <summary>
        /// The object instance that owns the row holding this group.
        /// </summary>
        public ObjectInstance GetOwnerInstance()
        {
            for (var row = Bu(); row != null; row = row.ParentGroup?.Bu())
            {
                if (row.CyT is ObjectInstance instance)
                    return instance;
            }
            return null;
        }

        #region Rows
        public TableRow AddRow() => InsertRow(rows.Count);

        /// <summary>
        /// Inserts a new row built from the repeating property's definitions and tells the
        /// owning instance.
        /// </summary>
        public TableRow InsertRow(int index)
        {
            var row = new TableRow(GetRepeatingDefinition().Definitions, GetOwnerInstance(), this, index);
            rows.Insert(index, row);
            Renumber(index);
            GetOwnerInstance()?.NotifyRepeatGroupRowInserted(this, row, index, null);
            RowsChanged?.Invoke(this, EventArgs.Empty);
            return row;
        }

        public void RemoveRow(TableRow row)
        {
            var index = rows.IndexOf(row);
            if (index < 0)
                return;
            var owner = GetOwnerInstance();
            owner?.NotifyRepeatGroupRowRemoving(this, row);
            rows.RemoveAt(index);
            Renumber(index);
            owner?.NotifyRepeatGroupRowRemoved(this, row);
            RowsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SwapRows(int first, int second)
        {
            var row = rows[first];
            rows[first] = rows[second];
            rows[second] = row;
            rows[first].SetRowIndex(first);
            rows[second].SetRowIndex(second);
            RowsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            rows.Clear();
            RowsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Renumber(int from)
        {
            for (int i = from; i < rows.Count; i++)
                rows[i].SetRowIndex(i);
        }

        public event EventHandler RowsChanged;
        #endregion

        #region Value and errors
        /// <summary>
        /// The text of a repeat group is its row count.
        /// </summary>
        public override string StringValue
        {
            get { return rows.Count.ToString(System.Globalization.CultureInfo.InvariantCulture); }
            set { }
        }

        public override object GetNativeObject() => rows;

        /// <summary>
        /// Error text of the group; empty when no row holds an error.
        /// </summary>
        public string bW()
        {
            foreach (var row in rows)
            {
                foreach (var instance in row.Bq())
                {
                    if (!string.IsNullOrEmpty(row.GetError(instance)))
                        return Localization.ResourceStrings.ErrorRepeatGroupContainsErrors();
                }
            }
            return string.Empty;
        }

        public string GetErrorText() => Bu()?.GetError(this) ?? string.Empty;
        #endregion

        #region Xml
        public override bool ShouldWriteOutToXMLUnder(ContextFlags context, Xml.ItemsDocumentWriter documentWriter) => rows.Count > 0;

        public override void WriteToXml(System.Xml.XmlWriter writer, Xml.ItemsDocumentWriter documentWriter, HashSet<string> elementsWithoutXmlns)
        {
            writer.WriteStartElement("Property");
            writer.WriteAttributeString("Name", Name);
            foreach (var row in rows)
                row.WriteXml(writer, documentWriter);
            writer.WriteEndElement();
        }

        public override void ReadFromXml(System.Xml.XmlReader reader, Xml.XmlReadContext readContext)
        {
            rows.Clear();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement && !reader.EOF)
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    var row = new TableRow(GetRepeatingDefinition().Definitions, GetOwnerInstance(), this, rows.Count);
                    if (row.ReadXml(reader, readContext))
                        rows.Add(row);
                    else
                        reader.Skip();
                }
                else
                {
                    reader.Read();
                }
            }
            reader.ReadEndElement();
        }
        #endregion
    }
}
