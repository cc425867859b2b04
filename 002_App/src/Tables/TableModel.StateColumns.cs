using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bindings;
using GalteZa;
using ModelElements;

namespace Tables
{
    /// <summary>
    /// The table's states as the state columns of the API table: each column stands for one
    /// state of the table's state definition, and adding or removing a column adds or removes
    /// that state.
    /// </summary>
    internal partial class TableModel : ITableStateColumns
    {
        /// <summary>
        /// A state of the table seen as an API column; the kind interfaces only mark what the
        /// column was created as, its name is the state's.
        /// </summary>
        private sealed class StateColumn : IBooleanTableStateColumn, IDateTimeTableStateColumn, IForeignKeyTableStateColumn, IIntegerTableStateColumn, IListTableStateColumn, IRealTableStateColumn, IStringTableStateColumn
        {
            public StateColumn(StateVariableDefinition state)
            {
                State = state;
            }

            public StateVariableDefinition State { get; }

            public string Name => State.Name;
        }

        private StateCollection StateList => GetInstanceFactory().GetStates();

        private static StateColumn Wrap(StateVariableDefinition state) => state == null ? null : new StateColumn(state);

        private StateColumn AddStateColumn(Func<StateCollection, string, IStateDefinition> add, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                name = GetUniqueName("State");
            return Wrap(add(StateList, name) as StateVariableDefinition ?? FindState(name));
        }

        int IDorvetecCollection<ITableStateColumn>.Count => GetStateCount();

        ITableStateColumn IDorvetecCollection<ITableStateColumn>.this[int index] => Wrap(GetState(index));

        ITableStateColumn INamedDorvetecCollection<ITableStateColumn>.this[string name] => Wrap(FindState(name));

        IEnumerator<ITableStateColumn> IEnumerable<ITableStateColumn>.GetEnumerator() => GetStates().Select(state => (ITableStateColumn)Wrap(state)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<ITableStateColumn>)this).GetEnumerator();

        public IBooleanTableStateColumn AddBooleanColumn(string name) => AddStateColumn((states, n) => states.AddBooleanState(n), name);

        public IDateTimeTableStateColumn AddDateTimeColumn(string name) => AddStateColumn((states, n) => states.AddDateTimeState(n), name);

        public IIntegerTableStateColumn AddIntegerColumn(string name) => AddStateColumn((states, n) => states.AddIntegerState(n), name);

        public IListTableStateColumn AddListColumn(string name) => AddStateColumn((states, n) => states.AddListState(n), name);

        public IRealTableStateColumn AddRealColumn(string name) => AddStateColumn((states, n) => states.AddRealState(n), name);

        public IStringTableStateColumn AddStringColumn(string name) => AddStateColumn((states, n) => states.AddStringState(n), name);

        /// <summary>
        /// A foreign key column holds the index of a row of another table; the table it refers
        /// to is set on the state afterwards.
        /// </summary>
        public IForeignKeyTableStateColumn AddForeignKeyColumn(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                name = GetUniqueName("State");
            TableIndexProperty state = new TableIndexProperty(name, false);
            StateList.AppendState(state);
            return Wrap(state);
        }

        ITableStateColumn INamedMutableDorvetecCollection<ITableStateColumn>.Create(string name) => AddRealColumn(name);

        ITableStateColumn IMutableDorvetecCollection<ITableStateColumn>.Create() => AddRealColumn(null);

        bool IMutableDorvetecCollection<ITableStateColumn>.Remove(ITableStateColumn item)
        {
            StateVariableDefinition state = (item as StateColumn)?.State ?? (item != null ? FindState(item.Name) : null);
            if (state == null || !GetStates().Contains(state))
                return false;
            StateList.RemoveState(state);
            return true;
        }

        void IMutableDorvetecCollection<ITableStateColumn>.RemoveAt(int index)
        {
            StateList.RemoveState(GetState(index));
        }

        void IMutableDorvetecCollection<ITableStateColumn>.RemoveRange(int index, int count)
        {
            foreach (StateVariableDefinition state in GetStates().Skip(index).Take(count).ToList())
                StateList.RemoveState(state);
        }

        void IMutableDorvetecCollection<ITableStateColumn>.Clear()
        {
            foreach (StateVariableDefinition state in GetStates().ToList())
                StateList.RemoveState(state);
        }
    }
}
