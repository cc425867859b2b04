/*
 * Acts as the bindable list of scenario rows for an experiment grid and keeps its columns in step
 * with the model. Model properties, multi-level input tables, importers with configurations,
 * responses and constraints each appear as property-descriptor columns. The constructor copies the
 * session's root properties and subscribes to model events. Those handlers turn table, importer
 * and property changes into PropertyDescriptorAdded or PropertyDescriptorDeleted events, and pass
 * renames down to each ScenarioInstance. Responses and constraints live in BindingLists whose own
 * handlers validate new items, clear errors of removed ones and forward edits as
 * PropertyDescriptorChanged. Statistics are built lazily through a summarizer, a binding provider
 * over it and a detail list guarded by statisticsLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using GalteZa;
using App.Collections;
using App.Experiments;
using Bindings;
using ComponentExtensions;
using Descriptors;
using Localization;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using ReplicationRunner;
using Scheduling;
using Support;
using Tables;
using Visuals;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Experimentation
{
    internal sealed partial class Experiment2 : Bindings.ObjectDefinition, System.ComponentModel.IBindingList, System.Collections.ICollection, System.Collections.IEnumerable, System.Collections.IList, System.ComponentModel.ITypedList, System.ComponentModel.ICancelAddNew, Dorvetec.IItemDescriptor, System.ComponentModel.INotifyPropertyChanged, Buffers.IBindingSource, GalteZa.IExperiment, GalteZa.IRunSetup, GalteZa.IExperimentControls, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentControl>, GalteZa.IDorvetecCollection<GalteZa.IExperimentControl>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentControl>, GalteZa.IExperimentResponses, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IDorvetecCollection<GalteZa.IExperimentResponse>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentResponse>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IExperimentConstraints, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentConstraint>, GalteZa.IDorvetecCollection<GalteZa.IExperimentConstraint>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentConstraint>, GalteZa.IScenarios, GalteZa.INamedDorvetecCollection<GalteZa.IScenario>, GalteZa.IDorvetecCollection<GalteZa.IScenario>, System.Collections.Generic.IEnumerable<GalteZa.IScenario>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IScenario>, GalteZa.IMutableDorvetecCollection<GalteZa.IScenario>, GalteZa.IExperimentParameters, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentParameter>, GalteZa.IDorvetecCollection<GalteZa.IExperimentParameter>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentParameter>, Descriptors.IStatisticsSettings, System.IDisposable, ComponentExtensions.ICollectionProvider, System.ComponentModel.IEditableObject
    {
        public const string ExperimentElementName = "Experiment";
        private const string ResponseResultsElement = "ResponseResults";
        private const string InputParameterResultsElement = "InputParameterResults";
        private const string InputUncertaintyElementName = "InputUncertaintyAnalysisResults";
        public const string ExperimentControlPrefix = "_ExperimentControl";
        public const string ExperimentResponsePrefix = "_ExperimentResponse";
        public const string ExperimentConstraintPrefix = "_ExperimentConstraint";
        public const string ExperimentTableBindingPrefix = "_ExperimentTableBinding";
        public const string ExperimentImporterSuffix = "_ExperimentImporterConfiguration";
        private ModelSession experimentSettings;
        private ExperimentSession experimentRunner;
        private IReplicationRunner runControl;
        private readonly SynchronizationContext uiContext;
        private readonly object statisticsLock = new object();
        private EventHandler stateChanged;
        private StatisticsSummarizer disposable;
        // Holds the experiment's responses. GetExperimentResponses hands out this same list, and
        // its ListChanged event drives OnResponseListChanged.
        private readonly BindingList<ExperimentResponse> inputs = new BindingList<ExperimentResponse>();
        private StatisticsBindingProvider statisticsSummaryCollector;
        private BindingList<Dorvetec.Containers.StatisticsReturnValueDetail> statisticsDetails;
        private ExperimentResponse selectedResponse;
        private BindingList<ExperimentConstraint> constraints = new BindingList<ExperimentConstraint>();
        // Set only while RemoveResponse runs inputs.RemoveAt. The ItemDeleted handler can then
        // reach the response, which is no longer in the list, and the field is reset to null
        // afterwards.
        private ExperimentResponse removedResponse;
        // Keyed by a removed response, this holds the ResponseStatistics rows that RemoveResponse
        // took out of experimentControls. InsertResponse puts them back and drops the entry.
        private Dictionary<ExperimentResponse, List<ResponseStatistics>> inputSamples = new Dictionary<ExperimentResponse, List<ResponseStatistics>>();
        // The ItemDeleted branch of OnConstraintListChanged clears the errors of this constraint
        // and does nothing while the field is null.
        private ExperimentConstraint removedConstraint;
        private readonly object rowsLock = new object();
        // Created in the constructor to run RefreshScenarios with a half-second delay.
        private readonly DelayedAction refreshTimer;
        private readonly NestingCounter refreshAction;
        private readonly NestingCounter idleAction;
        private readonly HashSet<ScenarioInstance> activeViews = new HashSet<ScenarioInstance>();
        private Guid experimentId;
        private DateTime createdAt;
        private ModelRun pendingRunSetup;
        private AddInRegistration addInReference;
        private bool isRunning;
        private GalteZa.Extensions.IExperimentationAddIn addIn;
        private EventHandler<EnabledEventArgs> runStateChanged;
        private int nextId = 1;
        private bool isCancelling;
        private bool isDirty;
        private object detailLock = new object();
        private const int MaxReplicationCount = 999999;
        private const int MinReplicationCount = 1;
        private CancellationTokenSource cancellation;
        private ScenarioInstance currentView;
        private object eventLock = new object();
        internal EventHandler<ImportEventArgs> ControlAdded;
        private object countLock = new object();
        internal EventHandler<ImportEventArgs> ControlRemoved;
        private EventHandler<EventArgs> detailsChanged;
        private BindingList<RalnoNor.ExperimentResponseResultDetail> responseResultDetails;
        // Each row is tied to one response through its Response property. RemoveResponse and
        // InsertResponse move rows between this list and inputSamples.
        private readonly BindingList<ResponseStatistics> experimentControls = new BindingList<ResponseStatistics>();
        private readonly BindingList<ScenarioObservations> inputParameterResults = new BindingList<ScenarioObservations>();
        private EventHandler<GalteZa.RunStartedEventArgs> runStarted;
        private DateTime runStartTime;
        private EventHandler<GalteZa.RunCompletedEventArgs> runCompleted;
        private EventHandler<GalteZa.RunProgressChangedEventArgs> progressHandler;
        private EventHandler<GalteZa.ScenarioStartedEventArgs> scenarioStarted;
        private EventHandler<GalteZa.ReplicationStartedEventArgs> replicationStarted;
        private EventHandler<GalteZa.ReplicationEndedEventArgs> replicationEnded;
        private EventHandler<global::ReplicationRunner.MessageEventArgs> logHandler;
        private EventHandler<GalteZa.ScenarioEndedEventArgs> scenarioEnded;
        private EventHandler<Experiment2.MessageEventArgs> errorOccurred;
        internal Dictionary<PropertyDefinition, ExperimentControl> EntityResultMap;
        internal Dictionary<GridDataImporter, ExperimentControl> OutputResultMap;
        private string comparisonTitle;
        private Action<Experiment2> nameChangedHandlers;
        private double progressFraction;
        private readonly List<InputUncertainty> uncertaintyResults = new List<InputUncertainty>();
        private int progressCount;
        private int activeRunId = -1;
        private const int DefaultReplications = 10;
        private int replicationCount;
        private List<GalteZa.IExperimentParameter> parameters = new List<GalteZa.IExperimentParameter>();
        private ReplicationRunType replicationRunMode;
        private int defaultReplicationsRequired = 10;
        private bool isInitialized;
        private bool isLoaded;
        private bool isEnabled = true;
        private bool generateTableTargetData;
        private const string DefaultConfidenceLabel = "95%";
        // Starts equal to DefaultConfidenceLabel. The percentile labels below likewise start as
        // the text form of their numbers, 75 as "75%" and 25 as "25%".
        private string confidenceLabel = "95%";
        private Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType confidenceIntervalType = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Exact;
        private int upperPercentile = 75;
        public string UpperPercentileLabel = "75%";
        private int lowerPercentile = 25;
        public string LowerPercentileLabel = "25%";
        private int dirtyIndex = -1;
        private Dictionary<ObjectInstance, Dictionary<string, ResponseStatistics>> responseStores = new Dictionary<ObjectInstance, Dictionary<string, ResponseStatistics>>();
        private ListChangedEventHandler listChangedHandler;
        private readonly List<Action> pendingActions = new List<Action>();
        private PropertyChangedEventHandler propertyChangedHandler;
        private readonly NestingCounter editState = new NestingCounter(null);
        private EventHandler changedHandler;

        public Experiment2(string name, ModelSession session) : base(name, session.GetAppContext())
        {
            experimentSettings = session;
            refreshTimer = new DelayedAction(RefreshScenarios, TimeSpan.FromSeconds(0.5));
            // Prefers a SynchronizationContext registered in the application context slot.
            // Otherwise it takes the current thread's context, which is null on a thread that has
            // none.
            uiContext = Context.GetSlot<SynchronizationContext>(global::Constraints.ServiceContainer.ServiceSlot.Slot46) ?? SynchronizationContext.Current;
            StampRun();
            // Every root property of the session's definition is appended in order, so both root
            // groups share indexes. OnEntityInserted and OnEntityUpdated rely on that when they
            // use one index for both lists. Properties not owned by the session's definition stay
            // in the group but are hidden locally.
            foreach (PropertyDefinition property in session.GetObjectDefinition().GetRootPropertyGroup())
            {
                GetRootPropertyGroup().Add(property);
                if (!property.IsOwnedBy(session.GetObjectDefinition()))
                {
                    property.SetLocalVisible(false, GetRootPropertyGroup());
                }
            }
            SubscribeToModel();
            // refreshAction gets ResetListChanged as its action, while idleAction and editState
            // are built without one.
            refreshAction = new NestingCounter(ResetListChanged);
            idleAction = new NestingCounter(null);
        }

        // Connects the three list sources and the session definition's table, importer and
        // property events to the handlers of this class. Each lambda only forwards its arguments.
        private void SubscribeToModel()
        {
            experimentSettings.GetObjectDefinition().GetRootPropertyGroup().ListChanged += new ListChangedEventHandler(OnPropertyListChanged);
            inputs.ListChanged += new ListChangedEventHandler(OnResponseListChanged);
            constraints.ListChanged += new ListChangedEventHandler(OnConstraintListChanged);
            // The registration methods are overloaded by delegate shape. The one-argument table
            // form goes to OnSourceAdded, the form with a string to OnSourceRenamed, the form with
            // two counts to OnSourceLevelCountChanged, and the binding form to
            // ForwardLevelChanged.
            experimentSettings.GetObjectDefinition().AddAllocationChanged((BoundTable table) => OnSourceAdded(table));
            experimentSettings.GetObjectDefinition().AddEntryCompleted((BoundTable table) => OnSourceRemoved(table));
            experimentSettings.GetObjectDefinition().AddAllocationChanged((BoundTable table, string oldName) => OnSourceRenamed(table, oldName));
            experimentSettings.GetObjectDefinition().AddAllocationChanged((BoundTable table, int oldCount, int newCount) => OnSourceLevelCountChanged(table, oldCount, newCount));
            experimentSettings.GetObjectDefinition().AddAllocationChanged((NamedDataBinding binding, BoundTable table, string oldName) => ForwardLevelChanged(binding, table, oldName));
            experimentSettings.GetObjectDefinition().AddStateChanged((BoundTable table) => OnSourceUpdated(table));
            experimentSettings.GetObjectDefinition().AddEntryStarted((GridDataImporter importer) => OnItemAdded(importer));
            experimentSettings.GetObjectDefinition().AddEntryCompleted((GridDataImporter importer) => OnItemRemoved(importer));
            experimentSettings.GetObjectDefinition().AddReportedQuantity((GridDataImporter importer, string oldName) => OnItemRenamed(importer, oldName));
            experimentSettings.GetObjectDefinition().AddUnitAllocated((GridDataImporter importer, int oldCount, int newCount) => OnItemCountChanged(importer, oldCount, newCount));
            experimentSettings.GetObjectDefinition().AddStatusChanged((ImporterConfiguration configuration, ImporterItem item, string oldName) => ForwardElementChanged(configuration, item, oldName));
            experimentSettings.GetObjectDefinition().AddPropertyInsertedHandler((PropertyDefinition property, int index, Dictionary<TableRow, IStringValueSource> values) => OnEntityInserted(property, index, values));
            experimentSettings.GetObjectDefinition().AddPropertyRemovedHandler((PropertyDefinition property, int index, Dictionary<TableRow, IStringValueSource> values) => OnEntityUpdated(property, index, values));
            experimentSettings.GetObjectDefinition().AddPropertyMovedHandler((ContextFlags flags, int fromIndex, int toIndex) => OnEntityMoved(flags, fromIndex, toIndex));
        }

        // Scenario errors are cleared after the base removal. The instance must implement
        // IGridObject, or the cast throws InvalidCastException.
        public override void DestroyInstance(ObjectInstance instance)
        {
            base.DestroyInstance(instance);
            experimentSettings.ObjectErrors().RemoveObjectErrors((IGridObject)instance);
        }

        // OfType skips instances of other types. The handlers below cast every instance to
        // ScenarioInstance instead, and that cast throws on any other type.
        public IEnumerable<ScenarioInstance> EnumerateViews()
        {
            return GetInstances().OfType<ScenarioInstance>();
        }

        // A table becomes an input-control column only when it has more than one import binding
        // and auto-import is active. For example, two bindings with auto-import on gives true,
        // while one binding or auto-import off gives false.
        internal static bool HasMultipleLevels(BoundTable table)
        {
            return 1 < table.GetImportBindings().Count<NamedDataBinding>() && table.GetAutoImportActive();
        }

        public IEnumerable<BoundTable> GetInputControls()
        {
            return experimentSettings.GetObjectDefinition().GetScheduleHelper().OfType<BoundTable>().Where(table => HasMultipleLevels(table));
        }

        // Unlike HasMultipleLevels, one bound binding is enough here, but auto-import must still
        // be active.
        internal static bool HasSelectableLevels(BoundTable table)
        {
            return table.GetImportBindings().Any(binding => binding.IsBound()) && table.GetAutoImportActive();
        }

        public IEnumerable<BoundTable> GetResponseControls()
        {
            return experimentSettings.GetObjectDefinition().GetScheduleHelper().OfType<BoundTable>().Where(table => HasSelectableLevels(table));
        }

        private void OnSourceAdded(BoundTable table)
        {
            // Each scenario receives the table's current ImportBinding name with KeepExisting
            // before the column is announced. A view reacting to PropertyDescriptorAdded therefore
            // finds a value in every row.
            if (HasMultipleLevels(table))
            {
                foreach (ObjectInstance instance in GetInstances())
                {
                    ((ScenarioInstance)instance).SetTableBindingValue(table, table.ImportBinding.Name, ScenarioInstance.ValueWriteMode.KeepExisting);
                }
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new TableBindingDescriptor(table, null)));
            }
        }

        private void OnSourceRenamed(BoundTable table, string oldName)
        {
            if (HasMultipleLevels(table))
            {
                // A rename reaches views as removal of the column under its old name followed by
                // addition under the new one.
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new TableBindingDescriptor(table, oldName)));
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new TableBindingDescriptor(table, null)));
            }
        }

        private void OnSourceRemoved(BoundTable table)
        {
            if (HasMultipleLevels(table))
            {
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new TableBindingDescriptor(table, null)));
            }
        }

        private void OnSourceLevelCountChanged(BoundTable table, int oldCount, int newCount)
        {
            // Only crossing the one-level threshold changes the column set. For example, 1→3 adds
            // a column, 3→1 deletes it, and 2→5 does neither, with 0 counted like 1. Every
            // scenario refreshes its binding states in all cases.
            if ((oldCount <= 1) && (1 < newCount))
            {
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new TableBindingDescriptor(table, null)));
            }
            else
            {
                if ((1 < oldCount) && (newCount <= 1))
                {
                    RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new TableBindingDescriptor(table, null)));
                }
            }
            foreach (ObjectInstance instance in GetInstances())
            {
                ((ScenarioInstance)instance).RefreshTableBindingStates();
            }
        }

        // Renames the stored level value in each scenario without any column event, since the
        // column itself is unchanged.
        private void ForwardLevelChanged(NamedDataBinding binding, BoundTable table, string oldName)
        {
            foreach (ObjectInstance instance in GetInstances())
            {
                ((ScenarioInstance)instance).RenameTableBindingValue(binding, table, oldName);
            }
        }

        private void OnSourceUpdated(BoundTable table)
        {
            // The event depends only on the table's state after the update, not on its earlier
            // state.
            if (HasMultipleLevels(table))
            {
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new TableBindingDescriptor(table, null)));
            }
            else
            {
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new TableBindingDescriptor(table, null)));
            }
        }

        internal static bool HasValues(GridDataImporter importer)
        {
            // An importer takes part as a column when it has at least one configuration. Zero
            // configurations leaves it out of GetOutputItems.
            return importer.GetConfigurations().Count > 0;
        }

        public IEnumerable<GridDataImporter> GetOutputItems()
        {
            return experimentSettings.GetObjectDefinition().GetHostHelper().OfType<GridDataImporter>().Where(importer => HasValues(importer));
        }

        private void OnItemAdded(GridDataImporter importer)
        {
            if (HasValues(importer))
            {
                // The foreach casts each instance to ScenarioInstance. The value written is the
                // active configuration's name, or "[Default]" when there is no active
                // configuration or it has no name.
                foreach (ScenarioInstance scenario in GetInstances())
                {
                    scenario.SetAddInConfigurationValue(importer, importer.GetActiveConfiguration()?.GetConfigurationName() ?? "[Default]", ScenarioInstance.ValueWriteMode.KeepExisting);
                }
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ImporterConfigurationDescriptor(importer, null)));
            }
        }

        private void OnItemRemoved(GridDataImporter importer)
        {
            if (HasValues(importer))
            {
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ImporterConfigurationDescriptor(importer, null)));
            }
        }

        private void OnItemRenamed(GridDataImporter importer, string oldName)
        {
            if (HasValues(importer))
            {
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ImporterConfigurationDescriptor(importer, oldName)));
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ImporterConfigurationDescriptor(importer, null)));
            }
        }

        private void OnItemCountChanged(GridDataImporter importer, int oldCount, int newCount)
        {
            // Mirrors OnSourceLevelCountChanged with zero as the threshold. For example, 0→2 adds
            // a column, 2→0 deletes it, and 1→3 does neither. When an add-in is present, the
            // control's parameters are synced before the column is announced.
            if (oldCount == 0 && newCount >= 1)
            {
                if (addIn != null)
                {
                    new ControlParametersContext(addIn).SyncControlParameters(this.GetOrCreateImporterControl(importer));
                }
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ImporterConfigurationDescriptor(importer, null)));
            }
            else
            {
                if (oldCount >= 1 && newCount == 0)
                {
                    RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ImporterConfigurationDescriptor(importer, null)));
                }
            }
            foreach (ObjectInstance instance in GetInstances())
            {
                ((ScenarioInstance)instance).RefreshAddInConfigurationStates();
            }
        }

        // Passes a configuration item rename to each scenario so stored values follow the new
        // name. No column event is raised.
        private void ForwardElementChanged(ImporterConfiguration configuration, ImporterItem item, string oldName)
        {
            foreach (ObjectInstance instance in GetInstances())
            {
                ((ScenarioInstance)instance).RenameAddInConfigurationValue(configuration, item, oldName);
            }
        }

        // Lock-free add. The handler is combined with a snapshot, and CompareExchange publishes
        // the result only if the field still holds that snapshot. Otherwise the loop retries with
        // the value another thread stored. Adding the same handler twice registers it twice.
        public void AddStateChangedHandler(EventHandler handler)
        {
            EventHandler current = stateChanged;
            EventHandler observed;
            do
            {
                observed = current;
                EventHandler combined = (EventHandler)Delegate.Combine(observed, handler);
                current = Interlocked.CompareExchange(ref stateChanged, combined, observed);
            }
            while (!ReferenceEquals(current, observed));
        }

        // Same retry loop as the add. Delegate.Remove drops the last occurrence of the handler,
        // and removing one that is not registered leaves the list as it was and ends after one
        // pass.
        public void RemoveStateChangedHandler(EventHandler handler)
        {
            EventHandler current = stateChanged;
            EventHandler observed;
            do
            {
                observed = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(observed, handler);
                current = Interlocked.CompareExchange(ref stateChanged, remaining, observed);
            }
            while (!ReferenceEquals(current, observed));
        }

        // Invokes the handlers with this experiment as sender and empty arguments, or does nothing
        // when none are registered.
        private void RaiseStateChanged()
        {
            if (stateChanged != null)
            {
                stateChanged(this, EventArgs.Empty);
            }
        }

        // Only ItemChanged needs work. Inserts, removals and moves of properties reach this class
        // through the handlers registered in SubscribeToModel.
        private void OnPropertyListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.Reset:
                case ListChangedType.ItemAdded:
                case ListChangedType.ItemDeleted:
                case ListChangedType.ItemMoved:
                default:
                    return;
                case ListChangedType.ItemChanged:
                    {
                        // Index is first computed without a property argument, and -1 means the
                        // property has no visible column. With a local visibility setting, a
                        // hidden property goes to HandleHidden. A visible one gets its index
                        // recomputed with the property and goes to HandleShown. HandleChanged then
                        // runs whenever the index is not -1 and the property was not just shown,
                        // which includes the hidden path.
                        PropertyChangeContext context = new PropertyChangeContext();

                        context.Owner = this;
                        context.Property = experimentSettings.GetObjectDefinition().GetRootPropertyGroup()[e.NewIndex];
                        context.Index = this.GetVisiblePropertyIndex(e.NewIndex, null);
                        bool shown = false;
                        if (context.Property.GetVisiblitySetting(GetRootPropertyGroup()).HasValue)
                        {
                            if (!context.Property.IsVisibleIn(GetRootPropertyGroup()))
                            {
                                context.HandleHidden(this);
                            }
                            else
                            {
                                context.Index = this.GetVisiblePropertyIndex(e.NewIndex, context.Property);
                                context.HandleShown(this);
                                shown = true;
                            }
                        }
                        if (context.Index != -1 && !shown)
                        {
                            context.HandleChanged(this);
                        }
                        return;
                    }
                case ListChangedType.PropertyDescriptorAdded:
                case ListChangedType.PropertyDescriptorDeleted:
                case ListChangedType.PropertyDescriptorChanged:
                    return;
            }
        }

        // Repeat-group fields are skipped. The property is read from the session's root group at
        // index rather than taken from sourceProperty, relying on both groups sharing indexes. The
        // column index is computed after insertion so it reflects the new layout.
        private void OnEntityInserted(PropertyDefinition sourceProperty, int index, Dictionary<TableRow, IStringValueSource> values)
        {
            if (sourceProperty.IsRepeatGroupField())
            {
                return;
            }
            PropertyDefinition property = experimentSettings.GetObjectDefinition().GetRootPropertyGroup()[index];
            GetRootPropertyGroup().InsertWithValues(index, property, values);
            if (!property.IsOwnedBy(experimentSettings.GetObjectDefinition()))
            {
                property.SetLocalVisible(false, GetRootPropertyGroup());
            }
            int columnIndex = this.GetVisiblePropertyIndex(index, null);
            this.NotifyEntityAdded(columnIndex, property);
        }

        // Repeat-group fields are skipped. The property and its column index are read before
        // RemoveWithValues, because afterwards another property sits at that index.
        private void OnEntityUpdated(PropertyDefinition sourceProperty, int index, Dictionary<TableRow, IStringValueSource> values)
        {
            if (sourceProperty.IsRepeatGroupField())
            {
                return;
            }
            PropertyDefinition property = GetRootPropertyGroup()[index];
            int columnIndex = this.GetVisiblePropertyIndex(index, null);
            GetRootPropertyGroup().RemoveWithValues(index, values, false);
            this.NotifyEntityRemoved(columnIndex, property);
        }

        // Moves from a nested owner are ignored, so only moves of root properties reorder the
        // grid. A move is reported to the grid as a delete followed by an add. The old column
        // index is read before the move, because afterwards another property sits at fromIndex.
        private void OnEntityMoved(ContextFlags flags, int fromIndex, int toIndex)
        {
            if (flags.ParentProperty is not null)
            {
                return;
            }
            PropertyDefinition property = GetRootPropertyGroup()[fromIndex];
            int columnIndex = this.GetVisiblePropertyIndex(fromIndex, null);
            GetRootPropertyGroup().Move(fromIndex, toIndex);
            toIndex = this.GetVisiblePropertyIndex(toIndex, null);
            this.NotifyEntityRemoved(columnIndex, property);
            this.NotifyEntityAdded(toIndex, property);
        }

        // Property columns follow the base ColumnDescriptors, so the position is offset by their
        // count. For example, 3 base columns and visible index 2 give position 5. A hidden
        // property (-1) raises nothing. The add-in is synced after the column event.
        private void NotifyEntityAdded(int columnIndex, PropertyDefinition property)
        {
            if (columnIndex != -1)
            {
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, ColumnDescriptors.Count + columnIndex, ExperimentControlDescriptor.Create(property)));
                if (addIn != null)
                {
                    new ControlParametersContext(addIn).SyncControlParameters(this.GetOrCreatePropertyControl(property));
                }
            }
        }

        // Same offset as NotifyEntityAdded. The add-in is told about removal of the control for
        // this property only when the property had a visible column.
        private void NotifyEntityRemoved(int columnIndex, PropertyDefinition property)
        {
            if (columnIndex != -1)
            {
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, ColumnDescriptors.Count + columnIndex, ExperimentControlDescriptor.Create(property)));
                if (addIn != null)
                {
                    addIn.ControlRemoved(this.GetOrCreatePropertyControl(property));
                }
            }
        }

        // ItemAdded reads the new response at NewIndex, validates it and syncs add-in parameters.
        // ItemDeleted uses removedResponse because the item is already gone from the list.
        // ItemChanged becomes PropertyDescriptorChanged at the response's display position, and
        // moves are ignored.
        private void OnResponseListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                default:
                    return;
                case ListChangedType.ItemAdded:
                    {
                        ExperimentResponse response = GetExperimentResponses()[e.NewIndex];
                        if (response != null)
                        {
                            experimentSettings.ObjectErrors().ValidateObject(response, true, true);
                            if (addIn != null)
                            {
                                new ResponseParametersContext(addIn).SyncResponseParameters(response);
                            }
                        }
                        return;
                    }
                case ListChangedType.ItemDeleted:
                    if (removedResponse != null)
                    {
                        experimentSettings.ObjectErrors().RemoveObjectErrors(removedResponse);
                        if (addIn != null)
                        {
                            addIn.ResponseRemoved(removedResponse);
                        }
                    }
                    return;
                case ListChangedType.ItemChanged:
                    {
                        ExperimentResponse response = GetExperimentResponses()[e.NewIndex];
                        RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, this.ComputeDisplayIndex(e.NewIndex), new ResponsePropertyDescriptor(response)));
                        return;
                    }
                case ListChangedType.ItemMoved:
                    return;
            }
        }

        // Same pattern as OnResponseListChanged, but without add-in calls. A changed constraint is
        // reported at its constraint descriptor position.
        private void OnConstraintListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                default:
                    return;
                case ListChangedType.ItemAdded:
                    {
                        ExperimentConstraint constraint = GetConstraints()[e.NewIndex];
                        if (constraint != null)
                        {
                            experimentSettings.ObjectErrors().ValidateObject(constraint, true, true);
                        }
                        return;
                    }
                case ListChangedType.ItemDeleted:
                    if (removedConstraint != null)
                    {
                        experimentSettings.ObjectErrors().RemoveObjectErrors(removedConstraint);
                    }
                    return;
                case ListChangedType.ItemChanged:
                    {
                        ExperimentConstraint constraint = GetConstraints()[e.NewIndex];
                        RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, this.GetConstraintDescriptorIndex(e.NewIndex), new ConstraintPropertyDescriptor(constraint)));
                        return;
                    }
                case ListChangedType.ItemMoved:
                    return;
            }
        }

        internal void AddObservation(IStatisticsArchive archive)
        {
            GetStatisticsCollector().EnqueueResults(archive);
        }

        // Created on first use with this experiment and its Context. Every later call returns that
        // same instance, which the summary provider and the detail list build on.
        internal StatisticsSummarizer GetStatisticsCollector()
        {
            if (disposable == null)
            {
                disposable = new StatisticsSummarizer(this, Context);
            }
            return disposable;
        }

        // Wraps the collector, so the first call also creates the collector if needed.
        internal StatisticsBindingProvider GetStatisticsSummaryCollector()
        {
            if (statisticsSummaryCollector == null)
            {
                statisticsSummaryCollector = new StatisticsBindingProvider(GetStatisticsCollector());
            }
            return statisticsSummaryCollector;
        }

        public void ForEachStatisticsValue(Action<Dorvetec.Containers.StatisticsReturnValue> action)
        {
            GetStatisticsCollector().ForEachStatisticReturnValue(action);
        }

        public BindingList<Dorvetec.Containers.StatisticsReturnValueSummary> GetStatisticsSummaries()
        {
            return GetStatisticsSummaryCollector().Items;
        }

        public void RefreshStatistics()
        {
            GetStatisticsCollector().RaiseBatchedResultsProcessed();
        }

        public BindingList<Dorvetec.Containers.StatisticsReturnValueDetail> GetStatisticsDetails()
        {
            // The first call creates the list, subscribes to changes of the summary list and fills
            // it, all under statisticsLock so only one thread does this. The lock is re-entrant,
            // which lets RebuildStatisticsDetails take it again on the same thread.
            lock (statisticsLock)
            {
                if (statisticsDetails == null)
                {
                    statisticsDetails = new BindingList<Dorvetec.Containers.StatisticsReturnValueDetail>();
                    GetStatisticsSummaries().ListChanged += new ListChangedEventHandler(OnNestedListChanged);
                    RebuildStatisticsDetails();
                }
                return statisticsDetails;
            }
        }

        public void UseStatisticsDetails(Action<BindingList<Dorvetec.Containers.StatisticsReturnValueDetail>> action)
        {
            // Gives pending summary work up to ten seconds when the provider exists. When it was
            // never created there is nothing to wait for. The action then runs under
            // statisticsLock, so a rebuild from another thread waits until it returns.
            statisticsSummaryCollector?.WaitForPending(TimeSpan.FromSeconds(10.0));

            lock (statisticsLock)
            {
                action(GetStatisticsDetails());
            }
        }

        // Must run only after statisticsDetails has been assigned, as GetStatisticsDetails does
        // first. List events are suspended during the clear and refill, so bound views see a
        // single ResetBindings instead of one event per detail.
        private void RebuildStatisticsDetails()
        {
            lock (statisticsLock)
            {
                statisticsDetails!.RaiseListChangedEvents = false;
                statisticsDetails!.Clear();
                foreach (Dorvetec.Containers.StatisticsReturnValueSummary summary in GetStatisticsSummaries())
                {
                    // Each summary gets its own StatisticsCollector, and Collect is handed every
                    // observation of that summary.
                    StatisticsCollector collector = new StatisticsCollector();
                    collector.Owner = this;
                    collector.Summary = summary;
                    collector.Summary.ForEachObservation(collector.Collect);
                }
                statisticsDetails!.RaiseListChangedEvents = true;
                statisticsDetails.ResetBindings();
            }
        }

        public IStatisticsArchiveFactory GetStatisticsResults()
        {
            return GetStatisticsCollector().ResultsArchiveFactory;
        }

        public BindingList<ExperimentResponse> GetExperimentResponses()
        {
            return inputs;
        }

        // Hidden from property grids by Browsable(false). The setter picks the first response
        // whose name matches by IsSameIgnoreCaseAlt. A null value or no match clears the
        // selection.
        [Browsable(false)]
        private string SelectedResponseName
        {
            get
            {
                return selectedResponse?.Name;
            }
            set
            {
                foreach (ExperimentResponse response in inputs)
                {
                    if (StringExtensions.IsSameIgnoreCaseAlt(value, response.Name))
                    {
                        selectedResponse = response;
                        return;
                    }
                }
                selectedResponse = null;
            }
        }

        public void SelectResponse(ExperimentResponse response)
        {
            selectedResponse = response;
        }

        internal bool IsSelectedResponse(ExperimentResponse response)
        {
            // Compares by reference, so a different response object with the same name does not
            // count as selected.
            return ReferenceEquals(response, selectedResponse);
        }

        internal ExperimentResponse GetSelectedResponse()
        {
            return selectedResponse;
        }

        public BindingList<ExperimentConstraint> GetConstraints()
        {
            return constraints;
        }

        public ExperimentResponse AddResponse()
        {
            // Read before Add, so it equals the new response's position. inputs.Add first raises
            // ItemAdded (validation and add-in sync), then the column event follows. The first
            // response of an empty list becomes the selection.
            int index = inputs.Count;
            ExperimentResponse response = new ExperimentResponse(CreateResponseName(), this);
            inputs.Add(response);
            RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, this.ComputeDisplayIndex(index), new ResponsePropertyDescriptor(response)));
            if (inputs.Count == 1)
            {
                selectedResponse = response;
            }
            return response;
        }

        public void InsertResponse(ExperimentResponse response, int index)
        {
            // Restores the statistics rows that RemoveResponse stashed for this response. They are
            // appended at the end of experimentControls, with events suspended so views see one
            // reset, and the stash entry is then removed.
            List<ResponseStatistics> saved = null;
            if (inputSamples.TryGetValue(response, out saved))
            {
                experimentControls.RaiseListChangedEvents = false;
                foreach (ResponseStatistics statistics in saved)
                {
                    experimentControls.Add(statistics);
                }
                experimentControls.RaiseListChangedEvents = true;
                experimentControls.ResetBindings();
                inputSamples.Remove(response);
            }

            inputs.Insert(index, response);
            RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, this.ComputeDisplayIndex(index), new ResponsePropertyDescriptor(response)));
            if (inputs.Count == 1)
            {
                selectedResponse = response;
            }
        }

        // Rows belonging to the response are moved into inputSamples even when the response is not
        // in the list. The loop walks backwards so RemoveAt does not shift rows not yet visited.
        // Returns the former index, or -1 when the response was absent.
        public int RemoveResponse(ExperimentResponse response)
        {
            if (experimentControls is not null)
            {
                experimentControls.RaiseListChangedEvents = false;
                List<ResponseStatistics> saved = new List<ResponseStatistics>();

                for (int i = experimentControls.Count - 1; 0 <= i; --i)
                {
                    ResponseStatistics statistics = experimentControls[i];
                    if (ReferenceEquals(statistics.Response, response))
                    {
                        saved.Add(statistics);
                        experimentControls.RemoveAt(i);
                    }
                }

                if (0 < saved.Count)
                {
                    inputSamples[response] = saved;
                }
                experimentControls.RaiseListChangedEvents = true;
                experimentControls.ResetBindings();
            }

            int index = inputs.IndexOf(response);
            if (-1 < index)
            {
                // removedResponse must be set before RemoveAt, because RemoveAt raises ItemDeleted
                // and that handler reads this field. The column event uses the old index. A
                // removed selection is cleared.
                removedResponse = response;
                inputs.RemoveAt(index);
                RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, this.ComputeDisplayIndex(index), new ResponsePropertyDescriptor(response)));
                if (ReferenceEquals(removedResponse, selectedResponse))
                {
                    selectedResponse = null;
                }
                removedResponse = null;
            }

            return index;
        }

        // Counting starts after the current count and goes up until the name is free. For example,
        // with Response1 and Response3 present, it tries Response3, which is taken, then returns
        // Response4.
        private string CreateResponseName()
        {
            int i = inputs.Count;
            string name;

            do
            {
                name = string.Format("Response{0}", ++i);
            }
            while (((IExperiment)this).Responses[name] is not null);

            return name;
        }

        // XML name rules are checked first, and their error text is kept. Then any existing
        // response with that name fails with the rename error.
        internal bool TryValidateResponseName(string name, ref string error)
        {
            if (!global::Xml.NameValidator.IsValidName(name, ref error))
            {
                return false;
            }
            if (((IExperiment)this).Responses[name] is not null)
            {
                error = string.Format(ResourceStrings.ErrorRenamingResponseToExistingName(), name);
                return false;
            }
            return true;
        }

        // Response columns come after base columns, visible properties, multi-level input tables
        // and importers with configurations. For example, 2 base columns, 3 visible properties, 1
        // input table and 1 importer put response 0 at 0+2+3+1+1 = 7. The count uses the current
        // state, which response changes do not alter.
        private int ComputeDisplayIndex(int index)
        {
            index += ColumnDescriptors.Count;
            foreach (PropertyDefinition property in GetRootPropertyGroup())
            {
                if (this.IsVisibleProperty(property))
                {
                    ++index;
                }
            }

            index += GetInputControls().Count<BoundTable>();
            index += GetOutputItems().Count<GridDataImporter>();

            return index;
        }

        // Index is read before Add, so it is the new constraint's position. Unlike AddResponse,
        // nothing is selected.
        public ExperimentConstraint AddConstraint()
        {
            int index = constraints.Count;
            ExperimentConstraint constraint = new(CreateConstraintName(), this);
            constraints.Add(constraint);
            RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, GetConstraintDescriptorIndex(index), new ConstraintPropertyDescriptor(constraint)));
            return constraint;
        }

        // Unlike InsertResponse, no stashed data is restored. The constraint is inserted and its
        // column announced at the matching position.
        public void InsertConstraint(ExperimentConstraint constraint, int index)
        {
            constraints.Insert(index, constraint);
            RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, GetConstraintDescriptorIndex(index), new ConstraintPropertyDescriptor(constraint)));
        }

        // Same naming scheme as CreateResponseName. For example, with Constraint1 present it
        // returns Constraint2, and if that were taken it would go on to Constraint3.
        private string CreateConstraintName()
        {
            int count = constraints.Count;
            string name;

            do
            {
                name = string.Format("Constraint{0}", ++count);
            }
            while (((IExperiment)this).Constraints[name] is not null);

            return name;
        }
    }
}
