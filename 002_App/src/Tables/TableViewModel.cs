/*
 * Keeps the key columns of a table definition unique and keeps its output BoundTable in step with
 * row inserts, removals and clears in the repeat groups. Changes to key values are checked for
 * case-insensitive duplicates straight away, or, while a load scope is open, collected per column
 * and checked together when that scope exits. A separate defer scope queues the clearing of stale
 * errors on other rows and replays the queue when the scope exits. Cell views are cached per
 * CellKey and refreshed when a key value they depend on changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bindings;
using ComponentExtensions;
using Localization;
using ModelElements;
using Properties2;
using Support;
using ValueProviders;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Tables
{
    internal class TableViewModel : ObjectInstance
    {
        /// <summary>
        /// Created lazily by LoadScope. While it is active, duplicate checks wait in pendingTables
        /// and the clearing of errors on other rows is skipped.
        /// </summary>
        private NestingCounter loadScope;

        /// <summary>
        /// Created lazily by DeferScope. While it is active, ClearOtherReferences calls wait in
        /// pendingTableReferenceOperations.
        /// </summary>
        private NestingCounter deferScope;

        /// <summary>
        /// Holds key columns whose values need to be checked for duplicates.
        /// </summary>
        readonly HashSet<PropertyDefinition> pendingTables = new HashSet<PropertyDefinition>();

        // List of reference checks that are deferred between BeginDeferred()/EndDeferred()
        private List<Tuple<BoundTable, PropertyInstance>> pendingTableReferenceOperations = new List<Tuple<BoundTable, PropertyInstance>>();
        public TableViewModel(TableDefinition context, string propName) : base(context, propName)
        {
        }

        /// <summary>
        /// Marks duplicate key values in the pending key columns
        /// </summary>
        private void security()
        {
            // Nothing was queued during the load scope, so there is nothing to scan.
            if (this.pendingTables.Count == 0)
                return;

            // Process the list.
            TableDefinition table = this.definition as TableDefinition;
            // Each pending key column is scanned separately with a fresh case-insensitive
            // dictionary, so "Abc" and "abc" in the same column collide.
            foreach (PropertyDefinition key in this.pendingTables)
            {
                Dictionary<string, PropertyInstance> uniqueValues = new Dictionary<string, PropertyInstance>(StringExtensions.IgnoreCaseComparer());
                BoundTable modelElement = table.DataSource.GetOutputTable();
                foreach (TableRow row in modelElement.GetTableInfo().Rows)
                {
                    PropertyInstance value = row[key.PropertyIndex];
                    // If the value has the same name as an existing value, both are marked as duplicates.
                    string propertyvalue = value.RawValue;
                    // Cells with a null raw value never collide with anything.
                    if (propertyvalue == null)
                        continue;
                    if (uniqueValues.TryGetValue(propertyvalue, out PropertyInstance existing))
                    {
                        // With values A, a, A, the first cell is marked when the second is seen.
                        // The ErrorText check stops it being marked again when the third appears,
                        // while the second and third cells are each marked once.
                        if (existing.ErrorText == null)
                        {
                            existing.SetError(ResourceStrings.ErrorDuplicateKeyValue());
                            modelElement.Parent.SetPropertyError(existing, existing.Name);
                        }

                        value.SetError(ResourceStrings.ErrorDuplicateKeyValue());
                        modelElement.Parent.SetPropertyError(value, value.Name);
                    }
                    else
                    {
                        // Only the first occurrence is stored, so every later match is compared
                        // against it.
                        uniqueValues[propertyvalue] = value;
                    }
                }
            }
            // Clear the list so the processing stops
            this.pendingTables.Clear();
        }

        private NestingCounter LoadScope
        {
            get
            {
                // OnLoadScopeExited is passed in as the counter's callback, which runs the
                // deferred duplicate scan.
                if (this.loadScope == null)
                    this.loadScope = new NestingCounter(new Action(OnLoadScopeExited));
                return this.loadScope;
            }
        }

        public System.IDisposable AcquireScope()
        {
            // Hands out a disposable scope from the load counter. Key checks made while the scope
            // is active are postponed until the counter calls OnLoadScopeExited.
            return this.LoadScope.CreateScope();
        }

        /// <summary>
        /// Checks a key column value against the other rows of the table and marks duplicates.
        /// </summary>
        public override void PostCompileCheck(PropertyInstance prop, string value, ref string msg)
        {
            // A null property is a no-op.
            if (prop == null)
                return;

            // Only key columns of a table that has a DataSource are checked. Other properties pass
            // through without changes.
            if (this.definition is TableDefinition table && table.DataSource?.IsKeyProperty(prop.GetDefinition()) == true)
            {
                // Cached views on the edited row are refreshed with false. Views on other rows
                // whose key column is the edited column and whose current value equals the new
                // value, ignoring case, are refreshed with true.
                foreach (KeyValuePair<CellKey, TableRowBindingList> pair in pendingReferences)
                {
                    if (pair.Key.Row == prop.OwningRow)
                    {
                        pair.Value.Refresh(false);
                    }
                    else if (value != null && pair.Key.Row != null)
                    {
                        if (pair.Key.Column?.KeyColumn != null)
                        {
                            if (pair.Key.Column?.KeyColumn == prop.GetDefinition())
                            {
                                PropertyInstance groupColumnValue = pair.Key.Row[pair.Key.Column.KeyColumn.PropertyIndex];
                                if (groupColumnValue?.RawValue != null && StringExtensions.IsSameIgnoreCaseAlt(groupColumnValue.RawValue, value))
                                {
                                    pair.Value.Refresh(true);
                                }
                            }
                        }
                    }
                }

                // Checked later, when the scope is exited
                if (this.LoadScope.IsActive)
                {
                    // The column is recorded once in a set, and the full scan is left to
                    // security() when the load scope exits.
                    this.pendingTables.Add(prop.GetDefinition());
                    return;
                }

                // Outside a load scope the check is immediate. The first other row with an equal
                // value, ignoring case, is marked, msg is set, and the method returns, so at most
                // one other row is marked per call.
                BoundTable modelElement = table.DataSource.GetOutputTable();
                foreach (TableRow otherRow in modelElement.GetTableInfo().Rows)
                {
                    PropertyInstance otherValue = otherRow[prop.GetDefinition().PropertyIndex];
                    // ReferenceEquals keeps the edited cell from matching itself.
                    if (!ReferenceEquals(otherValue, prop) && StringExtensions.IsSameIgnoreCaseAlt(otherValue.RawValue, prop.RawValue))
                    {
                        otherValue.SetError(ResourceStrings.ErrorDuplicateKeyValue());
                        modelElement.Parent?.SetPropertyError(otherValue, otherValue.Name);
                        // msg is passed by ref, so the caller receives the error text for the
                        // edited cell.
                        msg = ResourceStrings.ErrorDuplicateKeyValue();
                        return;
                    }
                }
            }
        }

        protected override bool SubmitPropertiesForSearch => false;

        public override object PropertyUpdated(PropertyInstance value, bool initializingPropertyGrid, object oldValue)
        {
            TableDefinition table = this.definition as TableDefinition;
            // A key change first clears error text left on other rows of the same column, then
            // replaces the row in the output table. A change to any other column only raises a
            // change notification. The base handler always runs afterwards.
            if (table.DataSource.IsKeyProperty(value.GetDefinition()))
            {
                BoundTable modelElement = table.DataSource.GetOutputTable();
                this.ClearOtherReferences(modelElement, value);

                table.DataSource.GetOutputTable().ReplaceRow(value.OwningRow, value);
            }
            else
            {
                table.DataSource.GetOutputTable().RaiseChanged(value.OwningRow, value);
            }
            return base.PropertyUpdated(value, initializingPropertyGrid, oldValue);
        }

        private NestingCounter DeferScope
        {
            get
            {
                // OnDeferScopeExited is passed in as the callback, which replays the queued clear
                // operations.
                if (this.deferScope == null)
                    this.deferScope = new NestingCounter(new Action(OnDeferScopeExited));
                return this.deferScope;
            }
        }

        /// <summary>
        /// Every call must be paired with EndDeferred, because the counter tracks nesting.
        /// </summary>
        internal void BeginDeferred()
        {
            this.DeferScope.Enter();
        }
        internal void EndDeferred()
        {
            this.DeferScope.Exit();
        }

        /// <summary>
        /// Clears the references held by the other rows of the table for the same column.
        /// </summary>
        /// <param name="modelElement"></param>
        /// <param name="value"></param>
        private void ClearOtherReferences(BoundTable modelElement, PropertyInstance value)
        {
            // During a load scope the clearing is dropped entirely rather than queued.
            if (this.LoadScope.IsActive) return;

            if (this.DeferScope.IsActive)
            {
                // The table and the cell are kept together so the clear can be replayed later with
                // the same arguments.
                this.pendingTableReferenceOperations.Add(Tuple.Create(modelElement, value));
                return;
            }

            foreach (TableRow otherRow in modelElement.GetTableInfo().Rows)
            {
                PropertyInstance otherValue = otherRow[value.GetDefinition().PropertyIndex];
                // Any error text on the other rows of this column is cleared, whatever its cause,
                // and the values are not checked again.
                if (!ReferenceEquals(otherValue, value) && otherValue.ErrorText != null)
                {
                    otherValue.SetErrorText(null);
                }
            }
        }

        public override void NotifyRepeatGroupRowInserted(RepeatGroup group, TableRow row, int index, object tag)
        {
            TableModel model = (this.definition as TableDefinition).DataSource;
            // Each key cell is inserted into the output table's index at the row's position, and
            // the row is then added once.
            for (int i = 0; i < row.Count; i++)
            {
                if (model.IsKeyProperty(row[i].GetDefinition()))
                    model.GetOutputTable().InsertRowAt(row, row[i], index);
            }
            model.GetOutputTable().AddRow(row);
            base.NotifyRepeatGroupRowInserted(group, row, index, tag);
        }

        public override void NotifyRepeatGroupRowRemoved(RepeatGroup group, TableRow row)
        {
            TableModel model = (this.definition as TableDefinition).DataSource;
            for (int i = 0; i < row.Count; i++)
            {
                if (model.IsKeyProperty(row[i].GetDefinition()))
                {
                    // For each key cell the row is passed to InsertRow and stale errors on the
                    // other rows are cleared. The row is removed from the output table only after
                    // every key cell has been handled.
                    model.GetOutputTable().InsertRow(row, row[i]);
                    BoundTable modelElement = model.GetOutputTable();
                    this.ClearOtherReferences(modelElement, row[i]);
                }
            }
            model.GetOutputTable().RemoveRow(row);
            base.NotifyRepeatGroupRowRemoved(group, row);
        }

        /// <summary>
        /// The output table's index is reset before the base handler hears about the clear.
        /// </summary>
        public override void NotifyRepeatGroupClearing(RepeatGroup group)
        {
            (this.definition as TableDefinition).DataSource.GetOutputTable().ResetIndex(group);
            base.NotifyRepeatGroupClearing(group);
        }

        /// <summary>
        /// Rows in the output table are cleared before the base handler is notified.
        /// </summary>
        public override void NotifyRepeatGroupCleared(RepeatGroup group)
        {
            (this.definition as TableDefinition).DataSource.GetOutputTable().ClearRows(group);
            base.NotifyRepeatGroupCleared(group);
        }

        internal override void GetAdditionalItemProperties(PropertyDescriptorCollection properties, RowBindingList item)
        {
            BoundTable grid = (this.definition as TableDefinition).DataSource.GetOutputTable();

            if (grid.GetReferencingKeyColumns() != null)
            {
                // Referencing key columns are grouped by owner table. isMultiple is set when a
                // table owns more than one of them. hasMatchingProperty is true when the model has
                // a column whose name equals the owner table's name, ignoring case.
                foreach (TableListDescriptor column in grid.GetReferencingKeyColumns()
                    .GroupBy(keyColumn => keyColumn.OwnerTable)
                    .SelectMany(columnsByTable =>
                    {
                        bool isMultiple = columnsByTable.Count() > 1;
                        return columnsByTable.Select(keyColumn =>
                        {
                            string tableName = keyColumn.OwnerTable?.Name ?? string.Empty;
                            // Any null in the chain gives false.
                            bool hasMatchingProperty = grid?.GetModel()?.GetColumnList()?.Any(property => string.Equals(property.Name, tableName, StringComparison.OrdinalIgnoreCase)) ?? false;
                            return new TableListDescriptor(keyColumn, hasMatchingProperty, isMultiple);
                        });
                    }))
                {
                    properties.Add(column);
                }
            }

            // Two views for each index column
            foreach (PropertyDescriptor column in grid.GetPairColumns()
                .GroupBy(indexColumn => indexColumn.GetOwner())
                .SelectMany(columnsByTable =>
                {
                    // Each index column gives two descriptors, a default view and a plan-suffixed
                    // view. For example, an owner with two index columns adds four descriptors,
                    // all flagged as multiple.
                    bool hasMultiple = columnsByTable.Count() > 1;
                    return columnsByTable.SelectMany(indexColumn => new PropertyDescriptor[] { new DefaultViewDescriptor(indexColumn, hasMultiple), new PlanSuffixedViewDescriptor(indexColumn, hasMultiple) });
                }))
            {
                properties.Add(column);
            }

            // State descriptors get the coordinator of the grid's parent, or null when there is no
            // parent. Target descriptors are built through the grid's binding hub.
            grid.GetModel().ForEachState(new Action<StateVariableDefinition>(state => TableModel.AddStateDescriptors(state, grid.Parent != null ? grid.Parent.Coordinator : null, descriptor => properties.Add(descriptor))));
            grid.GetModel().ForEachTarget(new Action<TableTarget>(target => target.AddPropertyDescriptors(grid.GetBindingHub(), descriptor => properties.Add(descriptor))));

            // The base class adds its descriptors after the table-specific ones.
            base.GetAdditionalItemProperties(properties, item);
        }

        internal override string GetErrorFor(TableRow item, string column)
        {
            BoundTable grid = (this.definition as TableDefinition).DataSource.GetOutputTable();
            // The first non-null message wins. Binding-hub validation is checked first, then
            // change-tracker conflicts, then the base check.
            string error = grid.GetBindingHub().ValidateTarget(item, column);
            if (error != null)
                return error;
            else
                error = grid.GetChangeTracker().GetConflictMessage(item, column);
            if (error != null)
                return error;
            return base.GetErrorFor(item, column);
        }

        internal override object GetAdditionalDetailsFor(TableRow item, string column)
        {
            BoundTable grid = (this.definition as TableDefinition).DataSource.GetOutputTable();
            // A blank column means the whole row. A row gets extra details only when the table is
            // time indexed.
            if (string.IsNullOrWhiteSpace(column))
            {
                // Show the time range of the row if the table is time indexed
                if (grid.TimeIndexed == true)
                {
                    // RowIndex is zero-based, so row index 0 is shown as "row 1". The bounds are
                    // wrapped in bold tags.
                    return $"Time range for row {item.RowIndex + 1}: <b>{grid.GetIntervalStart(item.RowIndex)}</b> to <b>{grid.GetIntervalEnd(item.RowIndex)}</b>";
                }
            }
            else
            {
                // A cell's details come from the binding hub, and the base class is used only when
                // the hub returns null.
                object detailsForCell = grid.GetBindingHub().GetCellValue(item, column);
                if (detailsForCell != null)
                    return detailsForCell;
            }
            return base.GetAdditionalDetailsFor(item, column);
        }

        /// <summary>
        /// Cell views keyed by row and column. PostCompileCheck walks this cache to refresh the
        /// views affected by a key edit.
        /// </summary>
        readonly Dictionary<CellKey, TableRowBindingList> pendingReferences = new Dictionary<CellKey, TableRowBindingList>();

        internal TableRowBindingList GetCellView(TableRow item, TableKeyProperty column)
        {
            CellKey key = new CellKey(item, column);
            TableRowBindingList jte = null;

            // A view is built on the first request for its key, and the same view is returned on
            // later requests.
            if (!pendingReferences.TryGetValue(key, out jte))
            {
                jte = new TableRowBindingList(column, item.FindProperty(column.KeyColumn.Name, true));
                pendingReferences[key] = jte;
            }

            return jte;
        }

        internal TableRowBindingList GetCellView(TableRow item, TableIndexProperty column, BoundTable.ActiveState dictionaryMode)
        {
            // The mode is part of the key, so the same row and column in two modes get separate
            // views.
            CellKey key = new CellKey(item, column, dictionaryMode);
            TableRowBindingList jte = null;

            if (!pendingReferences.TryGetValue(key, out jte))
            {
                jte = new TableRowBindingList(column, item.FindProperty(column.KeyColumn.Name, true), dictionaryMode);
                pendingReferences[key] = jte;
            }
            return jte;
        }

        private void OnLoadScopeExited()
        {
            // Runs the duplicate scan for every key column collected while the load scope was
            // active.
            security();
        }

        private void OnDeferScopeExited()
        {
            // Replays the queued clears in the order they were queued. If a load scope is open at
            // this point, each replay is dropped by the first check in ClearOtherReferences.
            foreach (Tuple<BoundTable, PropertyInstance> pair in pendingTableReferenceOperations)
                this.ClearOtherReferences(pair.Item1, pair.Item2);
            // The queue is emptied after the replay so no operation runs twice.
            pendingTableReferenceOperations.Clear();
        }

        // Identifies the row and column of a cached cell view
        private struct CellKey
        {
            /// <summary>
            /// The struct overrides only GetHashCode, so the dictionary's equality falls back to
            /// ValueType.Equals, which compares all four fields.
            /// </summary>
            public readonly TableRow Row;
            public readonly TableKeyProperty Column;

            public readonly TableIndexProperty GroupColumn;
            public readonly BoundTable.ActiveState Group;

            public CellKey(TableRow repeatItem, TableKeyProperty repeatColumn)
            {
                this.Row = repeatItem;
                this.Column = repeatColumn;
                // The key-column form leaves GroupColumn null and Group set to Inactive.
                GroupColumn = null;
                Group = BoundTable.ActiveState.Inactive;
            }

            public CellKey(TableRow repeatItem, TableIndexProperty customColumn, BoundTable.ActiveState dictionaryCustomProperty)
            {
                this.Row = repeatItem;
                // The index-column form leaves Column null, which tells GetHashCode to use
                // GroupColumn instead.
                this.Column = null;
                this.GroupColumn = customColumn;
                this.Group = dictionaryCustomProperty;
            }
            public override int GetHashCode()
            {
                // The hash combines the row, whichever column is set and the mode with XOR.
                if (Column != null)
                    return Row.GetHashCode() ^ Column.GetHashCode() ^ Group.GetHashCode();
                return Row.GetHashCode() ^ GroupColumn.GetHashCode() ^ Group.GetHashCode();
            }
        }
    }
}
