/*
 * Manages a bound table's rows at run time. Design-time row edits (add, remove, replace, clear)
 * are passed on to cached columns, a change tracker, a binding hub and the owning definition.
 * Output rows are appended to per-owner run-space collections chosen by GetBuildState, after the
 * key value is validated and indexed. Row lookups search the table-row reference caches of the
 * token, associated object, property parent and related run spaces, in an order picked by run
 * settings, and can trace each cache searched. The file also runs automatic import before a run,
 * decides whether an export reason applies, exports through the export binding's connector with
 * start and completion callbacks, and builds the export column list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using App.Experiments;
using Bindings;
using Calendars;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using ReplicationRunner;
using Resources2;
using Schedules;
using GalteZa.Extensions;
using Storage;
using Support;
using Textures;
using ValueProviders;
using Xml;
using ExecutionContext = Calendars.ExecutionContext;
using LicenseManager = Schedules.LicenseManager;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using TokenRunSpace2 = Definitions.TokenRunSpace2;

namespace Tables
{
    internal partial class BoundTable : IAutoCompleteProvider, Dorvetec.IItemDescriptor, IGridObject, INotifyPropertyChanged, GalteZa.ITable, GalteZa.ITableImportBindings, GalteZa.INamedDorvetecCollection<GalteZa.ITableImportBinding>, GalteZa.IDorvetecCollection<GalteZa.ITableImportBinding>, IEnumerable<GalteZa.ITableImportBinding>, System.Collections.IEnumerable, GalteZa.IDataExportBindings, GalteZa.INamedDorvetecCollection<GalteZa.IDataExportBinding>, GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>, IEnumerable<GalteZa.IDataExportBinding>, ISearchableItem, IOwnedByBag, IParentChangeListener, ITableBindingManager, ITableExporter
    {
        #region Internal signaling functions
        /// <summary>
        /// Refreshes every import binding and then every export binding against the given target.
        /// Each binding gets its own new KeyColumn wrapper built from that target.
        /// </summary>
        internal void BindAll(TableTarget target) 
        {
            foreach (NamedDataBinding importBinding in this.importBindingList) { importBinding.RefreshColumn(this, new BoundTable.KeyColumn(target)); }
            foreach (NamedDataBinding exportBinding in this.exportBindingList) { exportBinding.RefreshColumn(this, new BoundTable.KeyColumn(target)); }
        }
        #endregion
        #region Table import properties
        /// <summary>
        /// Registers the binding hub's descriptors with the target. The rows collection's
        /// OnPropertyDescriptorChanged is passed as the callback, so later descriptor changes are
        /// routed to the rows.
        /// </summary>
        internal void RefreshPropertyDescriptors(TableTarget target) 
        { 
            target.AddPropertyDescriptors(this.GetBindingHub(), new System.Action<PropertyDescriptor>(this.GetTableInfo().Rows.OnPropertyDescriptorChanged)); 
        }
        #endregion
        #region Table import and export functions
        #region Connect row
        internal void ResetRowStates(PropertyDefinition property) 
        {
            foreach (TableRow row in this.GetTableInfo().Rows)
            {
                // The bounds check skips negative indexes and rows with fewer cells than the
                // index. For example, a row of 3 cells with PropertyIndex 3 is left alone instead
                // of throwing. Matching cells have their error text cleared by passing null.
                if (property.PropertyIndex >= 0 && property.PropertyIndex < row.Count) { row[property.PropertyIndex].SetErrorText(null);  }
            }
        }
        #endregion
        #region Table event fuctions
        internal void InsertRow(TableRow row, PropertyInstance property) 
        {
            // Drops the cached column for this property's definition first. When there is no owner
            // definition, that is the only effect.
            this.ClearCachedColumn(property.GetDefinition());
            if (this.ownerDefinition != null) { this.ownerDefinition.AddPropertyGroupBinding(row, property, this); }
        }
        internal void InsertRowAt(TableRow row, PropertyInstance property,  int index) 
        {
            this.ClearCachedColumn(property.GetDefinition());
            // Works like InsertRow, but tells the owner the insert position through
            // NotifyTableKeyInserted instead of calling AddPropertyGroupBinding.
            if (this.ownerDefinition != null) { this.ownerDefinition.NotifyTableKeyInserted(row, property, this, index); }
        }
        internal  void ReplaceRow(TableRow row, PropertyInstance property) 
        {
            // Replacing a row also invalidates foreign-key groups, which neither insert path does.
            InvalidateForeignKeyGroups();
            this.ClearCachedColumn(property.GetDefinition());
            if (this.ownerDefinition != null) { this.ownerDefinition.NotifyTableKeyReplaced(row, property, this); }
        }
        internal void RaiseChanged(TableRow row, PropertyInstance property) 
        {
            // Raises the changed event with this table as sender and EventArgs.Empty. Nothing
            // happens when no handler is attached.
            if (this.changedHandler != null) { this.changedHandler.Invoke(this, System.EventArgs.Empty); }
        }
        #region Changed events
        /// <summary>
        /// Adds a handler without a lock. It builds the combined delegate from a snapshot and
        /// publishes it with Interlocked.CompareExchange, retrying when another thread changed
        /// changedHandler in between, so concurrent adds and removes are not lost.
        /// </summary>
        public void AddChanged(System.EventHandler handler)
        {
            System.EventHandler eventHandler = this.changedHandler;
            System.EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                // Delegate.Combine returns a new delegate and leaves the snapshot untouched, which
                // is what lets the compare-and-swap detect interference.
                System.EventHandler value2 = (System.EventHandler)global::System.Delegate.Combine(eventHandler2, handler);
                // CompareExchange returns the value it found in the field. If that differs from
                // the snapshot, the loop repeats with the newer value.
                eventHandler = global::System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changedHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        /// <summary>
        /// Mirror of AddChanged, using Delegate.Remove in the same compare-and-swap retry loop.
        /// Removing a handler that was never added leaves the delegate unchanged.
        /// </summary>
        public void RemoveChanged(System.EventHandler handler)
        {
            System.EventHandler eventHandler = this.changedHandler;
            System.EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                System.EventHandler value2 = (System.EventHandler)global::System.Delegate.Remove(eventHandler2, handler);
                eventHandler = global::System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changedHandler, value2, eventHandler2);
            }
            while ((object)eventHandler != eventHandler2);
        }
        #endregion
        #endregion
        #region Table modification functions
        /// <summary>
        /// Steps run in this order: invalidate foreign-key groups and row links, record the row's
        /// values in the change tracker, insert into the binding hub, then notify the owner
        /// definition if there is one.
        /// </summary>
        internal void AddRow(TableRow row) 
        {
            InvalidateForeignKeyGroups();
            InvalidateRowLinks();
            this.changeTracker.SaveValues(row);
            this.GetBindingHub().InsertRow(row);
            if (this.ownerDefinition != null) { this.ownerDefinition.NotifyTableRowAdded(row, this); }
        }
        /// <summary>
        /// Mirrors AddRow, but calls RestoreValues on the tracker and RemoveRow on the binding hub.
        /// </summary>
        internal void RemoveRow(TableRow row) 
        {
            InvalidateForeignKeyGroups();
            InvalidateRowLinks();
            this.changeTracker.RestoreValues(row);
            this.GetBindingHub().RemoveRow(row);
            if (this.ownerDefinition != null) { this.ownerDefinition.NotifyTableRowRemoved(row, this); }
        }
        /// <summary>
        /// Only resets the change tracker's stores. No caches are invalidated and no owner is
        /// notified.
        /// </summary>
        internal void ResetIndex(RepeatGroup group) { this.changeTracker.ResetStores(); }
        /// <summary>
        /// Clears at once everything AddRow and RemoveRow touch. It invalidates foreign-key groups
        /// and row links, drops cached columns by passing null rather than one definition, empties
        /// the tracker's stores, resets the binding hub's rows, and tells the owner definition that
        /// all rows were cleared.
        /// </summary>
        internal void ClearRows(RepeatGroup group) 
        {
            InvalidateForeignKeyGroups();
            this.ClearCachedColumn(null);
            InvalidateRowLinks();
            this.changeTracker.ClearStores();
            this.GetBindingHub().ResetRows();
            if (this.ownerDefinition != null) { this.ownerDefinition.NotifyTableRowsCleared(this); }
        }
        #endregion
        #region Table import or export functions
        /// <summary>
        /// Appends one runtime row to the table owned by reference.Parent and returns its index, or
        /// the negative value from PrepareOutputRow when no row was added. The key is validated and
        /// checked for duplicates before any row exists, so a bad key throws without leaving a
        /// partly filled row. Row creation, key assignment and foreign-key states all happen inside
        /// the scheduler token scope, which is disposed on return or on an exception.
        /// </summary>
        public int AddOutputRow(Definitions.TokenRunSpace2 token, LogExpressions.ElementRunSpace propertyParent, ItemReference reference, ExpressionValue keyValue)
        {
            ObjectRunSpace owner = reference.Parent;
            // GetBuildState picks which of the owner's behavior collections holds this table's
            // rows. Every runtime row accessor in this file indexes Behaviors the same way.
            int behaviorIndex = GetBuildState();
            RunSpaceCollection runSpaces = owner.Behaviors[behaviorIndex];
            this.ValidateKeyState(reference, keyValue);
            this.EnsureKeyUnique(runSpaces, reference, keyValue);
            int rowIndex;
            using (NestingCounter.CounterScope scope = runSpaces.GetSchedulerToken())
            {
                ElementRunSpace row;
                rowIndex = this.PrepareOutputRow(runSpaces, owner, out row);
                // A negative index means the row limit blocked the add. It is returned unchanged,
                // and no key or state values are set.
                if (rowIndex < 0) { return rowIndex; }
                UpdateKeyState(row, runSpaces, token, reference, keyValue);
                SetStateValues(row, runSpaces, token, propertyParent, owner);
            }
            return rowIndex;
        }
        #region Supporting functions
        /// <summary>
        /// Adds and initializes a new run space and returns its index, unless the project caps
        /// output table rows. Example with a limit of 100: at 99 rows a row is added at index 99.
        /// At exactly 100 rows the too-many-rows warning is raised and -2 is returned with row left
        /// null. Any count above 100 also returns -2, but without the warning.
        /// </summary>
        internal int PrepareOutputRow(RunSpaceCollection runSpaces, ObjectRunSpace owner, out LogExpressions.ElementRunSpace row) 
        {
            row = null;
            // If the run context, model or project is missing, the null-conditional chain yields
            // null and the limit check is skipped.
            ModelRun run = ((ElementRunSpace)owner)?.GetRunContext();
            ProjectInfo project = run?.Model()?.Project;
            if (project?.LimitsOutputTableRows() == true)
            {
                if (runSpaces.GetCount() == project.OutputTableRowLimit()) { run.runtimeWarningHandler(owner, new RuntimeWarning(this.Name + "_OutputTable_TooManyRows"), null, ResourceStrings.WarningOutputTableTooManyRowsHeading, String.Format(ResourceStrings.WarningOutputTableTooManyRowsContent, project.OutputTableRowLimit(), this.Name), null); }
                if (runSpaces.GetCount() >= project.OutputTableRowLimit()) { return -2; }
            }
            int rowIndex = runSpaces.AddRunSpace();
            row = runSpaces.GetRunSpace(rowIndex);
            // The new run space is initialized here, before AddOutputRow writes the key or any
            // state values into it.
            row.Initialize(true, true);
            return rowIndex;
        }
        /// <summary>
        /// Checks keyValue against the key state's type and throws a DorvetecRuntimeException on
        /// mismatch. Real keys must be finite numbers, integer keys must also be whole (3.5 fails
        /// because Floor(3.5) is 3), and string keys must be strings. When the model has no key
        /// state, any value is accepted.
        /// </summary>
        private void ValidateKeyState(ItemReference reference, ExpressionValue keyValue) 
        {
            string message = null;
            StateVariableDefinition keyState = reference.Group.GetModel().GetKeyState();
            if (keyState == null) { return; }
            if (keyState.GetType() == typeof(StateVariableDefinition))
            {
                if (keyState.DataType == Dorvetec.DorvetecEnums.NumericDataType.Real) 
                {
                    if (keyValue.ResultType != Dorvetec.ExpressionResultType.Number) { message = "Attempting to initialize real key state '" + keyState.Name + "' to non-numeric value: " + keyValue.ToString(); }
                    else
                    {
                        double value = keyValue.GetNumber();
                        if (Double.IsNaN(value) || Double.IsInfinity(value)) { message = "Attempting to initialize real key state '" + keyState.Name + "' to unsupported value: " + keyValue.ToString(); }
                    }
                }
                else if (keyState.DataType == Dorvetec.DorvetecEnums.NumericDataType.Integer) 
                {
                    if (keyValue.ResultType != Dorvetec.ExpressionResultType.Number) { message = "Attempting to initialize integer key state '" + keyState.Name + "' to non-integer value: " + keyValue.ToString(); }
                    else 
                    {
                        double value = keyValue.GetNumber();
                        if (Double.IsNaN(value) || Double.IsInfinity(value)) { message = "Attempting to initialize integer key state '" + keyState.Name + "' to unsupported value: " + keyValue.ToString(); }
                        if (Math.Floor(value) != value) { message = "Attempting to initialize integer key state '" + keyState.Name + "' to non-integer value: " + keyValue.ToString(); }
                    }
                }
            }
            else if (keyState.GetType() == typeof(StringStateDefinition) && keyValue.ResultType != Dorvetec.ExpressionResultType.String) 
            {
                message = "Attempting to initialize string key state '" + keyState.Name + "' to non-string value: " + keyValue.ToString();
            }
            // Each check above only sets message. A null or empty message means the key passed,
            // and the method returns normally.
            if (!string.IsNullOrEmpty(message)) { throw new GalteZa.DorvetecRuntimeException(message); }
        }
        /// <summary>
        /// Looks the key up in the collection's value index for the key state and throws if a row
        /// already holds it. The message gives a 1-based row, so a match at index 4 reads row 5.
        /// With no key state, duplicates are not checked.
        /// </summary>
        private void EnsureKeyUnique(RunSpaceCollection runSpaces, ItemReference reference, ExpressionValue keyValue)
        {
            StateVariableDefinition keyState = reference.Group.GetModel().GetKeyState();
            if (keyState == null) { return; }
            int existingIndex = runSpaces.FindValueIndex(keyState, keyValue);
            if (existingIndex >= 0) { throw new GalteZa.DorvetecRuntimeException("Attempting to add row to output table '" + reference.FullName + "', Key '" + keyValue.ToString() + "' already exists at row " + (existingIndex + 1) + "."); }
        }
        /// <summary>
        /// Writes the key into the new row's key state, found by the state's SortOrder. It then
        /// records the key in the collection's value index, keeping that index in step for later
        /// FindValueIndex lookups. Trace output is written only when a token is present with
        /// TraceFlag set.
        /// </summary>
        private static void UpdateKeyState(LogExpressions.ElementRunSpace row, RunSpaceCollection runSpaces, Definitions.TokenRunSpace2 token, ItemReference reference, ExpressionValue keyValue)
        {
            StateVariableDefinition keyState =  reference.Group.GetModel().GetKeyState();
            if (keyState == null) return;
            StateInstance keyInstance = row.StateRunSpaces[keyState.SortOrder];
            keyInstance.ExpressionValue = keyValue;
            runSpaces.UpdateValueIndex(row, keyState, keyValue);
            if (token != null && token.TraceFlag) { token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceAddDynamicRowAssignKeyState(), keyInstance.GetHierarchicalName(), keyValue.ToString())); }
        }
        /// <summary>
        /// Sets each foreign-key state of the new row to the row index found through OwnerLookup.
        /// OwnerLookup is scoped to the owner and, when one is given, to the property parent's
        /// table-row references. keyIndexes is built from the model's state list and read at the
        /// same position as row.StateRunSpaces, so the two must match in order and length.
        /// </summary>
        private static void SetStateValues(LogExpressions.ElementRunSpace row, RunSpaceCollection runSpaces, Definitions.TokenRunSpace2 token, LogExpressions.ElementRunSpace tableRowReferencesElementParent, ObjectRunSpace owner)
        {
            OwnerLookup lookup = new OwnerLookup();
            lookup.Scope = owner;
            lookup.Resolver = tableRowReferencesElementParent != null ? tableRowReferencesElementParent.tableRowReferences : null;
            // A null entry in this array leaves the matching state unchanged in ApplyStateValue.
            int?[] keyIndexes = runSpaces.GetHost().GetTable().GetModel().GetStates().Select<StateVariableDefinition, int?>(lookup.FindOwnerIndex).ToArray();
            bool changed = false;
            for (int i = 0; i < row.StateRunSpaces.Length; i++)
            {
                // Only states that are IndexedValue are touched. If any of them was set, the
                // collection is invalidated once after the loop.
                IndexedValue state = row.StateRunSpaces[i] as IndexedValue;
                if (state != null)
                {
                    int? keyIndex = keyIndexes[i];
                    if (ApplyStateValue(token, tableRowReferencesElementParent, state, keyIndex)) { changed = true; }
                }
            }
            if (changed) { runSpaces.Invalidate(); }
        }
        /// <summary>
        /// Sets the state to the zero-based key index and returns true, or returns false when
        /// keyIndex is null. Trace lines show indexes 1-based: keyIndex 0 appears as row 1, and the
        /// no-value trace shows the state's current number plus 1.
        /// </summary>
        private static bool ApplyStateValue(Definitions.TokenRunSpace2 token, LogExpressions.ElementRunSpace parent, IndexedValue stateRunSpace, int? keyIndex)
        {
            bool applied = false;
            if (keyIndex.HasValue)
            {
                if (token != null && token.TraceFlag) { token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceAddDynamicRowAssignFKState(), stateRunSpace.GetHierarchicalName(), keyIndex.Value + 1, ((TableIndexProperty)stateRunSpace.GetStateVariable().Definition).KeyTable?.Name ?? string.Empty, ((parent != null) ? parent.HierarchicalName : null) ?? string.Empty)); }
                stateRunSpace.SetIntegerValue(keyIndex.Value);
                applied = true;
            }
            else if (token != null && token.TraceFlag) { token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceAddDynamicRowAssignFKStateNoValue(), ((TableIndexProperty)stateRunSpace.GetStateVariable().Definition).KeyTable?.Name ?? string.Empty, (parent != null ? parent.HierarchicalName : null) ?? string.Empty, stateRunSpace.GetHierarchicalName(), stateRunSpace.ExpressionValue.GetNumber() + 1.0)); }
            return applied;
        }
        #endregion
        #endregion
        #region Table, table collection, row collection, and standalone property access functions
        #region Bound rows reference functions
        /// <summary>
        /// These four accessors work on the same build-state behavior collection that AddOutputRow
        /// fills. They dereference owner.Behaviors directly, whereas CountTableRows returns 0 for a
        /// null owner.
        /// </summary>
        public void RemoveRuntimeRow(ObjectRunSpace owner, int index) { owner.Behaviors[GetBuildState()].RemoveRunSpace(index); }
        public void ClearRuntimeRows(ObjectRunSpace owner) { owner.Behaviors[GetBuildState()].Clear(); }
        public int GetRowCount(ObjectRunSpace owner) { return owner.Behaviors[GetBuildState()].GetCount(); }
        public LogExpressions.ElementRunSpace GetRowState(ObjectRunSpace owner, int index) { return owner.Behaviors[GetBuildState()].GetRunSpace(index); }
        #endregion
        #region Row referencing expressions
        /// <summary>
        /// Writes a header line and then one indented line per entry of the cache's description. A
        /// null cache or a null description writes nothing. Without an explicit traceAction it uses
        /// BindingDelegateCache.TraceRemoval, whose delegate is created once and cached in
        /// TraceRemoved.
        /// </summary>
        public static void TraceReferences(RunSpaceTableCache references, string containerName, Definitions.TokenRunSpace2 token, ModelRun run, System.Action<ModelRun, Definitions.TokenRunSpace2, ScopeKind, string> traceAction = null)
        {
            if (traceAction == null) { traceAction = (BindingDelegateCache.TraceRemoved ?? (BindingDelegateCache.TraceRemoved = new System.Action<ModelRun, TokenRunSpace2, ScopeKind, string>(BindingDelegateCache.Instance.TraceRemoval))); }
            string[] entries = references?.BuildDescription();
            if (entries != null)
            {
                traceAction(run, token, ScopeKind.Scope0, "\u0020 " + containerName + " references:");
                foreach (string entry in entries) { traceAction(run, token, ScopeKind.Scope0, "\u0020  " + entry); }
            }
        }
        #region Resolution tracing
        /// <summary>
        /// Uses the context's trace flag, or the run's flag when there is no context, to decide
        /// whether to call the details method. The compiler fills callerName with the calling
        /// member's name unless the caller passes one.
        /// </summary>
        internal static void TraceResolution(ExecutionContext context, LogExpressions.ElementRunSpace propertyParentRunSpace, ModelRun run, string resolvingForTableName, bool multipleRows = false, [global::System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            if (context != null ? context.TraceFlag : run?.TraceFlag == true) { TraceResolutionDetails(context, propertyParentRunSpace, run, resolvingForTableName, multipleRows, callerName); }
        }
        private static void TraceResolutionDetails(ExecutionContext token, LogExpressions.ElementRunSpace propertyParentRunSpace, ModelRun run, string tableName, bool multipleRows, string callerName)
        {
            // Tracing goes ahead only in debug runs, and only when neither trace nesting nor root
            // run-space access is active. The nesting scope opened below covers everything traced
            // inside it.
            if (((token != null) ? token.TraceFlag : run != null ? run.TraceFlag : false) && run?.IsDebugFlag() == true && run?.TraceNesting().IsActive == false && run?.RootRunSpaceAccessor().IsActive == false) 
            {
                using (NestingCounter.CounterScope scope = run.TraceNesting().CreateScope())
                {
                    if (tableName != null) { run.traceMethod(token as TokenRunSpace2, ScopeKind.Scope0, "Resolving " + (multipleRows ? "rows" : "row") + " for table '" + tableName + "'" + ((callerName != string.Empty) ? " for action '" + callerName + "'" : string.Empty) + "..."); }
                    if (BindingDelegateCache.TraceInserted == null) { BindingDelegateCache.TraceInserted = new System.Action<ModelRun, TokenRunSpace2, ScopeKind, string>(BindingDelegateCache.Instance.TraceInsertion); }
                    TraceTokenChain(token, propertyParentRunSpace, run, null);
                }
            }
        }
        /// <summary>
        /// Collects the same chain of reference descriptions into a string instead of the run's
        /// trace, by routing each line to a TextSink backed by a StringBuilder. It checks no trace
        /// or debug flag, and run must not be null because TraceNesting is called on it directly.
        /// </summary>
        internal static string BuildResolutionTrace(ExecutionContext context, LogExpressions.ElementRunSpace propertyParentRunSpace, ModelRun run)
        {
            using (NestingCounter.CounterScope scope = run.TraceNesting().CreateScope())
            {
                TextSink storeElementReferences = new TextSink() { Output = new StringBuilder() };
                System.Action<ModelRun, TokenRunSpace2, ScopeKind, string> traceAction = new System.Action<ModelRun, TokenRunSpace2, ScopeKind, string>(storeElementReferences.WriteLine);
                TraceTokenChain(context, propertyParentRunSpace, run, traceAction);
                return storeElementReferences.Output.ToString();
            }
        }
        /// <summary>
        /// Lists the reference caches in a fixed order: token, associated object, context object,
        /// property parent, the process element that owns the token, and the population of an
        /// associated agent. An absent source is labelled [None], and its null cache writes
        /// nothing.
        /// </summary>
        private static void TraceTokenChain(ExecutionContext context, LogExpressions.ElementRunSpace propertyParentRunSpace, ModelRun run, System.Action<ModelRun, Definitions.TokenRunSpace2, ScopeKind, string> traceAction = null)
        {
            TraceReferences(context?.GetTableRowReferences(), "Token", context as TokenRunSpace2, run, traceAction);
            TraceReferences(context?.AssociatedObjectRunSpace?.tableRowReferences, "Associated object (" + ((context?.AssociatedObjectRunSpace)?.HierarchicalName ?? "[None]") + ")", context as TokenRunSpace2, run, traceAction);
            TraceReferences(context?.ContextElementRunSpace?.tableRowReferences, "Context object (" + ((context?.ContextElementRunSpace)?.HierarchicalName ?? "[None]") + ")", context as TokenRunSpace2, run, traceAction);
            TraceReferences(propertyParentRunSpace?.tableRowReferences, "Property object (" + (propertyParentRunSpace?.HierarchicalName ?? "[None]") + ")", context as TokenRunSpace2, run, traceAction);
            TraceReferences((context as TokenRunSpace2)?.GetOwner()?.tableRowReferences, "Process element (" + ((context as TokenRunSpace2)?.GetOwner()?.HierarchicalName ?? "[None]") + ")", context as TokenRunSpace2, run, traceAction);
            TraceReferences(((context?.AssociatedObjectRunSpace) as PopulationAgent)?.ParentPopulation?.tableRowReferences, "Entity type (" + (((context?.AssociatedObjectRunSpace) as PopulationAgent)?.ParentPopulation?.HierarchicalName ?? "[None]") + ")", context as TokenRunSpace2, run, traceAction);
        }
        #endregion
        /// <summary>
        /// Finds the row of this table that the running elements refer to. It returns the first
        /// result that is not missing, or LookupResult.Missing. There are three search orders:
        /// through an explicit reference parent, the consistent order when the run enables it, and
        /// otherwise a shorter default order.
        /// </summary>
        public LookupResult ResolveRow(ExecutionContext context, ObjectRunSpace owner, LogExpressions.ElementRunSpace propertyParent, LogExpressions.ElementRunSpace referenceParent, bool useReferenceParent, ModelRun run, IErrorReporter errorReporter, [global::System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            TraceResolution(context, propertyParent, run, this.Name, false, callerName);
            // With useReferenceParent set, only the reference parent, and possibly its node input
            // context, are searched. A null referenceParent falls through to Missing without
            // trying any other source.
            if (useReferenceParent)
            {
                if (referenceParent != null)
                {
                    // When there is no run, or the run searches candidates' associated objects,
                    // the reference parent is used if it holds this table; otherwise a
                    // TransferNode's input context is tried. If neither holds the table, the
                    // Locate on the reference parent below supplies the result anyway.
                    if (run == null || run.SearchAssociatedObjectsOfCandidateObjectsForTableReferences())
                    {
                        if (referenceParent.tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) { return referenceParent.tableRowReferences.Locate(this, context, owner, errorReporter); }
                        RunSpaceTableCache nodeReferences = (referenceParent as TransferNode)?.GetNodeInput()?.GetContext()?.tableRowReferences;
                        if (nodeReferences?.ContainsTable(this, owner, StatisticsLevel.Level0) == true) { return nodeReferences.Locate(this, context, owner, errorReporter); }
                    }
                    return referenceParent.tableRowReferences.Locate(this, context, owner, errorReporter);
                }
            }
            else if (run?.UseConsistentTableReferenceSearches() == true)
            {
                // The consistent order is: property parent, token references, the parent token of
                // a detached token, the owning process element when enabled, the associated
                // object, the context object when enabled, and an agent's parent population when
                // enabled.
                if (propertyParent != null)
                {
                    var propertyResult = propertyParent.tableRowReferences.Locate(this, context, owner, errorReporter);
                    if (!propertyResult.IsMissing()) { return propertyResult; }
                }
                if (context != null)
                {
                    var tokenReferences = context.GetTableRowReferences();
                    if (tokenReferences != null)
                    {
                        var tokenResult = tokenReferences.Locate(this, context, owner, errorReporter);
                        if (!tokenResult.IsMissing()) { return tokenResult; }
                    }
                    var token = context as TokenRunSpace2;
                    if (token != null && token.IsDetached() && token.ParentTokenRunSpace != null)
                    {
                        var linkedResult = token.ParentTokenRunSpace.tableRowReferences.Locate(this, context, owner, errorReporter);
                        if (!linkedResult.IsMissing())  { return linkedResult; }
                    }
                    var processElement = (context as TokenRunSpace2)?.GetOwner();
                    if (processElement != null && run?.UseProcessElementTableRowReferences() == true)
                    {
                        var processResult = processElement.tableRowReferences.Locate(this, context, owner, errorReporter);
                        if (!processResult.IsMissing()) { return processResult; }
                    }
                    if ((context.AssociatedObjectRunSpace) != null)
                    {
                        var associatedResult = (context.AssociatedObjectRunSpace).tableRowReferences.Locate(this, context, owner, errorReporter);
                        if (!associatedResult.IsMissing()) { return associatedResult; }
                    }
                    if (run?.IncludeContextObjectInTableReferenceSearches() == true && context.ContextElementRunSpace != null)
                    {
                        var contextResult = context.ContextElementRunSpace.tableRowReferences.Locate(this, context, owner, errorReporter);
                        if (!contextResult.IsMissing()) { return contextResult; }
                    }
                    if (run?.IncludeStaticAgentObjectInTableReferenceSearches() == true)
                    {
                        var agent = ((context.AssociatedObjectRunSpace)) as PopulationAgent;
                        if (agent != null && agent.ParentPopulation != null)
                        {
                            var populationResult = agent.ParentPopulation.tableRowReferences.Locate(this, context, owner, errorReporter);
                            if (!populationResult.IsMissing()) { return populationResult; }
                        }
                    }
                }
            }
            else
            {
                // The default order checks the token's own references, then its associated object,
                // then the property parent. A null context skips straight to the property parent.
                if (context != null)
                {
                    var tokenReferences = context.GetTableRowReferences();
                    if (tokenReferences != null)
                    {
                        var tokenResult = tokenReferences.Locate(this, context, owner, errorReporter);
                        if (!tokenResult.IsMissing()) { return tokenResult; }
                    }
                    var associated = context.AssociatedObjectRunSpace;
                    if (associated != null)
                    {
                        var associatedResult = associated.tableRowReferences.Locate(this, context, owner, errorReporter);
                        if (!associatedResult.IsMissing()) { return associatedResult; }
                    }
                }
                if (propertyParent != null)
                {
                    var propertyResult = propertyParent.tableRowReferences.Locate(this, context, owner, errorReporter);
                    if (!propertyResult.IsMissing()) { return propertyResult; }
                }
            }
            return LookupResult.Missing;
        }
        /// <summary>
        /// Counts rows through the given reference cache when one is supplied; otherwise falls back
        /// to CountTableRows for the owner.
        /// </summary>
        public int GetRowIndex(RunSpaceTableCache references, ObjectRunSpace tableOwnerRunSpace) { return (references != null) ? references.CountRows(this, tableOwnerRunSpace) : this.CountTableRows(tableOwnerRunSpace); }
        /// <summary>
        /// For an output table with a context, returns the row count from the first reference cache
        /// that contains this table, checking ContainsTable before CountRows. Input tables, a null
        /// context, or no cache holding the table all fall back to CountTableRows.
        /// </summary>
        public int LocateRow(ExecutionContext context, LogExpressions.ElementRunSpace propertyParent, ObjectRunSpace owner)
        {
            if (this.GetModel().IsOutputTable() && context != null)
            {
                // The run comes from the owner, or from the context's parent object when the owner
                // yields none.
                ModelRun run = ((ElementRunSpace)owner)?.GetRunContext() ?? ((ElementRunSpace)context.ParentObjectRunSpace)?.GetRunContext();
                if (run?.UseConsistentTableReferenceSearches() == true)
                {
                    if (propertyParent != null && (propertyParent.tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0))) { return propertyParent.tableRowReferences.CountRows(this, owner); }
                    // This run setting decides whether the token's references or the context run
                    // space's own references are checked second.
                    if (run?.AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep() == true)
                    {
                        var tokenReferences = context.GetTableRowReferences();
                        if (tokenReferences != null && tokenReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) { return tokenReferences.CountRows(this, owner); }
                    }
                    else
                    {
                        var contextRunSpace = context as ElementRunSpace;
                        if (contextRunSpace != null && contextRunSpace.tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) { return contextRunSpace.tableRowReferences.CountRows(this, owner); }
                    }
                    var linked = (context as TokenRunSpace2)?.ParentTokenRunSpace;
                    if (linked != null)
                    {
                        // The parent token is used only when this token is detached, the parent
                        // holds the table, and the run enables searching copied references.
                        if (((context as TokenRunSpace2)?.IsDetached() ?? false) && ((linked.tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) && run?.SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced() == true)) { return linked.tableRowReferences.CountRows(this, owner); }
                    }
                    var processElement = (context as TokenRunSpace2)?.GetOwner();
                    if (processElement != null && (processElement.tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) && run?.UseProcessElementTableRowReferences() == true) { return processElement.tableRowReferences.CountRows(this, owner); }
                    if ((context.AssociatedObjectRunSpace) != null && (context.AssociatedObjectRunSpace).tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) { return (context.AssociatedObjectRunSpace).tableRowReferences.CountRows(this, owner); }
                    if (run?.IncludeContextObjectInTableReferenceSearches() == true && context.ContextElementRunSpace != null && (context.ContextElementRunSpace).tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) { return (context.ContextElementRunSpace).tableRowReferences.CountRows(this, owner); }
                    if (run?.IncludeStaticAgentObjectInTableReferenceSearches() == true)
                    {
                        var agent = ((context.AssociatedObjectRunSpace)) as PopulationAgent;
                        if (agent != null && (agent.ParentPopulation?.tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) == true) { return agent.ParentPopulation.tableRowReferences.CountRows(this, owner); }
                    }
                }
                else
                {
                    // Without the consistent search order, only the associated object and then the
                    // context run space are checked.
                    if ((context.AssociatedObjectRunSpace) != null && (context.AssociatedObjectRunSpace).tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) { return (context.AssociatedObjectRunSpace).tableRowReferences.CountRows(this, owner); }
                    var contextRunSpace = context as ElementRunSpace;
                    if (contextRunSpace != null && contextRunSpace.tableRowReferences.ContainsTable(this, owner, StatisticsLevel.Level0)) { return contextRunSpace.tableRowReferences.CountRows(this, owner); }
                }
            }
            return this.CountTableRows(owner);
        }
        /// <summary>
        /// Input tables count the design-time rows in the table info. Output tables count the
        /// owner's run spaces for the current build state, and a null owner or null Behaviors gives
        /// 0.
        /// </summary>
        public int CountTableRows(ObjectRunSpace owner)
        {
            if (this.GetModel().IsInputTable()) { return this.GetTableInfo().Rows.Count; }
            if (owner == null || owner.Behaviors is null) { return 0; }
            int behaviorIndex = GetBuildState();
            return owner.Behaviors[behaviorIndex].GetCount();
        }
        /// <summary>
        /// Input tables and a null owner give 0. Otherwise the value comes from GetVersion on the
        /// build-state collection.
        /// </summary>
        public int GetRowCapacity(ObjectRunSpace owner)
        {
            if (this.GetModel().IsInputTable()) return 0;
            if (owner == null) return 0;
            int behaviorIndex = GetBuildState();
            return owner.Behaviors[behaviorIndex].GetVersion();
        }
        /// <summary>
        /// Builds the table name followed by the row's 1-based position, so a run space at index 2
        /// gives Name[3]. When the owner, its behaviors or the row cannot be found, only the name
        /// is returned.
        /// </summary>
        public string DescribeRow(ObjectRunSpace owner, LogExpressions.ElementRunSpace row)
        {
            int behaviorIndex = GetBuildState();
            RunSpaceCollection runSpaces = null;
            if (owner != null && owner.Behaviors != null) { runSpaces = owner.Behaviors[behaviorIndex]; }
            int rowIndex = -1;
            if (runSpaces != null) { rowIndex = runSpaces.IndexOfRunSpace(row); }
            System.Text.StringBuilder description = new System.Text.StringBuilder(this.Name);
            if (rowIndex != -1) { description.AppendFormat("[{0}]", rowIndex+1); }
            return description.ToString();
        }
        #endregion
        #endregion
        #endregion
        #region ITable
        #region File import and export functions
        #region Import signaling and error functions

        /// <summary>
        /// Decides what happens to this table's rows before a run. The animated operational
        /// planning mode does nothing. FlagState.Set clears the rows in an editable model and stops
        /// there. Otherwise automatic import is tried first, and an Operation1 result returns at
        /// once. Any other outcome clears rows in an editable model unless values are kept, or
        /// drops cached keys, columns and row links in a non-editable one.
        /// </summary>
        public ListOperationKind ImportTable(BoundTable.FlagState mode, IAddInDataCache cache, int runNumber, ModelSession.RunMode? runMode, bool keepValues = true, global::System.Action<BoundTable> onTableImportStarted = null, global::System.Action<BoundTable, ListOperationKind> onTableImportCompleted = null, ScriptRunnerCache pyRunSpace = null)
        {
            if (runMode.GetValueOrDefault() == ModelSession.RunMode.OperationalPlanningModeWithAnimation) { return ListOperationKind.Operation0; }
            if (mode == BoundTable.FlagState.Set)
            {
                if (this.IsModelEditable())
                {
                    ((GalteZa.IMutableDorvetecCollection<GalteZa.IRow>)Rows).Clear();
                }
                return ListOperationKind.Operation0;
            }
            if (this.ShouldAutoImport())
            {
                var importResult = ListOperationKind.Operation1;
                // The completion callback is always called: with the import result on success, or
                // with Operation2 just before an exception is rethrown unchanged.
                try
                {
                    if (onTableImportStarted != null)
                    {
                        onTableImportStarted(this);
                    }
                    importResult = this.ImportBoundData(cache, runMode, pyRunSpace);
                    if (onTableImportCompleted != null)
                    {
                        onTableImportCompleted(this, importResult);
                    }
                }
                catch (global::System.Exception)
                {
                    if (onTableImportCompleted != null)
                    {
                        onTableImportCompleted(this, ListOperationKind.Operation2);
                    }
                    throw;
                }
                if (importResult == ListOperationKind.Operation1) { return ListOperationKind.Operation1; }
            }
            if (this.IsModelEditable())
            {
                // Rows are kept only when keepValues is true and ShouldKeepValues also agrees for
                // this run number.
                if (!keepValues || !(this.ShouldKeepValues(runNumber))) { ((GalteZa.IMutableDorvetecCollection<GalteZa.IRow>)Rows).Clear(); }
            }
            else
            {
                InvalidateForeignKeyGroups();
                this.ClearCachedColumn(null);
                InvalidateRowLinks();
            }
            return ListOperationKind.Operation0;
        }

        #endregion
        #region Bound data functions
        //
        // Summary:
        //     Gets a boolean value indicating whether this table is bound to external data
        //     that is imported automatically.
        public bool ShouldAutoImport()
        {
            // All three conditions must hold: import data exists, the import mode is Automatic,
            // and the owner's schedule helper enables automatic bound-table importing.
            return HasImportData() && ImportMode == TableImportMode.Automatic && this.ownerDefinition.GetScheduleHelper().EnableAutomaticBoundTableImporting;
        }

        //
        // Summary:
        //     Determines if there are bindings defined which would result in output of data
        //     files for the given reason
        //
        // Parameters:
        //   reason:
        //     The reason for the export.
        //
        // Returns:
        //     True if there are bindings defined for the given reason, false otherwise
        public bool IsExportCandidate(TableExportReason reason)
        {
            // flag starts true, so a reason with no case below depends only on the connector
            // check. Each listed reason needs its own getter to return true and the parent to
            // allow bound-table log export.
            bool flag = true;
            bool notExportable = !Parent.ShouldExportBoundTableLog();
            switch (reason)
            {
                case TableExportReason.Replication:
                    if (!GetImportSuspended() || notExportable)
                    {
                        flag = false;
                    }
                    break;
                case TableExportReason.ScenarioReplication:
                    if (!GetExportSuspended() || notExportable)
                    {
                        flag = false;
                    }
                    break;
                case TableExportReason.Experiment:
                    if (!GetIncludeInRun() || notExportable)
                    {
                        flag = false;
                    }
                    break;
                case TableExportReason.AddInRequested:
                    if (!GetIncludeInExport() || notExportable)
                    {
                        flag = false;
                    }
                    break;
                case TableExportReason.OperationalPlanningReplication:
                    if (!GetRequiresRefresh() || notExportable)
                    {
                        flag = false;
                    }
                    break;
                case TableExportReason.ScenarioOperationalPlanningReplication:
                    if (!GetRequiresExportRefresh() || notExportable)
                    {
                        flag = false;
                    }
                    break;
            }

            // Whatever the reason, the table is not a candidate when the export binding has no
            // export connector.
            flag = flag && this.exportBinding?.GetExportConnector() != null;
            
            return flag;
        }

        //
        // Summary:
        //     Exports the table through its export binding for the given reason
        //
        // Returns:
        //     The result of the export.
        public DataExportResult Export(TableExportReason reason, IAddInDataCache cache, IExportContext2 runRecord, IGridDataOpenExportReplicationContext exportConnection = null, IReplicationContext dorvetecAbortToken = null, global::System.Action<string> onTableExportStarted = null, global::System.Action<string, DataExportResult> onTableExportCompleted = null, string exportScriptDataFolder = null, global::System.Action<string> referenceResolutionCallback = null)
        {
            return ExportTable(reason, null, cache, runRecord, exportConnection, dorvetecAbortToken, onTableExportStarted, onTableExportCompleted, exportScriptDataFolder, referenceResolutionCallback);
        }

        /// <summary>
        /// Export takes a fixed series of exits. No export license or no connector returns
        /// CompletedRetry. A reason that does not apply returns a successful result without
        /// exporting. A fatal exporter result reports CancelledResult to the callback and returns
        /// CompletedRetry. A non-success result throws. Only a successful export reaches the final
        /// return.
        /// </summary>
        public DataExportResult ExportTable(TableExportReason reason, global::System.Func<BoundTable, ITableBindingManager> propertyParentResolutionFunc, IAddInDataCache cache, IExportContext2 runRecord, IGridDataOpenExportReplicationContext exportConnection = null, IReplicationContext dorvetecAbortToken = null, global::System.Action<string> onTableExportStarted = null, global::System.Action<string, DataExportResult> onTableExportCompleted = null, string exportScriptDataFolder = null, global::System.Action<string> referenceResolutionCallback = null)
        {
            if (!LicenseManager.Create(GetModelInfo()).AllowsExport()) { return DataExportResult.CompletedRetry; }
            if (!IsExportCandidate(reason)) { return new DataExportResult(true, null, null, false, false); }
            GridDataExporter exporter = this.exportBinding?.GetExportConnector();
            if (exporter == null) { return DataExportResult.CompletedRetry; }
            GridDataExporter.ExportResult exportResult;
            DataExportResult object_value;
            try
            {
                if (onTableExportStarted != null) { onTableExportStarted(Name); }
                // The table handed to the exporter comes from propertyParentResolutionFunc when
                // one is given and it returns non-null; otherwise this table is used.
                exportResult = exporter.ExportTable(propertyParentResolutionFunc?.Invoke(this) ?? this, reason, GridDataExportType.OpenConnection, cache, runRecord, exportConnection, dorvetecAbortToken, exportScriptDataFolder, referenceResolutionCallback);
                if (exportResult.GetIsFatal()) 
                {
                    if (onTableExportCompleted != null) { onTableExportCompleted(Name, DataExportResult.CancelledResult); }
                    return DataExportResult.CompletedRetry; 
                }
                if (exportResult.GetResult() != GridDataOperationResult.Success)
                {
                    // These throws are inside the try, so the catch below also reports them to
                    // onTableExportCompleted as a failure carrying the same message before
                    // rethrowing.
                    if (!string.IsNullOrEmpty(exportResult.GetMessage())) { throw new GalteZa.DorvetecRuntimeException(string.Format("Error exporting from bound data for table '{0}'\nMessage: {1}", Name, exportResult.GetMessage())); }
                    throw new GalteZa.DorvetecRuntimeException(string.Format("Error exporting from bound data for table '{0}'", Name));
                }
            }
            catch (global::System.Exception ex)
            {
                if (onTableExportCompleted != null) { onTableExportCompleted(Name, DataExportResult.Failure(ex.Message)); }
                throw;
            }
            // Only a successful result reaches this point, so both success flags are true.
            object_value = new DataExportResult(exportResult.GetResult() == GridDataOperationResult.Success, exportResult.GetMessage(), null, false, exportResult.GetResult() == GridDataOperationResult.Success);
            if (onTableExportCompleted != null) { onTableExportCompleted(Name, object_value); }
            return object_value;
        }

        /// <summary>
        /// Yields one column per column definition, each built by BuildDescriptor.
        /// </summary>
        private IEnumerable<GridDataExporter.ExportColumnInfo> GetBoundColumns(TableExportReason reason) 
        { 
            return GetModel().GetColumnList().Select<PropertyDefinition, GridDataExporter.ExportColumnInfo>(this.BuildDescriptor); 
        }
        
        /// <summary>
        /// Yields one column per state definition, built by a ColumnBuilder that carries the export
        /// reason and this table.
        /// </summary>
        private IEnumerable<GridDataExporter.ExportColumnInfo> GetTableColumns(TableExportReason reason)
        {
            ColumnBuilder builder = new ColumnBuilder();
            builder.ExportReason = reason;
            builder.Table = this;
            return this.GetModel().GetStates().Select<StateVariableDefinition, GridDataExporter.ExportColumnInfo>(builder.BuildColumn);
        }

        /// <summary>
        /// Flattens the default columns that each target yields for the given reason.
        /// </summary>
        public IEnumerable<GridDataExporter.ExportColumnInfo> GetDataExportColumns(TableExportReason reason) 
        {
            ColumnEnumerator enumerator = new ColumnEnumerator();
            enumerator.ExportReason = reason;
            return ((IEnumerable<TableTarget>)this.GetModel().GetTargets()).SelectMany<TableTarget, GridDataExporter.ExportColumnInfo>(enumerator.EnumerateDefaultColumns);
        }

        /// <summary>
        /// Gets the columns to <see cref="Export"/> for the given export reason
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public List<GridDataExporter.ExportColumnInfo> GetExportColumns(TableExportReason reason)
        {
            // The result lists bound columns, then state columns, then target default columns. The
            // three sequences are evaluated lazily and only materialized by ToList.
            IEnumerable<GridDataExporter.ExportColumnInfo> columns = GetBoundColumns(reason);
            var tableAndDynamicAssociatedObjectPropertiesProvider = GetTableColumns(reason);
            var stateProvidersToExport = GetDataExportColumns(reason);
            return columns.Concat(tableAndDynamicAssociatedObjectPropertiesProvider).Concat(stateProvidersToExport).ToList();
        }

        #endregion
        #region File delete functions

        /// <summary>
        /// Clears the design-time rows while error-change notifications and parent updates are
        /// suspended. A null Parent, coordinator or error list yields a null resource, which the
        /// using statement accepts without disposing. The inner suspension ends first.
        /// </summary>
        public void ClearBoundRows()
        {
            using (Parent?.Coordinator?.ObjectErrors()?.SuspendChanges())
            {
                using (this.Parent?.SuspendUpdates()) 
                {
                    this.GetTableInfo().Rows.Clear();
                }
            }
        }

        #endregion
        #endregion
        #endregion
    }
}
