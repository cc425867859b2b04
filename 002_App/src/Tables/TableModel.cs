using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Bindings;
using Definitions;
using Descriptors;
using Dorvetec;
using Dorvetec.Engine.Tables;
using ModelElements;
using Properties2;
using ValueProviders;
using Xml;

namespace Tables
{
    /// <summary>
    /// Schema of a bound table: its columns (the definitions of the table definition's repeating
    /// property), its states (held by a table-state definition), its targets, and the per-column
    /// and per-state options for planning, Gantt and keeping values between runs.
    /// </summary>
    internal partial class TableModel
    {
        private bool isInputTable;
        private BoundTable table;
        private TableDefinition definition;
        private TableStateDefinition stateDefinition;
        private readonly List<TableTarget> targets = new List<TableTarget>();

        private readonly HashSet<PropertyDefinition> hiddenInPlanning = new HashSet<PropertyDefinition>();
        private readonly HashSet<PropertyDefinition> editableInPlanning = new HashSet<PropertyDefinition>();
        private readonly HashSet<PropertyDefinition> visibleInGantt = new HashSet<PropertyDefinition>();
        private readonly HashSet<PropertyDefinition> editableInGantt = new HashSet<PropertyDefinition>();
        private readonly HashSet<PropertyDefinition> visibleInTargetReport = new HashSet<PropertyDefinition>();
        private readonly HashSet<PropertyDefinition> autoSetRowReference = new HashSet<PropertyDefinition>();
        private readonly Dictionary<PropertyDefinition, string> ganttCategories = new Dictionary<PropertyDefinition, string>();
        private readonly HashSet<StateVariableDefinition> statesHiddenInPlanning = new HashSet<StateVariableDefinition>();
        private readonly Dictionary<StateVariableDefinition, KeepValuesBetweenRunsOption> keepValues = new Dictionary<StateVariableDefinition, KeepValuesBetweenRunsOption>();

        private Action<PropertyDescriptor, bool, bool> visibilityChanged;
        private Action<PropertyDescriptor, bool, bool> editableChanged;

        /// <summary>
        /// An input table holds rows defined in the model; an output table gets its rows from runs.
        /// </summary>
        public TableModel(bool isInputTable, BoundTable table)
        {
            this.isInputTable = isInputTable;
            this.table = table;
        }

        #region Table and definitions
        /// <summary>
        /// Binds the model to its table and builds the table definition whose rows hold the
        /// column values.
        /// </summary>
        public void SetTable(BoundTable owner)
        {
            table = owner;
            if (definition == null)
            {
                definition = new TableDefinition(owner.Parent.Context);
                definition.DataSource = this;
            }
        }

        public BoundTable GetOutputTable() => table;

        public TableDefinition GetTableDefinition() => definition;

        /// <summary>
        /// The definition that creates the run spaces holding the table's state values.
        /// </summary>
        public TableStateDefinition GetInstanceFactory()
        {
            if (stateDefinition == null)
                stateDefinition = new TableStateDefinition(this);
            return stateDefinition;
        }

        /// <summary>
        /// Rows of an input table come from the model's row list and are not resized by runs.
        /// </summary>
        public bool IsInputTable() => isInputTable;

        public bool IsReadOnly() => isInputTable;

        /// <summary>
        /// Rows of an output table come from the run context.
        /// </summary>
        public bool IsOutputTable() => !isInputTable;
        #endregion

        #region Columns
        /// <summary>
        /// The column definitions.
        /// </summary>
        public ContextFlags GetColumnDefinitions() => definition.RowGroup;

        public List<PropertyDefinition> GetProperties() => GetColumnDefinitions().GetPropertyList();

        public List<PropertyDefinition> GetColumnList() => GetColumnDefinitions().GetPropertyList();

        public int GetColumnCount() => GetColumnDefinitions().Count;

        public PropertyDefinition GetColumn(int index) => GetColumnDefinitions()[index];

        public PropertyDefinition FindProperty(string name) => GetColumnDefinitions().FindProperty(name, AllocationModel.FactoryFlag.Flag0);

        public void AddProperty(PropertyDefinition column) => GetColumnDefinitions().Add(column);

        public void ForEachProperty(Action<PropertyDefinition> action)
        {
            foreach (var column in GetColumnDefinitions().GetPropertyList().ToArray())
                action(column);
        }

        public void ForEachKeyProperty(Action<TableKeyProperty> action)
        {
            foreach (var column in GetColumnDefinitions().GetPropertyList().OfType<TableKeyProperty>().ToArray())
                action(column);
        }

        /// <summary>
        /// True for a key column of this table; rows are placed by their key value.
        /// </summary>
        public bool IsKeyProperty(PropertyDefinition column) => column is TableKeyProperty && GetColumnDefinitions().IndexOf(column) >= 0;

        internal void OnFieldRemoved(PropertyDefinition column)
        {
            ForgetColumn(column);
            table?.OnFieldRemoved(column);
        }

        internal void OnFieldInserted(PropertyDefinition column, int index) => table?.OnFieldInserted(column, index);

        internal void OnFieldAdded(PropertyDefinition column) => table?.OnFieldAdded(column);

        internal void OnFieldRenamed(PropertyDefinition column, string oldName) => table?.OnFieldRenamed(column, oldName);

        internal void OnFieldReset(PropertyDefinition column) => table?.OnFieldReset(column);

        internal void RaiseLoaded(PropertyDefinition column) => table?.RaiseLoaded(column);

        internal void OnFieldChanging(PropertyDefinition column) => table?.OnFieldReset(column);

        private void ForgetColumn(PropertyDefinition column)
        {
            hiddenInPlanning.Remove(column);
            editableInPlanning.Remove(column);
            visibleInGantt.Remove(column);
            editableInGantt.Remove(column);
            visibleInTargetReport.Remove(column);
            autoSetRowReference.Remove(column);
            ganttCategories.Remove(column);
        }
        #endregion

        #region Column options
        public bool IsHiddenProperty(PropertyDefinition column) => hiddenInPlanning.Contains(column);

        public void SetHiddenProperty(PropertyDefinition column, bool hidden)
        {
            if (Set(hiddenInPlanning, column, hidden))
                visibilityChanged?.Invoke(new RowPropertyDescriptor(column), !hidden, IsEditableProperty(column));
        }

        public bool IsEditableProperty(PropertyDefinition column) => editableInPlanning.Contains(column);

        public void SetEditableProperty(PropertyDefinition column, bool editable)
        {
            if (Set(editableInPlanning, column, editable))
                editableChanged?.Invoke(new RowPropertyDescriptor(column), !IsHiddenProperty(column), editable);
        }

        public bool IsVisibleInGantt(PropertyDefinition column) => visibleInGantt.Contains(column);

        public void SetVisibleInGantt(PropertyDefinition column, bool visible) => Set(visibleInGantt, column, visible);

        public bool IsEditableInGantt(PropertyDefinition column) => editableInGantt.Contains(column);

        public void SetEditableInGantt(PropertyDefinition column, bool editable) => Set(editableInGantt, column, editable);

        public string GetGanttCategory(PropertyDefinition column) => ganttCategories.TryGetValue(column, out var category) ? category : string.Empty;

        public void SetGanttCategory(PropertyDefinition column, string category)
        {
            if (string.IsNullOrEmpty(category))
                ganttCategories.Remove(column);
            else
                ganttCategories[column] = category;
        }

        public bool IsVisibleInTargetReport(PropertyDefinition column) => visibleInTargetReport.Contains(column);

        public void SetVisibleInTargetReport(PropertyDefinition column, bool visible) => Set(visibleInTargetReport, column, visible);

        /// <summary>
        /// Whether the column's row reference is set automatically from the row being processed.
        /// </summary>
        public bool AutoSetsRowReference(PropertyDefinition column) => autoSetRowReference.Contains(column);

        public void EnableAutoSetRowReference(PropertyDefinition column) => autoSetRowReference.Add(column);

        public void DisableAutoSetRowReference(PropertyDefinition column) => autoSetRowReference.Remove(column);

        private static bool Set<T>(HashSet<T> set, T item, bool value) => value ? set.Add(item) : set.Remove(item);

        public void AddVisibilityChangedHandler(Action<PropertyDescriptor, bool, bool> handler) => visibilityChanged += handler;

        public void RemoveVisibilityChangedHandler(Action<PropertyDescriptor, bool, bool> handler) => visibilityChanged -= handler;

        public void AddEditableChangedHandler(Action<PropertyDescriptor, bool, bool> handler) => editableChanged += handler;

        public void RemoveEditableChangedHandler(Action<PropertyDescriptor, bool, bool> handler) => editableChanged -= handler;
        #endregion

        #region States
        public IEnumerable<StateVariableDefinition> GetStates() => GetInstanceFactory().GetStates();

        public int GetStateCount() => GetInstanceFactory().GetStates().Count;

        public StateVariableDefinition FindState(string name) => GetInstanceFactory().GetStates().FindState(name);

        public void ForEachState(Action<StateVariableDefinition> action)
        {
            foreach (var state in GetStates().ToArray())
                action(state);
        }

        public void ForEachIndexProperty(Action<TableIndexProperty> action)
        {
            foreach (var state in GetStates().OfType<TableIndexProperty>().ToArray())
                action(state);
        }

        /// <summary>
        /// Position of the index state among the states, or -1 when the table has none.
        /// </summary>
        public int GetIndexPosition()
        {
            int position = 0;
            foreach (var state in GetStates())
            {
                if (state is TableIndexProperty)
                    return position;
                position++;
            }
            return -1;
        }

        /// <summary>
        /// The index state that keys the rows, or null.
        /// </summary>
        /// <summary>
        /// The foreign key state that identifies a row of the table; null when there is none.
        /// </summary>
        public StateVariableDefinition GetKeyState() => GetStates().OfType<TableIndexProperty>().FirstOrDefault();

        public bool IsHiddenState(StateVariableDefinition state) => statesHiddenInPlanning.Contains(state);

        public void SetHiddenState(StateVariableDefinition state, bool hidden) => Set(statesHiddenInPlanning, state, hidden);

        public KeepValuesBetweenRunsOption GetKeepValuesOption(StateVariableDefinition state) => keepValues.TryGetValue(state, out var option) ? option : KeepValuesBetweenRunsOption.Never;

        public void SetKeepValuesOption(StateVariableDefinition state, KeepValuesBetweenRunsOption option)
        {
            if (option == KeepValuesBetweenRunsOption.Never)
                keepValues.Remove(state);
            else
                keepValues[state] = option;
        }

        /// <summary>
        /// True when some state keeps its values with the given option.
        /// </summary>
        public bool HasStatesKeepingValues(KeepValuesBetweenRunsOption option) => GetStates().Any(state => GetKeepValuesOption(state) == option);

        /// <summary>
        /// True when some state keeps its values between runs.
        /// </summary>
        public bool HasStatesKeepingValues() => GetStates().Any(state => GetKeepValuesOption(state) != KeepValuesBetweenRunsOption.Never);

        /// <summary>
        /// A state of the table was renamed; its options follow it and the table refreshes.
        /// </summary>
        public void OnStateRenamed(StateVariableDefinition state, string oldName)
        {
            table?.OnFieldReset(null);
        }

        /// <summary>
        /// Adds the columns that show a state: its interactive value and its plan value.
        /// </summary>
        public static void AddStateDescriptors(StateVariableDefinition state, IStatisticsSettings settings, Action<PropertyDescriptor> add)
        {
            add(new DefaultValueDescriptor(state, settings));
            add(new PlanValueDescriptor(state, settings));
        }
        #endregion

        #region Targets
        public IList<TableTarget> GetTargets() => targets;

        public void ForEachTarget(Action<TableTarget> action)
        {
            foreach (var target in targets.ToArray())
                action(target);
        }

        public TableTarget CreateTarget(string name)
        {
            var target = new TableTarget(name ?? UniqueTargetName(), table);
            targets.Add(target);
            return target;
        }

        /// <summary>
        /// Removes the target; returns it, or null when it was not a target of this table.
        /// </summary>
        public TableTarget RemoveTarget(TableTarget target)
        {
            return targets.Remove(target) ? target : null;
        }

        private string UniqueTargetName()
        {
            int number = targets.Count + 1;
            while (targets.Any(target => target.Name == "Target" + number))
                number++;
            return "Target" + number;
        }

        /// <summary>
        /// Reads a target written inside the table; false when the reader stands on anything else.
        /// </summary>
        public bool ReadTargetFromXml(XmlReader reader, XmlReadContext context)
        {
            var target = TableTarget.ReadTargetFromXml(reader, context, table);
            if (target == null)
                return false;
            targets.Add(target);
            return true;
        }
        #endregion
    }
}
