/*
 * Keeps two per-row caches of state-variable values for a bound table, one for interactive and
 * experiment runs and one for operational-planning runs, and moves values between those caches, a
 * run's run spaces and the table's own rows. Row inserts and removals, column changes and table
 * renames are applied to both caches in the same call so they stay aligned. ResizeRows copies run
 * results into the cache picked by run mode, makes the table's row count match the run space, and
 * records a version stamp that GetConflictMessage later compares to flag stale results.
 * ApplyValues pushes cached values back into run spaces, and ReadXml loads saved values into one
 * row. The set also exposes its rows as read-only pairs of interactive and plan values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using AddInLoading;
using App.Experiments;
using Bindings;
using ComponentExtensions;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using GalteZa;
using Storage;
using Tables;
using ValueProviders;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Descriptors
{
    internal class TableStateSet : ITableStateValueRows, IDorvetecCollection<ITableStateValueRow>, IEnumerable<ITableStateValueRow>, IEnumerable
    {
        /// <summary>
        /// XML layout read by ReadXml: a StateResults element wrapping an InteractiveValues and a
        /// PlanValues element, each holding StateValue children with Name and Value attributes.
        /// </summary>
        internal static string StateResultsElement = "StateResults";
        private static readonly string InteractiveValuesElement = "InteractiveValues";
        private static readonly string PlanValuesElement = "PlanValues";
        private static readonly string StateValueElement = "StateValue";

        /// <summary>
        /// Shared by every instance of the class and only ever incremented, giving each new state
        /// instance a distinct name suffix.
        /// </summary>
        private static int instanceCounter;
        private BoundTable table;
        private readonly TableCache interactiveValues;
        private readonly TableCache planValues;
        private TableStateElement instance;
        /// <summary>
        /// Depth of open SuppressionScope objects; while it is above zero, SaveValues and
        /// RestoreValues leave both caches untouched.
        /// </summary>
        private int suppressionCount;
        /// <summary>
        /// Stamps taken from the parent's created and started counters by ResizeRows; -1 means
        /// nothing was recorded, which GetConflictMessage treats as never out of date.
        /// </summary>
        private int interactiveVersion = -1;
        private int planVersion = -1;

        private static int NextInstanceId()
        {
            // Post-increment, so the first id handed out is 0, then 1, and so on.
            return instanceCounter++;
        }

        public TableStateSet(BoundTable table)
        {
            this.table = table;
            // Created before the caches; names come out as "TableStateInstance0",
            // "TableStateInstance1", ... across all sets.
            instance = CreateTableStateInstance();
            // No store is passed, so each cache falls back to the parent's table store whenever it
            // asks for one.
            interactiveValues = CreateCache(table, "InteractiveValues", null);
            planValues = CreateCache(table, "PlanValues", null);
        }

        private static TableCache CreateCache(BoundTable table, string name, ITableStore dbStore = null)
        {
            ObjectDefinition parent = table.Parent;
            // The lambda runs each time the cache needs its store, preferring the given store; the
            // parent is captured now, so a later change to table.Parent is not seen by this cache.
            return new TableCache(table, name, () => dbStore ?? parent.GetTableStore());
        }

        internal BoundTable GetTable()
        {
            return table;
        }

        private TableStateElement CreateTableStateInstance()
        {
            return (TableStateElement)table.GetModel().GetInstanceFactory().CreateInstance("TableStateInstance" + NextInstanceId().ToString());
        }

        internal TableStateElement GetTableStateInstance()
        {
            return instance;
        }

        public ITableStateValueRows AsRows()
        {
            return this;
        }

        internal void SaveValues(TableRow row)
        {
            // With no state variables in the model there is nothing to cache, so no row is added.
            if (GetTable().GetModel().GetStateCount() == 0)
            {
                return;
            }
            if (suppressionCount == 0)
            {
                // Inserted into both caches so that row i means the same table row in each.
                interactiveValues.InsertRow(row);
                planValues.InsertRow(row);
            }
        }

        internal void RestoreValues(TableRow row)
        {
            if (suppressionCount == 0)
            {
                // RemoveRow is only called on a cache that holds rows; an empty cache is left
                // alone.
                if (interactiveValues.RowCount() > 0)
                {
                    interactiveValues.RemoveRow(row);
                }
                if (planValues.RowCount() > 0)
                {
                    planValues.RemoveRow(row);
                }
            }
        }

        internal void ResetStores()
        {
            interactiveValues.ClearRows();
            planValues.ClearRows();
        }

        internal void ClearStores()
        {
            interactiveValues.ClearRows();
            planValues.ClearRows();
        }

        internal void RefreshStores()
        {
            // Unlike ClearRows, these call RemoveTable and Initialize on the caches; the shown
            // code gives no more about how they differ.
            interactiveValues.RemoveTable();
            planValues.RemoveTable();
        }

        internal void ReleaseStores()
        {
            interactiveValues.Initialize();
            planValues.Initialize();
        }

        internal RunSpaceCollection CreateRunSpace(ObjectRunSpace runSpace, ModelRun run)
        {
            // The returned collection's host is this set; ApplyValues, ResizeRows and
            // InitializeStore throw for a run space whose host is another set.
            return new RunSpaceCollection(this, runSpace, run);
        }

        public object GetInteractiveValue(int row, StateVariableDefinition state)
        {
            return interactiveValues.GetValue(row, state);
        }

        public object GetPlanValue(int row, StateVariableDefinition state)
        {
            return planValues.GetValue(row, state);
        }

        internal IDisposable BeginSuppression()
        {
            // Meant for a using block: the count rises on construction and falls on Dispose, so
            // nested scopes stack and suppression lasts until the outermost one is disposed.
            return new SuppressionScope(this);
        }

        public void ApplyPlanMode(BoundTable.FlagState state)
        {
            // The plan cache is reset with true when the flag is Unset, while ApplyInteractiveMode
            // passes true when its flag is Set.
            planValues.ResetColumnValues(table.GetModel(), state == BoundTable.FlagState.Unset);
        }

        public void ApplyInteractiveMode(BoundTable.FlagState state)
        {
            interactiveValues.ResetColumnValues(table.GetModel(), state == BoundTable.FlagState.Set);
        }

        /// <summary>
        /// Interactive and experiment modes share the interactive cache, both planning modes share
        /// the plan cache; any other mode gives null, which makes TryApply return false and
        /// ApplyValues write nothing.
        /// </summary>
        private TableCache GetCacheForMode(ModelSession.RunMode runMode)
        {
            TableCache cache;
            switch (runMode)
            {
                case ModelSession.RunMode.InteractiveMode:
                    cache = interactiveValues;
                    break;
                case ModelSession.RunMode.ExperimentMode:
                    cache = interactiveValues;
                    break;
                case ModelSession.RunMode.OperationalPlanningMode:
                    cache = planValues;
                    break;
                case ModelSession.RunMode.OperationalPlanningModeWithAnimation:
                    cache = planValues;
                    break;
                default:
                    cache = null;
                    break;
            }
            return cache;
        }

        /// <summary>
        /// Writes cached row values into the run space's element run spaces, row i of the cache
        /// into the i-th element; a non-null match limits which states are written.
        /// </summary>
        public void ApplyValues(RunSpaceCollection runSpace, Predicate<StateVariableDefinition> match = null)
        {
            if (table.Parent == null)
            {
                return;
            }
            if (runSpace.GetHost() != this)
            {
                throw new ArgumentException("The table states runspace does not match the table states values.", "runSpace");
            }
            ModelRun run = ((ElementRunSpace)runSpace.GetContext()).GetRunContext();
            TableCache cache = null;
            object cached = null;
            // A run parameter keyed by the table name overrides the mode choice; if that parameter
            // is not a TableCache, cache becomes null and nothing is written.
            if (run.RunParameters()?.TryGetValue(table.Name, out cached) ?? false)
            {
                cache = cached as TableCache;
            }
            else
            {
                cache = GetCacheForMode(run.RunMode());
            }
            int index;
            if (table.IsModelEditable() && cache != null)
            {
                // For an editable model, output rows are prepared until the run space has as many
                // elements as the cache has rows; a negative index ends the whole call before any
                // value is written.
                while (runSpace.GetCount() < cache.RowCount())
                {
                    ElementRunSpace outputRow;
                    index = table.GetModel().GetOutputTable().PrepareOutputRow(runSpace, runSpace.GetContext(), out outputRow);
                    if (index < 0)
                    {
                        return;
                    }
                }
            }
            index = 0;
            runSpace.ForEachRunSpace(elementRunSpace =>
            {
                // Elements past the cache's last row are left unchanged; for example, with 2
                // cached rows and 4 elements only the first two receive values.
                if (cache == null || index >= cache.RowCount())
                {
                    return;
                }
                IEnumerable<KeyValuePair<StateVariableDefinition, object>> values = cache.GetRowValues(index);
                if (values != null)
                {
                    foreach (KeyValuePair<StateVariableDefinition, object> pair in values)
                    {
                        // Null cached values are skipped, so the run-space value already present
                        // stays in place.
                        if (pair.Value != null)
                        {
                            if (match == null || match(pair.Key))
                            {
                                // The state's SortOrder selects its slot in StateRunSpaces, and
                                // the value is set through the parent's coordinator.
                                elementRunSpace.StateRunSpaces[pair.Key.SortOrder].SetTableValue(pair.Value, table.Parent.Coordinator);
                            }
                        }
                    }
                }
                index++;
            });
        }

        /// <summary>
        /// Copies run results into the mode's cache, then adds or removes table rows so their count
        /// equals the run space count.
        /// </summary>
        public void ResizeRows(RunSpaceCollection runSpace, ModelSession.RunMode runMode)
        {
            if (table.GetTableInfo()?.Model.Parent == null)
            {
                return;
            }
            if (runSpace.GetHost() != this)
            {
                throw new ArgumentException("Runspace wasn't created from this tables state set");
            }
            // TryApply runs even for a read-only model; its result seeds changed, which the row
            // changes below can also set.
            bool changed = TryApply(runSpace, runMode, table.GetModel(), table.Parent.Coordinator);
            if (!GetTable().GetModel().IsReadOnly())
            {
                // While suppressed, any SaveValues or RestoreValues call made during these row
                // changes leaves the caches untouched.
                using (BeginSuppression())
                {
                    // Example: a run space of 5 and 3 table rows gives 2, so two rows are added; 2
                    // against 4 gives -2, so the last two rows are removed.
                    int difference = runSpace.GetCount() - GetTable().GetTableInfo().Rows.Count;
                    if (difference != 0)
                    {
                        // Notifications are held during the loop; a single ResetBindings at the
                        // end reports the change instead.
                        using (GetTable().GetTableInfo().Rows.SuspendNotifications())
                        {
                            if (difference > 0)
                            {
                                while (difference-- > 0)
                                {
                                    GetTable().GetTableInfo().Rows.AddNewRow();
                                    changed = true;
                                }
                            }
                            else
                            {
                                while (difference++ < 0)
                                {
                                    GetTable().GetTableInfo().Rows.RemoveAt(GetTable().GetTableInfo().Rows.Count - 1);
                                    changed = true;
                                }
                            }
                        }
                    }
                }
            }
            // Only InteractiveMode and OperationalPlanningMode record a stamp; experiment and
            // animated planning runs leave both stamps as they were.
            switch (runMode)
            {
                case ModelSession.RunMode.InteractiveMode:
                    interactiveVersion = GetTable().Parent.GetCreatedCount();
                    break;
                case ModelSession.RunMode.OperationalPlanningMode:
                    planVersion = GetTable().Parent.GetStartedCount();
                    break;
            }
            if (changed)
            {
                table.GetTableInfo().Rows.ResetBindings();
            }
        }

        /// <summary>
        /// Builds a new cache, not held by this set, filled from the run space; a TableCache stored
        /// in the run parameters under the table's name is what ApplyValues prefers over the mode
        /// cache.
        /// </summary>
        internal object InitializeStore(RunSpaceCollection runSpace, string name, ITableStore dbStore = null)
        {
            if (table.Parent == null)
            {
                return null;
            }
            if (runSpace.GetHost() != this)
            {
                throw new ArgumentException("Runspace wasn't created from this tables state set");
            }
            TableCache cache = CreateCache(GetTable(), name, dbStore);
            cache.AddOrUpdateRows(runSpace, table.GetModel(), table.Parent.Coordinator);
            return cache;
        }

        public bool TryApply(RunSpaceCollection runSpace, ModelSession.RunMode runMode, TableModel model, ModelSession session)
        {
            TableCache cache = GetCacheForMode(runMode);
            if (cache == null)
            {
                return false;
            }
            // Column values are reset before rows are added or updated; the return value is
            // whatever AddOrUpdateRows reports.
            cache.ResetColumnValues(model, true);
            return cache.AddOrUpdateRows(runSpace, model, session);
        }

        internal void RegisterValue(StateVariableDefinition state, int index)
        {
            // Each state becomes a column in both caches.
            interactiveValues.AddColumn(state);
            planValues.AddColumn(state);
        }

        internal void ExpireKey(StateVariableDefinition state)
        {
            interactiveValues.RemoveColumn(state);
            planValues.RemoveColumn(state);
        }

        internal void RemoveKey(StateVariableDefinition state)
        {
            // Only a column-order change is reported here; columns are removed by ExpireKey.
            interactiveValues.NotifyColumnOrderChanged(state);
            planValues.NotifyColumnOrderChanged(state);
        }

        internal void BindTable(BoundTable boundTable)
        {
            interactiveValues.RenameTable(boundTable);
            planValues.RenameTable(boundTable);
        }

        internal void SetKeyName(StateVariableDefinition state, string name)
        {
            interactiveValues.RenameColumn(state, name);
            planValues.RenameColumn(state, name);
        }

        /// <summary>
        /// Returns the localized out-of-date message when the property names a state whose recorded
        /// stamp no longer matches the parent's counter, otherwise null.
        /// </summary>
        internal string GetConflictMessage(TableRow row, string propertyName)
        {
            string planName = propertyName;
            // The suffix length is cut off without checking the name ends with it: a 10-character
            // name and a 4-character suffix leave the first 6 characters; a name no longer than
            // the suffix is kept whole.
            int length = planName.Length - PlanValueDescriptor.PlanSuffix.Length;
            if (length > 0)
            {
                planName = planName.Substring(0, length);
            }
            // The interactive side checks the full name against the created count; the plan side
            // checks the trimmed name against the started count.
            if ((interactiveVersion != -1 && interactiveVersion != GetTable().Parent.GetCreatedCount() && GetTable().GetModel().FindState(propertyName) != null) || (planVersion != -1 && planVersion != GetTable().Parent.GetStartedCount() && GetTable().GetModel().FindState(planName) != null))
            {
                return ResourceStrings.TableResultsOutOfDate();
            }
            return null;
        }

        internal bool MatchesStamps(int interactiveStamp, int planStamp, int unused)
        {
            // True when either stamp matches; both must differ for the result to be false.
            return interactiveVersion == interactiveStamp || planVersion == planStamp;
        }

        internal DisposableGroup BeginScope()
        {
            // Starts a batch on both caches; disposing the group ends both batches.
            return new DisposableGroup(new IDisposable[] { interactiveValues.BeginBatch(), planValues.BeginBatch() });
        }

        internal bool ReadXml(XmlReader reader, XmlReadContext context, BoundTable boundTable, int index)
        {
            if (index < 0)
            {
                // A negative row index reads nothing and returns false.
                return false;
            }
            return XmlFormatter.ReadSimpleElement(reader, StateResultsElement, null, rowReader => ReadValueSets(rowReader, context, boundTable, index));
        }

        private bool ReadValueSets(XmlReader reader, XmlReadContext context, BoundTable boundTable, int index)
        {
            // Both value sets are always read, interactive first; the result is true if either
            // read succeeded.
            bool interactiveRead = ReadValueSet(reader, context, InteractiveValuesElement, boundTable, index, interactiveValues);
            bool planRead = ReadValueSet(reader, context, PlanValuesElement, boundTable, index, planValues);
            return interactiveRead | planRead;
        }

        private static bool ReadValueSet(XmlReader reader, XmlReadContext context, string elementName, BoundTable boundTable, int index, TableCache cache)
        {
            return XmlFormatter.ReadSimpleElement(reader, elementName, null, valueReader => XmlFormatter.ReadSimpleElement(valueReader, StateValueElement, stateReader => ReadStateValue(reader, boundTable, cache, index), null));
        }

        /// <summary>
        /// Picks the stored type by parse order: string columns keep the raw text, then int,
        /// double, bool and DateTime are tried, with raw text as the last resort.
        /// </summary>
        private static void ReadStateValue(XmlReader reader, BoundTable boundTable, TableCache cache, int index)
        {
            string name = null;
            string value = null;
            XmlFormatter.ReadBoolAttribute(reader, "Name", text => name = text);
            XmlFormatter.ReadBoolAttribute(reader, "Value", text => value = text);
            // A missing Name or one that matches no state is skipped without any error.
            if (name == null)
            {
                return;
            }
            StateVariableDefinition state = boundTable.GetModel().FindState(name);
            if (state == null)
            {
                return;
            }
            if (state.TableType == typeof(string))
            {
                // A missing Value attribute becomes an empty string rather than null.
                cache.SetValue(index, state, value ?? string.Empty);
                return;
            }
            if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out int intValue))
            {
                // Example: "3" into a double column is stored as 3.0, into any other non-string
                // column as int 3; "3.5" fails the int parse and is stored as double.
                if (state.TableType == typeof(double))
                {
                    cache.SetValue(index, state, (double)intValue);
                    return;
                }
                cache.SetValue(index, state, intValue);
                return;
            }
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double doubleValue))
            {
                cache.SetValue(index, state, doubleValue);
                return;
            }
            // Only reached when both numeric parses fail, so "true" becomes a bool, while text
            // such as "1" has already become an int.
            if (bool.TryParse(value, out bool boolValue))
            {
                cache.SetValue(index, state, boolValue);
                return;
            }
            // Uses the invariant culture, so dates read the same whatever the machine's culture.
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateValue))
            {
                cache.SetValue(index, state, (DateTime?)dateValue);
                return;
            }
            cache.SetValue(index, state, value ?? string.Empty);
        }

        public int Count
        {
            get
            {
                // The caches can differ in row count, so the larger count is used.
                return Math.Max(interactiveValues.RowCount(), planValues.RowCount());
            }
        }

        public ITableStateValueRow this[int index]
        {
            get
            {
                if (index < 0 || index >= Math.Max(interactiveValues.RowCount(), planValues.RowCount()))
                {
                    throw new IndexOutOfRangeException();
                }
                // A new row wrapper is built on every access, holding the row values each cache
                // returns for this index.
                return new TableStateRow(GetTable().GetModel(), interactiveValues.GetRowValues(index), planValues.GetRowValues(index));
            }
        }

        public IEnumerator<ITableStateValueRow> GetEnumerator()
        {
            for (int index = 0; index < Math.Max(interactiveValues.RowCount(), planValues.RowCount()); index++)
            {
                yield return new TableStateRow(GetTable().GetModel(), interactiveValues.GetRowValues(index), planValues.GetRowValues(index));
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Token returned by BeginSuppression; each instance undoes exactly the one increment it
        /// made.
        /// </summary>
        private class SuppressionScope : IDisposable
        {
            private TableStateSet owner;

            internal SuppressionScope(TableStateSet owner)
            {
                this.owner = owner;
                this.owner.suppressionCount++;
            }

            public void Dispose()
            {
                owner.suppressionCount--;
            }
        }

        /// <summary>
        /// Read-only view of one row pairing each state's interactive and plan value; integer
        /// indexing and enumeration order states by name, while the string indexer looks a state up
        /// through FindState.
        /// </summary>
        private class TableStateRow : ITableStateValueRow, ITableStateValues, INamedDorvetecCollection<ITableStateValue>, IDorvetecCollection<ITableStateValue>, IEnumerable<ITableStateValue>, IEnumerable
        {
            private readonly TableModel model;
            private readonly IEnumerable<KeyValuePair<StateVariableDefinition, object>> interactiveValues;
            private readonly IEnumerable<KeyValuePair<StateVariableDefinition, object>> planValues;

            public TableStateRow(TableModel model, IEnumerable<KeyValuePair<StateVariableDefinition, object>> interactiveValues, IEnumerable<KeyValuePair<StateVariableDefinition, object>> planValues)
            {
                this.model = model;
                this.interactiveValues = interactiveValues;
                this.planValues = planValues;
            }

            private TableModel GetModel()
            {
                return model;
            }

            private IEnumerable<KeyValuePair<StateVariableDefinition, object>> InteractiveValues
            {
                get
                {
                    return interactiveValues;
                }
            }

            private IEnumerable<KeyValuePair<StateVariableDefinition, object>> PlanValues
            {
                get
                {
                    return planValues;
                }
            }

            public ITableStateValues StateValues
            {
                get
                {
                    return this;
                }
            }

            private ITableStateValue CreateValue(StateVariableDefinition state)
            {
                // When a state is missing, FirstOrDefault gives a default pair whose Value is
                // null; a null side gives null through the ?. operator.
                object interactiveValue = InteractiveValues?.FirstOrDefault(pair => pair.Key == state).Value;
                object planValue = PlanValues?.FirstOrDefault(pair => pair.Key == state).Value;
                return new TableStateValueItem(interactiveValue, planValue);
            }

            public ITableStateValue this[string name]
            {
                get
                {
                    StateVariableDefinition state = GetModel().FindState(name);
                    if (state == null)
                    {
                        return null;
                    }
                    return CreateValue(state);
                }
            }

            public ITableStateValue this[int index]
            {
                get
                {
                    // The bound is the model's state count, checked before sorting.
                    if (index < 0 || index >= GetModel().GetStateCount())
                    {
                        throw new IndexOutOfRangeException();
                    }
                    // States are sorted by name with the default string comparer on every call, so
                    // index i is the i-th name in that order.
                    StateVariableDefinition state = GetModel().GetStates().OrderBy(s => s.Name).ElementAt(index);
                    return CreateValue(state);
                }
            }

            public int Count
            {
                get
                {
                    return GetModel().GetStateCount();
                }
            }

            public IEnumerator<ITableStateValue> GetEnumerator()
            {
                // Same name order as the integer indexer, so enumeration position matches index.
                foreach (StateVariableDefinition state in GetModel().GetStates().OrderBy(s => s.Name))
                {
                    yield return CreateValue(state);
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Holds one state's two values as they were when the row view read them.
            /// </summary>
            private class TableStateValueItem : ITableStateValue
            {
                private readonly object interactiveValue;
                private readonly object planValue;

                public TableStateValueItem(object interactiveValue, object planValue)
                {
                    this.interactiveValue = interactiveValue;
                    this.planValue = planValue;
                }

                public object InteractiveValue
                {
                    get
                    {
                        return interactiveValue;
                    }
                }

                public object PlanValue
                {
                    get
                    {
                        return planValue;
                    }
                }
            }
        }
    }
}
