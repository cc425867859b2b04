/*
 * Exposes the rows of a repeat group as a bindable list. It keeps each row's RowIndex in step with
 * its position and reports every insert, removal and clear to the group's owner. Three
 * NestingCounter scopes change when work happens: a bulk update mutes ListChanged events and
 * renumbering, a restore scope queues inserted rows and announces them later, and an edit defers
 * renumbering and resets until its callback runs. Columns come from RowPropertyDescriptor
 * instances built per property definition. PropertyDescriptorBase reads and writes a row's
 * property instance by index and adds a comparer for sorting. The remaining types are grid display
 * attributes, a read-through list view, a units-key helper and a property with a restore callback.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Drawing;
using AllocationModel;
using Bindings;
using Buffers;
using ComponentExtensions;
using Constraints;
using Expressions2;
using Localization;
using ModelElements;
using Properties2;
using PropertyGrid2;
using Scheduling;
using Storage;
using Support;
using Tables;


namespace Properties2
{
    /// <summary>
    /// Serves both the framework binding contract (BindingList, ITypedList) and the GalteZa
    /// row-collection interfaces over the same items. The GalteZa mutators route through
    /// repeatGroup rather than editing this list directly.
    /// </summary>
    internal class RowBindingList : BindingList<TableRow>, ITypedList, IBindingSource, GalteZa.IRows, GalteZa.IDorvetecCollection<GalteZa.IRow>, IEnumerable<GalteZa.IRow>, IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IRow>, IRowCollectionOwner, IEditableObject, Dorvetec.IListWithRestorableItems
    {
        /// <summary>
        /// Payload of RowRemoved, which is raised while the row is still in the list.
        /// </summary>
        public class RowEventArgs : EventArgs
        {
            private TableRow row;

            public RowEventArgs(TableRow y) { row = y; }

            public TableRow Row
            {
                get { return row; }
            }
        }
        #region Private Fields

        /// <summary>
        /// Creates rows and supplies definitions and error text; insert and remove notifications go
        /// to its Owner when one exists.
        /// </summary>
        private RepeatGroup repeatGroup;

        /// <summary>
        /// Has no callback; while a SuspendNotifications scope is open, NotifyRowInserted skips
        /// compiling the new row.
        /// </summary>
        private readonly NestingCounter notificationCounter = new NestingCounter(null);
        /// <summary>
        /// Created lazily by BeginBulkUpdate. While it is active, InsertItemCore skips renumbering
        /// and the GalteZa Create uses BulkAppend mode.
        /// </summary>
        private NestingCounter bulkUpdateCounter;
        /// <summary>
        /// Set when RenumberRows runs during an edit; OnEditEnded clears it and renumbers once.
        /// </summary>
        private bool renumberPending;
        /// <summary>
        /// Created lazily by SuspendRestorableRows. While it is active, inserted rows go to
        /// pendingRows instead of being announced.
        /// </summary>
        private NestingCounter restoreCounter;
        /// <summary>
        /// Set by ShouldDeferNotification during an edit; OnEditEnded clears it and calls
        /// ResetBindings once.
        /// </summary>
        private bool resetPending;
        /// <summary>
        /// Entered by BeginEdit and exited by EndEdit or CancelEdit; OnEditEnded is its callback
        /// and replays deferred work.
        /// </summary>
        private readonly NestingCounter editCounter;
        /// <summary>
        /// Rows inserted while a restore scope is open, in insertion order, waiting for
        /// FlushPendingRows.
        /// </summary>
        private readonly List<TableRow> pendingRows = new List<TableRow>();
        #endregion

        #region Construction and Initialization
        /// <summary>
        /// group must not be null, because SubscribeToDefinitionChanges dereferences it
        /// immediately.
        /// </summary>
        public RowBindingList(RepeatGroup group)
        {
            repeatGroup = group;
            // Built here rather than at the field declaration because a field initializer cannot
            // refer to the instance method OnEditEnded.
            editCounter = new NestingCounter(OnEditEnded);

            // Only owners whose definition is a TableDefinition are subscribed; for other owners,
            // column changes are not forwarded to bound views.
            SubscribeToDefinitionChanges();
            
            // AllowNew lets BindingList.AddNew reach AddNewCore.
            AllowNew = true;
            AllowRemove = true;
            AllowEdit = true;
        }

        private void SubscribeToDefinitionChanges()
        {
            if (repeatGroup.Owner?.definition is TableDefinition tableDefinition)
            {
                tableDefinition.RowGroup.ListChanged += OnDefinitionsListChanged;
            }
        }

        /// <summary>
        /// Turns row-definition list changes into property-descriptor changes so that bound grids
        /// add, drop or refresh columns. Moves raise nothing.
        /// </summary>
        private void OnDefinitionsListChanged(object sender, ListChangedEventArgs e)
        {
            // Definitions are read from the group's definition, not from sender; if that is not a
            // RepeatingPropertyDefinition, nothing is raised.
            ContextFlags definitions = (repeatGroup.GetDefinition() as RepeatingPropertyDefinition)?.Definitions;
            if (definitions == null)
            {
                return;
            }

            switch (e.ListChangedType)
            {
                default:
                    return;
                case ListChangedType.ItemAdded:
                    // Uses the source event's NewIndex to index definitions, so the two lists must
                    // line up. For example, an item added at position 3 produces a descriptor
                    // built from definitions[3].
                    PropertyDefinition definition = definitions[e.NewIndex];
                    OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new RowPropertyDescriptor(definition)));
                    break;
                case ListChangedType.ItemDeleted:
                    // Deleted and changed events carry only the index, with no descriptor.
                    OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, e.NewIndex));
                    break;
                case ListChangedType.ItemChanged:
                    OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, e.NewIndex));
                    break;
                case ListChangedType.ItemMoved:
                    break;
            }
        }

        #endregion

        public RepeatGroup RepeatGroup
        {
            get { return repeatGroup; }
        }

        /// <summary>
        /// AddNew from a binding source arrives here, and the new row is appended at the end.
        /// </summary>
        protected override object AddNewCore()
        {
            return CreateRow();
        }

        /// <summary>
        /// Creates the row with its future index (Count), then Add routes it through InsertItem at
        /// that same position. For example, with 4 rows the new row is created with index 4 and
        /// inserted at position 4.
        /// </summary>
        internal TableRow CreateRow()
        {
            TableRow row = repeatGroup.CreateRow(Count);
            Add(row);
            return row;
        }

        public TableRow AddNewRow()
        {
            return CreateRow();
        }

        /// <summary>
        /// Scopes nest on one shared counter; the caller disposes the returned scope to leave it.
        /// ListChanged stays off until OnBulkUpdateEnded turns it back on.
        /// </summary>
        internal IDisposable BeginBulkUpdate()
        {
            if (bulkUpdateCounter == null)
            {
                bulkUpdateCounter = new NestingCounter(OnBulkUpdateEnded);
            }

            // Set on every call, nested ones included; only OnBulkUpdateEnded sets it back to
            // true.
            RaiseListChangedEvents = false;

            return bulkUpdateCounter.CreateScope();
        }

        /// <summary>
        /// Shared by normal inserts (restoreHandle null) and RestoreItemAt. The order is: set the
        /// index, insert, renumber unless in a bulk update, attach, sync tracking, then either
        /// notify or queue.
        /// </summary>
        private void InsertItemCore(int index, TableRow row, object restoreHandle)
        {
            // Set before base.InsertItem so the ListChanged raised there already sees the new
            // row's index.
            row.RowIndex = index;
            base.InsertItem(index, row);
            // During a bulk update, rows after the insertion point keep stale indices until
            // OnBulkUpdateEnded renumbers. For example, inserting at 0 into three rows leaves the
            // old rows at 0, 1 and 2 until the update ends.
            if (bulkUpdateCounter == null || !bulkUpdateCounter.IsActive)
            {
                RenumberRows();
            }

            row.Attach();

            // Runs after the row is attached, so dependent key tables see the new contents.
            SyncRowTracking();

            // During a restore, owner notifications and error-text updates are postponed;
            // FlushPendingRows performs them for all queued rows at once.
            if (IsRestoring)
            {
                pendingRows.Add(row);
            }
            else
            {
                NotifyRowInserted(row, restoreHandle);

                // Owners that are TableViewModel skip error-text upkeep. A row with errors sets
                // the group error; otherwise only the "required but empty" message is cleared, and
                // other messages are kept.
                if (repeatGroup?.Owner is not TableViewModel)
                {
                    if (row.HasErrors())
                    {
                        repeatGroup?.SetError(ResourceStrings.ErrorRepeatGroupContainsErrors());
                    }
                    else if (repeatGroup?.ErrorText == ResourceStrings.ErrorRepeatGroupRequiredButEmpty())
                    {
                        repeatGroup?.SetError(string.Empty);
                    }
                }
            }
        }

        protected override void InsertItem(int index, TableRow row)
        {
            InsertItemCore(index, row, null);
        }

        /// <summary>
        /// While any scope is open, inserted rows are not compiled; nested scopes share the one
        /// counter.
        /// </summary>
        public IDisposable SuspendNotifications()
        {
            return notificationCounter.CreateScope();
        }

        /// <summary>
        /// Compiles the row unless notifications are suspended. It then reports the insert to the
        /// owner with the row's current index and the restore handle, followed by PropertyUpdated.
        /// </summary>
        private void NotifyRowInserted(TableRow row, object restoreHandle)
        {
            if (!notificationCounter.IsActive)
            {
                row.CompileAll();
            }

            if (repeatGroup != null)
            {
                if (repeatGroup.Owner != null)
                {
                    repeatGroup.Owner.NotifyRepeatGroupRowInserted(repeatGroup, row, row.RowIndex, restoreHandle);
                    repeatGroup.Owner.PropertyUpdated(repeatGroup, false, restoreHandle);
                }
            }
        }

        /// <summary>
        /// Handlers run before base removal, so the row can still be found at its index.
        /// </summary>
        public event EventHandler<RowEventArgs> RowRemoved;

        private void RaiseRowRemoved(TableRow row)
        {
            if (RowRemoved != null)
            {
                RowRemoved(this, new RowEventArgs(row));
            }
        }

        /// <summary>
        /// The order is: capture the error state, raise RowRemoved while the row is present,
        /// remove, sync tracking, detach, renumber (deferred during an edit), notify the owner,
        /// then recompute the error text.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            TableRow row = this[index];

            bool hadErrors = false;

            if (repeatGroup?.Owner is not TableViewModel)
            {

                // Captured before removal so the error is recomputed only when the removed row
                // contributed errors or the list became empty.
                hadErrors = row.HasErrors();
            }
            RaiseRowRemoved(row);
            base.RemoveItem(index);
            SyncRowTracking();
            row.Detach();
            RenumberRows();

            if (repeatGroup != null)
            {
                if (repeatGroup.Owner != null)
                {
                    repeatGroup.Owner.NotifyRepeatGroupRowRemoved(repeatGroup, row);
                    repeatGroup.Owner.PropertyUpdated(repeatGroup, false, null);
                }
            }

            if (repeatGroup?.Owner is not TableViewModel)
            {
                // Recomputes from the remaining rows when the removed row had errors and the group
                // shows a message, or when no rows are left; otherwise the current text stays.
                bool hasStatus = !string.IsNullOrWhiteSpace(repeatGroup?.ErrorText);
                if (hadErrors && hasStatus)
                {
                    repeatGroup?.SetError(repeatGroup.GetRowsError());
                }
                else if (Count == 0)
                {
                    repeatGroup?.SetError(repeatGroup.GetRowsError());
                }
            }
        }

        /// <summary>
        /// True only while ClearItems runs, including during the owner notifications it raises.
        /// </summary>
        public bool Clearing { get; private set; }

        /// <summary>
        /// An empty list returns at once, so no clearing or cleared notifications are sent.
        /// Otherwise the order is: snapshot, detach all, notify clearing, clear the base list (one
        /// Reset event), sync, report each removal, notify cleared, recompute the error.
        /// </summary>
        protected override void ClearItems()
        {
            if (Count == 0) { return; }
            try
            {
                Clearing = true;

                // The snapshot is needed because base.ClearItems empties the list, but each row
                // must still be reported afterwards.
                TableRow[] rows = CollectionHelper.Wrap<TableRow>(this).ToArray();
                foreach (TableRow row in rows)
                {
                    row.Detach();
                }
                if (repeatGroup != null)
                {
                    if (repeatGroup.Owner != null)
                    {
                        repeatGroup.Owner.NotifyRepeatGroupClearing(repeatGroup);
                    }
                }

                base.ClearItems();

                SyncRowTracking();

                foreach (TableRow row in rows)
                {
                    repeatGroup?.Owner?.NotifyRepeatGroupRowRemoved(repeatGroup, row);
                }
                if (repeatGroup != null)
                {
                    if (repeatGroup.Owner != null)
                    {
                        repeatGroup.Owner.NotifyRepeatGroupCleared(repeatGroup);
                    }
                }
                // Unlike RemoveItem, this runs unconditionally, including for TableViewModel
                // owners.
                repeatGroup?.SetError(repeatGroup.GetRowsError());
            }
            finally
            {
                // Reset in finally, so the flag drops even if an owner notification throws.
                Clearing = false;
            }
        }

        /// <summary>
        /// A null row is replaced by a new one created for that index. Insert goes through
        /// InsertItem, which renumbers the rows that follow.
        /// </summary>
        public TableRow InsertRow(int index, TableRow row)
        {
            row ??= repeatGroup.CreateRow(index);
            Insert(index, row);
            return row;
        }

        public void RemoveRow(TableRow row)
        {
            Remove(row);
        }

        /// <summary>
        /// Returns false without changing anything when either index is out of range or the two are
        /// equal. The indexer raises ItemChanged for each position. RowIndex is assigned directly,
        /// so it is correct even during an edit. For example, swapping 0 and 2 gives the row
        /// formerly at 2 a RowIndex of 0.
        /// </summary>
        public bool TrySwapRows(int curIndex2, int curIndex1)
        {
            if (curIndex2 < 0 || curIndex1 < 0 || curIndex2 >= Count || curIndex1 >= Count || curIndex2 == curIndex1)
            {
                return false;
            }

            TableRow row = this[curIndex2];
            this[curIndex2] = this[curIndex1];
            this[curIndex1] = row;
            this[curIndex2].RowIndex = curIndex2;
            this[curIndex1].RowIndex = curIndex1;
            return true;
        }

        /// <summary>
        /// Assigns 0 to Count-1 in list order; during an edit it only records that a renumber is
        /// pending.
        /// </summary>
        private void RenumberRows()
        {
            if (editCounter.IsActive)
            {
                renumberPending = true;
            }
            else
            {
                int num = 0;
                foreach (TableRow item in this)
                {
                    item.RowIndex = num++;
                }
            }
        }

        /// <summary>
        /// Acts only for tables whose data source has foreign keys. Each key property with a
        /// KeyTable is told that the output table changed. It runs after every insert, removal,
        /// clear and bulk-update end.
        /// </summary>
        internal void SyncRowTracking()
        {
            if (repeatGroup.Owner?.definition is TableDefinition tableDefinition && tableDefinition.DataSource.HasForeignKeys())
            {
                BoundTable target = tableDefinition.DataSource.GetOutputTable();
                tableDefinition.DataSource.ForEachKeyProperty(delegate (TableKeyProperty row) { if (row.KeyTable != null) row.KeyTable.NotifyCousinTablesChanged(target); });
            }
        }

        /// <summary>
        /// Rows inserted while a scope is open are queued; OnRestoreEnded, the counter's callback,
        /// flushes them.
        /// </summary>
        public IDisposable SuspendRestorableRows()
        {
            if (restoreCounter == null)
            {
                restoreCounter = new NestingCounter(OnRestoreEnded);
            }

            return restoreCounter.CreateScope();
        }

        /// <summary>
        /// False until SuspendRestorableRows has been called once, because the counter is created
        /// lazily.
        /// </summary>
        public bool IsRestoring
        {
            get
            {
                if (restoreCounter == null)
                {
                    return false;
                }

                return restoreCounter.IsActive;
            }
        }

        /// <summary>
        /// Announces the queued rows in insertion order with a null restore handle, then applies
        /// the same error rule as InsertItemCore, once for the whole batch.
        /// </summary>
        private void FlushPendingRows()
        {
            bool hadErrors = false;

            foreach (TableRow row in pendingRows)
            {
                NotifyRowInserted(row, null);

                // Once an error is found, HasErrors is not called for the remaining rows.
                if (!hadErrors && row.HasErrors())
                {
                    hadErrors = true;
                }
            }

            // Emptied so that the next restore scope starts with no rows queued.
            pendingRows.Clear();

            if (repeatGroup?.Owner is not TableViewModel)
            {
                if (hadErrors)
                {
                    repeatGroup?.SetError(ResourceStrings.ErrorRepeatGroupContainsErrors());
                }
                else if (repeatGroup?.ErrorText == ResourceStrings.ErrorRepeatGroupRequiredButEmpty())
                {
                    repeatGroup?.SetError(string.Empty);
                }
            }
        }

        /// <summary>
        /// Builds one RowPropertyDescriptor per named definition, in cursor order, and skips
        /// unnamed ones; the owner may then append more. listAccessors is ignored. Without a
        /// definition, only the owner's additions appear.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);
            if (repeatGroup.GetDefinition() != null)
            {
                // The definition must be a RepeatingPropertyDefinition here; otherwise the cast
                // throws.
                using var enumerator = ((RepeatingPropertyDefinition)repeatGroup.GetDefinition()).Definitions.GetDefinitionCursor().GetEnumerator();
                while (enumerator.MoveNext())
                {
                    PropertyDefinition current = enumerator.Current;
                    if (!string.IsNullOrEmpty(current.Name))
                    {
                        properties.Add(new RowPropertyDescriptor(current));
                    }
                }
            }

            if (repeatGroup.Owner != null)
            {
                repeatGroup.Owner.GetAdditionalItemProperties(properties, this);
            }

            return properties;
        }

        /// <summary>
        /// Returns the same empty name for every accessor path.
        /// </summary>
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return string.Empty;
        }

        internal void OnPropertyDescriptorAdded(PropertyDescriptor descriptor)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, descriptor));
        }

        internal void OnPropertyDescriptorChanged(PropertyDescriptor descriptor)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, descriptor));
        }

        /// <summary>
        /// Raises a full reset whichever descriptor is passed.
        /// </summary>
        internal void ResetBindingsForDescriptor(PropertyDescriptor descriptor)
        {
            ResetBindings();
        }

        internal void OnPropertyDescriptorDeleted(PropertyDescriptor descriptor)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, descriptor));
        }

        internal void RaiseItemsChangedErrors()
        {
            ItemsChangedErrors?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ItemsChangedErrors;

        /// <summary>
        /// Picks the object definition that scopes the values. If the owning row's parent is the
        /// root instance of its own definition, that definition is used; otherwise the parent's
        /// Parent is used. A null parent yields null.
        /// </summary>
        public IList GetValuesFor(string propertyName, object context)
        {
            Storage.ObjectDefinition objectDefinition = null;
            ObjectInstance owner = repeatGroup.OwningRow.Parent;
            if (owner?.definition is Storage.ObjectDefinition definition && definition.RootInstance == owner)
            {
                objectDefinition = (Storage.ObjectDefinition)owner.definition;
            }
            else
            {
                objectDefinition = owner?.Parent;
            }

            return ((RepeatingPropertyDefinition)repeatGroup.GetDefinition()).Definitions.GetValuesFor(propertyName, objectDefinition);
        }

        /// <summary>
        /// Count and indexing read the inner Items list, which holds the same rows as this list.
        /// </summary>
        int GalteZa.IDorvetecCollection<GalteZa.IRow>.Count => Items.Count;

        GalteZa.IRow GalteZa.IDorvetecCollection<GalteZa.IRow>.this[int index] => Items[index];

        IEnumerator<GalteZa.IRow> IEnumerable<GalteZa.IRow>.GetEnumerator()
        {
            return new CastingEnumerator<TableRow, GalteZa.IRow>(Items);
        }

        /// <summary>
        /// The non-generic enumerator also yields rows typed as IRow.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new CastingEnumerator<TableRow, GalteZa.IRow>(Items);
        }

        /// <summary>
        /// Adds through repeatGroup.AddRow, using BulkAppend mode while a bulk-update scope is
        /// active and Append otherwise.
        /// </summary>
        GalteZa.IRow GalteZa.IMutableDorvetecCollection<GalteZa.IRow>.Create()
        {
            var curInsertionMode = RepeatGroup.RowInsertMode.Append;
            if (bulkUpdateCounter?.IsActive == true)
            {
                curInsertionMode = RepeatGroup.RowInsertMode.BulkAppend;
            }
            return repeatGroup.AddRow(curInsertionMode);
        }

        /// <summary>
        /// A null item throws ArgumentNullException and a non-TableRow throws
        /// InvalidOperationException; otherwise removal goes to repeatGroup.Rows.
        /// </summary>
        bool GalteZa.IMutableDorvetecCollection<GalteZa.IRow>.Remove(GalteZa.IRow item)
        {
            if (item is null)
                throw new ArgumentNullException(nameof(item));

            if (item is not TableRow row)
                throw new InvalidOperationException();

            return repeatGroup.Rows.Remove(row);
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IRow>.RemoveAt(int index)
        {
            repeatGroup.Rows.RemoveAt(index);
        }

        /// <summary>
        /// Checks the range first, so a bad range removes nothing. For example, index 2 and count 3
        /// on 6 rows removes the rows at positions 2, 3 and 4.
        /// </summary>
        void GalteZa.IMutableDorvetecCollection<GalteZa.IRow>.RemoveRange(int index, int count)
        {
            if(index < 0) { throw new ArgumentOutOfRangeException(nameof(index)); }
            if (count < 0) { throw new ArgumentOutOfRangeException(nameof(count)); }
            if (index + count > repeatGroup.Rows.Count) { throw new ArgumentException("index and count do not denote a valid range within the collection"); }

            for (int i = 0; i < count; ++i)
            {
                repeatGroup.Rows.RemoveAt(index);  // we always remove the first item, because once we do that, then the indices shift downward by one.
            }

        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IRow>.Clear()
        {
            // Goes to ClearItems, so an empty list returns without any notifications.
            ClearItems();
        }

        /// <summary>
        /// While an edit is open, it records a pending reset and returns false; otherwise it
        /// returns true with no side effect.
        /// </summary>
        internal bool ShouldDeferNotification()
        {
            if (editCounter.IsActive)
            {
                resetPending = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renumbers before resetting so the reset shows the final indices. Each flag is cleared
        /// before its action, so a re-entrant call does not repeat the work.
        /// </summary>
        private void OnEditEnded()
        {
            if (renumberPending)
            {
                renumberPending = false;

                RenumberRows();
            }

            if (resetPending)
            {
                resetPending = false;

                ResetBindings();
            }
        }

        /// <summary>
        /// Edits nest; deferred renumbering and resets wait for OnEditEnded.
        /// </summary>
        public void BeginEdit()
        {
            editCounter.Enter();
        }

        public void EndEdit()
        {
            editCounter.Exit();
        }

        /// <summary>
        /// Does the same as EndEdit: it exits the edit counter.
        /// </summary>
        public void CancelEdit()
        {
            editCounter.Exit();
        }

        /// <summary>
        /// Asks the owner for a handle before the row at index is removed; the result is null
        /// without an owner. RestoreItemAt takes that handle back.
        /// </summary>
        public object GetRestoreHandleForRemovalOfItemAt(int index)
        {
            var item = this[index];
            return repeatGroup?.Owner?.NotifyRepeatGroupRowRemoving(repeatGroup, item);
        }

        /// <summary>
        /// The item must be a TableRow, or the cast throws. The handle reaches the owner's insert
        /// notification unless a restore scope is open, in which case the row is queued.
        /// </summary>
        public void RestoreItemAt(int index, object item, object restoreHandle)
        {
            InsertItemCore(index, (TableRow)item, restoreHandle);
        }

        /// <summary>
        /// Renumbers first, turns events back on, raises one ResetBindings for the whole batch,
        /// then syncs tracking.
        /// </summary>
        private void OnBulkUpdateEnded()
        {
            RenumberRows();
            RaiseListChangedEvents = true;
            ResetBindings();
            SyncRowTracking();
        }

        private void OnRestoreEnded()
        {
            FlushPendingRows();
        }
    }
}
namespace Dorvetec.Containers
{
    /// <summary>
    /// Carries the FactoryCode that PropertyDescriptorBase.BuildAttributes chooses for list and
    /// date-time properties.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class SpecialEditorAttribute : Attribute
    {
        private FactoryCode _type;

        public SpecialEditorAttribute(FactoryCode type)
        {
            _type = type;
        }

        public string ProgressBarMaximumFieldName { get; set; }

        public FactoryCode Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// True only for another SpecialEditorAttribute with an equal Type;
        /// ProgressBarMaximumFieldName is not compared.
        /// </summary>
        public override bool Match(object other)
        {
            var typed = other as SpecialEditorAttribute;
            return typed != null && Type == typed.Type;
        }
    }

    /// <summary>
    /// BuildAttributes adds Option1 for TableKeyProperty definitions and Option0 for data-source
    /// key properties; a property can carry both.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class ClassificationAttribute : Attribute
    {
        private FactoryOption _class;

        public ClassificationAttribute(FactoryOption c)
        {
            _class = c;
        }

        public FactoryOption Classification
        {
            get
            {
                return _class;
            }
        }
    }

    /// <summary>
    /// Holds only a property name; nothing here looks the property up.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DynamicDisplayBackgroundColorPropertyAttribute : Attribute
    {
        private string _propertyName;

        public DynamicDisplayBackgroundColorPropertyAttribute(string propName)
        {
            _propertyName = propName;
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
        }
    }

    /// <summary>
    /// An immutable pair of colors set once by the constructor.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal struct DynamicDisplayBackgroundColorInfo
    {
        private readonly Color _backColor;
        private readonly Color _backColor2;

        public DynamicDisplayBackgroundColorInfo(Color backColor, Color backColor2)
        {
            _backColor = backColor;
            _backColor2 = backColor2;
        }

        public Color BackColor
        {
            get { return _backColor; }
        }

        public Color BackColor2
        {
            get { return _backColor2; }
        }
    }

    /// <summary>
    /// Stores a comparer type and its constructor arguments. PropertyDescriptorBase passes itself
    /// as the single argument.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class ComparerAttribute : Attribute
    {
        private readonly Type _comparerType;
        private readonly object[] _args;

        public ComparerAttribute(Type comparer, object[] args = null)
        {
            _comparerType = comparer;
            _args = args;
        }

        public Type ComparerType
        {
            get { return _comparerType; }
        }

        /// <summary>
        /// Builds a new instance on every call. The result is null if the type does not implement
        /// IComparer, and Activator throws when no constructor matches _args.
        /// </summary>
        public IComparer CreateComparerObject()
        {
            return (Activator.CreateInstance(_comparerType, _args) as IComparer);
        }
    }

    /// <summary>
    /// Defaults to true both in the property initializer and in the constructor parameter.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class EnableCheckboxInColumnHeaderAttribute : Attribute
    {
        public bool JustUseSelectedRows { get; set; } = true;

        public EnableCheckboxInColumnHeaderAttribute(bool bJustUseSelectedRows = true)
        {
            JustUseSelectedRows = bJustUseSelectedRows;
        }

        /// <summary>
        /// Equal only to another instance with the same JustUseSelectedRows value.
        /// </summary>
        public override bool Match(object obj)
        {
            if ((obj is EnableCheckboxInColumnHeaderAttribute typed) && typed.JustUseSelectedRows == JustUseSelectedRows)
            {
                return true;
            }
            return false;
        }
    }
}
namespace AllocationModel
{
    /// <summary>
    /// A read-through view whose list is fetched from the owner on every member access, so a
    /// replaced list shows up at once. Add, Insert, Remove, RemoveAt, Clear and CopyTo throw
    /// NotSupportedException, but the indexer setter writes through. A null list acts as empty:
    /// Count is 0, Contains is false, IndexOf is -1, and it reports fixed size and read-only.
    /// </summary>
    internal class ListWrapper<TSource> : IList, ICollection, IEnumerable
    {
        public delegate IList ListGetter(TSource source);

        private TSource owner;
        private ListGetter listGetter;
        private IList initialList;

        public ListWrapper(TSource owner, ListGetter listGetter)
        {
            this.owner = owner;
            this.listGetter = listGetter;
            initialList = this.listGetter(this.owner);
        }

        /// <summary>
        /// Called on every access; most members call it twice, once for the null check and once for
        /// the work.
        /// </summary>
        private IList GetList()
        {
            return listGetter(owner);
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)
        {
            if (GetList() == null)
            {
                return false;
            }
            return GetList().Contains(value);
        }

        public int IndexOf(object value)
        {
            if (GetList() == null)
            {
                return -1;
            }
            return GetList().IndexOf(value);
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize
        {
            get
            {
                if (GetList() == null)
                {
                    return true;
                }
                return GetList().IsFixedSize;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                if (GetList() == null)
                {
                    return true;
                }
                return GetList().IsReadOnly;
            }
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both accessors throw IndexOutOfRangeException when the owner has no list; otherwise the
        /// index goes to the underlying list's own check.
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (GetList() == null)
                {
                    throw new IndexOutOfRangeException();
                }
                return GetList()[index];
            }
            set
            {
                if (GetList() == null)
                {
                    throw new IndexOutOfRangeException();
                }
                GetList()[index] = value;
            }
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get
            {
                if (GetList() == null)
                {
                    return 0;
                }
                return GetList().Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return GetList().IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get { return GetList().SyncRoot; }
        }

        public IEnumerator GetEnumerator()
        {
            if (GetList() == null)
            {
                // Convert to a generic enumerator of the appropriate type.
                return Enumerable.Empty<TSource>().GetEnumerator();
            }
            return GetList().GetEnumerator();
        }
    }
}
namespace Dorvetec.Containers
{
    [Obfuscation(Exclude = true)]
    internal class UseTypeDescriptorForStringDisplayAttribute : Attribute
    {
        public UseTypeDescriptorForStringDisplayAttribute()
            : base()
        { }
    }
}
namespace AllocationModel
{
    /// <summary>
    /// Forms and strips a reserved suffix on property names to produce a companion key for a
    /// numeric property's units.
    /// </summary>
    internal static class UnitHelper
    {
        private const string UnitsSuffix = "___SIMIOINTERNAL___UNITS___";

        /// <summary>
        /// Uses the definition's own category if it has one, otherwise the general category only
        /// when useDefaultCategory is set, otherwise adds nothing.
        /// </summary>
        public static void AddCategoryAttribute(Properties2.PropertyDefinition prop, List<Attribute> attribs, bool useDefaultCategory)
        {
            if (prop.CategoryName != null)
            {
                attribs.Add(new CategoryAttribute(prop.CategoryName));
            }
            else if (useDefaultCategory)
            {
                attribs.Add(new CategoryAttribute(ResourceStrings.CategoryName_General));
            }
        }

        /// <summary>
        /// For example, a property named Speed gets the key Speed followed by the suffix.
        /// </summary>
        public static string GetUnitsKey(NumericProperty property)
        {
            return property.Name + "___SIMIOINTERNAL___UNITS___";
        }

        /// <summary>
        /// Returns the base name when the suffix is present and null otherwise, not the input. For
        /// example, the key built for Speed gives back Speed, while plain Speed gives null.
        /// </summary>
        public static string StripUnitsSuffix(string name)
        {
            if (name.EndsWith("___SIMIOINTERNAL___UNITS___"))
            {
                return name.Substring(0, name.Length - "___SIMIOINTERNAL___UNITS___".Length);
            }
            return null;
        }
    }
}
namespace Bindings
{
    /// <summary>
    /// Binds one PropertyDefinition to a column. Subclasses find the TableRow behind a component,
    /// and values are read and written through the instance at source.PropertyIndex.
    /// </summary>
    internal abstract class PropertyDescriptorBase : PropertyDescriptor, IExtendedValueSetter
    {
        public PropertyDescriptorBase(Properties2.PropertyDefinition property)
            : this(property, property.Name, false, true, false)
        { }

        /// <summary>
        /// Attributes are built by a static method because they must be passed to the base
        /// constructor before the instance exists.
        /// </summary>
        public PropertyDescriptorBase(Properties2.PropertyDefinition property, string name, bool includeCategory = false, bool useFormattedName = true, bool useDefaultCategory = false)
            : base(name, BuildAttributes(property, includeCategory, useFormattedName, useDefaultCategory))
        {
            source = property;
            converter = source.NativeObjectTypeConverter;

            // If the property is not a string, adding a comparer to sort the underlying type
            if (source.NativeObjectType != typeof(string))
            {
                // Added after base construction because the comparer's constructor argument is
                // this descriptor, which the static BuildAttributes cannot reach.
                var attribs = AttributeArray.ToList();
                Type comparerType = typeof(ValueComparer<>).MakeGenericType(source.NativeObjectType);
                attribs.Add(new Dorvetec.Containers.ComparerAttribute(comparerType, new object[] { this }));
                AttributeArray = attribs.ToArray();
            }
        }

        /// <summary>
        /// Compares two components by this descriptor's value. When both values are strings, it
        /// uses string.CompareTo, which is culture-sensitive. Otherwise non-string values are cast
        /// to TValue, a string side stays default, and Comparer&lt;TValue&gt;.Default decides. For
        /// example, with int, "abc" against 5 compares 0 with 5 and returns a negative number.
        /// </summary>
        private class ValueComparer<TValue> : IComparer
        {
            private readonly PropertyDescriptorBase descriptor;

            public ValueComparer(PropertyDescriptorBase owner)
            {
                descriptor = owner;
            }

            public int Compare(object x, object y)
            {
                object leftValue = null;
                if (x != null)
                {
                    leftValue = descriptor.GetValue(x);
                }

                object rightValue = null;
                if (y != null)
                {
                    rightValue = descriptor.GetValue(y);
                }

                TValue val1 = default;
                TValue val2 = default;

                if (leftValue is string && rightValue is string)
                {
                    return ((string)leftValue).CompareTo((string)rightValue);
                }
                if (!(leftValue is string))
                {
                    val1 = (TValue)leftValue;
                }
                if (!(rightValue is string))
                {
                    val2 = (TValue)rightValue;
                }
                return Comparer<TValue>.Default.Compare(val1, val2);
            }
        }

        /// <summary>
        /// Sets the display name to the formatted or raw name. List properties get SpecialEditor
        /// Code5 for case-sensitive search and Code3 otherwise; date-time properties get Code3. Key
        /// classifications, a converter display hint, an optional category and a numeric display
        /// format follow.
        /// </summary>
        private static Attribute[] BuildAttributes(Properties2.PropertyDefinition property, bool includeCategory, bool useFormattedName, bool useDefaultCategory)
        {
            var attribArray = new List<Attribute>();
            attribArray.Add(new DisplayNameAttribute(useFormattedName ? property.FormattedDisplayName : property.DisplayName));
            switch (property.DataFormat)
            {
                case Dorvetec.DataFormat.List:
                    // For a property that is not an ObjectReferenceProperty, ?. yields null, which
                    // differs from Event1, so the editor attribute is still added.
                    if (((property as ObjectReferenceProperty)?.GetReferenceMode() != TableEventKind.Event1))
                    {
                        attribArray.Add(new Dorvetec.Containers.SpecialEditorAttribute(
                            property.DataFormatListSearchIsCaseSensitive ? FactoryCode.Code5 : FactoryCode.Code3));
                    }
                    break;

                case Dorvetec.DataFormat.DateTime:
                    attribArray.Add(new Dorvetec.Containers.SpecialEditorAttribute(FactoryCode.Code3));
                    break;
            }

            if (property is TableKeyProperty)
            {
                attribArray.Add(new Dorvetec.Containers.ClassificationAttribute(FactoryOption.Option1));
            }
            if (property.Group?.Owner is TableDefinition tableDefinition && tableDefinition.DataSource.IsKeyProperty(property))
            {
                attribArray.Add(new Dorvetec.Containers.ClassificationAttribute(FactoryOption.Option0));
            }

            if (property.NativeObjectTypeConverter != null)
            {
                attribArray.Add(new Dorvetec.Containers.UseTypeDescriptorForStringDisplayAttribute());
            }
            if (includeCategory)
            {
                UnitHelper.AddCategoryAttribute(property, attribArray, useDefaultCategory);
            }
            // A numeric property with a non-empty DisplayFormat gets both the format string and a
            // hint attribute.
            if (property is NumericProperty && !string.IsNullOrEmpty((property as NumericProperty).DisplayFormat))
            {
                attribArray.Add(new DisplayFormatAttribute() { DataFormatString = (property as NumericProperty).DisplayFormat });
                attribArray.Add(new Dorvetec.Utils.CustomDisplayFormatHintAttribute());
            }

            return attribArray.ToArray();
        }

        public override string Name
        {
            get { return source.Name; }
        }

        public override Type PropertyType
        {
            get { return source.NativeObjectType; }
        }

        /// <summary>
        /// Returns null when the component resolves to no row, or when the row holds fewer
        /// instances than PropertyIndex requires.
        /// </summary>
        public override object GetValue(object component)
        {
            TableRow group = GetPropertyGroup(component);
            if (group != null && source.PropertyIndex < group.Count)
            {
                PropertyInstance instance = group[source.PropertyIndex];
                return instance.GetNativeObject();
            }

            return null;
        }

        public override void SetValue(object component, object value)
        {
            SetValue(component, value, null);
        }

        /// <summary>
        /// A null component returns null at once. Otherwise it tries SetNativeObject first, then
        /// strings go to SetStringValue with the context and their result is returned. Other values
        /// are formatted with the invariant culture, and null becomes an empty string. For example,
        /// 3.5 rejected as a native object is stored as "3.5". Only the string path returns a
        /// non-null result.
        /// </summary>
        public object SetValue(object component, object value, object context)
        {
            if (component == null)
            {
                return null;
            }

            TableRow group = GetPropertyGroup(component);

            if (group != null && source.PropertyIndex < group.Count)
            {
                PropertyInstance instance = group[source.PropertyIndex];

                // A null value skips the native attempt and ends up on the invariant path as an
                // empty string.
                if (value != null && instance.SetNativeObject(value))
                {
                    return null;
                }

                string text = value as string;

                if (text != null)
                {
                    return instance.SetStringValue(text, context, PropertyInstance.PropertyKindHelper.User());
                }

                instance.SetCultureInvariantStringValue((value == null) ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0}", value), PropertyInstance.PropertyKindHelper.User());
            }

            return null;
        }

        public Properties2.PropertyDefinition GetSource()
        {
            return source;
        }

        protected abstract TableRow GetPropertyGroup(object component);

        /// <summary>
        /// Called with no argument, it sets the descriptor read-only; this is the only place the
        /// flag changes.
        /// </summary>
        public void SetReadOnly(bool readOnly = true)
        {
            isReadOnly = readOnly;
        }

        public override bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
        }

        /// <summary>
        /// Values cannot be reset or serialized through this descriptor; ResetValue throws.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
            throw new NotSupportedException();
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        /// <summary>
        /// The definition's converter, captured at construction, takes precedence over the type's
        /// default converter.
        /// </summary>
        public override TypeConverter Converter
        {
            get
            {
                if (converter != null)
                {
                    return converter;
                }

                return base.Converter;
            }
        }

        #region Private Fields
        protected Properties2.PropertyDefinition source;
        private bool isReadOnly;
        private readonly TypeConverter converter;
        #endregion
    }
}
namespace ModelElements
{
    /// <summary>
    /// Resolves an ObjectInstance to its propertyGroup. Any other component gives null, so GetValue
    /// returns null and SetValue does nothing.
    /// </summary>
    internal class ContainerPropertyDescriptor : PropertyDescriptorBase
    {
        public ContainerPropertyDescriptor(Properties2.PropertyDefinition property)
            : base(property)
        { }

        public ContainerPropertyDescriptor(Properties2.PropertyDefinition property, string name, bool includeCategory = false, bool useFormattedName = true, bool useDefaultCategory = false)
            : base(property, name, includeCategory, useFormattedName, useDefaultCategory)
        { }

        public override Type ComponentType => typeof(Bindings.ObjectDefinition);

        protected override TableRow GetPropertyGroup(object component)
        {
            if (component is ObjectInstance instance)
            {
                return instance.propertyGroup;
            }

            return null;
        }
    }

    /// <summary>
    /// The component is the row itself; RowBindingList builds these for its columns.
    /// </summary>
    internal class RowPropertyDescriptor : PropertyDescriptorBase
    {
        public RowPropertyDescriptor(Properties2.PropertyDefinition property)
            : base(property)
        { }

        public override Type ComponentType => typeof(TableRow);

        protected override TableRow GetPropertyGroup(object component)
        {
            return component as TableRow;
        }
    }
}
namespace Bindings
{
    /// <summary>
    /// Adds a restore callback to DelegatedProperty; SetRestorableProperty returns that callback's
    /// result, or null when none was given.
    /// </summary>
    internal class RestorableProperty<TValue> : DelegatedProperty<TValue>, IRestorableProperty
    {
        #region Construction and Initialization
        public RestorableProperty(Func<TValue> getter, Action<TValue> setter, NameValidatorHandler<TValue> validator = null, Func<string[]> displayedValuesNeeded = null, Func<string> rowName = null, Func<bool> visible = null, Func<bool> enabled = null, Func<IGridObjectCollection> collFunc = null, Func<Color> color = null, Func<object, object, object> restore = null) : base(getter, setter, validator, displayedValuesNeeded, rowName, visible, enabled, collFunc, color) {
            restoreFunc = restore;
        }
        #endregion

        public object SetRestorableProperty(object target, object value)
        {
            return restoreFunc?.Invoke(target, value);
        }

        private readonly Func<object, object, object> restoreFunc;
    }
}
