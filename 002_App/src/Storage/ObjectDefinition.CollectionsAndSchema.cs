/*
 * Gives the model definition its sub-collections and log-expression accessors, keeps its
 * save-history records, counts changes under suspension and nesting state, links three transaction
 * contexts, and declares the object-class schema of properties, states, an event and processes.
 * Change notification runs through ApplyChangesInternal: it returns early while the event hub is
 * active, while a suspension is held on this model or any model beneath it, or while the state
 * counter is active. Otherwise it notifies bound tables, bumps the flagged counters and, when
 * forced or on the first change, refreshes other sessions and dependent models. SaveHistories
 * appends or refreshes an entry in Subdefinitions before writing them all. SynchronizeCollections
 * reorders, inserts into and trims a target list to match a source, recursing into child pairs.
 */
namespace Storage;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Expressions2;
using Xml;
using Schedules;
using PropertyGrid;
using Recording;
using Bindings;
using ComponentExtensions;
using Localization;
using Descriptors;
using App.Experiments;
using ModelElements;
using Definitions;
using App.Collections;
using PeriodicStatistics;
using Allocation;
using Properties;
using Properties2;
using PropertyGrid2;
using Support;
using Hosting;
using DataTable2;
using ReferenceResolver = Properties2.ReferenceResolver;
using ElementDefinition = Hosting.ElementDefinition;
using BoundTable = Tables.BoundTable;
using DayPatternPropertyDefinition = LogExpressions.DayPatternPropertyDefinition;
using ElementReferenceProperty = LogExpressions.ElementReferenceProperty;
using SchedulePropertyDefinition = Tables.SchedulePropertyDefinition;

internal partial class ObjectDefinition : ElementDefinition, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
{
    /// <summary>
    /// This getter and the four after it return their fields as stored, with no lazy creation,
    /// unlike the Get...Helper accessors further down. Note that getter names and field names
    /// differ, so trace uses by field.
    /// </summary>
    public StateObservationExpressions GetResourceCollection()
    {
        return this.displaySettings;
    }

    public TallyLogExpressionCollection GetNodeCollection()
    {
        return this.dataTableSettings;
    }

    public PeriodicOutputStatisticLogExpressions GetLinkCollection()
    {
        return this.chartSettings;
    }

    public PeriodicStateStatisticLogExpressions GetRouteCollection()
    {
        return this.eventSettings;
    }

    public PeriodicTallyLogExpressions GetPathCollection()
    {
        return this.pathCollection;
    }

    /// <summary>
    /// A new PropertyEnumerable is built on every call with this model as Owner and the argument
    /// -2, so callers get a fresh enumerable object each time; EnumerateElements does the same with
    /// CombinedEnumerable.
    /// </summary>
    public IEnumerable<ExportLogBase> EnumerateStateTables()
    {
        return new PropertyEnumerable(-2) { Owner = this };
    }

    public IEnumerable<ITableBindingManager> EnumerateElements()
    {
        return new CombinedEnumerable(-2) { Owner = this };
    }

    /// <summary>
    /// A license manager is built from the current Context on each call and its export permission
    /// returned; nothing is cached, so the answer follows any change to Context.
    /// </summary>
    public bool IsEnabled()
    {
        return global::Schedules.LicenseManager.Create(this.Context).AllowsExport();
    }

    /// <summary>
    /// The table getters from here through GetHistoryTable return their fields directly and never
    /// create them, so callers get whatever the field holds.
    /// </summary>
    public ExportLogBase GetStatisticsTable()
    {
        return this.statisticsTable;
    }

    public ExportLogBase GetEventTable()
    {
        return this.eventTable;
    }

    public ExportLogBase GetStateTable()
    {
        return this.stateTable;
    }

    public ExportLogBase GetCounterTable()
    {
        return this.counterTable;
    }

    public ExportLogBase GetTimerTable()
    {
        return this.timerTable;
    }

    public ExportLogBase GetQueueTable()
    {
        return this.queueTable;
    }

    public ExportLogBase GetResourceTable()
    {
        return this.resourceTable;
    }

    public ExportLogBase GetEntityTable()
    {
        return this.entityTable;
    }

    public ExportLogBase GetRouteTable()
    {
        return this.routeTable;
    }

    public ExportLogBase GetValueTable()
    {
        return this.valueTable;
    }

    public ExportLogBase GetFlagTable()
    {
        return this.flagTable;
    }

    public ExportLogBase GetSummaryTable()
    {
        return this.summaryTable;
    }

    public ExportLogBase GetLogTable()
    {
        return this.logTable;
    }

    public ExportLogBase GetMetricTable()
    {
        return this.metricTable;
    }

    public ExportLogBase GetHistoryTable()
    {
        return this.historyTable;
    }

    /// <summary>
    /// The accessors from here on create their collection with this model as owner on the first
    /// call, store it, and return that same instance on later calls.
    /// </summary>
    public RateTableCollection GetBehaviorHelper()
    {
        if (this.behaviorHelper == null)
        {
            this.behaviorHelper = new global::Schedules.RateTableCollection(this);
        }

        return this.behaviorHelper;
    }

    public NeuralNetworkModelCollection GetFacilityHelper()
    {
        if (this.facilityHelper == null)
        {
            this.facilityHelper = new NeuralNetworkModelCollection(this);
        }

        return this.facilityHelper;
    }

    /// <summary>
    /// The cached instance lives in pathSettings, not a field named after the getter, so code
    /// reading pathSettings directly sees only what this getter or other assignments put there.
    /// </summary>
    public NamedListCollection GetProcessHelper()
    {
        if (this.pathSettings == null)
        {
            this.pathSettings = new NamedListCollection(this);
        }

        return this.pathSettings;
    }

    /// <summary>
    /// Cached in linkSettings. ApplyChangesInternal enumerates BoundTable items through this
    /// accessor, so the first applied change creates the collection if nothing else has.
    /// </summary>
    public TableCollection GetScheduleHelper()
    {
        if (this.linkSettings == null)
        {
            this.linkSettings = new TableCollection(this);
        }

        return this.linkSettings;
    }

    /// <summary>
    /// The global:: qualification keeps the App.Collections type apart from any same-named type
    /// reachable through the many imported namespaces.
    /// </summary>
    public global::App.Collections.TokenDefinitionCollection GetTokenDefinitions()
    {
        if (this.bindingHelper == null)
        {
            this.bindingHelper = new global::App.Collections.TokenDefinitionCollection(this);
        }

        return this.bindingHelper;
    }

    /// <summary>
    /// Cached in entitySettings; later calls return the same list.
    /// </summary>
    public ExpressionFunctionList GetHierarchyHelper()
    {
        if (this.entitySettings == null)
        {
            this.entitySettings = new ExpressionFunctionList(this);
        }

        return this.entitySettings;
    }

    public InputParameterList GetIndexHelper()
    {
        if (this.indexHelper == null)
        {
            this.indexHelper = new InputParameterList(this);
        }

        return this.indexHelper;
    }

    /// <summary>
    /// Cached in connectorSettings, while GetConnectorHelper below uses the separate
    /// connectorHelper field; the two collections are independent.
    /// </summary>
    public ImporterCollection GetHostHelper()
    {
        if (this.connectorSettings == null)
        {
            this.connectorSettings = new ImporterCollection(this);
        }

        return this.connectorSettings;
    }

    public ExportDataConnectorCollection GetConnectorHelper()
    {
        if (this.connectorHelper == null)
        {
            this.connectorHelper = new ExportDataConnectorCollection(this);
        }

        return this.connectorHelper;
    }

    /// <summary>
    /// The model's import scripts, created on first use.
    /// </summary>
    public Localization.ImportScriptCollection GetPropertyBag()
    {
        if (this.propertyBag == null)
        {
            this.propertyBag = new Localization.ImportScriptCollection(this);
        }

        return this.propertyBag;
    }

    /// <summary>
    /// The model's export scripts, created on first use.
    /// </summary>
    public Xml.ExportScriptCollection GetExportScripts()
    {
        if (this.eventLog == null)
        {
            this.eventLog = new Xml.ExportScriptCollection(this);
        }

        return this.eventLog;
    }

    /// <summary>
    /// The model's limit monitor (edition limits and their recalculation), created on first use.
    /// </summary>
    public ModelLimitMonitor GetConfiguration()
    {
        if (this.changeListener == null)
        {
            this.changeListener = new ModelLimitMonitor(this);
        }

        return this.changeListener;
    }

    /// <summary>
    /// Cached in collectionHelper. CreateFileConnection adds through this accessor, so the list
    /// exists once any connection has been created.
    /// </summary>
    public FileConnectionList GetCollectionHelper()
    {
        if (this.collectionHelper == null)
        {
            this.collectionHelper = new FileConnectionList(this);
        }

        return this.collectionHelper;
    }

    /// <summary>
    /// The name is produced from the base "FileConnection", skipping names of existing connections. The connection
    /// joins the lazily created list before it is returned.
    /// </summary>
    public FileConnectionItem CreateFileConnection(System.Guid id)
    {
        // The connection is built from the caller's id and this model's Context; the id is not
        // checked against existing connections here.
        FileConnectionItem connection = new FileConnectionItem(id, this, this.Context);
        // The name is assigned before the connection joins the list, so the taken-name predicate
        // sees only the earlier connections.
        connection.Name = NameValidator.GetUniqueName("FileConnection", new Predicate<string>(this.IsFileConnectionNameTaken));
        this.GetCollectionHelper().Add(connection);
        return connection;
    }

    /// <summary>
    /// A SaveHistoryReader carrying the reader and this model as owner handles the SaveHistories
    /// element; each child is passed to IsSaveHistory, and the boolean from ReadSimpleElement is
    /// returned to the caller.
    /// </summary>
    private bool LoadHistories(XmlReader reader)
    {
        SaveHistoryReader historyReader = new SaveHistoryReader();
        historyReader.Reader = reader;
        historyReader.Owner = this;
        return XmlFormatter.ReadSimpleElement(historyReader.Reader, "SaveHistories", null, new XmlFormatter.ReadBodyHandler(historyReader.IsSaveHistory));
    }

    /// <summary>
    /// Writes a SaveHistories element with one record per entry in Subdefinitions, updating that
    /// list first unless the context is read-only.
    /// </summary>
    private void SaveHistories(XmlWriter writer, ItemsDocumentWriter context)
    {
        SaveRecordWriter recordWriter = new SaveRecordWriter();
        recordWriter.Writer = writer;
        recordWriter.Context = context;
        recordWriter.Writer.WriteStartElement("SaveHistories");
        // The candidate record carries the current UTC time, this assembly's version string, the
        // default author's edition short text and the read-only flag; ResolveDefaultAuthor is
        // called twice, once for the edition and once for its text.
        ChildDefinition current = new ChildDefinition(DateTime.UtcNow, this.GetType().Assembly.GetName().Version.ToString(), this.ResolveDefaultAuthor().GetEditionShortText(this.ResolveDefaultAuthor().GetEdition()), recordWriter.Context.IsReadOnly);
        // In read-only mode the list is left unchanged; the candidate is written after the stored
        // entries instead.
        if (!recordWriter.Context.IsReadOnly)
        {
            if (this.Subdefinitions.Count > 0)
            {
                ChildDefinition last = this.Subdefinitions.Last();
                // For Kind6 editions without IncludeLinks, the new record takes the edition from the last
                // one, so a difference in that field alone does not start a new entry.
                if (this.ResolveDefaultAuthor().GetEdition() == SourceKind.Kind6 && !recordWriter.Context.IncludeLinks)
                {
                    current.SetEdition(last.Edition);
                }

                // A new entry is added when the version or edition differs from the last entry, or when the
                // last entry is marked "Copy". Otherwise the last entry's time is refreshed, and
                // only when WriteDefinitionRefs is true.
                if (last.Version != current.Version || last.Edition != current.Edition || last.Kind == "Copy")
                {
                    // Example: last entry version 3.2 and current 3.3 appends a new entry; equal
                    // version and edition with a kind other than Copy appends nothing.
                    this.Subdefinitions.Add(current);
                }
                else if (recordWriter.Context.WriteDefinitionRefs)
                {
                    last.SetTime(DateTime.UtcNow);
                }
            }
            else
            {
                // With no history yet, the candidate becomes the first entry.
                this.Subdefinitions.Add(current);
            }
        }

        if (this.Subdefinitions != null)
        {
            // Entries are written in list order, so an entry appended above comes last.
            this.Subdefinitions.ForEach(new Action<ChildDefinition>(recordWriter.WriteRecord));
        }

        if (recordWriter.Context.IsReadOnly)
        {
            // Written directly and never added to Subdefinitions, so a read-only save leaves the
            // stored history unchanged.
            current.WriteXml(recordWriter.Writer, recordWriter.Context);
        }

        recordWriter.Writer.WriteEndElement();
    }

    public System.Guid GetModelId()
    {
        return this.definitionGuid;
    }

    public bool IsInitializedFlag()
    {
        return this.isEnabledFlag;
    }

    /// <summary>
    /// Clears the flag and undoes the nestingDepth increment made when ApplyChangesInternal set it;
    /// a second call does nothing because the flag is already false.
    /// </summary>
    public void EndInitialization()
    {
        if (this.isEnabledFlag)
        {
            this.isEnabledFlag = false;
            this.nestingDepth--;
        }
    }

    /// <summary>
    /// Unlike EndInitialization, only the flag is cleared and nestingDepth keeps its value.
    /// </summary>
    public void ClearInitialization()
    {
        this.isEnabledFlag = false;
    }

    /// <summary>
    /// Returns a SuppressionScope over this model; HasSuspensions reads sequenceNumber, which
    /// IncrementSuspension and DecrementSuspension change.
    /// </summary>
    internal System.IDisposable BeginSuppression()
    {
        return new SuppressionScope(this);
    }

    /// <summary>
    /// ApplyChangesInternal returns early whenever this is true.
    /// </summary>
    private bool HasSuspensions()
    {
        return this.sequenceNumber > 0;
    }

    /// <summary>
    /// The count rises here and on each ParentFacility in turn, so a suspension on a nested model
    /// also blocks change application above it. Example: a suspension two levels down raises
    /// sequenceNumber by one on that model, its parent and its grandparent.
    /// </summary>
    private void IncrementSuspension()
    {
        this.sequenceNumber++;
        if (this.ParentFacility != null)
        {
            this.ParentFacility.IncrementSuspension();
        }
    }

    /// <summary>
    /// Lowers the count along the same chain as IncrementSuspension; calls must pair with
    /// increments, because the count is not clamped and HasSuspensions treats zero or below as no
    /// suspension.
    /// </summary>
    private void DecrementSuspension()
    {
        this.sequenceNumber--;
        if (this.ParentFacility != null)
        {
            this.ParentFacility.DecrementSuspension();
        }
    }

    /// <summary>
    /// Lazily creates the NestingCounter held in randomSeedSettings; its IsActive state is the
    /// third early-exit test in ApplyChangesInternal.
    /// </summary>
    private NestingCounter GetStateHelper()
    {
        if (this.randomSeedSettings == null)
        {
            this.randomSeedSettings = new NestingCounter(null);
        }

        return this.randomSeedSettings;
    }

    public bool HasPendingState()
    {
        // True while that counter is active, which is also when ApplyChangesInternal does nothing.
        return this.GetStateHelper().IsActive;
    }

    /// <summary>
    /// Passes force as true, so propagation to sessions and dependent models is attempted even when
    /// the initialization flag is already set.
    /// </summary>
    public void ApplyChanges(ChangeFlags flags = ChangeFlags.All)
    {
        this.ApplyChangesInternal(flags, true);
    }

    /// <summary>
    /// The scope comes from eventHub; whenever eventHub reports IsActive, ApplyChangesInternal
    /// returns without effect.
    /// </summary>
    internal System.IDisposable BeginStateScope()
    {
        return (System.IDisposable)this.eventHub.CreateScope();
    }

    private void ApplyChangesInternal(ChangeFlags flags, bool force)
    {
        // The applier holds this call's flags and force value and is later handed to
        // ForEachDependentModel.
        FlagApplier applier = new FlagApplier();
        applier.Enabled = force;
        applier.Value = flags;
        // The three guards are tested in order; any one returns with no counter changed and no
        // notification sent.
        if (this.eventHub.IsActive)
        {
            return;
        }

        if (this.HasSuspensions())
        {
            return;
        }

        if (this.GetStateHelper().IsActive)
        {
            return;
        }

        bool wasSet;
        // Tables are told before any counter is bumped, so they receive the old created, started
        // and stopped counts; the completed count is not passed. Example: counts 4, 2 and 1 go out
        // as (4, 2, 1) even when the flags then raise created to 5.
        if (applier.Value != 0)
        {
            foreach (BoundTable table in this.GetScheduleHelper())
            {
                table.OnResultVersionsChanging(this.GetCreatedCount(), this.GetStartedCount(), this.GetStoppedCount());
            }
        }

        // Each flag bit raises its own counter by one. Example: First and Third together raise
        // createdCount and startedCount and leave the other two unchanged.
        if ((applier.Value & ChangeFlags.First) == ChangeFlags.First)
        {
            this.createdCount++;
        }

        if ((applier.Value & ChangeFlags.Second) == ChangeFlags.Second)
        {
            this.completedCount++;
        }

        if ((applier.Value & ChangeFlags.Third) == ChangeFlags.Third)
        {
            this.startedCount++;
        }

        if ((applier.Value & ChangeFlags.Fourth) == ChangeFlags.Fourth)
        {
            this.stoppedCount++;
        }

        // wasSet records whether the flag was already on; nestingDepth rises only on the change
        // from off to on, matching the single decrement in EndInitialization.
        wasSet = this.isEnabledFlag;
        if (!this.isEnabledFlag)
        {
            this.isEnabledFlag = true;
            this.nestingDepth++;
        }

        // Propagation runs when forced or on the first change since the flag was last cleared; a
        // non-forced call that finds the flag already set stops here.
        if (applier.Enabled || !wasSet)
        {
            // The state counter is tested again here, after the table callbacks have run.
            if (!this.GetStateHelper().IsActive)
            {
                // Other sessions are refreshed only when this model is the coordinator's object
                // definition and a project is present.
                if (this.Coordinator != null && this.Coordinator.IsObjectDefinition(this) && this.Coordinator.Project != null)
                {
                    foreach (ModelSession session in this.Coordinator.Project.Sessions)
                    {
                        // Only the coordinator's own session holding this model is skipped; every
                        // other session with an object definition is asked to refresh if it
                        // matches this model.
                        if ((object)session != (object)this.Coordinator || (object)this.Coordinator.GetObjectDefinition() != (object)this)
                        {
                            if (session.GetObjectDefinition() != null)
                            {
                                session.GetObjectDefinition().RefreshIfMatched(this);
                            }
                        }
                    }
                }

                // Dependent models are visited after the sessions, each through the applier built
                // at the start.
                this.ForEachDependentModel(new Action<ObjectDefinition>(applier.Apply));
            }
        }
    }

    public int GetCreatedCount()
    {
        return this.createdCount;
    }

    public int GetCompletedCount()
    {
        return this.completedCount;
    }

    public int GetStartedCount()
    {
        return this.startedCount;
    }

    public int GetStoppedCount()
    {
        return this.stoppedCount;
    }

    /// <summary>
    /// Zeroes the four change counters; nestingDepth and the initialization flag keep their values.
    /// </summary>
    public void ResetCounters()
    {
        this.ClearCounters();
    }

    private void ClearCounters()
    {
        this.createdCount = 0;
        this.completedCount = 0;
        this.startedCount = 0;
        this.stoppedCount = 0;
    }

    public int GetNestingDepth()
    {
        return this.nestingDepth;
    }

    /// <summary>
    /// Overwrites nestingDepth directly, outside the increment and decrement pairing kept by
    /// ApplyChangesInternal and EndInitialization.
    /// </summary>
    public void SetNestingDepth(int depth)
    {
        this.nestingDepth = depth;
    }

    public void SetModelId(System.Guid id)
    {
        this.definitionGuid = id;
    }

    public override string ToString()
    {
        return this.Name;
    }

    /// <summary>
    /// Only the Main group is answered here. Every other class falls through to the base.
    /// </summary>
    public override ContextFlags GetPropertyGroupDefinition(Dorvetec.PropertyGroupClass propertyGroupClass)
    {
        if (propertyGroupClass == Dorvetec.PropertyGroupClass.Main)
        {
            return this.propertyGroup;
        }

        return base.GetPropertyGroupDefinition(propertyGroupClass);
    }

    public ITransactionContext GetPrimaryContext()
    {
        return this.primaryContext;
    }

    /// <summary>
    /// The new primary context is stored first, then the secondary and tertiary contexts, when set,
    /// are each told about it; the new context itself is not told about the others here.
    /// </summary>
    public void SetPrimaryContext(ITransactionContext context)
    {
        this.primaryContext = context;
        if (this.secondaryContext != null)
        {
            this.secondaryContext.NotifyOtherContextBound(this.primaryContext);
        }

        if (this.stateC != null)
        {
            this.stateC.NotifyOtherContextBound(this.primaryContext);
        }
    }

    public ITransactionContext GetSecondaryContext()
    {
        return this.secondaryContext;
    }

    /// <summary>
    /// Same pattern as SetPrimaryContext: store the value, then notify whichever of the primary and
    /// tertiary contexts are set.
    /// </summary>
    public void SetSecondaryContext(ITransactionContext context)
    {
        this.secondaryContext = context;
        if (this.primaryContext != null)
        {
            this.primaryContext.NotifyOtherContextBound(this.secondaryContext);
        }

        if (this.stateC != null)
        {
            this.stateC.NotifyOtherContextBound(this.secondaryContext);
        }
    }

    public ITransactionContext GetTertiaryContext()
    {
        return this.stateC;
    }

    /// <summary>
    /// Store the value, then notify whichever of the secondary and primary contexts are set.
    /// </summary>
    public void SetTertiaryContext(ITransactionContext context)
    {
        this.stateC = context;
        if (this.secondaryContext != null)
        {
            this.secondaryContext.NotifyOtherContextBound(this.stateC);
        }

        if (this.primaryContext != null)
        {
            this.primaryContext.NotifyOtherContextBound(this.stateC);
        }
    }

    /// <summary>
    /// Lazily creates the ReferenceResolver for this model; ValidateName and GetQueryResult both go
    /// through here.
    /// </summary>
    public ReferenceResolver GetQueryHelper()
    {
        if (this.queryHelper == null)
        {
            this.queryHelper = new ReferenceResolver(this);
        }

        return this.queryHelper;
    }

    /// <summary>
    /// A name is rejected when the resolver already knows a definition by that name or when
    /// IsSameIgnoreCaseAlt reports it equal to this model's Name; on rejection error gets the
    /// duplicate-identifier message built from the name and "object class" and false is returned,
    /// otherwise error is left untouched.
    /// </summary>
    public bool ValidateName(string name, ref string error)
    {
        if (this.GetQueryHelper().GetDefinitionByName(name) != null || global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, this.Name))
        {
            error = string.Format(ResourceStrings.ErrorDuplicateIdentifier(), name, "object class");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the resolver's DeferUpdates scope, creating the resolver first if needed.
    /// </summary>
    internal NestingCounter.CounterScope GetQueryResult()
    {
        return this.GetQueryHelper().DeferUpdates();
    }

    /// <summary>
    /// The base schema is defined first; then properties are added to the root property group in
    /// the order written here, followed by the states, the CapacityChanged event and, last, the
    /// object-class processes.
    /// </summary>
    protected override void DefineSchema()
    {
        base.DefineSchema();
        // The financial group starts with an optional cost-center reference; the expression
        // properties after it default to 0.0 and differ in unit type and category.
        ElementReferenceProperty parentCostCenter = new ElementReferenceProperty("ParentCostCenter", typeof(CostCenterElement));
        parentCostCenter.DisplayName = ResourceStrings.IntelligentObjectParentCostCenterDisplayName();
        parentCostCenter.Description = ResourceStrings.IntelligentObjectParentCostCenterDescription();
        parentCostCenter.DefaultString = string.Empty;
        parentCostCenter.CategoryName = ResourceStrings.CategoryName_Financials;
        parentCostCenter.RequiredValue = false;
        this.GetRootPropertyGroup().Add((PropertyDefinition)parentCostCenter);
        ExpressionProperty initialCost = new ExpressionProperty("InitialCost");
        initialCost.DisplayName = ResourceStrings.IntelligentObjectInitialCostDisplayName();
        initialCost.Description = ResourceStrings.IntelligentObjectInitialCostDescription();
        initialCost.DefaultString = "0.0";
        initialCost.CategoryName = ResourceStrings.CategoryName_Financials;
        initialCost.SetUnitType(NumericProperty.NumericPropertyUnitType.Currency);
        this.GetRootPropertyGroup().Add(initialCost);
        ExpressionProperty initialCostRate = new ExpressionProperty("InitialCostRate");
        initialCostRate.DisplayName = ResourceStrings.IntelligentObjectInitialCostRateDisplayName();
        initialCostRate.Description = ResourceStrings.IntelligentObjectInitialCostRateDescription();
        initialCostRate.DefaultString = "0.0";
        initialCostRate.CategoryName = ResourceStrings.CategoryName_Financials;
        initialCostRate.SetUnitType(NumericProperty.NumericPropertyUnitType.CurrencyPerTimeUnit);
        this.GetRootPropertyGroup().Add(initialCostRate);
        ExpressionProperty resourceIdleCostRate = new ExpressionProperty("ResourceIdleCostRate");
        resourceIdleCostRate.DisplayName = ResourceStrings.IntelligentObjectResourceIdleCostRateDisplayName();
        resourceIdleCostRate.Description = ResourceStrings.IntelligentObjectResourceIdleCostRateDescription();
        resourceIdleCostRate.DefaultString = "0.0";
        resourceIdleCostRate.CategoryName = ResourceStrings.CategoryName_FinancialsResourceCosts;
        resourceIdleCostRate.SetUnitType(NumericProperty.NumericPropertyUnitType.CurrencyPerTimeUnit);
        this.GetRootPropertyGroup().Add(resourceIdleCostRate);
        ExpressionProperty resourceCostPerUse = new ExpressionProperty("ResourceCostPerUse");
        resourceCostPerUse.DisplayName = ResourceStrings.IntelligentObjectResourceCostPerUseDisplayName();
        resourceCostPerUse.Description = ResourceStrings.IntelligentObjectResourceCostPerUseDescription();
        resourceCostPerUse.DefaultString = "0.0";
        resourceCostPerUse.CategoryName = ResourceStrings.CategoryName_FinancialsResourceCosts;
        resourceCostPerUse.SetUnitType(NumericProperty.NumericPropertyUnitType.Currency);
        this.GetRootPropertyGroup().Add(resourceCostPerUse);
        ExpressionProperty resourceUsageCostRate = new ExpressionProperty("ResourceUsageCostRate");
        resourceUsageCostRate.DisplayName = ResourceStrings.IntelligentObjectResourceUsageCostRateDisplayName();
        resourceUsageCostRate.Description = ResourceStrings.IntelligentObjectResourceUsageCostRateDescription();
        resourceUsageCostRate.DefaultString = "0.0";
        resourceUsageCostRate.CategoryName = ResourceStrings.CategoryName_FinancialsResourceCosts;
        resourceUsageCostRate.SetUnitType(NumericProperty.NumericPropertyUnitType.CurrencyPerTimeUnit);
        this.GetRootPropertyGroup().Add(resourceUsageCostRate);
        // LogResourceUsage is the switch for the three properties that follow, each using switch
        // value 1 with AnyNonZero.
        BooleanPropertyDefinition logResourceUsage = new BooleanPropertyDefinition("LogResourceUsage");
        logResourceUsage.DisplayName = ResourceStrings.IntelligentObjectLogResourceUsageDisplayName();
        logResourceUsage.Description = ResourceStrings.IntelligentObjectLogResourceUsageDescription();
        logResourceUsage.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
        logResourceUsage.DefaultString = "False";
        this.GetRootPropertyGroup().Add(logResourceUsage);
        ExpressionProperty displayName = new ExpressionProperty("DisplayName");
        displayName.DisplayName = ResourceStrings.IntelligentObjectDisplayNameDisplayName();
        displayName.Description = ResourceStrings.IntelligentObjectDisplayNameDescription();
        displayName.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
        displayName.DefaultString = string.Empty;
        displayName.RequiredValue = false;
        this.GetRootPropertyGroup().Add((PropertyDefinition)displayName);
        PropertyDefinition displayCategory = new PropertyDefinition("DisplayCategory");
        displayCategory.DisplayName = ResourceStrings.IntelligentObjectDisplayCategoryDisplayName();
        displayCategory.Description = ResourceStrings.IntelligentObjectDisplayCategoryDescription();
        displayCategory.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
        displayCategory.DefaultString = string.Empty;
        displayCategory.RequiredValue = false;
        displayCategory.SwitchProperty = (NumericProperty)logResourceUsage;
        displayCategory.SetSwitchValue(1d);
        displayCategory.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.AnyNonZero;
        this.GetRootPropertyGroup().Add(displayCategory);
        ColorProperty displayColor = new ColorProperty("DisplayColor");
        displayColor.DisplayName = ResourceStrings.IntelligentObjectDisplayColorDisplayName();
        displayColor.Description = ResourceStrings.IntelligentObjectDisplayColorDescription();
        displayColor.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
        displayColor.DefaultString = string.Empty;
        displayColor.RequiredValue = false;
        ((PropertyDefinition)displayColor).SwitchProperty = (NumericProperty)logResourceUsage;
        ((PropertyDefinition)displayColor).SetSwitchValue(1d);
        displayColor.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.AnyNonZero;
        this.GetRootPropertyGroup().Add((PropertyDefinition)displayColor);
        BooleanPropertyDefinition includeInPlan = new BooleanPropertyDefinition("IncludeInPlanResourceConstraints");
        includeInPlan.DisplayName = ResourceStrings.IntelligentObjectIncludeInPlanResourceConstraintsDisplayName();
        includeInPlan.Description = ResourceStrings.IntelligentObjectIncludeInPlanResourceConstraintsDescription();
        includeInPlan.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
        includeInPlan.DefaultString = "True";
        // IncludeInPlanResourceConstraints defaults to True and is barred from referencing an
        // input parameter.
        includeInPlan.RequiredValue = false;
        ((PropertyDefinition)includeInPlan).SetCanReferenceInputParameter(false);
        ((PropertyDefinition)includeInPlan).SwitchProperty = (NumericProperty)logResourceUsage;
        ((PropertyDefinition)includeInPlan).SetSwitchValue(1d);
        includeInPlan.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.AnyNonZero;
        this.GetRootPropertyGroup().Add((PropertyDefinition)includeInPlan);
        // CapacityType defaults to the FixedCapacity member name; InitialWorkSchedule switches on
        // it with value 1 and InitialCapacity with value 0.
        EnumProperty capacityType = new EnumProperty("CapacityType", typeof(Dorvetec.DorvetecEnums.CapacityType));
        capacityType.Description = ResourceStrings.IntelligentObjectCapacityTypeDescription();
        capacityType.DisplayName = ResourceStrings.IntelligentObjectCapacityTypeDisplayName();
        capacityType.CategoryName = ResourceStrings.CategoryName_ProcessLogic;
        capacityType.DefaultString = Dorvetec.DorvetecEnums.CapacityType.FixedCapacity.ToString();
        this.GetRootPropertyGroup().Add(capacityType);
        SchedulePropertyDefinition initialWorkSchedule = new SchedulePropertyDefinition("InitialWorkSchedule", Dorvetec.ScheduleType.CapacitySchedule);
        initialWorkSchedule.Description = ResourceStrings.IntelligentObjectInitialWorkScheduleDescription();
        initialWorkSchedule.DisplayName = ResourceStrings.IntelligentObjectInitialWorkScheduleDisplayName();
        initialWorkSchedule.CategoryName = ResourceStrings.CategoryName_ProcessLogic;
        initialWorkSchedule.DefaultString = string.Empty;
        initialWorkSchedule.RequiredValue = false;
        ((PropertyDefinition)initialWorkSchedule).SwitchProperty = (NumericProperty)capacityType;
        initialWorkSchedule.SetSwitchValue(1d);
        initialWorkSchedule.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.AnyNonZero;
        this.GetRootPropertyGroup().Add((PropertyDefinition)initialWorkSchedule);
        // Both exception lists are repeating groups owned by this model and parented to
        // InitialWorkSchedule; their row fields are added to Definitions before the group itself
        // joins the root group.
        RepeatingPropertyDefinition workDayExceptions = new RepeatingPropertyDefinition("WorkDayExceptions", this);
        workDayExceptions.DisplayName = ResourceStrings.IntelligentObjectWorkDayExceptionsDisplayName();
        workDayExceptions.Description = ResourceStrings.IntelligentObjectWorkDayExceptionsDescription();
        workDayExceptions.ParentProperty = initialWorkSchedule;
        workDayExceptions.CategoryName = ResourceStrings.CategoryName_ProcessLogic;
        workDayExceptions.RequiredValue = false;
        DateTimePropertyDefinition workDayDate = new DateTimePropertyDefinition("WorkDayExceptionsDate");
        workDayDate.DisplayName = ResourceStrings.IntelligentObjectWorkDayExceptionsWorkDayExceptionsDateDisplayName();
        workDayDate.Description = ResourceStrings.IntelligentObjectWorkDayExceptionsWorkDayExceptionsDateDescription();
        workDayDate.CategoryName = ResourceStrings.CategoryName_ExceptionDetails;
        workDayDate.RequiredValue = true;
        // The exception date is required and shows no time part.
        workDayDate.SetShowTime(false);
        DayPatternPropertyDefinition workDayPattern = new DayPatternPropertyDefinition("WorkDayExceptionsDayPattern");
        workDayPattern.DisplayName = ResourceStrings.IntelligentObjectWorkDayExceptionsWorkDayExceptionsDayPatternDisplayName();
        workDayPattern.Description = ResourceStrings.IntelligentObjectWorkDayExceptionsWorkDayExceptionsDayPatternDescription();
        workDayPattern.CategoryName = ResourceStrings.CategoryName_ExceptionDetails;
        workDayPattern.DefaultString = string.Empty;
        workDayPattern.RequiredValue = false;
        PropertyDefinition workDayDescription = new PropertyDefinition("WorkDayExceptionsDescription");
        workDayDescription.DisplayName = ResourceStrings.IntelligentObjectWorkDayExceptionsWorkDayExceptionsDescriptionDisplayName();
        workDayDescription.Description = ResourceStrings.IntelligentObjectWorkDayExceptionsWorkDayExceptionsDescriptionDescription();
        workDayDescription.CategoryName = ResourceStrings.CategoryName_ExceptionDetails;
        workDayExceptions.Definitions.Add((PropertyDefinition)workDayDate);
        workDayExceptions.Definitions.Add((PropertyDefinition)workDayPattern);
        workDayExceptions.Definitions.Add((PropertyDefinition)workDayDescription);
        this.GetRootPropertyGroup().Add((PropertyDefinition)workDayExceptions);
        RepeatingPropertyDefinition workPeriodExceptions = new RepeatingPropertyDefinition("WorkPeriodExceptions", this);
        workPeriodExceptions.DisplayName = ResourceStrings.IntelligentObjectWorkPeriodExceptionsDisplayName();
        workPeriodExceptions.Description = ResourceStrings.IntelligentObjectWorkPeriodExceptionsDescription();
        workPeriodExceptions.ParentProperty = initialWorkSchedule;
        workPeriodExceptions.CategoryName = ResourceStrings.CategoryName_ProcessLogic;
        workPeriodExceptions.RequiredValue = false;
        DateTimePropertyDefinition workPeriodStart = new DateTimePropertyDefinition("WorkPeriodExceptionsStartTime");
        workPeriodStart.DisplayName = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsStartTimeDisplayName();
        workPeriodStart.Description = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsStartTimeDescription();
        workPeriodStart.RequiredValue = true;
        workPeriodStart.CategoryName = ResourceStrings.CategoryName_ExceptionDetails;
        DateTimePropertyDefinition workPeriodEnd = new DateTimePropertyDefinition("WorkPeriodExceptionsEndTime");
        workPeriodEnd.DisplayName = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsEndTimeDisplayName();
        workPeriodEnd.Description = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsEndTimeDescription();
        workPeriodEnd.RequiredValue = true;
        workPeriodEnd.CategoryName = ResourceStrings.CategoryName_ExceptionDetails;
        EnumProperty exceptionType = new EnumProperty("WorkPeriodExceptionsExceptionType", typeof(Dorvetec.DorvetecEnums.WorkPeriodExceptionType));
        exceptionType.DisplayName = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsTypeDisplayName();
        exceptionType.Description = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsTypeDescription();
        exceptionType.RequiredValue = true;
        exceptionType.CategoryName = ResourceStrings.CategoryName_ExceptionDetails;
        exceptionType.DefaultString = Dorvetec.DorvetecEnums.WorkPeriodExceptionType.Closed.ToString();
        // The value and cost multiplier are parented to the exception type and switch on it with
        // SwitchValue set to the FixedCapacity name as a string, unlike the numeric SetSwitchValue
        // calls elsewhere.
        NumericProperty exceptionValue = new ExpressionProperty("WorkPeriodExceptionsValue");
        exceptionValue.DefaultString = "0.0";
        exceptionValue.DisplayName = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsValueDisplayName();
        exceptionValue.Description = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsValueDescription();
        exceptionValue.RequiredValue = true;
        exceptionValue.CategoryName = ResourceStrings.CategoryName_ExceptionDetails;
        exceptionValue.ParentProperty = exceptionType;
        ((PropertyDefinition)exceptionValue).SwitchProperty = (NumericProperty)exceptionType;
        exceptionValue.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.AnyNonZero;
        exceptionValue.SwitchValue = Dorvetec.DorvetecEnums.WorkPeriodExceptionType.FixedCapacity.ToString();
        NumericProperty costMultiplier = new ExpressionProperty("WorkPeriodExceptionsCostMultiplier");
        // The cost multiplier defaults to 1.0, while the exception value defaults to 0.0.
        costMultiplier.DefaultString = "1.0";
        costMultiplier.DisplayName = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsCostMultiplierDisplayName();
        costMultiplier.Description = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsCostMultiplierDescription();
        costMultiplier.RequiredValue = true;
        costMultiplier.CategoryName = ResourceStrings.CategoryName_ExceptionDetails;
        costMultiplier.ParentProperty = exceptionType;
        ((PropertyDefinition)costMultiplier).SwitchProperty = (NumericProperty)exceptionType;
        costMultiplier.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.AnyNonZero;
        costMultiplier.SwitchValue = Dorvetec.DorvetecEnums.WorkPeriodExceptionType.FixedCapacity.ToString();
        PropertyDefinition workPeriodDescription = new PropertyDefinition("WorkPeriodExceptionsDescription");
        workPeriodDescription.DisplayName = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsDescriptionDisplayName();
        workPeriodDescription.Description = ResourceStrings.IntelligentObjectWorkPeriodExceptionsWorkPeriodExceptionsDescriptionDescription();
        workPeriodDescription.CategoryName = ResourceStrings.CategoryName_ExceptionDetails;
        workPeriodExceptions.Definitions.Add((PropertyDefinition)workPeriodStart);
        workPeriodExceptions.Definitions.Add((PropertyDefinition)workPeriodEnd);
        workPeriodExceptions.Definitions.Add((PropertyDefinition)exceptionType);
        workPeriodExceptions.Definitions.Add(exceptionValue);
        workPeriodExceptions.Definitions.Add(costMultiplier);
        workPeriodExceptions.Definitions.Add(workPeriodDescription);
        this.GetRootPropertyGroup().Add((PropertyDefinition)workPeriodExceptions);
        ExpressionProperty initialCapacity = new ExpressionProperty(InitialCapacityName);
        initialCapacity.Description = ResourceStrings.IntelligentObjectInitialCapacityDescription();
        initialCapacity.DisplayName = ResourceStrings.IntelligentObjectInitialCapacityDisplayName();
        initialCapacity.CategoryName = ResourceStrings.CategoryName_ProcessLogic;
        // Initial capacity defaults to "1", written without a decimal part unlike the cost
        // defaults.
        initialCapacity.DefaultString = "1";
        ((PropertyDefinition)initialCapacity).SwitchProperty = (NumericProperty)capacityType;
        ((PropertyDefinition)initialCapacity).SetSwitchValue(0d);
        initialCapacity.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.AnyNonZero;
        this.GetRootPropertyGroup().Add((PropertyDefinition)initialCapacity);
        EnumProperty rankingRule = new EnumProperty("RankingRule", typeof(Dorvetec.DorvetecEnums.QueueRanking));
        rankingRule.Description = ResourceStrings.IntelligentObjectRankingRuleDescription();
        rankingRule.DisplayName = ResourceStrings.IntelligentObjectRankingRuleDisplayName();
        rankingRule.CategoryName = ResourceStrings.CategoryName_ProcessLogic;
        // The default string is one of these display names, not an enum member name as used for
        // CapacityType.
        rankingRule.SetValueDisplayNames(new string[]{"First In First Out", "Last In First Out", "Smallest Value First", "Largest Value First"});
        rankingRule.DefaultString = "First In First Out";
        this.GetRootPropertyGroup().Add((PropertyDefinition)rankingRule);
        ExpressionProperty rankingExpression = new ExpressionProperty("RankingExpression");
        rankingExpression.Description = ResourceStrings.IntelligentObjectRankingExpressionDescription();
        rankingExpression.DisplayName = ResourceStrings.IntelligentObjectRankingExpressionDisplayName();
        rankingExpression.ParentProperty = rankingRule;
        rankingExpression.CategoryName = ResourceStrings.CategoryName_ProcessLogic;
        ((PropertyDefinition)rankingExpression).SwitchProperty = (NumericProperty)rankingRule;
        ((PropertyDefinition)rankingExpression).SetSwitchValue(1d);
        // RankingExpression switches on RankingRule with value 1, and it is the only switch in
        // this method using NotEqualToZero instead of AnyNonZero.
        rankingExpression.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqualToZero;
        rankingExpression.RequiredValue = false;
        this.GetRootPropertyGroup().Add((PropertyDefinition)rankingExpression);
        SelectionRuleProperty dynamicSelectionRule = new SelectionRuleProperty("DynamicSelectionRule");
        dynamicSelectionRule.Description = ResourceStrings.IntelligentObjectDynamicSelectionRuleDescription();
        dynamicSelectionRule.DisplayName = ResourceStrings.IntelligentObjectDynamicSelectionRuleDisplayName();
        dynamicSelectionRule.CategoryName = ResourceStrings.CategoryName_ProcessLogic;
        this.GetRootPropertyGroup().Add((PropertyDefinition)dynamicSelectionRule);
        StateReferenceProperty currentSizeIndex = new StateReferenceProperty("CurrentSizeIndex");
        currentSizeIndex.Description = ResourceStrings.IntelligentObjectCurrentSizeIndexDescription();
        currentSizeIndex.DisplayName = ResourceStrings.IntelligentObjectCurrentSizeIndexDisplayName();
        currentSizeIndex.CategoryName = ResourceStrings.CategoryName_PhysicalCharacteristics;
        currentSizeIndex.RequiredValue = false;
        currentSizeIndex.DefaultString = string.Empty;
        ((PropertyDefinition)currentSizeIndex).SetIconVisible(true);
        this.GetRootPropertyGroup().Add((PropertyDefinition)currentSizeIndex);
        // Runs after every root property has been added and before any state is appended.
        this.SetResourceColumnsHidden();
        // States are appended in this order: TraceFlag and Size start at 1, then the allocation
        // queue, CurrentCapacity and Cost.
        StateVariableDefinition traceFlag = new StateVariableDefinition("TraceFlag", false, true, Dorvetec.DorvetecEnums.NumericDataType.Boolean);
        traceFlag.Description = ResourceStrings.IntelligentObjectTraceFlagDescription();
        traceFlag.CurrentValue = 1d;
        this.GetStates().AppendState(traceFlag);
        BoxObject size = new BoxObject("Size", false, false);
        size.Description = ResourceStrings.IntelligentObjectSizeDescription();
        size.CurrentValue = 1d;
        this.GetStates().AppendState(size);
        // The queue uses the AllocationQueueName constant with the ResourceAllocationQueue type,
        // and CanRemove is set to true on it.
        QueueStateDefinition<ResourceAvailabilityChecker> allocationQueue = new QueueStateDefinition<ResourceAvailabilityChecker>(AllocationQueueName, Dorvetec.Containers.QueueStateType.ResourceAllocationQueue);
        allocationQueue.Description = ResourceStrings.IntelligentObjectAllocationQueueDescription();
        allocationQueue.CanRemove = true;
        this.GetStates().AppendState(allocationQueue);
        StateVariableDefinition currentCapacity = new StateVariableDefinition("CurrentCapacity", false, false, Dorvetec.DorvetecEnums.NumericDataType.Integer);
        currentCapacity.Description = ResourceStrings.IntelligentObjectCurrentCapacityDescription();
        this.GetStates().AppendState(currentCapacity);
        RateObject cost = new RateObject("Cost", false, false);
        cost.Description = ResourceStrings.IntelligentObjectCostStateDescription();
        cost.SetUnitType(Dorvetec.DorvetecEnums.UnitType.Currency);
        // The Cost state's first parameter, index 0, gets the localized cost-rate text; Cost also
        // resets when statistics are cleared.
        cost.RenameParameter(0, ResourceStrings.IntelligentObjectCostRateParameterDescription());
        cost.AutoResetWhenStatisticsCleared = true;
        this.GetStates().AppendState(cost);
        // CapacityChanged is registered through GetEvents, separate from the state list.
        EventDefinition capacityChanged = new EventDefinition("CapacityChanged", false);
        capacityChanged.Description = ResourceStrings.IntelligentObjectCapacityChangedEventDescription();
        this.GetEvents().AddEvent(capacityChanged);
        // Processes are created last, after all properties, states and the event exist.
        this.DefineObjectClassElements(Dorvetec.ObjectClass.Object);
    }

    /// <summary>
    /// One private process is created per value of the process enum for the given class. Example:
    /// an enum with three values yields processes for ids 0, 1 and 2, each named by GetProcessName.
    /// </summary>
    protected void DefineObjectClassElements(Dorvetec.ObjectClass objectClass)
    {
        ObjectClassInitializer initializer = new ObjectClassInitializer();
        initializer.ObjectClass = objectClass;
        int upperBound = System.Enum.GetValues(GetInterfaceProcessType(initializer.ObjectClass)).Length;
        for (initializer.Id = 0; initializer.Id < upperBound; initializer.Id++)
        {
            // The callback delegate is built on the first pass and stored in initializer.Callback,
            // so every process receives the same delegate bound to the same initializer; the final
            // false is passed unchanged to CreateProcess.
            this.CreateProcess(GetProcessName(initializer.ObjectClass, initializer.Id), Dorvetec.DorvetecEnums.ElementScope.Private, initializer.Callback ?? (initializer.Callback = new Action<ProcessElement>(initializer.Initialize)), false);
        }
    }

    /// <summary>
    /// A repeating definition gets this model as owner and each child definition is visited
    /// recursively, so nested repeating groups at any depth get the same owner; any other property
    /// type is left untouched.
    /// </summary>
    private void ApplySchemaItem(PropertyDefinition property)
    {
        RepeatingPropertyDefinition repeating = property as RepeatingPropertyDefinition;
        if (repeating != null)
        {
            repeating.SetOwner(this);
            using (List<PropertyDefinition>.Enumerator enumerator = repeating.Definitions.GetDefinitionCursor())
            {
                while (enumerator.MoveNext())
                {
                    this.ApplySchemaItem(enumerator.Current);
                }
            }
        }
    }

    /// <summary>
    /// Reshapes target so its items match source by compare, in source order, using only the
    /// supplied delegates to count, read, insert, move and remove; whatever lies beyond the source
    /// count afterwards is removed. Example: target A,B,C and source B,A give matches 1,0; at index
    /// 0 item 1 moves to 0, giving B,A,C; index 1 then matches; C is removed.
    /// </summary>
    private static void SynchronizeCollections<T, TL, TL2>(TL target, TL2 source,
    ItemRanker<TL> countTarget, ItemLocator<T, TL> itemOfTarget, ItemVisitor<T, TL> insert, IndexedAction<TL> move, System.Comparison<T> compare,
    ItemAction<TL> removeAt, ResultFactory<T, TL> createChild, ItemRanker<TL2> countSource, ItemLocator<T, TL2> itemOfSource)
    {
        int targetCount;
        int sourceCount;
        int[] matches;
        bool[] used;
        // Both counts are taken here. Later inserts and moves do not update targetCount until it
        // is read again before trimming.
        targetCount = countTarget(target);
        sourceCount = countSource(source);
        // matches[i] will hold the target index paired with source item i, or -1; used marks
        // target indices already paired.
        matches = new int[sourceCount];
        used = new bool[targetCount];
        for (int i = 0; i < matches.Length; i++)
        {
            matches[i] = -1;
            // The same position is tried first; targetCount > i keeps the read inside the target.
            if (targetCount > i && !used[i] && compare(itemOfTarget(target, i), itemOfSource(source, i)) == 0)
            {
                matches[i] = i;
                used[i] = true;
            }
            else
            {
                // Otherwise the whole target is scanned; the scan continues after a hit, so
                // matches[i] ends with the last equal unused index it meets.
                for (int j = 0; j < targetCount; j++)
                {
                    if (!used[j] && compare(itemOfTarget(target, j), itemOfSource(source, i)) == 0)
                    {
                        matches[i] = j;
                        used[j] = true;
                    }
                }
            }
        }

        for (int index = 0; index < matches.Length; index++)
        {
            if (matches[index] != index)
            {
                if (matches[index] == -1)
                {
                    // An unmatched source item is inserted at its position, and every recorded
                    // index at or after that position moves up by one to follow the shift.
                    insert(target, index, itemOfSource(source, index));
                    for (int k = 0; k < matches.Length; k++)
                    {
                        if (matches[k] >= index)
                        {
                            matches[k]++;
                        }
                    }
                }
                else
                {
                    // A matched item is moved from its recorded position to this one; recorded
                    // indices are then adjusted, first down for those after the old position, then
                    // up for those at or after the new one.
                    int from;
                    from = matches[index];
                    move(target, from, index);
                    for (int k = 0; k < matches.Length; k++)
                    {
                        if (matches[k] > from)
                        {
                            matches[k]--;
                        }
                    }

                    for (int k = 0; k < matches.Length; k++)
                    {
                        if (matches[k] >= index)
                        {
                            matches[k]++;
                        }
                    }
                }
            }

            // Once position index is settled, createChild pairs the target and source items there;
            // a non-null Primary makes the child lists synchronize by the same rules through
            // CopyCollections, with the child source read as an IList.
            if (createChild != null)
            {
                ResultSet<T, TL> child = createChild(itemOfTarget(target, index), target, itemOfSource(source, index), source);
                if ((object)child.Primary != null)
                {
                    CopyCollections(child.Primary, child.Items, countTarget, itemOfTarget, insert, move, compare, removeAt, createChild);
                }
            }
        }

        // Trailing items are removed from the end, one at a time, while the current target count
        // exceeds the source count.
        targetCount = countTarget(target);
        while (targetCount > sourceCount)
        {
            // Removing from the end keeps the indices of the earlier, already placed items
            // unchanged.
            removeAt(target, targetCount - 1);
            targetCount--;
        }
    }

    /// <summary>
    /// Adapts an IList source to SynchronizeCollections by supplying its Count and indexer, so
    /// nested synchronization reuses the same target delegates as the outer call.
    /// </summary>
    private static void CopyCollections<T, TL>(TL target, IList<T> source,
    ItemRanker<TL> countTarget, ItemLocator<T, TL> itemOfTarget, ItemVisitor<T, TL> insert, IndexedAction<TL> move, System.Comparison<T> compare, ItemAction<TL> removeAt, ResultFactory<T, TL> createChild)
    {
        SynchronizeCollections<T, TL, IList<T>>(target, source, countTarget, itemOfTarget, insert, move, compare, removeAt, createChild,
        items => items.Count,
        (items, index) => items[index]);
    }
}
