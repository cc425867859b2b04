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
    internal class RepeatGroup : PropertyInstance, GalteZa.IRepeatingProperty
    {
        /// <summary>
        /// How a row is appended: one at a time (Append: the list does its per-row work), or as
        /// part of a bulk load whose per-row work waits for the end of the batch (BulkAppend).
        /// </summary>
        public enum RowInsertMode
        {
            Append = 0,
            BulkAppend = 1,
        }

        private readonly RowBindingList rows;

        /// <summary>
        /// A new group starts with a row for each default row of the definition in the owner's
        /// group.
        /// </summary>
        public RepeatGroup(RepeatingPropertyDefinition definition, TableRow row) : base(definition, row)
        {
            rows = new RowBindingList(this);
            var tuples = definition.GetTuples(row?.Accessor);
            if (tuples == null)
                return;
            using (rows.BeginBulkUpdate())
            {
                foreach (var tuple in tuples)
                {
                    var newRow = CreateRow(rows.Count);
                    foreach (var pair in tuple.GetOrderedTuples())
                        newRow.Set(pair.Item1, pair.Item2);
                    rows.Add(newRow);
                }
            }
        }

        public RepeatingPropertyDefinition GetRepeatingDefinition() => (RepeatingPropertyDefinition)GetDefinition();

        /// <summary>
        /// The live list of rows.
        /// </summary>
        public RowBindingList Rows => rows;

        GalteZa.IRows GalteZa.IRepeatingProperty.Rows => rows;

        /// <summary>The row that holds this group (in its owner's properties or in an outer group's row).</summary>
        public TableRow GetParentRow() => OwningRow;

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
            for (var row = OwningRow; row != null; row = row.ParentGroup?.OwningRow)
            {
                if (row.Parent != null)
                    return row.Parent;
            }
            return null;
        }

        #region Rows
        /// <summary>
        /// A new row of this group for position index; it is not yet in the list.
        /// </summary>
        public TableRow CreateRow(int index)
        {
            return new TableRow(GetRepeatingDefinition().Definitions, GetOwnerInstance(), this, index);
        }

        /// <summary>
        /// Adds a row at the end; during a bulk load (BulkAppend) the list defers its per-row work.
        /// </summary>
        public TableRow AddRow(RowInsertMode mode)
        {
            if (mode == RowInsertMode.BulkAppend)
            {
                var row = CreateRow(rows.Count);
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

        /// <summary>
        /// Replaces the rows with one row per first index of values; column j of each row takes
        /// values[i, j] as its text.
        /// </summary>
        public void SetValues(string[,] values)
        {
            rows.Clear();
            for (int i = 0; i < values.GetLength(0); i++)
            {
                TableRow row = rows.AddNewRow();
                for (int j = 0; j < values.GetLength(1); j++)
                    row[j].StringValue = values[i, j];
            }
        }
        /// <summary>
        /// Appends one row per first index of values; column j of each new row takes values[i, j]
        /// as its text (columns past the second index keep their defaults).
        /// </summary>
        public void AddRows(string[,] values)
        {
            for (int i = 0; i < values.GetLength(0); i++)
            {
                TableRow row = rows.AddNewRow();
                for (int j = 0; j < values.GetLength(1); j++)
                    row[j].StringValue = values[i, j];
            }
        }
        #endregion

        #region Value and errors
        /// <summary>
        /// The text of a repeat group: the name of the property it refers to when it is a
        /// referenced group (its rows then come from that property of the parent object at run
        /// time), otherwise its row count. Setting it sets (or, with blank text, clears) the
        /// reference; the group's own rows are kept.
        /// </summary>
        public override string StringValue
        {
            get { return IsBlank() ? rows.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) : base.StringValue; }
            set { base.StringValue = value; }
        }

        public override object GetNativeObject() => rows;

        /// <summary>The values of every row are destroyed with the group.</summary>
        public override void DestroyInstance()
        {
            foreach (TableRow row in rows)
            {
                foreach (PropertyInstance value in row.GetPropertyInstances())
                    value.DestroyInstance();
            }
        }

        /// <summary>
        /// Error text of the group: set when a row holds an error, empty otherwise.
        /// </summary>
        public string GetRowsError()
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
        public string GetDefaultRowSetting(PropertyInstance instance, TableRow row, string attributeName)
        {
            var tuples = GetRepeatingDefinition().GetTuples(OwningRow?.Accessor);
            if (tuples == null || row == null || row.RowIndex < 0 || row.RowIndex >= tuples.Count)
                return null;
            return tuples[row.RowIndex].GetValueFor(instance.Name + "." + attributeName);
        }
        #endregion

        #region Run-time resolution
        /// <summary>
        /// The group whose rows apply when this group is read for <paramref name="parentObjectRunSpace"/>
        /// (the object whose property values are read): this group when it holds its own rows;
        /// for a referenced group, the property it names in that object's values, followed up the
        /// object hierarchy while the target is itself a reference. <paramref name="groupRunSpace"/>
        /// is set to the object run space holding the returned group's values. Null when a
        /// reference cannot be followed (no object, or no repeat group of that name).
        /// </summary>
        public RepeatGroup ResolveGroup(Storage.ObjectRunSpace parentObjectRunSpace, ref Storage.ObjectRunSpace groupRunSpace)
        {
            RepeatGroup group = this;
            Storage.ObjectRunSpace runSpace = parentObjectRunSpace;
            groupRunSpace = parentObjectRunSpace;
            // A chain longer than the object nesting can only be a cycle.
            for (int depth = 0; group.IsAReference(); depth++)
            {
                if (runSpace == null || depth > 64)
                    return null;
                TableRow values = runSpace.ElementDefinition?.propertyGroup;
                RepeatGroup target = values?.FindProperty(group.ReferenceName, true) as RepeatGroup;
                if (target == null || ReferenceEquals(target, group))
                    return null;
                groupRunSpace = runSpace;
                group = target;
                runSpace = runSpace.ParentRunSpace;
            }
            return group;
        }

        /// <summary>
        /// Resolution-scope form of <see cref="ResolveGroup(Storage.ObjectRunSpace, ref Storage.ObjectRunSpace)"/>
        /// (the first arguments mirror the other property resolvers; only the object matters).
        /// </summary>
        public PropertyInstance ResolveGroup(Calendars.ExecutionContext context, Storage.ObjectRunSpace parentObjectRunSpace, int index, bool followReferences, bool reportErrors)
        {
            if (!followReferences)
                return this;
            Storage.ObjectRunSpace groupRunSpace = null;
            RepeatGroup group = ResolveGroup(parentObjectRunSpace, ref groupRunSpace);
            if (group == null && reportErrors)
                ReportError(Localization.ResourceStrings.ErrorCouldNotResolveRepeatGroupReference(), context, parentObjectRunSpace, null);
            return group;
        }

        /// <summary>
        /// The table whose rows stand for this group's rows: the group in effect for
        /// <paramref name="parentObjectRunSpace"/> (see ResolveGroup) names a table, looked up,
        /// as a table reference property does, among the tables of the object run space holding
        /// the group's values and then of its parents. <paramref name="tableRunSpace"/> is set to
        /// the run space whose definition holds the table and <paramref name="selection"/> to the
        /// name. Null (the ref arguments left as given, no selection) when the rows are the
        /// group's own: its text is blank or names no table.
        /// </summary>
        public BoundTable ResolveTable(Calendars.ExecutionContext context, Storage.ObjectRunSpace parentObjectRunSpace, ref Storage.ObjectRunSpace tableRunSpace, ref LogExpressions.ElementRunSpace tableElementRunSpace, out string selection)
        {
            selection = null;
            Storage.ObjectRunSpace groupRunSpace = null;
            RepeatGroup group = ResolveGroup(parentObjectRunSpace, ref groupRunSpace);
            if (group == null || group.IsBlank())
                return null;
            string name = group.TrimEnumQualifier(group.StoredText);
            for (Storage.ObjectRunSpace space = groupRunSpace ?? parentObjectRunSpace; space != null; space = space.ParentRunSpace)
            {
                if (space.ElementDefinition?.definition is Storage.ObjectDefinition definition)
                {
                    foreach (BoundTable table in definition.GetScheduleHelper())
                    {
                        if (string.Equals(table.Name, name, StringComparison.OrdinalIgnoreCase))
                        {
                            tableRunSpace = space;
                            selection = name;
                            return table;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Number of rows in effect for <paramref name="parentObjectRunSpace"/>: the rows of the
        /// table the group stands for, else of the group it resolves to; 0 when a reference
        /// cannot be resolved.
        /// </summary>
        public int GetRowCount(Calendars.ExecutionContext context, Storage.ObjectRunSpace parentObjectRunSpace, LogExpressions.ElementRunSpace elementRunSpace)
        {
            Storage.ObjectRunSpace tableRunSpace = null;
            LogExpressions.ElementRunSpace tableElementRunSpace = elementRunSpace;
            BoundTable table = ResolveTable(context, parentObjectRunSpace, ref tableRunSpace, ref tableElementRunSpace, out _);
            if (table != null)
                return Descriptors.FenceLookup.CountLines(table, context, tableElementRunSpace, GetRunContext(context, parentObjectRunSpace), tableRunSpace);
            Storage.ObjectRunSpace groupRunSpace = null;
            RepeatGroup group = ResolveGroup(parentObjectRunSpace, ref groupRunSpace);
            return group?.rows.Count ?? 0;
        }

        /// <summary>
        /// Opens row <paramref name="rowIndex"/> for evaluating its values in the run (the row's
        /// table or subgroup context is set up around each evaluation); the scope comes from the
        /// run's pool and must be disposed.
        /// </summary>
        public AllocationModel.ResolutionScope CreateRowScope(int rowIndex, Calendars.ExecutionContext context, Storage.ObjectRunSpace parentObjectRunSpace, LogExpressions.ElementRunSpace elementRunSpace, Descriptors.StatisticsOption option)
        {
            App.Experiments.ModelRun run = GetRunContext(context, parentObjectRunSpace);
            if (run == null)
                throw new InvalidOperationException("A repeat group row can only be opened during a run.");
            return run.GetResolutionScopePool().Acquire(this, context, parentObjectRunSpace, elementRunSpace, rowIndex, option);
        }

        /// <summary>
        /// Key of the rows in effect for <paramref name="runSpace"/>: the row holding the resolved
        /// group and the object run space holding its values (both null when unresolved).
        /// </summary>
        public AllocationModel.ResolutionKey Resolve(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace)
        {
            Storage.ObjectRunSpace groupRunSpace = null;
            RepeatGroup group = ResolveGroup(runSpace, ref groupRunSpace);
            return group == null ? new AllocationModel.ResolutionKey(null, null) : new AllocationModel.ResolutionKey(group.OwningRow, groupRunSpace);
        }

        /// <summary>The value of the group in an expression: its row count in effect.</summary>
        public double Evaluate(Calendars.ExecutionContext context, Storage.ObjectRunSpace parentObjectRunSpace, LogExpressions.ElementRunSpace elementRunSpace)
        {
            return GetRowCount(context, parentObjectRunSpace, elementRunSpace);
        }

        private static App.Experiments.ModelRun GetRunContext(Calendars.ExecutionContext context, Storage.ObjectRunSpace parentObjectRunSpace)
        {
            LogExpressions.ElementRunSpace runSpace = (LogExpressions.ElementRunSpace)parentObjectRunSpace ?? context as LogExpressions.ElementRunSpace ?? context?.ParentObjectRunSpace ?? context?.AssociatedObjectRunSpace;
            return runSpace?.GetRunContext();
        }
        #endregion

        #region Xml
        public override bool ShouldWriteOutToXMLUnder(ContextFlags context, Xml.ItemsDocumentWriter documentWriter) => rows.Count > 0 || !IsBlank();

        public override void WriteToXml(System.Xml.XmlWriter writer, Xml.ItemsDocumentWriter documentWriter, HashSet<string> elementsWithoutXmlns)
        {
            writer.WriteStartElement("Property");
            writer.WriteAttributeString("Name", Name);
            if (!IsBlank())
                writer.WriteAttributeString("ReferencedProperty", base.StringValue);
            foreach (var row in rows)
                row.WriteXml(writer, documentWriter);
            writer.WriteEndElement();
        }

        public override void ReadFromXml(System.Xml.XmlReader reader, Xml.XmlReadContext readContext)
        {
            rows.Clear();
            string reference = reader.GetAttribute("ReferencedProperty");
            if (!string.IsNullOrEmpty(reference))
                base.SetStringValue(reference, null, PropertyKindHelper.Automatic());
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
                        var row = CreateRow(rows.Count);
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
