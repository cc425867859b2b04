/*
 * Keeps a table's import and export bindings to data connectors and settings for time-indexed
 * tables. Each direction has a list of NamedDataBinding entries plus one active entry; bindings
 * are added, found, removed into snapshot records and inserted back from them, and each change in
 * list size is reported through Parent.ApplyAllocation. CheckBindingsChanged compares the active
 * import binding and connector configuration with every scenario and turns on automatic import
 * when they differ. The time-index members treat lastChangeTime == DateTime.MinValue as "same as
 * run" and turn a run time into a column index. Property-grid entries are built from these
 * members.
 */
using AddInLoading;
using App.Experiments;
using Bindings;
using Calendars;
using ComponentExtensions;
using Descriptors;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using ModelHelpers;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Resources2;
using Schedules;
using Scheduling;
using Storage;
using Xml;
using Dorvetec.Engine.Tables;
using GalteZa;
using GalteZa.Extensions;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ExecutionContext = Calendars.ExecutionContext;
using ErrorReporter = Properties.ErrorReporter;
using StepSequence = Definitions.StepSequence;
using TimeConversion = Support.TimeConversion;
using LicenseManager = Schedules.LicenseManager;

namespace Tables
{
    internal partial class BoundTable : IAutoCompleteProvider, Dorvetec.IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, IDataExportBindings, ISearchableItem, IOwnedByBag, IParentChangeListener, ITableBindingManager, ITableExporter
    {
        /// <summary>
        /// Enables automatic import when an experiment scenario refers to a binding or a configuration
        /// other than the current one.
        /// </summary>
        public void CheckBindingsChanged()
        {
            // Without a parent or coordinator there are no experiments to compare against, so
            // automatic import is left as it is.
            if (Parent == null || Parent.Coordinator == null)
            {
                return;
            }
            // Scenario binding names only matter when the table has more than one import binding
            // to choose from.
            if (importBindingList.Count > 1 && ImportBinding != null)
            {
                // Check scenario bindings
                String bindingName = ImportBinding.Name;
                // Walks every instance of every experiment. The first scenario naming a different
                // binding is enough, so the method returns there.
                foreach (ScenarioInstance scenario in Parent.Coordinator.GetExperiments().SelectMany(experiment => experiment.GetInstances()))
                {
                    string scenarioBinding = scenario.GetTableBindingValue(this);
                    // A null value means the scenario sets no binding for this table, so it does
                    // not count as a difference.
                    if (scenarioBinding != null && !StringExtensions.IsSameIgnoreCaseAlt(scenarioBinding, bindingName))
                    {
                        SetAutomaticImportEnabled(true);
                        return;
                    }
                }
            }

            // Check scenario configurations
            int configurationCount = ImportBinding?.Connector?.GetConfigurations().Count ?? 0;
            if (configurationCount > 0)
            {
                // A missing active configuration and a scenario with no value both become
                // "[Default]", so the two compare equal.
                String configurationName = ImportBinding.Connector.GetActiveConfiguration()?.GetConfigurationName() ?? "[Default]";
                // Casts the connector to GridDataImporter, which the configuration lookup needs; a
                // connector of another type would make the cast throw.
                GridDataImporter importer = (GridDataImporter)ImportBinding.Connector;
                // Here the walk uses EnumerateViews, not the GetInstances call used for binding
                // names above.
                foreach (ScenarioInstance scenario in Parent.Coordinator.GetExperiments().SelectMany(experiment => experiment.EnumerateViews()))
                {
                    if (!StringExtensions.IsSameIgnoreCaseAlt(scenario.GetAddInConfigurationValue(importer) ?? "[Default]", configurationName))
                    {
                        SetAutomaticImportEnabled(true);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// True when the mode is Automatic or when the override flag is set. For example, a Manual
        /// mode with the override true still counts as automatic.
        /// </summary>
        private static bool IsAutomaticImport(TableImportMode mode, bool overrideIfEmpty)
        {
            return ((mode == TableImportMode.Automatic) || overrideIfEmpty);
        }
        public bool GetAutoImportActive()
        {
            // The override comes from GetAutomaticImportEnabled, which CheckBindingsChanged can
            // switch on.
            return IsAutomaticImport(ImportMode, GetAutomaticImportEnabled());
        }
        public bool GetImportPending()
        {
            return importPending;
        }
        public void SetImportPending(bool value)
        {
            importPending = value;
        }
        public bool GetExportPending()
        {
            return exportPending;
        }
        public void SetExportPending(bool value)
        {
            exportPending = value;
        }
        public void SetActiveImportBinding(NamedDataBinding value)
        {
            activeImportBinding = value;
        }
        public NamedDataBinding ImportBinding
        {
            // Returns the active import binding, not the list; it can be null when no binding is
            // active.
            get { return activeImportBinding; }
        }
        public IEnumerable<NamedDataBinding> GetImportBindings()
        {
            // Returns the list itself as an IEnumerable, so callers see later additions and
            // removals.
            return importBindingList;
        }
        public NamedDataBinding AddImportBinding(GridDataImporter value)
        {
            // Connectors are compared by reference; a second binding for the same importer is
            // refused and null is returned.
            if (importBindingList.Any((bind) => (bind.Connector == value)))
            {
                return null;   // Only one source binding allowed for same object
            }
            NamedDataBinding dataBind = new NamedDataBinding(this, value);
            importBindingList.Add(dataBind);
            // A newly added binding always becomes the active one.
            SetActiveImportBinding(dataBind);
            return dataBind;
        }
        public bool GetImportSuspended()
        {
            return importSuspended;
        }
        public void SetImportSuspended(bool value)
        {
            importSuspended = value;
        }
        public bool GetExportSuspended()
        {
            return exportSuspended;
        }
        public void SetExportSuspended(bool value)
        {
            exportSuspended = value;
        }
        public bool GetIncludeInRun()
        {
            return includeInRun;
        }
        public void SetIncludeInRun(bool value)
        {
            includeInRun = value;
        }
        public bool GetIncludeInExport()
        {
            return includeInExport;
        }
        public void SetIncludeInExport(bool value)
        {
            includeInExport = value;
        }
        public bool GetRequiresRefresh()
        {
            return requiresRefresh;
        }
        public void SetRequiresRefresh(bool value)
        {
            requiresRefresh = value;
        }
        public bool GetRequiresExportRefresh()
        {
            return requiresExportRefresh;
        }
        public void SetRequiresExportRefresh(bool value)
        {
            requiresExportRefresh = value;
        }
        public void SetActiveExportBinding(NamedDataBinding value)
        {
            exportBinding = value;
        }
        public NamedDataBinding ActiveExportBinding
        {
            get { return exportBinding; }
        }
        public IEnumerable<NamedDataBinding> GetExportBindings()
        {
            return exportBindingList;
        }
        public NamedDataBinding AddBinding(ImporterItem binding)
        {
            // Sends the item to the import or export list according to its runtime type; any other
            // ImporterItem gets null.
            if (binding is GridDataImporter src)
            {
                return AddImportBinding(src);
            }
            else if (binding is GridDataExporter exp)
            {
                return AddExportBinding(exp);
            }
            return null;
        }
        public NamedDataBinding AddExportBinding(GridDataExporter value)
        {
            // Works like AddImportBinding: duplicates are refused by connector reference and the
            // new binding becomes active.
            if (exportBindingList.Any((bind) => (bind.Connector == value)))
            {
                return null;   // Only one export binding allowed for same object
            }
            NamedDataBinding dataBind = new NamedDataBinding(this, value);
            exportBindingList.Add(dataBind);
            SetActiveExportBinding(dataBind);
            return dataBind;
        }
        public NamedDataBinding GetBindingInfoFor(ImporterItem value)
        {
            // Finds the binding by connector reference in the list that matches the item's type;
            // null when it is not bound.
            if (value is GridDataImporter src)
            {
                return FindImportBinding(src);
            }
            else if (value is GridDataExporter exp)
            {
                return FindExportBinding(exp);
            }
            return null;
        }
        public NamedDataBinding GetBindingByName(string name)
        {
            // The import list is searched first, so when both lists hold the same name the import
            // binding wins. Null means neither list matches.
            foreach (NamedDataBinding info in importBindingList)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(info.Name, name))
                {
                    return info;
                }
            }
            foreach (NamedDataBinding info in exportBindingList)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(info.Name, name))
                {
                    return info;
                }
            }
            return null;
        }
        public NamedDataBinding FindImportBinding(GridDataImporter value)
        {
            // Returns the first binding whose connector is this exact importer, or null.
            return importBindingList.FirstOrDefault((bind) => (bind.Connector == value));
        }
        public NamedDataBinding FindExportBinding(GridDataExporter value)
        {
            return exportBindingList.FirstOrDefault((bind) => (bind.Connector == value));
        }
        public object SaveDataBindingsFor(ImporterItem value)
        {
            // Returns an opaque object for RestoreImportDataBindings or RestoreExportDataBindings.
            // Any item that is neither importer nor exporter throws ApplicationException.
            if (value is GridDataImporter)
            {
                return BuildBindingSnapshot(importBindingList, activeImportBinding, value);
            }
            else if (value is GridDataExporter)
            {
                return BuildBindingSnapshot(exportBindingList, exportBinding, value);
            }
            throw new ApplicationException();
        }
        /// <summary>
        /// Records the current active binding and every position held by bindings of the given
        /// connector. The list itself is not changed here.
        /// </summary>
        private static object BuildBindingSnapshot(List<NamedDataBinding> map, NamedDataBinding bind, ImporterItem value)
        {
            List<BindingIndexEntry> toRemove = new List<BindingIndexEntry>();
            // The walk goes from the end, so entries are stored in descending index order.
            // RestoreBindingList replays them in reverse, lowest index first. Example: bindings at
            // 1 and 3 are stored as [3, 1]. Once both are removed, the entry at 1 must go in first
            // so that index 3 exists again for the other.
            for (int i = map.Count - 1; i >= 0; i--)
            {
                NamedDataBinding binding = map[i];
                if (binding.Connector == value)
                {
                    BindingIndexEntry newEntry = new BindingIndexEntry();
                    newEntry.SetBinding(binding);
                    newEntry.SetIndex(i);
                    BindingIndexEntry entry = newEntry;
                    toRemove.Add(entry);
                }
            }
            // The tuple type built here must match exactly what RestoreBindingList tests for, or
            // the restore silently does nothing.
            return Tuple.Create(bind, toRemove);
        }
        public void RestoreImportDataBindings(object data)
        {
            RestoreBindingList(data, importBindingList, SetActiveImportBinding);
        }
        public void RestoreExportDataBindings(object data)
        {
            RestoreBindingList(data, exportBindingList, SetActiveExportBinding);
        }
        private static void RestoreBindingList(object data, List<NamedDataBinding> map, Action<NamedDataBinding> setActive)
        {
            // Data of any other shape is ignored without error.
            if (data is Tuple<NamedDataBinding, List<BindingIndexEntry>> tuple)
            {
                NamedDataBinding active = tuple.Item1;
                foreach (BindingIndexEntry entry in Enumerable.Reverse(tuple.Item2))
                {
                    // Inserts at the saved index, so the entries must no longer be in the list by
                    // this time, or the positions would be shifted.
                    map.Insert(entry.GetIndex(), entry.GetBinding());
                }
                // The saved active binding is put back even if it was null when the snapshot was
                // taken.
                setActive?.Invoke(active);
            }
        }
        internal void RemoveImportBinding(GridDataImporter importer)
        {
            // The position is read before removal, because RemoveAll shifts the later entries.
            int index = importBindingList.FindIndex((bind) => (importer == bind.Connector));
            importBindingList.RemoveAll((bind) => (bind.Connector == importer));
            // A new active binding is picked only if the active one was removed.
            if (activeImportBinding != null && !importBindingList.Contains(activeImportBinding))
            {
                if (importBindingList.Count > 0)
                {
                    // Keeps the same position where possible. Example: removing C from [A, B, C]
                    // leaves index 2 equal to the new count 2, so B at index 1 becomes active;
                    // removing A gives index 0, so B is chosen.
                    SetActiveImportBinding(importBindingList[(index == importBindingList.Count() ? index - 1 : index)]);
                }
                else
                {
                    SetActiveImportBinding(null);
                }
            }
        }
        public void NotifyGridDataExporterRemoved(GridDataExporter value)
        {
            // Same steps as RemoveImportBinding, applied to the export list and export binding.
            int index = exportBindingList.FindIndex((bind) => (value == bind.Connector));
            exportBindingList.RemoveAll((bind) => (bind.Connector == value));
            if (exportBinding != null && !exportBindingList.Contains(exportBinding))
            {
                if (exportBindingList.Count > 0)
                {
                    SetActiveExportBinding(exportBindingList[(index == exportBindingList.Count() ? index - 1 : index)]);
                }
                else
                {
                    SetActiveExportBinding(null);
                }
            }
        }
        public object CaptureImportState()
        {
            // Stores the active binding's provider settings and id before it is removed.
            // ImportFromDataProvider later reuses them when the same provider is bound again.
            iconBytes = activeImportBinding?.ProviderConfig();
            dataProviderId = activeImportBinding?.ProviderId() ?? Guid.Empty;
            // Takes the active import binding out of the list and returns the record that
            // RestoreImportBinding needs.
            return SnapshotImportBinding(activeImportBinding);
        }
        public object CaptureExportState()
        {
            return SnapshotExportBinding(exportBinding);
        }
        private static object RemoveBindingFromList(BoundTable table, NamedDataBinding bindingInfo, NamedDataBinding activeBinding, List<NamedDataBinding> bindingCollection, Action<NamedDataBinding> notifyEditor)
        {
            BindingRemovalRecord restoreToEntry = null;
            // True when the binding being removed is the active one; also true when both are null.
            bool remove = ReferenceEquals(activeBinding, bindingInfo);
            NamedDataBinding inEditor = null;
            if (bindingInfo != null)
            {
                // The count before removal is passed to ApplyAllocation so the editor can compare
                // row counts.
                int originalCount = bindingCollection.Count();
                int index = bindingCollection.IndexOf(bindingInfo);
                if (index >= 0)
                {
                    restoreToEntry = new BindingRemovalRecord();
                    restoreToEntry.SetIndex(index);
                    restoreToEntry.SetBinding(bindingInfo);
                    bindingCollection.RemoveAt(index);
                    if (bindingCollection.Count > 0)
                    {
                        // The neighbour chosen is the entry that slid into the removed slot, or
                        // the new last entry when the removed one was last. With an empty list it
                        // stays null.
                        inEditor = bindingCollection[Math.Min(index, bindingCollection.Count - 1)];
                    }
                    // Unregisters the binding from its connector; RestoreBindingFromSnapshot
                    // registers it again.
                    bindingInfo.Connector?.RemoveTableBinding(bindingInfo);
                }

                // Notify editor that rows were removed
                table.Parent.ApplyAllocation(table, originalCount, bindingCollection.Count());
            }
            if (remove)
            {
                if (restoreToEntry != null)
                {
                    // The flag marks the record so a restore makes this binding active again.
                    restoreToEntry.SetEnabled(remove);
                }
                // Passes the replacement binding, possibly null, to the callback only when the
                // active binding was the one removed.
                notifyEditor?.Invoke(inEditor);
            }
            // Null when no binding was given or it was not in the list; a restore then does
            // nothing.
            return restoreToEntry;
        }
        public object SnapshotImportBinding(NamedDataBinding value)
        {
            // SetTableBinding receives the binding that takes over as the active one in the
            // editor.
            return RemoveBindingFromList(this, value, activeImportBinding, importBindingList, SetTableBinding);
        }
        public object SnapshotExportBinding(NamedDataBinding value)
        {
            // Export removal reports the replacement through SetPendingBinding instead.
            return RemoveBindingFromList(this, value, exportBinding, exportBindingList, SetPendingBinding);
        }
        /// <summary>
        /// Puts the binding back at its saved index, which assumes the list is laid out as it was
        /// when the snapshot was taken. The active binding changes only when the removed one was
        /// active; either way the restored binding is then registered again with its connector.
        /// </summary>
        private static void RestoreBindingFromSnapshot(object data, BoundTable table, ref NamedDataBinding activeBinding, List<NamedDataBinding> bindingCollection)
        {
            // Any object other than a BindingRemovalRecord, null included, makes this a no-op.
            if (data is BindingRemovalRecord restoreEntry)
            {
                int originalCount = bindingCollection.Count();
                bindingCollection.Insert(restoreEntry.GetIndex(), restoreEntry.GetBinding());
                if (restoreEntry.GetEnabled())
                {
                    // Written through the ref parameter, so the field changes directly without
                    // going through the SetActive methods.
                    activeBinding = restoreEntry.GetBinding();
                }
                restoreEntry.GetBinding().Connector?.AddTableBinding(restoreEntry.GetBinding());

                // Notify editor that rows were restored.
                table.Parent.ApplyAllocation(table, originalCount, bindingCollection.Count());
            }
        }
        public void RestoreImportBinding(object data)
        {
            // Passes the field by reference so the helper can reset the active import binding.
            RestoreBindingFromSnapshot(data, this, ref activeImportBinding, importBindingList);
        }
        public void RestoreExportBinding(object data)
        {
            RestoreBindingFromSnapshot(data, this, ref exportBinding, exportBindingList);
        }
        public string GenerateUniqueName(string value)
        {
            // Appends 2, 3, … to the original text until no import binding name matches. Example:
            // with "Binding" and "Binding2" taken, the result is "Binding3". Export bindings are
            // not checked.
            int suffix = 2;
            string baseName = value;
            while (importBindingList.Any((bind) => StringExtensions.IsSameIgnoreCaseAlt(bind.Name, value)))
            {
                value = baseName + suffix;
                suffix++;
            }
            return value;
        }
        public ImportResult ImportFromDataProvider(IGridDataProvider pp, string value = null, byte[] settings = null, Func<IDisposable> importingWrapperFunc = null)
        {
            // Blank or whitespace names fall back to "Binding" before being made unique.
            if (string.IsNullOrWhiteSpace(value))
            {
                value = "Binding";
            }
            value = GenerateUniqueName(value);

            byte[] existingSettings = null;

            // Cached settings are reused only when they belong to this same provider id.
            if (iconBytes != null && dataProviderId == pp.UniqueID)
            {
                existingSettings = iconBytes;
            }
            // GetDataSettings gets the previous settings, or null, as its starting point.
            byte[] newSettings    // Use original settings, if any, unless settings specified
                = settings ?? pp.GetDataSettings(existingSettings);
            // This is a reference comparison: the provider returning the very array it was given,
            // or null when there was nothing cached, counts as no change, and the method returns
            // without adding a binding.
            if (newSettings == existingSettings)
            {
                // User did not change the existing settings
                return new ImportResult(true, true, null, null, false);
            }

            // The new binding is made active and added at the end; its old count is kept for
            // ApplyAllocation.
            activeImportBinding = new NamedDataBinding(value, this, pp, newSettings);

            int index = importBindingList.Count();
            importBindingList.Add(activeImportBinding);
            // Updates the cache so that a later call for the same provider starts from these
            // settings.
            dataProviderId = activeImportBinding.ProviderId();
            iconBytes = activeImportBinding.ProviderConfig();
            string message = null;
            // The import runs inside an add-in import scope for this one table; a scope that is
            // already closed ends the import as canceled.
            using (ModelHelperAddInManager.TablesImportScope scope = Parent.GetAddInManager().BeginTablesImport(Parent.Coordinator?.Project, Parent, new ITable[] { this }, TableImportReason.BindingAdded, null))
            {
                if (scope.IsClosed())
                {
                    return ImportResult.Canceled;
                }
                GridDataSource source = new GridDataSource();
                source.SetProvider(pp);
                source.SetSettings(activeImportBinding.ProviderConfig());

                ColumnKey result;
                // A null wrapper is allowed: a using block with a null resource simply disposes
                // nothing.
                using (importingWrapperFunc?.Invoke())
                {
                    result = ImportFromSource(source, ImportPhase.Second, TableImportReason.BindingAdded, ValueSource.Source0, null, null);
                }

                if (result.IsCanceled())
                {
                    return ImportResult.Canceled;
                }
                // A null failure message means success; it sets the first flag of the result.
                message = result.GetFailureMessage();
            }
            // Reports growth from the old count to the new one after the scope has been disposed.
            Parent.ApplyAllocation(this, index, importBindingList.Count());
            return new ImportResult(message == null, false, message, activeImportBinding, false);
        }
        private ListOperationKind ImportBoundData(IAddInDataCache cache, ModelSession.RunMode? runMode, ScriptRunnerCache pyRunSpace = null)
        {
            bool hasError = false;
            string _gridDataProviderConnectMsg = null;
            // Imports only when the active binding's status is Scope0; with no active binding the
            // comparison is false.
            if (activeImportBinding?.GetBindingStatus(GetModelInfo()) == StatisticsScope.Scope0)
            {
                GridDataSource gridDataProvider = activeImportBinding.BuildSettings(GetModelInfo());

                ColumnKey result;

                // Both operational-planning run modes read values through Source2, every other
                // mode, null included, uses Source0.
                result
                    = ImportFromSource(gridDataProvider, ImportPhase.First, TableImportReason.SimulationBeginning,
                        (runMode == ModelSession.RunMode.OperationalPlanningMode ||
                        runMode == ModelSession.RunMode.OperationalPlanningModeWithAnimation ?
                        ValueSource.Source2 : ValueSource.Source0),
                        cache, pyRunSpace);

                if (result.IsCanceled())
                {
                        // A canceled import ends the step with Operation1 instead of throwing.
                        return ListOperationKind.Operation1;
                }
                _gridDataProviderConnectMsg = result.GetFailureMessage();
                if (_gridDataProviderConnectMsg != null)
                {
                    hasError = true;
                }
            }
            else if ((activeImportBinding?.ProviderId() ?? Guid.Empty) != Guid.Empty)
            {
                hasError = true;
                _gridDataProviderConnectMsg = "_gridDataProviderID is null";
            }

            if (hasError)
            {
                // The message is set on every path that gets here, so the second throw is only
                // reached if the failure message is an empty string.
                if (!string.IsNullOrEmpty(_gridDataProviderConnectMsg))
                {
                    throw new DorvetecRuntimeException($"Error importing from bound data for table '{Name}'\nMessage: {_gridDataProviderConnectMsg}");
                }
                throw new DorvetecRuntimeException($"Error importing from bound data for table '{Name}'");
            }

            return ListOperationKind.Operation0;
        }
        public bool HasImportData()
        {
            // True only when an active binding exists and reports itself bound.
            return (activeImportBinding != null) && activeImportBinding.IsBound();
        }
        public bool HasExportData()
        {
            return (exportBinding != null) && exportBinding.IsBound();
        }
        /// <summary>
        /// Returns true if the provider exists already in this table, false otherwise
        /// </summary>
        /// <param name="pp">The provider to check</param>
        /// <returns>True if provider already exists on this table, false otherwise</returns>
        public bool ContainsDataProvider(IGridDataProvider pp)
        {
            foreach (NamedDataBinding binding in importBindingList)
            {
                // Matches provider ids against import bindings only.
                if (binding.ProviderId() == pp.UniqueID)
                {
                    return true;
                }
            }
            return false;
        }
        public bool HasValidIndexPosition()
        {
            // Returns false when the model's index position is -1.
            return GetModel().GetIndexPosition() != -1;
        }

        /// <summary>
        /// Should this table be TimeIndexed?
        /// </summary>
        [Obfuscation(Exclude = true)]
        public bool TimeIndexed
        {
            get
            {
                return timeIndexed;
            }
            set
            {
                // PropertyChanged fires only on a real change.
                if (timeIndexed != value)
                {
                    timeIndexed = value;
                    OnPropertyChanged(PropertyNames<BoundTable>.GetPropertyName<bool>(table => table.TimeIndexed));
                }
            }
        }

        /// <summary>
        /// For time indexed tables, if this property is Specific then use the TimeIndexedStartTimeProperty for
        /// the table start time. Otherwise, if this property is SameAsRun, then match the 
        /// simulation start time, and for RunResetIntervals this is the start of the this particular reset interval.
        /// </summary>
        public TableStartTimeType GetStartTimeType()
        {
            // DateTime.MinValue in lastChangeTime is the marker for SameAsRun; any other value is
            // a specific start time.
            if (lastChangeTime == System.DateTime.MinValue)
            {
                return TableStartTimeType.SameAsRun; 
            }
            else
            {
                return TableStartTimeType.Specific; 
            }
        }
        public void SetStartTimeType(TableStartTimeType value)
        {
            // Setting the current type again does nothing, so an existing specific time is not
            // overwritten.
            if (GetStartTimeType() == value)
            {
                return;
            }
            System.DateTime startTime;
            if (value == TableStartTimeType.SameAsRun)
            {
                startTime = System.DateTime.MinValue;
            }
            else
            {
                // Switching to Specific starts from the run's start time, or from
                // RunSetup3.GetCurrentWeekStart() when there is no coordinator. No PropertyChanged
                // event is raised here.
                startTime
                    = Parent?.Coordinator?.GetRunSettings().StartTime ?? RunSetup3.GetCurrentWeekStart();
            }
            lastChangeTime = startTime;
        }

        /// <summary>
        /// For time indexed tables, defines the table start time.
        /// Only applied when TimeIndexedStartTimeType is Specific
        /// </summary>
        [Obfuscation(Exclude = true)]
        public System.DateTime TimeIndexedStartTime
        {
            get
            {
                // In SameAsRun mode the value follows the run settings, and falls back to the
                // current clock time when no coordinator is reachable.
                if (lastChangeTime == System.DateTime.MinValue)
                {
                    if (Parent != null && Parent.Coordinator != null)
                    {
                        return Parent.Coordinator.GetRunSettings().StartTime;
                    }
                    else
                    {
                        return System.DateTime.Now;
                    }
                }
                return lastChangeTime;
            }
            set
            {
                System.DateTime startTime = value;
                // If value is same as model run's start time, set to MinValue
                if (Parent != null && Parent.Coordinator != null && Parent.Coordinator.GetRunSettings().StartTime == value)
                {
                    startTime = System.DateTime.MinValue;   // SameAsRun mode
                }
                // PropertyChanged is raised only when the stored value, marker included, actually
                // changes.
                if (lastChangeTime != startTime)
                {
                    lastChangeTime
                        = startTime;
                    OnPropertyChanged(PropertyNames<BoundTable>.GetPropertyName<DateTime>(table => table.TimeIndexedStartTime));
                }
            }
        }

        /// <summary>
        /// For time indexed tables, defines the time interval size which is applied alongside
        /// the TimeIndexedIntervalUnitSubType to define the time indexed columns.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public int TimeIndexedIntervalSize
        {
            get
            {
                return intervalSize;
            }
            set
            {
                if (intervalSize != value)
                {
                    intervalSize = value;
                    OnPropertyChanged(PropertyNames<BoundTable>.GetPropertyName<int>(table => table.TimeIndexedIntervalSize));
                }
            }
        }

        /// <summary>
        /// For time indexed tables, this is the unit sub type of the interval size property: TimeIndexedIntervalSize
        /// </summary>
        [Obfuscation(Exclude = true)]
        public int TimeIndexedIntervalUnitSubType
        {
            get
            {
                return intervalUnitSubType;
            }
            set
            {
                if (intervalUnitSubType != value)
                {
                    intervalUnitSubType = value;
                    OnPropertyChanged(PropertyNames<BoundTable>.GetPropertyName<int>(table => table.TimeIndexedIntervalUnitSubType));
                }
            }
        }
        /// <summary>
        /// Returns the start time (in DateTime) of the interval at index timeIndex.
        /// </summary>
        /// <param name="timeIndex">The index in question.</param>
        /// <returns>The DateTime that index represents.</returns>
        public DateTime GetIntervalStart(int timeIndex)
        {
            // A table that is not time-indexed reports MinValue here and MaxValue as its end, so
            // its one interval covers all time.
            if (!TimeIndexed)
            {
                return System.DateTime.MinValue;
            }
            // The following reference should always hold, since table is a grid object.
            Calendars.UnitConversions unitConversions = null;
            // Without a coordinator, null conversions are passed on to ToBaseUnits.
            if (Parent != null && Parent.Coordinator != null)
            {
                unitConversions = Parent.Coordinator.UnitConversions;
            }
            double intervalHours = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, TimeIndexedIntervalUnitSubType, unitConversions, TimeIndexedIntervalSize);
            // Converts the size to hours and multiplies by the index. Example: a size of 2 in
            // hours and index 3 start at TimeIndexedStartTime plus 6 hours.
            return TimeIndexedStartTime + TimeConversion.HoursToTimeSpan((intervalHours * timeIndex));
        }

        /// <summary>
        /// Returns the end time of a given time index.
        /// </summary>
        /// <param name="timeIndex">Time index</param>
        /// <returns>DateTime instance representing the time indexed by timeIndex.</returns>
        public DateTime GetIntervalEnd(int timeIndex)
        {
            if (!TimeIndexed)
            {
                return System.DateTime.MaxValue;
            }
            // The following reference should always hold, since table is a grid object.
            Calendars.UnitConversions unitConversions = null;
            if (Parent != null && Parent.Coordinator != null)
            {
                unitConversions = Parent.Coordinator.UnitConversions;
            }
            double intervalHours = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, TimeIndexedIntervalUnitSubType, unitConversions, TimeIndexedIntervalSize);
            // The end is the next interval's start. With the same example, index 3 ends at the
            // start plus 8 hours.
            return TimeIndexedStartTime + TimeConversion.HoursToTimeSpan((intervalHours * (timeIndex + 1)));
        }

        /// <summary>
        /// When a table is periodic time indexed, add the indexes to this process by adding intervals to this table.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public string TimeIndexedIntervalProcessName
        {
            get
            {
                // The process name is not stored as a string; it is rebuilt each time from the
                // path in fieldSet.
                return fieldSet.BuildPath();
            }
            set
            {
                // Compares the stored path with the new value before overwriting it, so the change
                // check sees the old path.
                bool changed = !StringExtensions.IsSameIgnoreCaseAlt(fieldSet.BuildPath(), value);   // returns true if the strings are not equal
                fieldSet.SetPath(value);
                // The property error is set or cleared on every assignment, even when the path has
                // not changed.
                if (!string.IsNullOrWhiteSpace(fieldSet.ErrorMessage()))
                {
                    ownerDefinition.SetPropertyError(this, ResourceStrings.TableTimeIndexedIntervalProcessName());
                }
                else
                {
                    ownerDefinition.ClearPropertyError(this, ResourceStrings.TableTimeIndexedIntervalProcessName());
                }
                if (changed)
                {
                    OnPropertyChanged(PropertyNames<BoundTable>.GetPropertyName<string>(table => table.TimeIndexedIntervalProcessName));
                }
            }
        }

        internal Definitions.StepSequence GetProcessEntry(ObjectRunSpace runSpace)
        {
            try
            {
                // Returns null when the evaluated value is not a StepSequence.
                return fieldSet.Evaluate(runSpace) as StepSequence;
            }
            catch (ReportFailedException ex)
            {
                // A failed evaluation is reported and the method returns null instead of throwing.
                ErrorReporter.ReportError(ex.Message);
            }
            return null;
        }

        internal int GetIntervalIndex(ObjectRunSpace gridObject, ExecutionContext referenceProperty, ElementRunSpace _currentActivationRecord, Calendars.UnitConversions unitConversions)
        {
            if (!TimeIndexed)
            {
                return -1;
            }
            // LocateRow gives the number of interval columns available; zero means there is
            // nothing to index.
            int colCount = LocateRow(referenceProperty, _currentActivationRecord, gridObject);
            if (colCount == 0)
            {
                return -1;
            }
            if (gridObject == null)
            {
                return -1;
            }
            // Measures the table's start from the model start, then subtracts that from the
            // current model time in hours.
            double startOffsetHours = (this.TimeIndexedStartTime - gridObject.GetModelContext().StartTime()).TotalHours;
            double elapsedHours = gridObject.GetModelContext().CurrentHours() - startOffsetHours;
            double intervalHours = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, TimeIndexedIntervalUnitSubType, unitConversions, TimeIndexedIntervalSize);
            // The cast truncates toward zero and the result is clamped to the columns. Example:
            // table start 4 hours after model start, 2-hour intervals, current time 11 hours:
            // elapsed 7, index 3; with 3 columns it becomes 2. Times before the table start give
            // index 0.
            int intervalIndex = (int)(elapsedHours / intervalHours);
            int lastIndex = colCount - 1;
            if (intervalIndex > lastIndex)
            {
                intervalIndex = lastIndex;
                
            }
            else if (intervalIndex < 0)
            {
                intervalIndex = 0;
            }
            return intervalIndex;
        }

        internal int GetProcessIndex(PropertyDefinition _dataSource, ExpressionValue DataSourceBindingEnum)
        {
            // The expression value's text is used as the row key; -1 means no row has that key.
            var key = DataSourceBindingEnum.ToString();
            TableRow row = GetRowByKey(_dataSource, key);
            if (row == null)
            {
                return -1;
            }
            return row.RowIndex;
        }
        internal int GetIntervalIndexFor(ObjectRunSpace gridObject, StateVariableDefinition referenceProperty, ExpressionValue DataSourceBindingEnum)
        {
            // Passes straight to ResolveValue with the same arguments.
            return ResolveValue(gridObject, referenceProperty, DataSourceBindingEnum);
        }
        public string GetGridObjectClassName()
        {
            // Tables whose model is not an input table show the output class name.
            if (!GetModel().IsInputTable())
            {
                return ResourceStrings.TableClassNameOutput();
            }
            return ResourceStrings.TableClassName();
        }
        public string GetGridObjectDescription()
        {
            return ResourceStrings.TableClassDescription();
        }
        public string GetGridObjectInstanceName()
        {
            return Name;
        }
        public TreeItemList GetGridPropertyItemList(TreeItemList pg, Bindings.ObjectDefinition ri)
        {
            // The General category holds name, description and category, each read and written
            // through the Get/Set helpers.
            TreeItem general = pg.FindOrAdd(ResourceStrings.CategoryName_General);

            pg.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), general, Name, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription()
                , new DelegatedProperty<string>(() => GetNameValue(), (value) => SetNameValue(value), CanRenameTo)));
            pg.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), general, Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.InstanceDescriptionPropertyDescription()
                , new DelegatedProperty<string>(() => GetDescriptionValue(), (value) => SetDescriptionValue(value))));
            pg.Add(new TreeItem(ResourceStrings.InstanceCategoryPropertyName(), general, Category, string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.InstanceCategoryPropertyDescription()
                , new DelegatedProperty<string>(() => GetCategoryValue(), (value) => SetCategoryValue(value), GetCategoryChoices)));

            // The advanced category is created hidden.
            TreeItem advanced = pg.FindOrAdd(ResourceStrings.CategoryName_AdvancedOptions);
            advanced.SetVisible(false);

            // The time-index entries are added only when IsModelEditable returns false. The
            // start-time, interval and process items are children of the TimeIndexed item.
            if (!IsModelEditable())
            {
                TreeItem timeIndexedItem = new TreeItem(ResourceStrings.TableTimeIndexedName(), advanced, TimeIndexed, false, Dorvetec.PropertyGridFeel.list, ResourceStrings.TableTimeIndexedDescription(), new DelegatedProperty<bool>(() => GetTimeIndexedValue(), (value) => SetTimeIndexedValue(value)));
                pg.Add(timeIndexedItem);
                pg.Add(new TreeItem(ResourceStrings.TableTimeIndexedStartingTimeTypeName(), timeIndexedItem, GetStartTimeType(), TableStartTimeType.SameAsRun, Dorvetec.PropertyGridFeel.list, ResourceStrings.TableTimeIndexedStartingTimeTypeDescription(), new DelegatedProperty<TableStartTimeType>(() => GetStartTimeType(), (value) => SetStartTimeType(value), null, null, null, () => IsStartTimeTypeVisible(), () => IsStartTimeTypeEditable())));
                // The run start time is the default value shown for the start time, MinValue when
                // there is no coordinator.
                System.DateTime runStartTime = System.DateTime.MinValue;
                if (Parent != null && Parent.Coordinator != null)
                {
                    runStartTime = Parent.Coordinator.GetRunSettings().StartTime;
                }
                pg.Add(new TreeItem(ResourceStrings.TableTimeIndexedStartingTimeName(),
                    timeIndexedItem,
                    TimeIndexedStartTime,
                    runStartTime,
                    Dorvetec.PropertyGridFeel.dateTime,
                    ResourceStrings.TableTimeIndexedStartingTimeDescription(),
                    new DelegatedProperty<System.DateTime>(() => GetTimeIndexedStartTime(), (value) => SetTimeIndexedStartTime(value), null, null, null, () => IsStartTimeVisible(), () => IsStartTimeEditable())));
                // The interval size is added on its own so the units entry can hang beneath it; 1
                // is its default.
                TreeItem intervalSizeItem = new TreeItem(ResourceStrings.TableTimeIndexedIntervalSizeName(),
                    timeIndexedItem,
                    TimeIndexedIntervalSize,
                    1,
                    Dorvetec.PropertyGridFeel.edit,
                    ResourceStrings.TableTimeIndexedIntervalSizeDescription(),
                    new DelegatedProperty<int>(() => GetIntervalSize(), (value) => SetIntervalSize(value), null, null, null, () => IsIntervalSizeVisible(), () => IsIntervalSizeEditable()));
                pg.Add(intervalSizeItem);
                // The default unit is the time unit with sub type 0.
                pg.Add(new TreeItem(ResourceStrings.Units(),
                    intervalSizeItem,
                    ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Time, TimeIndexedIntervalUnitSubType),
                    ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Time, 0),
                    Dorvetec.PropertyGridFeel.list,
                    ResourceStrings.UnitsDescription(),
                    new DelegatedProperty<string>(() => GetIntervalUnitName(), (value) => SetIntervalUnitName(value), () => GetIntervalUnitChoices())));

                pg.Add(new TreeItem(ResourceStrings.TableTimeIndexedIntervalProcessName(), timeIndexedItem, TimeIndexedIntervalProcessName, string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.TableTimeIndexedIntervalProcessDescription()
                    , new DelegatedProperty<string>(() => GetIntervalProcessName(), (value) => SetIntervalProcessName(value), null, () => GetKeyColumnNames(), () => GetKeyColumnLabel(), () => IsProcessNameVisible(), () => IsProcessNameEditable())));

            }

            // Keep-values-between-runs appears only for editable models and when the license
            // allows it.
            if (IsModelEditable() && LicenseManager.Create(GetModelInfo()).IsKeepValuesAllowed())
            {
                pg.Add(new TreeItem(ResourceStrings.TableKeepValuesBetweenRunsName(), advanced, GetKeepValuesOption(), KeepValuesBetweenRunsOption.Never, Dorvetec.PropertyGridFeel.none, ResourceStrings.TableKeepValuesBetweenRunsDescription()
                    , new DelegatedProperty<KeepValuesBetweenRunsOption>(() => GetKeepValuesOption(), (value) => SetKeepValuesOption(value))));
            }
            // Import and export connectors each add their own per-table settings section; missing
            // bindings add nothing.
            AddBindingProperties(activeImportBinding, pg, Parent);
            AddBindingProperties(exportBinding, pg, Parent);

            return pg;
        }
        private static void AddBindingProperties(NamedDataBinding binding, TreeItemList pg, Storage.ObjectDefinition plugin)
        {
            // Without a binding or connector nothing is added.
            ImporterItem connector = binding?.Connector;
            if (connector != null)
            {
                TreeItem bindingItem = TreeItem.Create(connector.Name, connector.Name, null, null, true);
                pg.Add(bindingItem);
                // The plugin's root instance is the context used to resolve scenario-specific
                // values; it is null without a plugin.
                IExportContext2 context = plugin != null ? plugin.RootInstance : null;
                // With an active configuration, that configuration's values are combined with the
                // table values, and its connector configuration values with user values. If the
                // binding has no settings for that configuration, no items are added.
                if (connector.GetActiveConfiguration() != null)
                {
                    PropertyValueStore tableValues = binding.GetTableSettings().TableSettings;
                    PropertyValueStore configurationValues = binding.GetTableSettings().GetSettings(connector.GetActiveConfiguration());
                    if (configurationValues != null)
                    {
                        configurationValues.AddGridItems(connector.Schema.GetPerTableProperties(), bindingItem, pg
                            , new MergedPropertyValues(configurationValues, tableValues, context), new INamedDorvetecCollection<IAddInPropertyValue>[] {
                                new MergedPropertyValues(connector.GetConfigurationPropertyValues(connector.GetActiveConfiguration()), connector.GetUserPropertyValues(), context)
                            }, tableValues, binding?.Table()?.GetSettingsFactory());
                    }
                }
                else
                {
                    // Without a configuration, the table settings and connector user values are
                    // read as their scenario values for the context instance.
                    binding.GetTableSettings().TableSettings?.AddGridItems(connector.Schema.GetPerTableProperties(), bindingItem, pg, binding.GetTableSettings().TableSettings.GetScenarioValues((ObjectInstance)context)
                        , new INamedDorvetecCollection<IAddInPropertyValue>[] { connector.GetUserPropertyValues().GetScenarioValues((ObjectInstance)context) }, null, binding?.Table()?.GetSettingsFactory());
                }
            }
        }
        public void NotifyAddInTablePropertyChanged(ImporterItem item, string propName)
        {
            // Forwards the change only when the item is, by reference, the connector of the active
            // import or export binding.
            if (ReferenceEquals(activeImportBinding?.Connector, item) || ReferenceEquals(exportBinding?.Connector, item))
            {
                OnPropertyChanged(propName);
            }
        }
    }
}
