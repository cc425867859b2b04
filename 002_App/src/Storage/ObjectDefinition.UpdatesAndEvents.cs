/*
 * Keeps this model definition, and the models that depend on it, in step after edits. Each change
 * method wraps the changed item in a notifier, walks the element tree with it through UpdateAll,
 * runs a full refresh, and in most cases hands the same notifier to each dependent model.
 * Refreshes go through ProcessUpdateState, which holds work back while this definition or any
 * parent facility is suspended and catches up when the outermost ResumeUpdates runs. compileResult
 * merges refresh requests that arrive during a pass into one more pass. The rest raises change
 * events over lock-free handler lists, keeps the project search index current for edited rows, and
 * imports bound tables in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using GalteZa;
using GalteZa.Extensions;
using App.Experiments;
using Bindings;
using ComponentExtensions;
using Constraints;
using DataTable2;
using Experimentation;
using Hosting;
using Localization;
using ModelElements;
using ModelHelpers;
using Nodes;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Resources2;
using Schedules;
using Xml;
using BoundTable = Tables.BoundTable;
using ElementDefinition = Hosting.ElementDefinition;
using TableViewModel = Tables.TableViewModel;

namespace Storage
{
    internal partial class ObjectDefinition : ElementDefinition, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, System.Collections.IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
    {
        /// <summary>
        /// The same three steps are used by most of the change methods below. The tree walk runs
        /// only when nothing is suspended. RefreshAndUpdate then either refreshes or records a
        /// pending full refresh. Last, the notifier is applied to every dependent model.
        /// </summary>
        public void ScheduleUpdate(ExpressionFunction function)
        {
            ExpressionFunctionStateNotifier notifier = new ExpressionFunctionStateNotifier();
            notifier.function = function;
            // When suspended, the walk is skipped outright rather than queued; the deferred full
            // refresh recorded by RefreshAndUpdate is what catches up on resume.
            if (IsNotSuspended())
            {
                UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
        }

        public void RaiseNameChange(InputParameter parameter, string newName)
        {
            InputParameterChangeNotifier notifier = new InputParameterChangeNotifier();
            notifier.parameter = parameter;
            notifier.newName = newName;
            // The alias is registered before the tree walk, so handlers reached by
            // NotifyParentChange already see the new name linked to the parameter.
            RegisterNameAlias(notifier.newName, notifier.parameter.Name, notifier.parameter);
            if (IsNotSuspended())
            {
                UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
        }

        public void ScheduleElementUpdate(InputParameter parameter)
        {
            InputParameterStateNotifier notifier = new InputParameterStateNotifier();
            notifier.parameter = parameter;
            if (IsNotSuspended())
            {
                UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
        }

        public void RaiseWtChange(Definitions.TokenDefinition token, string newName)
        {
            TokenDefinitionChangeNotifier notifier = new TokenDefinitionChangeNotifier();
            notifier.token = token;
            notifier.newName = newName;
            RegisterNameAlias(notifier.newName, notifier.token.Name, notifier.token);
            if (IsNotSuspended())
            {
                UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
        }

        public void ScheduleQtUpdate(StateVariableDefinition state, string newName)
        {
            StateDefinitionRenameNotifier notifier = new StateDefinitionRenameNotifier();
            notifier.state = state;
            notifier.newName = newName;
            if (IsNotSuspended())
            {
                UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
        }

        /// <summary>
        /// Unlike its siblings, this walks the tree even while updates are suspended; only the
        /// refresh that follows is deferred.
        /// </summary>
        public void ScheduleQtRemoval(StateVariableDefinition state)
        {
            LibraryStateNotifier notifier = new LibraryStateNotifier();
            notifier.state = state;
            UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(notifier.Apply));
        }

        /// <summary>
        /// Only this definition is walked and refreshed here; no dependent models are notified, and
        /// the same holds for ScheduleModelRemoval and ScheduleModelAdd.
        /// </summary>
        public void ScheduleModelUpdate(ObjectDefinition definition, string name)
        {
            LibraryDefinitionNotifier notifier = new LibraryDefinitionNotifier();
            notifier.definition = definition;
            if (IsNotSuspended())
            {
                UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
        }

        public void ScheduleModelRemoval(ObjectDefinition definition, string name)
        {
            LibraryDefinitionRefNotifier notifier = new LibraryDefinitionRefNotifier();
            notifier.definition = definition;
            if (IsNotSuspended())
            {
                UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
        }

        public void ScheduleModelAdd(ObjectDefinition definition)
        {
            LibraryDefinitionStateNotifier notifier = new LibraryDefinitionStateNotifier();
            notifier.definition = definition;
            if (IsNotSuspended())
            {
                UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
        }

        public void RenameInstances(ExternalNodeElement node, string previousName)
        {
            TransferPointChangeNotifier notifier = new TransferPointChangeNotifier();
            notifier.node = node;
            // The alias maps between previousName and the node's current InstanceName, so
            // references under the old name can still be matched.
            RegisterNameAlias(previousName, notifier.node.InstanceName, notifier.node);
            if (IsNotSuspended())
            {
                UpdateAll(notifier.NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            // After the walk, each instance that exposes node instances has the facility node that
            // references this node renamed to a key built from the node and that instance.
            foreach (IExportContext2 facilityObject in GetInstances().OfType<IExportContext2>())
            {
                if (facilityObject.NodeInstances == null)
                {
                    break;
                }
                FacilityNode facilityNode = facilityObject.NodeInstances.FirstOrDefault(notifier.ReferencesNode);
                if (facilityNode != null)
                {
                    facilityNode.InstanceName = BuildNodeKey(notifier.node, facilityObject);
                }
            }
            RefreshAndUpdate();
        }

        /// <summary>
        /// Creates the list on first use and returns that same list on every later call, so callers
        /// can add to it without a null check.
        /// </summary>
        private List<PropertyInstance> GetPendingRecords()
        {
            if (pendingRecords == null)
            {
                pendingRecords = new List<PropertyInstance>();
            }
            return pendingRecords;
        }

        public void RefreshModel()
        {
            ProcessUpdateState(false);
        }

        private bool IsNotSuspended()
        {
            return !IsSuspended();
        }

        private bool IsSuspended()
        {
            // Suspension is inherited: a definition counts as suspended if its own depth is
            // positive or any facility up the parent chain is suspended, checked recursively.
            return suspendDepth > 0 || ParentFacility != null && ParentFacility.IsSuspended();
        }

        /// <summary>
        /// Each call must be matched by one ResumeUpdates; BeginSuspension returns a scope object
        /// for this.
        /// </summary>
        public void DeferUpdates()
        {
            suspendDepth++;
        }

        /// <summary>
        /// Calls must pair with DeferUpdates, because suspension is a depth counter: after two
        /// suspends, only the second resume can replay. A parent facility that is still suspended
        /// also blocks the replay. In that case deferredPending stays set until a later resume here
        /// finds nothing suspended.
        /// </summary>
        public void ResumeUpdates()
        {
            suspendDepth--;
            if (!IsSuspended() && deferredPending)
            {
                // isCompiled records whether any deferred request asked for a full refresh. It is
                // read and cleared before the replay, so requests made during the replay start a
                // fresh record.
                bool full = isCompiled;
                deferredPending = false;
                isCompiled = false;
                ProcessUpdateState(full);
                // Dependent models apply their own pending changes after this model has caught up.
                ForEachDependentModel(new Action<ObjectDefinition>(DelegateCache.Instance.ApplyPendingChanges));
            }
        }

        /// <summary>
        /// Returns true when the caller must stop because work is being deferred. A null or false
        /// full only marks work pending. A true full also marks that the replay must be full; one
        /// full request among several partial ones makes the replay full.
        /// </summary>
        private bool TryDefer(bool? full = null)
        {
            if (IsSuspended())
            {
                deferredPending = true;
                if (full.GetValueOrDefault())
                {
                    isCompiled = true;
                }
                return true;
            }
            return false;
        }

        public IDisposable BeginSuspension()
        {
            return new ModelUpdateScope(this);
        }

        internal void RefreshWithoutUpdate()
        {
            using (BeginSuppression())
            {
                ProcessUpdateState(false);
            }
        }

        internal void ExecuteInitialization()
        {
            using (BeginSuppression())
            {
                RunUpdate();
            }
        }

        internal void RefreshAndUpdate()
        {
            ProcessUpdateState(true);
        }

        /// <summary>
        /// compileResult acts as a reentrancy state: Up means idle, Down means a pass is running,
        /// Left means a partial pass was requested during it, and Right means a full one was. Calls
        /// made during a pass only record a request, and the running call repeats its loop to serve
        /// it.
        /// </summary>
        private void ProcessUpdateState(bool full)
        {
            if (TryDefer(full))
            {
                return;
            }
            // A refresh requested while BusyGuard is active is dropped, not deferred; nothing here
            // records it for later.
            if (BusyGuard.IsActive)
            {
                return;
            }
            bool repeat = false;
            do
            {
                switch (compileResult)
                {
                    case Direction.Up:
                        // Marking the pass as running before UpdateAll is what lets nested calls
                        // reach the Down and Left cases below instead of starting a second pass.
                        compileResult = Direction.Down;
                        // Error-list changes and resets are held for the whole walk. If
                        // Coordinator or ObjectErrors() is null, the expression yields null, and a
                        // using block on null does nothing.
                        using (Coordinator?.ObjectErrors()?.SuspendChanges())
                        using (Coordinator?.ObjectErrors()?.SuspendResets())
                        {
                            UpdateAll(DelegateCache.Instance.RefreshFully, ChangeHandlers.Leaf, full, DelegateCache.Instance.BeginCombinedTransaction, HasActiveTimer, ChangeHandlerDefaults.Initial);
                        }
                        AddAllocationChanged(new Action<ObjectInstance>(DelegateCache.Instance.UpdateNameErrorState));
                        // Example: a full pass runs, and a handler calls RefreshModel (partial),
                        // so Down becomes Left. Here Left resets state to Up and loops again with
                        // full false. Had that handler called RefreshAndUpdate instead, state
                        // would reach Right and the repeat pass would be full.
                        switch (compileResult)
                        {
                            case Direction.Down:
                                compileResult = Direction.Up;
                                repeat = false;
                                break;
                            case Direction.Left:
                                compileResult = Direction.Up;
                                full = false;
                                repeat = true;
                                break;
                            case Direction.Right:
                                compileResult = Direction.Up;
                                full = true;
                                repeat = true;
                                break;
                        }
                        break;
                    case Direction.Down:
                        // This is a nested call arriving during a pass. It only records whether a
                        // full or partial repeat is needed and returns; the outer loop does the
                        // work.
                        if (full)
                        {
                            compileResult = Direction.Right;
                        }
                        else
                        {
                            compileResult = Direction.Left;
                        }
                        break;
                    // A pending partial repeat is upgraded when a full request arrives. If the
                    // state is already Right, no case matches, because a full repeat is already
                    // due.
                    case Direction.Left:
                        if (full)
                        {
                            compileResult = Direction.Right;
                        }
                        break;
                }
            } while (repeat);
        }

        /// <summary>
        /// Runs the update, then a partial refresh, which may be deferred if suspended, then
        /// refreshes the configuration with no computation context.
        /// </summary>
        public void ResetModel()
        {
            RunUpdate();
            ProcessUpdateState(false);
            GetConfiguration().Refresh(null);
        }

        public void ApplyPropertyChange(ModelLimitMonitor.ComputationContext context)
        {
            GetConfiguration().Refresh(context);
        }

        /// <summary>
        /// Only objects whose definition name matches the old or new name, as compared by
        /// IsSameIgnoreCaseAlt, are rechecked. NotifyObjectAdded fires only when recomputing the
        /// display state flips whether a node is really displayed.
        /// </summary>
        private void UpdateTableState(IExportContext2 facilityObject, string oldName, string newName)
        {
            if (facilityObject != null)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(facilityObject.definition.Name, oldName)
                    || StringExtensions.IsSameIgnoreCaseAlt(facilityObject.definition.Name, newName))
                {
                    bool previousIsNodeReallyDisplayed = facilityObject.NodeReallyDisplayed() != null;
                    facilityObject.UpdateIsNodeReallyDisplayed();
                    bool newIsNodeReallyDisplayed = facilityObject.NodeReallyDisplayed() != null;
                    if (previousIsNodeReallyDisplayed != newIsNodeReallyDisplayed)
                    {
                        NotifyObjectAdded(facilityObject);
                    }
                }
            }
        }

        public void NotifyModelRenamed(ObjectDefinition definition, string oldName)
        {
            if (IsNotSuspended())
            {
                foreach (IExportContext2 facilityObject in ModelObjects)
                {
                    UpdateTableState(facilityObject, definition.Name, oldName);
                }
                foreach (IExportContext2 facilityObject in ModelObjects)
                {
                    UpdateTableState(facilityObject, definition.Name, oldName);
                }
            }
        }

        public void RunStartup()
        {
            GetConfiguration().ClearNotifications();
        }

        public void RunCleanup()
        {
            GetConfiguration().RequestRecalculation();
        }

        public void ClearProjectState()
        {
            GetConfiguration().Refresh(null);
        }

        public void ResetProjectState()
        {
            GetConfiguration().Refresh(null);
            // Unlike ClearProjectState, this also applies changes for every flag after the
            // configuration refresh.
            ApplyChanges(ChangeFlags.All);
        }

        public void ResetPropertyState()
        {
            GetConfiguration().Refresh(null);
        }

        public void ResetSelection()
        {
            GetConfiguration().Refresh(null);
        }

        /// <summary>
        /// A lock-free add: it combines the handler with the value last read and publishes the
        /// result only if the field still holds that value. If another thread changed the field in
        /// between, it retries with the newer list, so concurrent subscribers are never lost.
        /// </summary>
        private static void SubscribeHandler<T>(ref EventHandler<T> field, EventHandler<T> handler)
        {
            EventHandler<T> current = field;
            EventHandler<T> previous;
            do
            {
                previous = current;
                EventHandler<T> combined = (EventHandler<T>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref field, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// The lock-free removal mirrors SubscribeHandler. Delegate.Remove drops the last matching
        /// occurrence, and it leaves the list unchanged if the handler is absent.
        /// </summary>
        private static void UnsubscribeHandler<T>(ref EventHandler<T> field, EventHandler<T> handler)
        {
            EventHandler<T> current = field;
            EventHandler<T> previous;
            do
            {
                previous = current;
                EventHandler<T> remaining = (EventHandler<T>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref field, remaining, previous);
            } while (current != previous);
        }

        public event EventHandler<PayloadEventArgs> ItemAdded
        {
            add { SubscribeHandler(ref connectedHandler, value); }
            remove { UnsubscribeHandler(ref connectedHandler, value); }
        }

        private void RaiseItemAdded(PropertyInstance item)
        {
            // While suspended, the event is not raised and is not queued for later. It only marks
            // a partial refresh pending, and ResumeUpdates replays that refresh, not this event.
            // The name-change events below behave the same way.
            if (TryDefer())
            {
                return;
            }
            if (connectedHandler != null)
            {
                connectedHandler.Invoke(this, new PayloadEventArgs(item));
            }
        }

        public void OnItemAdded(PropertyInstance item)
        {
            RaiseItemAdded(item);
        }

        public event EventHandler<PayloadEventArgs> ItemRemoved
        {
            add { SubscribeHandler(ref payloadHandler, value); }
            remove { UnsubscribeHandler(ref payloadHandler, value); }
        }

        private void RaiseItemRemoved(PropertyInstance item)
        {
            if (TryDefer())
            {
                return;
            }
            if (payloadHandler != null)
            {
                payloadHandler.Invoke(this, new PayloadEventArgs(item));
            }
        }

        public void OnItemRemoved(PropertyInstance item)
        {
            RaiseItemRemoved(item);
        }

        public event EventHandler<NamedObjectEventArgs> NameChanging
        {
            add { SubscribeHandler(ref movedHandler, value); }
            remove { UnsubscribeHandler(ref movedHandler, value); }
        }

        private void RaiseNameChanging(IGridObject gridObject, string name)
        {
            if (TryDefer())
            {
                return;
            }
            if (movedHandler != null)
            {
                movedHandler.Invoke(this, new NamedObjectEventArgs(gridObject, name));
            }
        }

        public event EventHandler<NamedObjectEventArgs> ItemNameChanged
        {
            add { SubscribeHandler(ref relinkHandler, value); }
            remove { UnsubscribeHandler(ref relinkHandler, value); }
        }

        private void RaiseNameChanged(IGridObject gridObject, string name)
        {
            if (TryDefer())
            {
                return;
            }
            if (relinkHandler != null)
            {
                relinkHandler.Invoke(this, new NamedObjectEventArgs(gridObject, name));
            }
        }

        public void OnNameChanging(IGridObject gridObject, string name)
        {
            RaiseNameChanging(gridObject, name);
        }

        public void OnNameChanged(IGridObject gridObject, string name)
        {
            RaiseNameChanged(gridObject, name);
        }

        public void RefreshTable(BoundTable table)
        {
            ProcessUpdateState(false);
        }

        public event EventHandler<ResultEventArgs> ExperimentChanged
        {
            add { SubscribeHandler(ref disconnectedHandler, value); }
            remove { UnsubscribeHandler(ref disconnectedHandler, value); }
        }

        /// <summary>
        /// The experiment and run-state events are raised whether or not updates are suspended,
        /// because their raise methods do not consult TryDefer.
        /// </summary>
        private void RaiseExperimentChanged(TableRow row)
        {
            if (disconnectedHandler != null)
            {
                disconnectedHandler.Invoke(this, new ResultEventArgs(row));
            }
        }

        public void OnExperimentChanged(TableRow row)
        {
            // The search index is touched only when the coordinator treats this definition as its
            // object definition and a project is open.
            if (Coordinator != null && Coordinator.IsObjectDefinition(this) && Coordinator.Project != null)
            {
                ISearchableItem item;
                // For a row held directly by a table view model, the row itself is submitted; for
                // nested rows, their parent is submitted instead. A cast that fails leaves item
                // null, so nothing is submitted.
                if (!(row.Parent is TableViewModel))
                {
                    item = row.Parent;
                }
                else
                {
                    item = row as ISearchableItem;
                }
                // Values are read from the item when searched, so re-submitting its name entry is
                // all the index needs; a row that is not searchable itself has nothing to submit.
                if (item != null)
                {
                    Coordinator.Project.GetSearchResults().SetSearchItem(item, SearchResultSet.NameKey, Coordinator);
                }
            }
            RaiseExperimentChanged(row);
        }

        public event EventHandler<ItemEventArgs> ExperimentStarted
        {
            add { SubscribeHandler(ref deleteHandler, value); }
            remove { UnsubscribeHandler(ref deleteHandler, value); }
        }

        private void RaiseExperimentStarted(RowBindingList rows)
        {
            if (deleteHandler != null)
            {
                deleteHandler.Invoke(this, new ItemEventArgs(rows));
            }
        }

        public event EventHandler<ItemEventArgs> ExperimentStopped
        {
            add { SubscribeHandler(ref resizedHandler, value); }
            remove { UnsubscribeHandler(ref resizedHandler, value); }
        }

        private void RaiseExperimentStopped(RowBindingList rows)
        {
            if (resizedHandler != null)
            {
                resizedHandler.Invoke(this, new ItemEventArgs(rows));
            }
        }

        public void OnExperimentStarted(RowBindingList rows)
        {
            RaiseExperimentStarted(rows);
        }

        public void OnExperimentStopped(RowBindingList rows)
        {
            if (Coordinator != null && Coordinator.IsObjectDefinition(this) && Coordinator.Project != null)
            {
                ISearchableItem item = null;
                // Rows in a repeat group are indexed through the parent item of the group's parent
                // row. Rows not in a repeat group, or whose group has no parent row, submit
                // nothing but still raise the event.
                if (rows.RepeatGroup != null && rows.RepeatGroup.GetParentRow() != null)
                {
                    item = rows.RepeatGroup.GetParentRow().Parent;
                }
                if (item != null)
                {
                    foreach (TableRow row in rows)
                    {
                        Coordinator.Project.GetSearchResults().SetSearchItem(item, SearchResultSet.NameKey, Coordinator);
                    }
                }
            }
            RaiseExperimentStopped(rows);
        }

        public event EventHandler<GridObjectEventArgs> RunStateChanged
        {
            add { SubscribeHandler(ref copyHandler, value); }
            remove { UnsubscribeHandler(ref copyHandler, value); }
        }

        internal void RaiseRunStateChanged(IGridObject gridObject)
        {
            if (copyHandler != null)
            {
                copyHandler.Invoke(this, new GridObjectEventArgs(gridObject));
            }
        }

        public event EventHandler<GridObjectEventArgs> RunStateUpdated
        {
            add { SubscribeHandler(ref linkHandler, value); }
            remove { UnsubscribeHandler(ref linkHandler, value); }
        }

        internal void RaiseRunStateUpdated(IGridObject gridObject)
        {
            if (linkHandler != null)
            {
                linkHandler.Invoke(this, new GridObjectEventArgs(gridObject));
            }
        }

        /// <summary>
        /// Imports every bound table in the helper's import order. It returns Operation1 if the
        /// add-in scope is already closed or any table reports Operation1, and Operation0
        /// otherwise. A null runMode is shown as None in the status text, but it passes the enum's
        /// default value to the script runner and the mode checks.
        /// </summary>
        internal ListOperationKind ImportTables(BoundTable.FlagState mode, int replicationNumber = 1, ModelSession.RunMode? runMode = null, bool clearExisting = true, Action<BoundTable> onTableImportStarted = null, Action<BoundTable, ListOperationKind> onTableImportCompleted = null)
        {
            BoundTable[] tables = GetScheduleHelper().GetImportOrderedTables();
            string runModeName = runMode.HasValue ? runMode.GetValueOrDefault().ToString() : null;
            if (runModeName == null)
            {
                runModeName = "None";
            }
            SetStatusMessage(string.Format(ResourceStrings.OutputMessageDataImportBeginningTableDataReset(), runModeName), SortDirection.Direction0);
            using (ScriptRunnerCache scriptRunner = new ScriptRunnerCache(runMode.GetValueOrDefault(), this))
            {
                // Only for an interactive run during loading: the first import script that passes
                // IsNotDailyRunFrequency is evaluated, and the coordinator is told the run mode.
                // If no such script exists, both steps are skipped.
                if (runMode.GetValueOrDefault() == ModelSession.RunMode.InteractiveMode && IsLoading())
                {
                    ImportScript script = GetPropertyBag().FirstOrDefault<ImportScript>(DelegateCache.Instance.IsNotDailyRunFrequency);
                    if (script != null)
                    {
                        scriptRunner.GetEvaluateRunInfo(script);
                        Coordinator.NotifyRunMode(runMode.GetValueOrDefault());
                    }
                }
                ModelHelperAddInManager.TablesImportScope importScope;
                // An add-in import scope is opened only for the default flag state, and then only
                // tables passing ShouldAutoImport are offered to it. For any other mode the scope
                // stays null, and a using block on null does nothing.
                if (mode != default(BoundTable.FlagState))
                {
                    importScope = null;
                }
                else
                {
                    ModelHelperAddInManager addInManager = GetAddInManager();
                    ProjectInfo project = Coordinator?.Project;
                    ITable[] importTables = tables.Where(DelegateCache.Instance.ShouldAutoImport).ToArray();
                    importScope = addInManager.BeginTablesImport(project, this, importTables, TableImportReason.ImportAll, scriptRunner);
                }
                using (importScope)
                {
                    if (importScope?.IsClosed() == true)
                    {
                        return ListOperationKind.Operation1;
                    }
                    bool cancelled = false;
                    using (AddInDataCache dataCache = new AddInDataCache())
                    {
                        // Every table is imported even after one reports Operation1; the flag only
                        // decides the final result and status message.
                        foreach (BoundTable table in tables)
                        {
                            if (table.ImportTable(mode, dataCache, replicationNumber, runMode, clearExisting, onTableImportStarted, onTableImportCompleted, scriptRunner) == ListOperationKind.Operation1)
                            {
                                cancelled = true;
                            }
                        }
                    }
                    if (cancelled)
                    {
                        SetStatusMessage(ResourceStrings.OutputMessageDataImportTableDataResetCancelled(), SortDirection.Direction2);
                        return ListOperationKind.Operation1;
                    }
                }
                // After a successful import the status line is cleared, except in experiment mode,
                // where the last message is left in place.
                if (runMode.GetValueOrDefault() != ModelSession.RunMode.ExperimentMode)
                {
                    SetStatusMessage(string.Empty, SortDirection.Direction2);
                }
                return ListOperationKind.Operation0;
            }
        }

        [Obfuscation(Exclude = true)]
        public bool EnableAutomaticBoundTableLogExporting
        {
            get
            {
                return automaticBoundTableLogExporting;
            }
            set
            {
                // ApplyChanges runs on every set, even when the value does not change.
                automaticBoundTableLogExporting = value;
                ApplyChanges(ChangeFlags.None);
            }
        }

        internal bool ShouldExportBoundTableLog()
        {
            // Both conditions must hold. The author check is evaluated first on every call, and
            // the flag is read only if it passes.
            return ResolveDefaultAuthor().AllowsExport() && EnableAutomaticBoundTableLogExporting;
        }
    }
}
