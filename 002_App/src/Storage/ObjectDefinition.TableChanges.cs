using System;
using Bindings;
using Properties2;
using PropertyGrid;
using Tables;
using ValueProviders;

namespace Storage
{
    /// <summary>
    /// Changes of the columns, states, targets, keys and rows of the definition's tables. Each
    /// tells the definition's listeners (unless updates are suspended), refreshes the definition,
    /// raises the matching table event and passes the change on to the dependent definitions,
    /// like the rename notifications (AddRecordDefinition, AddPropertyBinding, AddStateBinding).
    /// Insertions and removals pass Scope0 to the listeners, changes Scope2.
    /// </summary>
    internal partial class ObjectDefinition
    {
        private void NotifyTableChange(Action<IParentChangeListener> listenerAction, Action raise, Action<ObjectDefinition> dependentAction)
        {
            if (IsNotSuspended())
            {
                UpdateAll(listenerAction, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }

            RefreshAndUpdate();
            raise?.Invoke();
            ForEachDependentModel(dependentAction);
        }

        #region Tables
        /// <summary>
        /// A table came into the definition's tables at the index (created, read or restored):
        /// its name is registered and the listeners are told.
        /// </summary>
        internal void AddRestoredElement(BoundTable table, int index)
        {
            RegisterName(table.Name, table.GetInfoObject());
            if (IsNotSuspended())
            {
                UpdateAll(listener => listener.UpdateForParentObjectTableChange(table, ChangeScope.Scope1), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
            // Changes are counted only for a table this definition owns.
            if (table.IsOwnedBy(this))
            {
                ApplyChanges(ChangeFlags.All);
            }
        }

        /// <summary>
        /// A table left the definition's tables: its name is released and the listeners are told.
        /// </summary>
        public void NotifyElementChanged(BoundTable table)
        {
            RemoveName(table.Name, table.GetInfoObject());
            UpdateAll(listener => listener.UpdateForParentObjectTableChange(table, ChangeScope.Scope0), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
        }

        /// <summary>
        /// The table's place in the list is being given to another table; its name is released so
        /// the new table can take it.
        /// </summary>
        public void ReleaseTableName(BoundTable table)
        {
            RemoveName(table.Name, table.GetInfoObject());
        }

        internal void ReplaceElementAt(int index, BoundTable oldTable, BoundTable newTable)
        {
            RemoveName(oldTable.Name, oldTable.GetInfoObject());
            RegisterName(newTable.Name, newTable.GetInfoObject());
            UpdateAll(listener => listener.UpdateForParentObjectTableChange(oldTable, ChangeScope.Scope0), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            UpdateAll(listener => listener.UpdateForParentObjectTableChange(newTable, ChangeScope.Scope1), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
        }

        /// <summary>
        /// Whether the table's rows can be edited changed (its automatic import was switched on or
        /// off): the listeners are told with Scope2 and the dependent definitions do the same.
        /// </summary>
        public void NotifyEditableChanged(BoundTable table)
        {
            TableRefresher refresher = new TableRefresher();
            refresher.table = table;
            if (IsNotSuspended())
            {
                UpdateAll(refresher.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
            ForEachDependentModel(refresher.Apply);
        }
        #endregion

        #region Columns
        public void NotifyTableColumnInserted(PropertyDefinition column, BoundTable table, int index)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableColumnChange(table, column, ChangeScope.Scope0),
                () => RaiseTicked(column, table, index),
                dependent => dependent.NotifyTableColumnInserted(column, table, index));
        }

        public void NotifyTableColumnRemoved(PropertyDefinition column, BoundTable table)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableColumnChange(table, column, ChangeScope.Scope0),
                () => RaiseSignaled(column, table),
                dependent => dependent.NotifyTableColumnRemoved(column, table));
        }

        /// <summary>
        /// A column's definition changed (its type, unit or settings); no table event is raised.
        /// </summary>
        public void NotifyTableColumnChanged(PropertyDefinition column, BoundTable table)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableColumnChange(table, column, ChangeScope.Scope2),
                null,
                dependent => dependent.NotifyTableColumnChanged(column, table));
        }
        #endregion

        #region States
        /// <summary>
        /// A state came into one of the definition's tables; raises the table state added event
        /// of this definition only (the dependents raise their own).
        /// </summary>
        public void NotifyTableStateInserted(StateVariableDefinition state, BoundTable table, int index)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectStateChange(state, ChangeScope.Scope0),
                () => tableStateAddedHandler?.Invoke(state),
                dependent => dependent.NotifyTableStateInserted(state, table, index));
        }

        public void NotifyTableStateRemoved(StateVariableDefinition state, BoundTable table)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectStateChange(state, ChangeScope.Scope0),
                () => unlinkHandler?.Invoke(state),
                dependent => dependent.NotifyTableStateRemoved(state, table));
        }

        /// <summary>
        /// Subscribers are told of each state added to one of the definition's tables.
        /// </summary>
        public void AddTableStateAdded(Action<StateVariableDefinition> action)
        {
            tableStateAddedHandler = (Action<StateVariableDefinition>)Delegate.Combine(tableStateAddedHandler, action);
        }

        public void RemoveTableStateAdded(Action<StateVariableDefinition> action)
        {
            tableStateAddedHandler = (Action<StateVariableDefinition>)Delegate.Remove(tableStateAddedHandler, action);
        }

        /// <summary>
        /// Subscribers are told of each state removed from one of the definition's tables (the
        /// unlinkHandler list).
        /// </summary>
        public void AddTableStateRemoved(Action<StateVariableDefinition> action)
        {
            unlinkHandler = (Action<StateVariableDefinition>)Delegate.Combine(unlinkHandler, action);
        }

        public void RemoveTableStateRemoved(Action<StateVariableDefinition> action)
        {
            unlinkHandler = (Action<StateVariableDefinition>)Delegate.Remove(unlinkHandler, action);
        }

        public void NotifyTableStateChanged(StateVariableDefinition state, BoundTable table)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectStateChange(state, ChangeScope.Scope2),
                null,
                dependent => dependent.NotifyTableStateChanged(state, table));
        }
        #endregion

        #region Targets
        /// <summary>
        /// Raises the target added event of this definition only; the listeners are told by
        /// NotifyTableTargetInserted.
        /// </summary>
        public void NotifyTableTargetAdded(TableTarget target)
        {
            RaiseResourceAdded(target);
        }

        /// <summary>
        /// Raises the target removed event of this definition only; the listeners are told by
        /// NotifyTableTargetDeleted.
        /// </summary>
        public void NotifyTableTargetRemoved(TableTarget target)
        {
            RaiseResourceRemoved(target);
        }

        public void NotifyTableTargetInserted(TableTarget target, BoundTable table, int index)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableChange(table, ChangeScope.Scope0),
                null,
                dependent => dependent.NotifyTableTargetInserted(target, table, index));
        }

        public void NotifyTableTargetDeleted(TableTarget target, BoundTable table)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableChange(table, ChangeScope.Scope0),
                null,
                dependent => dependent.NotifyTableTargetDeleted(target, table));
        }
        #endregion

        #region Keys and rows
        public void NotifyTableKeyInserted(TableRow row, PropertyInstance key, BoundTable table, int index)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableKeyChange(table, row, key, ChangeScope.Scope0),
                null,
                dependent => dependent.NotifyTableKeyInserted(row, key, table, index));
        }

        public void NotifyTableKeyReplaced(TableRow row, PropertyInstance key, BoundTable table)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableKeyChange(table, row, key, ChangeScope.Scope2),
                null,
                dependent => dependent.NotifyTableKeyReplaced(row, key, table));
        }

        public void NotifyTableRowAdded(TableRow row, BoundTable table)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableChange(table, ChangeScope.Scope2),
                null,
                dependent => dependent.NotifyTableRowAdded(row, table));
        }

        public void NotifyTableRowRemoved(TableRow row, BoundTable table)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableChange(table, ChangeScope.Scope2),
                null,
                dependent => dependent.NotifyTableRowRemoved(row, table));
        }

        public void NotifyTableRowsCleared(BoundTable table)
        {
            NotifyTableChange(listener => listener.UpdateForParentObjectTableChange(table, ChangeScope.Scope2),
                null,
                dependent => dependent.NotifyTableRowsCleared(table));
        }
        #endregion
    }
}
