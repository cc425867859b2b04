using System;
using System.Collections.Generic;
using Bindings;
using ModelElements;
using Properties2;

namespace Tables
{
    /// <summary>
    /// Value of a repeating property: a list of rows, each holding an instance of every
    /// definition of the repeating property's group. The list itself tells the owner of inserted
    /// and removed rows.
    /// </summary>
    internal class RepeatGroup : PropertyInstance
    {
        /// <summary>
        /// How a row made through the API is inserted: one at a time (dTr), or as part of a
        /// bulk load whose per-row work waits for the end of the batch (dTS).
        /// </summary>
        public enum gnm
        {
            dTr = 0,
            dTS = 1,
        }

        private readonly RowBindingList rows;

        /// <summary>
        /// A new group starts with a row for each default row of the definition in the owner's
        /// group.
        /// </summary>
        public RepeatGroup(RepeatingPropertyDefinition definition, TableRow row) : base(definition, row)
        {
            rows = new RowBindingList(this);
            var tuples = definition.GetTuples(row?.CyU);
            if (tuples == null)
                return;
            using (rows.BeginBulkUpdate())
            {
                foreach (var tuple in tuples)
                {
                    var newRow = D(rows.Count);
                    foreach (var pair in tuple.GetOrderedTuples())
                        newRow.A(pair.Item1, pair.Item2);
                    rows.Add(newRow);
                }
            }
        }

        public RepeatingPropertyDefinition GetRepeatingDefinition() => (RepeatingPropertyDefinition)BU();

        /// <summary>
        /// The live list of rows.
        /// </summary>
        public RowBindingList DRl => rows;

        public RowBindingList Rows => rows;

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
                if (row.CyT != null)
                    return row.CyT;
            }
            return null;
        }

        #region Rows
        /// <summary>
        /// A new row of this group for position index; it is not yet in the list.
        /// </summary>
        public TableRow D(int index)
        {
            return new TableRow(GetRepeatingDefinition().Definitions, GetOwnerInstance(), this, index);
        }

        /// <summary>
        /// Adds a row at the end; during a bulk load (dTS) the list defers its per-row work.
        /// </summary>
        public TableRow A(gnm mode)
        {
            if (mode == gnm.dTS)
            {
                var row = D(rows.Count);
                rows.Add(row);
                return row;
            }
            return rows.AddNewRow();
        }

        public TableRow AddRow() => rows.AddNewRow();

        public TableRow InsertRow(int index) => rows.InsertRow(index, null);

        public void RemoveRow(TableRow row) => rows.RemoveRow(row);

        public bool SwapRows(int first, int second) => rows.TrySwapRows(first, second);

        public void Clear() => rows.Clear();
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
        /// Error text of the group: set when a row holds an error, empty otherwise.
        /// </summary>
        public string bW()
        {
            foreach (var row in rows)
            {
                if (row.HasErrors())
                    return Localization.ResourceStrings.ErrorRepeatGroupContainsErrors();
            }
            return string.Empty;
        }

        /// <summary>
        /// A setting given for a value of one row by the definition's default rows, such as the
        /// "Units" of a number ("Speed.Units"); null when there is none.
        /// </summary>
        public string A(PropertyInstance instance, TableRow row, string attributeName)
        {
            var tuples = GetRepeatingDefinition().GetTuples(Bu()?.CyU);
            if (tuples == null || row == null || row.RowIndex < 0 || row.RowIndex >= tuples.Count)
                return null;
            return tuples[row.RowIndex].GetValueFor(instance.Name + "." + attributeName);
        }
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
            using (rows.BeginBulkUpdate())
            {
                while (reader.NodeType != System.Xml.XmlNodeType.EndElement && !reader.EOF)
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        var row = D(rows.Count);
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
            }
            reader.ReadEndElement();
        }
        #endregion
    }
}
