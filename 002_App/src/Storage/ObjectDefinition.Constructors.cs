/*
 * Constructs the definition objects of the model: a root definition built from a caller-supplied
 * id, and derived definitions that take a parent, copy its content and get a fresh Guid. Both
 * constructors follow the same sequence. They create the nesting counters and helper objects,
 * build fifteen log-expression publishers, call InitializeDefinition to create the per-definition
 * lists and log collections, then bind fifteen log tables, each to the publisher of the same
 * element type. The root then adds a global network and runs DefineSchema, while the derived form
 * registers with a non-root parent and calls CopyFrom; both end by stamping the current UTC time
 * through TryDefer. A static constructor fixes the root's name and type id, the factories and
 * three Guid sets, and GetDefinition hands out one definition per ServiceContainer.
 */
using System;
using System.Collections.Generic;
using PropertyGrid;

using ElementDefinition = Hosting.ElementDefinition;
using ResourceLogExpression = Tables.ResourceLogExpression;
using ResourceStateLogExpression = Tables.ResourceStateLogExpression;
using ResourceCapacityLogExpression = Tables.ResourceCapacityLogExpression;
using ResourceInfoLogExpression = DataTable2.ResourceInfoLogExpression;
using TransporterLogExpression = Tables.TransporterLogExpression;
using TaskLogExpression = LogExpressions.TaskLogExpression;
using IExpressionColumn = LogExpressions.IExpressionColumn;
using StateObservationExpression = LogExpressions.StateObservationExpression;
using TallyLogExpression = LogExpressions.TallyLogExpression;
using PeriodicOutputStatisticLogExpression = LogExpressions.PeriodicOutputStatisticLogExpression;
using PeriodicStateStatisticLogExpression = LogExpressions.PeriodicStateStatisticLogExpression;
using PeriodicTallyLogExpression = LogExpressions.PeriodicTallyLogExpression;
using ConstraintExpression = Experimentation.ConstraintExpression;
using MaterialUsageLogExpression = Experimentation.MaterialUsageLogExpression;
using InventoryReviewLogExpression = Experimentation.InventoryReviewLogExpression;

using NestingCounter = Support.NestingCounter;
using ServiceContainer = Constraints.ServiceContainer;
using ModelSession = App.Experiments.ModelSession;
using ResourceLogManager = Localization.ResourceLogManager;
using ReportModel = ReplicationRunner.ReportModel;
using LocationData = Schedules.LocationData;
using PropertyRowCollection = Properties2.PropertyRowCollection;
using StringReplacementChange = AllocationModel.StringReplacementChange;
using ChangeDescription = AllocationModel.ChangeDescription;
using CallbackSource = Calendars.CallbackSource;
using ModelHelperAddInManager = ModelHelpers.ModelHelperAddInManager;
using PlanAdapter = AllocationModel.PlanAdapter;
using ComparisonWarningTable = PeriodicStatistics.ComparisonWarningTable;
using ScriptStepCollection = Xml.ScriptStepCollection;
using ScriptHostSettings = Xml.ScriptHostSettings;
using ScriptContentBuilder = Xml.ScriptContentBuilder;
using ExternalNodeCollection = App.Collections.ExternalNodeCollection;
using ModelElementList = App.Collections.ModelElementList;
using NetworkElement = App.Inventory.NetworkElement;
using NetworkDefinition = App.Inventory.NetworkDefinition;
using ResourceStrings = Localization.ResourceStrings;
using FacilityNode = Nodes.FacilityNode;
using RouteLink = Nodes.RouteLink;
using ProcessElement = Definitions.ProcessElement;
using TokenInstance = Definitions.TokenInstance;
using ChangeoverMatrixCollection = Constraints.ChangeoverMatrixCollection;
using FunctionTableCollection = Schedules.FunctionTableCollection;
using ExpressionPickupLog = Properties.ExpressionPickupLog;
using ResourceStateLogExpressionList = Properties.ResourceStateLogExpressionList;
using ResourceCapacityLogExpressionList = AllocationModel.ResourceCapacityLogExpressionList;
using ResourceInfoLogExpressionList = AllocationModel.ResourceInfoLogExpressionList;
using TaskLogExpressionCollection = PeriodicStatistics.TaskLogExpressionCollection;
using MapHeaderBlock = PeriodicStatistics.MapHeaderBlock;
using ConstraintExpressionList = Allocation.ConstraintExpressionList;
using TransporterLogExpressions = ModelHelpers.TransporterLogExpressions;
using MaterialUsageLogExpressions = PeriodicStatistics.MaterialUsageLogExpressions;
using InventoryReviewLogExpressions = Allocation.InventoryReviewLogExpressions;
using StateObservationExpressions = PeriodicStatistics.StateObservationExpressions;
using TallyLogExpressionCollection = PeriodicStatistics.TallyLogExpressionCollection;
using PeriodicOutputStatisticLogExpressions = PeriodicStatistics.PeriodicOutputStatisticLogExpressions;
using PeriodicStateStatisticLogExpressions = PeriodicStatistics.PeriodicStateStatisticLogExpressions;
using PeriodicTallyLogExpressions = PeriodicStatistics.PeriodicTallyLogExpressions;
using PropertyBagDefinition = Bindings.ObjectDefinition;
using ElementScope = Dorvetec.DorvetecEnums.ElementScope;
using NetworkLinksType = Dorvetec.DorvetecEnums.NetworkLinksType;

namespace Storage
{
    internal partial class ObjectDefinition : ElementDefinition, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        /// <summary>
        /// Starts as string.Empty rather than null, so string operations on it before any
        /// assignment do not throw a NullReferenceException.
        /// </summary>
        private string author = string.Empty;
        /// <summary>
        /// Keyed by string with the default Dictionary comparer, which is ordinal and
        /// case-sensitive, so two keys that differ only in case are separate entries. Indexing a
        /// missing key throws KeyNotFoundException, while TryGetValue just returns false. The field
        /// is readonly, so the dictionary instance stays fixed even though its contents change.
        /// </summary>
        private readonly Dictionary<string, ResourceLogExpression> tagDictionary = new Dictionary<string, ResourceLogExpression>();
        /// <summary>
        /// Same rules as tagDictionary (ordinal, case-sensitive keys and a fixed dictionary
        /// instance), but the values are TaskLogExpression entries.
        /// </summary>
        private readonly Dictionary<string, TaskLogExpression> stateDictionary = new Dictionary<string, TaskLogExpression>();
        /// <summary>
        /// Public and readonly: other code can add to or remove from this list but cannot replace
        /// it with another list, so a reference taken to it stays valid for the life of the
        /// definition.
        /// </summary>
        public readonly List<ChildDefinition> Subdefinitions = new List<ChildDefinition>();

        /// <summary>
        /// Holds Guid.Empty only until InitializeDefinition runs. The root constructor then stores
        /// the id it was given, and the derived constructor stores Guid.NewGuid().
        /// </summary>
        private Guid definitionGuid = Guid.Empty;

        /// <summary>
        /// Define any custom code for returning the class definition
        /// </summary>
        public virtual ObjectDefinition CreateNewBaseClassDefinition()
        {
            // The derived constructor calls this virtual method while it is still running. An
            // override therefore executes before the overriding class's own constructor body, so
            // it can rely only on that class's field initializers, not on anything its constructor
            // assigns.
            return null;
        }

        /// <summary>
        /// These two counters have no exit action, unlike the counters the constructors create with
        /// handlers.
        /// </summary>
        private readonly NestingCounter eventHub = new NestingCounter(null);
        /// <summary>
        /// Public and readonly, so all callers share this one counter instance and none can replace
        /// it with a counter that has an exit action.
        /// </summary>
        public readonly NestingCounter PendingEvents = new NestingCounter(null);
        /// <summary>
        /// A set, so adding a definition that is already present leaves a single entry rather than
        /// a duplicate.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ObjectDefinition> explicitlySelectedObjects = new System.Collections.Generic.HashSet<ObjectDefinition>();
        /// <summary>
        /// Entries are declared nullable, so any slot may hold null and readers must check before
        /// using its value.
        /// </summary>
        private readonly System.Collections.Generic.List<LocationData?> nodeTimes=new System.Collections.Generic.List<LocationData?>();
        /// <summary>
        /// A list rather than a set, so insertion order is kept and the same row collection can
        /// appear more than once.
        /// </summary>
        private readonly System.Collections.Generic.List<PropertyRowCollection> initialValuesOverrides=new System.Collections.Generic.List<PropertyRowCollection>();
        /// <summary>
        /// A stack, so the definition pushed most recently is the first one popped.
        /// </summary>
        private readonly System.Collections.Generic.Stack<ObjectDefinition> definitionStack=new System.Collections.Generic.Stack<ObjectDefinition>();
        private string categoryName = string.Empty;
        private string description = string.Empty;
        /// <summary>
        /// Values are stored as object, so each reader must cast to the type the writer stored; a
        /// wrong cast fails at run time, not at compile time.
        /// </summary>
        private readonly Dictionary<string, object> cache = new Dictionary<string, object>();
        /// <summary>
        /// Unlike the dictionaries above, this field and changeDescriptions below are not readonly,
        /// so the list object itself can be reassigned; a reference held across such a reassignment
        /// would point at the old list.
        /// </summary>
        private List<StringReplacementChange> deferredAssignments = new List<StringReplacementChange>();
        private List<ChangeDescription> changeDescriptions = new List<ChangeDescription>();
        /// <summary>
        /// Starts at 1, not 0.
        /// </summary>
        private int instanceCounter = 1;
        /// <summary>
        /// On by default, so every new definition starts with bound-table log exporting enabled
        /// until something turns it off.
        /// </summary>
        private bool automaticBoundTableLogExporting = true;
        private int availableForExpressRevision = -1;
        /// <summary>
        /// These four flags all start true for every new definition, root or derived, since neither
        /// constructor assigns them.
        /// </summary>
        private bool isPublished = true;
        private bool isImported = true;
        private bool isExportable = true;
        private bool isDefault = true;
        /// <summary>
        /// Two separate defaults: comparisonTolerance starts at 1e-09 and pivotY at the
        /// thousand-times-smaller 1e-12. Neither constructor changes them, so changing one leaves
        /// the other as is.
        /// </summary>
        private double comparisonTolerance = 1e-09;
        private double pivotY = 1e-12;
        /// <summary>
        /// Separate readonly lock objects, so the object locked on never changes for the life of
        /// the definition, and holding one of the two locks does not block code that takes only the
        /// other.
        /// </summary>
        private readonly object folderLock = new object();
        private readonly object archiveLock = new object();
        private string savedName = "";

        /// <summary>
        /// Builds the root definition with a caller-supplied id. Order matters: the guards and
        /// publishers come first, then InitializeDefinition creates the log collections, then the
        /// tables are bound, then the global network is added, then the schema is defined. Moving
        /// DefineSchema or the network above the tables would run them before the logs exist.
        /// </summary>
        protected ObjectDefinition(string definitionName, ModelSession session, Guid definitionId, ServiceContainer appContext = null)
            : base(definitionName, appContext ?? session.GetAppContext())
        {
            // The root constructor gives BusyGuard, listChangeGuard and cacheGuard the plain
            // OnBusyGuardExit, OnListChangeGuardExit and OnCacheGuardExit handlers. The derived
            // constructor substitutes its own handlers for these three.
            BusyGuard = new NestingCounter(new Action(OnBusyGuardExit));
            classRegistry = new CallbackSource(this);
            // OnBulkChangeExit is the one handler both constructors give this counter, so
            // bulk-change exit behaves the same for root and derived definitions.
            constraintSettings = new NestingCounter(new Action(OnBulkChangeExit));
            listChangeGuard = new NestingCounter(new Action(OnListChangeGuardExit));
            cacheGuard = new NestingCounter(new Action(OnCacheGuardExit));
            // These helpers each take this as their owner and are created before
            // InitializeDefinition runs. A helper constructor that touched the log collections at
            // this point would not see the collections this definition ends up with.
            animationLayout = new ModelHelperAddInManager(this);
            randomStreams = new PlanAdapter(this);
            // This is the table GetCompilationCache returns. A new one is built for each
            // definition, so compiled comparison expressions are cached per definition and not
            // shared across definitions.
            graphicsSettings = new ComparisonWarningTable(this);
            conveyorSettings = new ScriptStepCollection(this);
            portSettings = new ScriptHostSettings(this);
            libraryWriter = new ScriptContentBuilder(this);
            // Each `??=` fills a static DelegateCache slot only while it is null. The first
            // construction creates the selector delegate, and every later definition reuses that
            // same instance. Only the resource usage and task publishers (A and D) get capture and
            // restore callbacks; the others pass null for both.
            elementPublisherA = new LogExpressionEventSource<ResourceLogExpression>(this, getAnimationSettings(), DelegateCache.ResourceUsageLogExpressionsSelector ??= DelegateCache.Instance.SelectResourceUsageLogExpressions, detachElement, restoreElement);
            elementPublisherB = new LogExpressionEventSource<ResourceStateLogExpression>(this, getTagCollection(), DelegateCache.ResourceStateLogExpressionsSelector ??= DelegateCache.Instance.SelectResourceStateLogExpressions, null, null);
            elementPublisherC = new LogExpressionEventSource<ResourceCapacityLogExpression>(this, getDataCollection(), DelegateCache.ResourceCapacityLogExpressionsSelector ??= DelegateCache.Instance.SelectResourceCapacityLogExpressions, null, null);
            elementPublisherD = new LogExpressionEventSource<TaskLogExpression>(this, getStateCollection(), DelegateCache.TaskLogExpressionsSelector ??= DelegateCache.Instance.SelectTaskLogExpressions, detachState, restoreState);
            // Publisher E is typed by the IExpressionColumn interface rather than a concrete log
            // expression class, so the Task State log accepts any column type that implements that
            // interface.
            elementPublisherE = new LogExpressionEventSource<IExpressionColumn>(this, getStatisticsSettings(), DelegateCache.TaskStateLogExpressionsSelector ??= DelegateCache.Instance.SelectTaskStateLogExpressions, null, null);
            elementPublisherF = new LogExpressionEventSource<ResourceInfoLogExpression>(this, getSourceCollection(), DelegateCache.ResourceInfoLogExpressionsSelector ??= DelegateCache.Instance.SelectResourceInfoLogExpressions, null, null);
            elementPublisherG = new LogExpressionEventSource<ConstraintExpression>(this, getExpressionStore(), DelegateCache.ConstraintLogExpressionsSelector ??= DelegateCache.Instance.SelectConstraintLogExpressions, null, null);
            elementPublisherH = new LogExpressionEventSource<TransporterLogExpression>(this, getResourceSettings(), DelegateCache.TransporterUsageLogExpressionsSelector ??= DelegateCache.Instance.SelectTransporterUsageLogExpressions, null, null);
            elementPublisherI = new LogExpressionEventSource<MaterialUsageLogExpression>(this, getViewSettings(), DelegateCache.MaterialUsageLogExpressionsSelector ??= DelegateCache.Instance.SelectMaterialUsageLogExpressions, null, null);
            elementPublisherJ = new LogExpressionEventSource<InventoryReviewLogExpression>(this, getTaskSettings(), DelegateCache.InventoryReviewLogExpressionsSelector ??= DelegateCache.Instance.SelectInventoryReviewLogExpressions, null, null);
            // From K onward the collection getters use capitalised Get names, and the names do not
            // match the element types: GetResourceCollection feeds the StateObservationExpression
            // publisher, and GetNodeCollection feeds the TallyLogExpression one. Follow the
            // pairings in this list, not the getter names, when adding or moving a log.
            elementPublisherK = new LogExpressionEventSource<StateObservationExpression>(this, GetResourceCollection(), DelegateCache.StateObservationLogExpressionsSelector ??= DelegateCache.Instance.SelectStateObservationLogExpressions, null, null);
            elementPublisherL = new LogExpressionEventSource<TallyLogExpression>(this, GetNodeCollection(), DelegateCache.TallyObservationLogExpressionsSelector ??= DelegateCache.Instance.SelectTallyObservationLogExpressions, null, null);
            elementPublisherM = new LogExpressionEventSource<PeriodicOutputStatisticLogExpression>(this, GetLinkCollection(), DelegateCache.PeriodicOutputStatisticLogExpressionsSelector ??= DelegateCache.Instance.SelectPeriodicOutputStatisticLogExpressions, null, null);
            elementPublisherN = new LogExpressionEventSource<PeriodicStateStatisticLogExpression>(this, GetRouteCollection(), DelegateCache.PeriodicStateStatisticLogExpressionsSelector ??= DelegateCache.Instance.SelectPeriodicStateStatisticLogExpressions, null, null);
            elementPublisherO = new LogExpressionEventSource<PeriodicTallyLogExpression>(this, GetPathCollection(), DelegateCache.PeriodicTallyStatisticLogExpressionsSelector ??= DelegateCache.Instance.SelectPeriodicTallyStatisticLogExpressions, null, null);
            // InitializeDefinition never assigns Nodes, so the collection created here survives
            // that call. Both constructors create it in this same position, just before
            // InitializeDefinition.
            Nodes = new ExternalNodeCollection(this);
            // The root passes true for initialized and has no parent. The derived constructor
            // passes false and a parent.
            InitializeDefinition(session, definitionId, true, null);
            // The tables are built after InitializeDefinition because it creates the collection
            // objects that each table is paired with. Each table is also paired with the publisher
            // of the same element type built above, so the two lists must stay in step: table N
            // uses collection N and publisherN.
            statisticsTable = new ElementListBinding<ResourceLogExpression>("Resource Usage Log", this, DelegateCache.ResourceUsageLogSelector ??= DelegateCache.Instance.SelectResourceUsageLog, getAnimationSettings(), elementPublisherA, DelegateCache.ReportResourceUsageLogSelector ??= DelegateCache.Instance.SelectReportResourceUsageLog);
            // Each binding takes a display name, this definition, a row selector, the collection,
            // the matching publisher and a report selector. Field names do not follow log names;
            // for example, eventTable holds the Resource State Log and counterTable the Task Log,
            // so find a log by its display string.
            eventTable = new ElementListBinding<ResourceStateLogExpression>("Resource State Log", this, DelegateCache.ResourceStateLogSelector ??= DelegateCache.Instance.SelectResourceStateLog, getTagCollection(), elementPublisherB, DelegateCache.ReportResourceStateLogSelector ??= DelegateCache.Instance.SelectReportResourceStateLog);
            stateTable = new ElementListBinding<ResourceCapacityLogExpression>("Resource Capacity Log", this, DelegateCache.ResourceCapacityLogSelector ??= DelegateCache.Instance.SelectResourceCapacityLog, getDataCollection(), elementPublisherC, DelegateCache.ReportResourceCapacityLogSelector ??= DelegateCache.Instance.SelectReportResourceCapacityLog);
            // counterTable, the Task Log, is bound to publisher D, one of only two publishers
            // built with capture and restore callbacks (detachState and restoreState). The other
            // is publisher A on statisticsTable.
            counterTable = new ElementListBinding<TaskLogExpression>("Task Log", this, DelegateCache.TaskLogSelector ??= DelegateCache.Instance.SelectTaskLog, getStateCollection(), elementPublisherD, DelegateCache.ReportTaskLogSelector ??= DelegateCache.Instance.SelectReportTaskLog);
            timerTable = new ElementListBinding<IExpressionColumn>("Task State Log", this, DelegateCache.TaskStateLogSelector ??= DelegateCache.Instance.SelectTaskStateLog, getStatisticsSettings(), elementPublisherE, DelegateCache.ReportTaskStateLogSelector ??= DelegateCache.Instance.SelectReportTaskStateLog);
            // queueTable's element type, ResourceInfoLogExpression, comes from the DataTable2
            // alias, whereas the other resource log types come from the Tables namespace.
            queueTable = new ElementListBinding<ResourceInfoLogExpression>("Resource Info Log", this, DelegateCache.ResourceInfoLogSelector ??= DelegateCache.Instance.SelectResourceInfoLog, getSourceCollection(), elementPublisherF, DelegateCache.ReportResourceInfoLogSelector ??= DelegateCache.Instance.SelectReportResourceInfoLog);
            resourceTable = new ElementListBinding<ConstraintExpression>("Constraint Log", this, DelegateCache.ConstraintLogSelector ??= DelegateCache.Instance.SelectConstraintLog, getExpressionStore(), elementPublisherG, DelegateCache.ReportConstraintLogSelector ??= DelegateCache.Instance.SelectReportConstraintLog);
            entityTable = new ElementListBinding<TransporterLogExpression>("Transporter Usage Log", this, DelegateCache.TransporterUsageLogSelector ??= DelegateCache.Instance.SelectTransporterUsageLog, getResourceSettings(), elementPublisherH, DelegateCache.ReportTransporterUsageLogSelector ??= DelegateCache.Instance.SelectReportTransporterUsageLog);
            routeTable = new ElementListBinding<MaterialUsageLogExpression>("Material Usage Log", this, DelegateCache.MaterialUsageLogSelector ??= DelegateCache.Instance.SelectMaterialUsageLog, getViewSettings(), elementPublisherI, DelegateCache.ReportMaterialUsageLogSelector ??= DelegateCache.Instance.SelectReportMaterialUsageLog);
            valueTable = new ElementListBinding<InventoryReviewLogExpression>("Inventory Review Log", this, DelegateCache.InventoryReviewLogSelector ??= DelegateCache.Instance.SelectInventoryReviewLog, getTaskSettings(), elementPublisherJ, DelegateCache.ReportInventoryReviewLogSelector ??= DelegateCache.Instance.SelectReportInventoryReviewLog);
            flagTable = new ElementListBinding<StateObservationExpression>("State Observation Log", this, DelegateCache.StateObservationLogSelector ??= DelegateCache.Instance.SelectStateObservationLog, GetResourceCollection(), elementPublisherK, DelegateCache.ReportStateObservationLogSelector ??= DelegateCache.Instance.SelectReportStateObservationLog);
            summaryTable = new ElementListBinding<TallyLogExpression>("Tally Observation Log", this, DelegateCache.TallyObservationLogSelector ??= DelegateCache.Instance.SelectTallyObservationLog, GetNodeCollection(), elementPublisherL, DelegateCache.ReportTallyObservationLogSelector ??= DelegateCache.Instance.SelectReportTallyObservationLog);
            logTable = new ElementListBinding<PeriodicOutputStatisticLogExpression>("Periodic Output Statistic Log", this, DelegateCache.PeriodicOutputStatisticLogSelector ??= DelegateCache.Instance.SelectPeriodicOutputStatisticLog, GetLinkCollection(), elementPublisherM, DelegateCache.ReportPeriodicOutputStatisticLogSelector ??= DelegateCache.Instance.SelectReportPeriodicOutputStatisticLog);
            metricTable = new ElementListBinding<PeriodicStateStatisticLogExpression>("Periodic State Statistic Log", this, DelegateCache.PeriodicStateStatisticLogSelector ??= DelegateCache.Instance.SelectPeriodicStateStatisticLog, GetRouteCollection(), elementPublisherN, DelegateCache.ReportPeriodicStateStatisticLogSelector ??= DelegateCache.Instance.SelectReportPeriodicStateStatisticLog);
            // historyTable is the last of the fifteen. A new log type needs a collection in
            // InitializeDefinition, a publisher and a table, and it must be added in both
            // constructors, each with its own selector slots.
            historyTable = new ElementListBinding<PeriodicTallyLogExpression>("Periodic Tally Statistic Log", this, DelegateCache.PeriodicTallyStatisticLogSelector ??= DelegateCache.Instance.SelectPeriodicTallyStatisticLog, GetPathCollection(), elementPublisherO, DelegateCache.ReportPeriodicTallyStatisticLogSelector ??= DelegateCache.Instance.SelectReportPeriodicTallyStatisticLog);
            // Every root definition gets a public global network. It uses the shared global-scope
            // network definition found through this definition's Context.
            NetworkElement globalNetwork = AddElement<NetworkElement>(NetworkDefinition.FindDefinition(NetworkDefinition.GlobalScope, Context), ElementScope.Public);
            // The description text comes from ResourceStrings.DescriptionForGlobal in the
            // Localization namespace rather than from a literal in this file.
            globalNetwork.Description = ResourceStrings.DescriptionForGlobal();
            // The links type is stored as the enum's string form, so this assigns the text of
            // AllLinks rather than the enum value.
            globalNetwork.LinksType().StringValue = NetworkLinksType.AllLinks.ToString();
            // Schema definition runs under a suspension scope. Any notifications it would raise
            // are held until the scope is disposed at the closing brace.
            using (BeginSuspension())
            {
                // Only the root constructor calls DefineSchema. The derived constructor gets its
                // content through CopyFrom instead.
                DefineSchema();
            }
            // Records creation time as the current UTC time from the default author's clock. It
            // runs after the schema exists, as the last step.
            TryDefer(ResolveDefaultAuthor().GetProvider().RightNowUTC);
        }

        /// <summary>
        /// Builds a definition derived from parentClass. Unlike the root constructor, the whole
        /// body runs inside one suspension scope, so nothing set up here is announced piecemeal. It
        /// always gets a fresh Guid, so two definitions derived from the same parent never share an
        /// id.
        /// </summary>
        public ObjectDefinition(string name, ModelSession session, ObjectDefinition parentClass, ServiceContainer appContext = null)
            : base(name, appContext ?? session.GetAppContext())
        {
            // The using statement disposes the suspension even if a step inside throws, so a
            // failed derived construction does not leave the suspension open.
            using (BeginSuspension())
            {
                // The derived form registers its own exit handlers for BusyGuard, listChangeGuard
                // and cacheGuard. constraintSettings uses the same handler as the root.
                BusyGuard = new NestingCounter(new Action(OnDerivedBusyGuardExit));
                classRegistry = new CallbackSource(this);
                constraintSettings = new NestingCounter(new Action(OnBulkChangeExit));
                listChangeGuard = new NestingCounter(new Action(OnDerivedListChangeGuardExit));
                cacheGuard = new NestingCounter(new Action(OnDerivedCacheGuardExit));
                // These helper objects match the root constructor's one for one. A change to
                // either list must be made in both constructors.
                animationLayout = new ModelHelperAddInManager(this);
                randomStreams = new PlanAdapter(this);
                graphicsSettings = new ComparisonWarningTable(this);
                conveyorSettings = new ScriptStepCollection(this);
                portSettings = new ScriptHostSettings(this);
                libraryWriter = new ScriptContentBuilder(this);
                // Same shape as the root constructor, but every publisher takes a separate set of
                // cached selectors (the ...B slots). The resource usage and task publishers use
                // the Derived capture and restore callbacks.
                elementPublisherA = new LogExpressionEventSource<ResourceLogExpression>(this, getAnimationSettings(), DelegateCache.ResourceUsageLogExpressionsSelectorB ??= DelegateCache.Instance.SelectResourceUsageLogExpressionsB, detachElement, restoreElement);
                // The B selector slots are static fields separate from the root's slots, so root
                // and derived definitions each reuse their own cached delegate instances and never
                // the other's.
                elementPublisherB = new LogExpressionEventSource<ResourceStateLogExpression>(this, getTagCollection(), DelegateCache.ResourceStateLogExpressionsSelectorB ??= DelegateCache.Instance.SelectResourceStateLogExpressionsB, null, null);
                elementPublisherC = new LogExpressionEventSource<ResourceCapacityLogExpression>(this, getDataCollection(), DelegateCache.ResourceCapacityLogExpressionsSelectorB ??= DelegateCache.Instance.SelectResourceCapacityLogExpressionsB, null, null);
                elementPublisherD = new LogExpressionEventSource<TaskLogExpression>(this, getStateCollection(), DelegateCache.TaskLogExpressionsSelectorB ??= DelegateCache.Instance.SelectTaskLogExpressionsB, detachState, restoreState);
                elementPublisherE = new LogExpressionEventSource<IExpressionColumn>(this, getStatisticsSettings(), DelegateCache.TaskStateLogExpressionsSelectorB ??= DelegateCache.Instance.SelectTaskStateLogExpressionsB, null, null);
                elementPublisherF = new LogExpressionEventSource<ResourceInfoLogExpression>(this, getSourceCollection(), DelegateCache.ResourceInfoLogExpressionsSelectorB ??= DelegateCache.Instance.SelectResourceInfoLogExpressionsB, null, null);
                elementPublisherG = new LogExpressionEventSource<ConstraintExpression>(this, getExpressionStore(), DelegateCache.ConstraintLogExpressionsSelectorB ??= DelegateCache.Instance.SelectConstraintLogExpressionsB, null, null);
                elementPublisherH = new LogExpressionEventSource<TransporterLogExpression>(this, getResourceSettings(), DelegateCache.TransporterUsageLogExpressionsSelectorB ??= DelegateCache.Instance.SelectTransporterUsageLogExpressionsB, null, null);
                elementPublisherI = new LogExpressionEventSource<MaterialUsageLogExpression>(this, getViewSettings(), DelegateCache.MaterialUsageLogExpressionsSelectorB ??= DelegateCache.Instance.SelectMaterialUsageLogExpressionsB, null, null);
                elementPublisherJ = new LogExpressionEventSource<InventoryReviewLogExpression>(this, getTaskSettings(), DelegateCache.InventoryReviewLogExpressionsSelectorB ??= DelegateCache.Instance.SelectInventoryReviewLogExpressionsB, null, null);
                elementPublisherK = new LogExpressionEventSource<StateObservationExpression>(this, GetResourceCollection(), DelegateCache.StateObservationLogExpressionsSelectorB ??= DelegateCache.Instance.SelectStateObservationLogExpressionsB, null, null);
                elementPublisherL = new LogExpressionEventSource<TallyLogExpression>(this, GetNodeCollection(), DelegateCache.TallyObservationLogExpressionsSelectorB ??= DelegateCache.Instance.SelectTallyObservationLogExpressionsB, null, null);
                elementPublisherM = new LogExpressionEventSource<PeriodicOutputStatisticLogExpression>(this, GetLinkCollection(), DelegateCache.PeriodicOutputStatisticLogExpressionsSelectorB ??= DelegateCache.Instance.SelectPeriodicOutputStatisticLogExpressionsB, null, null);
                elementPublisherN = new LogExpressionEventSource<PeriodicStateStatisticLogExpression>(this, GetRouteCollection(), DelegateCache.PeriodicStateStatisticLogExpressionsSelectorB ??= DelegateCache.Instance.SelectPeriodicStateStatisticLogExpressionsB, null, null);
                elementPublisherO = new LogExpressionEventSource<PeriodicTallyLogExpression>(this, GetPathCollection(), DelegateCache.PeriodicTallyStatisticLogExpressionsSelectorB ??= DelegateCache.Instance.SelectPeriodicTallyStatisticLogExpressionsB, null, null);
                // When no parent is given, CreateNewBaseClassDefinition is asked for one. Its base
                // version returns null, so only an override can supply a parent here.
                if (parentClass == null)
                {
                    parentClass = CreateNewBaseClassDefinition();
                }
                // As in the root constructor, Nodes is created just before InitializeDefinition,
                // which leaves it untouched.
                Nodes = new ExternalNodeCollection(this);
                // The derived definition is never marked initialized here, and its ParentFacility
                // becomes parentClass.
                InitializeDefinition(session, Guid.NewGuid(), false, parentClass);
                // The same fifteen log tables are created as in the root constructor, with their
                // own cached projection delegates (the ...B slots). They are created before
                // CopyFrom, so copied content has tables to land in.
                statisticsTable = new ElementListBinding<ResourceLogExpression>("Resource Usage Log", this, DelegateCache.ResourceUsageLogSelectorB ??= DelegateCache.Instance.SelectResourceUsageLogB, getAnimationSettings(), elementPublisherA, DelegateCache.ReportResourceUsageLogSelectorB ??= DelegateCache.Instance.SelectReportResourceUsageLogB);
                // The display names are identical to the root's tables, so root and derived
                // definitions expose their logs under the same names even though their row and
                // report selectors come from different cached slots.
                eventTable = new ElementListBinding<ResourceStateLogExpression>("Resource State Log", this, DelegateCache.ResourceStateLogSelectorB ??= DelegateCache.Instance.SelectResourceStateLogB, getTagCollection(), elementPublisherB, DelegateCache.ReportResourceStateLogSelectorB ??= DelegateCache.Instance.SelectReportResourceStateLogB);
                stateTable = new ElementListBinding<ResourceCapacityLogExpression>("Resource Capacity Log", this, DelegateCache.ResourceCapacityLogSelectorB ??= DelegateCache.Instance.SelectResourceCapacityLogB, getDataCollection(), elementPublisherC, DelegateCache.ReportResourceCapacityLogSelectorB ??= DelegateCache.Instance.SelectReportResourceCapacityLogB);
                counterTable = new ElementListBinding<TaskLogExpression>("Task Log", this, DelegateCache.TaskLogSelectorB ??= DelegateCache.Instance.SelectTaskLogB, getStateCollection(), elementPublisherD, DelegateCache.ReportTaskLogSelectorB ??= DelegateCache.Instance.SelectReportTaskLogB);
                timerTable = new ElementListBinding<IExpressionColumn>("Task State Log", this, DelegateCache.TaskStateLogSelectorB ??= DelegateCache.Instance.SelectTaskStateLogB, getStatisticsSettings(), elementPublisherE, DelegateCache.ReportTaskStateLogSelectorB ??= DelegateCache.Instance.SelectReportTaskStateLogB);
                queueTable = new ElementListBinding<ResourceInfoLogExpression>("Resource Info Log", this, DelegateCache.ResourceInfoLogSelectorB ??= DelegateCache.Instance.SelectResourceInfoLogB, getSourceCollection(), elementPublisherF, DelegateCache.ReportResourceInfoLogSelectorB ??= DelegateCache.Instance.SelectReportResourceInfoLogB);
                resourceTable = new ElementListBinding<ConstraintExpression>("Constraint Log", this, DelegateCache.ConstraintLogSelectorB ??= DelegateCache.Instance.SelectConstraintLogB, getExpressionStore(), elementPublisherG, DelegateCache.ReportConstraintLogSelectorB ??= DelegateCache.Instance.SelectReportConstraintLogB);
                entityTable = new ElementListBinding<TransporterLogExpression>("Transporter Usage Log", this, DelegateCache.TransporterUsageLogSelectorB ??= DelegateCache.Instance.SelectTransporterUsageLogB, getResourceSettings(), elementPublisherH, DelegateCache.ReportTransporterUsageLogSelectorB ??= DelegateCache.Instance.SelectReportTransporterUsageLogB);
                routeTable = new ElementListBinding<MaterialUsageLogExpression>("Material Usage Log", this, DelegateCache.MaterialUsageLogSelectorB ??= DelegateCache.Instance.SelectMaterialUsageLogB, getViewSettings(), elementPublisherI, DelegateCache.ReportMaterialUsageLogSelectorB ??= DelegateCache.Instance.SelectReportMaterialUsageLogB);
                valueTable = new ElementListBinding<InventoryReviewLogExpression>("Inventory Review Log", this, DelegateCache.InventoryReviewLogSelectorB ??= DelegateCache.Instance.SelectInventoryReviewLogB, getTaskSettings(), elementPublisherJ, DelegateCache.ReportInventoryReviewLogSelectorB ??= DelegateCache.Instance.SelectReportInventoryReviewLogB);
                flagTable = new ElementListBinding<StateObservationExpression>("State Observation Log", this, DelegateCache.StateObservationLogSelectorB ??= DelegateCache.Instance.SelectStateObservationLogB, GetResourceCollection(), elementPublisherK, DelegateCache.ReportStateObservationLogSelectorB ??= DelegateCache.Instance.SelectReportStateObservationLogB);
                summaryTable = new ElementListBinding<TallyLogExpression>("Tally Observation Log", this, DelegateCache.TallyObservationLogSelectorB ??= DelegateCache.Instance.SelectTallyObservationLogB, GetNodeCollection(), elementPublisherL, DelegateCache.ReportTallyObservationLogSelectorB ??= DelegateCache.Instance.SelectReportTallyObservationLogB);
                logTable = new ElementListBinding<PeriodicOutputStatisticLogExpression>("Periodic Output Statistic Log", this, DelegateCache.PeriodicOutputStatisticLogSelectorB ??= DelegateCache.Instance.SelectPeriodicOutputStatisticLogB, GetLinkCollection(), elementPublisherM, DelegateCache.ReportPeriodicOutputStatisticLogSelectorB ??= DelegateCache.Instance.SelectReportPeriodicOutputStatisticLogB);
                metricTable = new ElementListBinding<PeriodicStateStatisticLogExpression>("Periodic State Statistic Log", this, DelegateCache.PeriodicStateStatisticLogSelectorB ??= DelegateCache.Instance.SelectPeriodicStateStatisticLogB, GetRouteCollection(), elementPublisherN, DelegateCache.ReportPeriodicStateStatisticLogSelectorB ??= DelegateCache.Instance.SelectReportPeriodicStateStatisticLogB);
                historyTable = new ElementListBinding<PeriodicTallyLogExpression>("Periodic Tally Statistic Log", this, DelegateCache.PeriodicTallyStatisticLogSelectorB ??= DelegateCache.Instance.SelectPeriodicTallyStatisticLogB, GetPathCollection(), elementPublisherO, DelegateCache.ReportPeriodicTallyStatisticLogSelectorB ??= DelegateCache.Instance.SelectReportPeriodicTallyStatisticLogB);
                // Only a non-root parent lists this definition among its Children. A root parent
                // does not track what derives from it.
                if (!parentClass.IsRoot())
                {
                    // The parent's Children list was created by its own InitializeDefinition with
                    // capacity 2. Adding a third child only makes the list grow; it does not fail.
                    parentClass.Children.Add(this);
                }
                // Copying from the parent happens after this definition has been registered with a
                // non-root parent and all tables exist.
                CopyFrom(parentClass);
                // ResourceLogic is taken directly from the parent only when the parent is the
                // root.
                if (parentClass != null && parentClass.IsRoot())
                {
                    // For a non-root parent this assignment is skipped, and ResourceLogic keeps
                    // whatever value CopyFrom left.
                    ResourceLogic = parentClass.ResourceLogic;
                }
                // Stamps the creation time as the last step, still inside the suspension scope.
                TryDefer(ResolveDefaultAuthor().GetProvider().RightNowUTC);
            }
        }

        /// <summary>
        /// Creates the root definition itself, using the fixed ReservedName and BaseTypeId.
        /// </summary>
        internal ObjectDefinition(ModelSession session, ServiceContainer appContext)
            : this(ReservedName, session, BaseTypeId, appContext)
        {
        }

        /// <summary>
        /// Sets up the shared identity data once per process. The Guid sets are fixed literals, so
        /// every run sees the same values. indexTable (the process counts) is built last, after all three sets have
        /// been assigned.
        /// </summary>
        static ObjectDefinition()
        {
            // The static constructor runs before any instance is created, so BaseTypeId and
            // ReservedName are already set when the internal constructor passes them on to the
            // root constructor.
            BaseTypeId = new Guid("{9990707F-BF75-4dd6-A150-A814B74A0EB0}");
            ReservedName = "IntelligentObject";
            // Factories used for lazy per-context creation. definitionFactory is what GetDefinition
            // passes to the service container.
            definitionFactory = new Func<ServiceContainer, ObjectDefinition>(DelegateCache.Instance.CreateObjectDefinition);
            // Like definitionFactory, this takes a ServiceContainer, here producing a Type-to-Type
            // dictionary. Both delegates are created once and shared by every container in the
            // process.
            typeCacheFactory = new Func<ServiceContainer, Dictionary<Type, Type>>(DelegateCache.Instance.CreateSymbolMap);
            // Fifteen entries. Guid parsing accepts the braced form and ignores letter case, so
            // the upper-case hex in the second set and the lower-case hex in the third parse the
            // same way. A malformed literal would throw inside the static constructor, and every
            // later use of the type would then fail with TypeInitializationException.
            FirstIdSet = new Guid[]
            {
                new Guid("{585953CA-C744-444b-92D9-8AF032F3E9A1}"),
                new Guid("{0D40FBF0-8206-443f-B771-65F85633A2F6}"),
                new Guid("{1D0CCF22-61F9-4fc0-9B3C-01D17E71402D}"),
                new Guid("{5F44138F-A5F7-40d1-AB9A-EEA7C5F0254E}"),
                new Guid("{1BC342DC-9D96-49f2-AE4A-AF8F05416564}"),
                new Guid("{35BA214C-D634-4a12-BA95-572F131B3BAB}"),
                new Guid("{6DF5A963-685F-49fb-901C-3683E5D8C754}"),
                new Guid("{91316EC9-4805-41e3-A4FF-DBEFFE5BC1EE}"),
                new Guid("{4AD0D0CE-2B18-4968-BC54-562ED46AC8A5}"),
                new Guid("{840E1952-0A07-4fce-AE96-9D4DDAA9E1EF}"),
                new Guid("{5F89278E-BFE6-4867-97C5-3C24C83C5DA7}"),
                new Guid("{078E9330-0F90-4770-A474-3CB06FAE1DB5}"),
                new Guid("{93D39DA5-5BA1-4ae1-A526-15BDB27D48E4}"),
                new Guid("{FF39356C-A4F9-412c-BB3D-14BAF4DC5D11}"),
                new Guid("{205487E1-5E9E-4b70-B80B-A6C333F7F872}")
            };
            // Eleven entries, written in upper-case hex.
            SecondIdSet = new Guid[]
            {
                new Guid("{61B3CF47-28E9-4D9B-8405-6ED671E44AB0}"),
                new Guid("{4F421110-A261-458B-852C-02D74E2647A8}"),
                new Guid("{739855FE-A2A5-45B1-84EB-0A33E2385D2E}"),
                new Guid("{33612660-55EE-45BF-AD65-85B5124C9C04}"),
                new Guid("{A2FCF176-D85E-4C19-BE9B-AC4C53021D0F}"),
                new Guid("{B6D12DBB-F320-4352-A596-5977D4B1E80D}"),
                new Guid("{C444ADD7-FB57-4511-84E9-B12C2111AB57}"),
                new Guid("{6CD8D676-FCAF-461E-BB3D-21584FBDB368}"),
                new Guid("{4282A743-03DC-4D26-9934-C697BF232435}"),
                new Guid("{0BCE0296-AA3F-43DE-8186-AC134A46588F}"),
                new Guid("{684860AE-DAE1-4F44-B182-41F2895B984E}")
            };
            // Seventeen entries, written in lower-case hex. The three sets differ in length (15,
            // 11 and 17), so code that indexes them must bound each index by that array's own
            // Length.
            ThirdIdSet = new Guid[]
            {
                new Guid("{9f03c63a-37fc-40c7-b19e-cacc916f9ee9}"),
                new Guid("{d272f7ff-9ecf-4b3f-b6ec-e43e0537dd71}"),
                new Guid("{55492d1b-cd92-46c9-befa-10b08a814ba4}"),
                new Guid("{ac31d50b-5446-4aa4-a841-6bd126b5e36d}"),
                new Guid("{aa60368f-1cf6-4647-9bdc-2e10673cd7ef}"),
                new Guid("{b9e4bb45-cf87-4cc3-a9f6-1574a9a0e63a}"),
                new Guid("{deb828dc-8422-43ac-b0ac-b131bc42c9fd}"),
                new Guid("{ff5f61d2-1816-48b1-a579-702b40d08642}"),
                new Guid("{255a2fd2-c57a-488e-b929-9f369d2faf92}"),
                new Guid("{53e4406f-c22f-4a9e-86bf-394b98dbf078}"),
                new Guid("{e0294ed6-c94a-4f5f-8cbb-6a3a2447153d}"),
                new Guid("{0442830b-eec1-491c-8fc8-8ac8afe6a38a}"),
                new Guid("{f46cd2a7-297b-4dfa-9b98-1ac430ecc75f}"),
                new Guid("{db8a2da6-d9f3-4d28-9d8b-b23f2cc12d64}"),
                new Guid("{85637e2e-6833-4505-b4ec-1acbcf60a0d4}"),
                new Guid("{d5b56f09-fef9-461c-80c3-c99e869d4086}"),
                new Guid("{7ed0b2e4-6781-4e13-b65a-46c3a90b38a4}")
            };
            // indexTable is assigned here in the static constructor, so it is set once per process
            // and shared by every definition.
            indexTable = BuildProcessCounts();
        }

        /// <summary>
        /// One definition per ServiceContainer. Slot18 is filled through definitionFactory on first
        /// request, and later calls return the stored object.
        /// </summary>
        public static ObjectDefinition GetDefinition(ServiceContainer appContext)
        {
            // definitionFactory is assigned in the static constructor, which has already run by
            // the time this static method executes, so the factory passed here is never unset.
            return appContext.GetOrCreateSlot<ObjectDefinition>(ServiceContainer.ServiceSlot.Slot18, definitionFactory);
        }

        /// <summary>
        /// Writes Flag0 on the given container. HarvestAllDefinitions reads the same flag, so a
        /// value set here is what it returns for that container.
        /// </summary>
        public static void SetGlobalFlag(ServiceContainer appContext, bool prevent)
        {
            // This needs only the container, not a definition instance, so the flag can be set
            // before GetDefinition has created the container's definition.
            appContext.SetFlag(ServiceContainer.ServiceFlag.Flag0, prevent);
        }

        /// <summary>
        /// Reads the Flag0 value stored by SetGlobalFlag for this container.
        /// </summary>
        public static bool HarvestAllDefinitions(ServiceContainer appContext)
        {
            // Like SetGlobalFlag, this reads from the container alone, so it works whether or not
            // a definition exists for that container yet.
            return appContext.GetFlag(ServiceContainer.ServiceFlag.Flag0);
        }

        /// <summary>
        /// DefineSchema is not run by the base constructor. Both constructors must first build
        /// their guards, publishers, collections and tables, so the root constructor calls
        /// DefineSchema itself near its end.
        /// </summary>
        protected override bool DefineSchemaInConstructor => false;


        /// <summary>
        /// The base returns false, so a subclass must override this for a definition to report that
        /// it runs by default.
        /// </summary>
        public virtual bool DefaultRunnable => false;

        /// <summary>
        /// Same pattern as DefaultRunnable: false unless a subclass overrides it.
        /// </summary>
        public virtual bool DefaultResourceLogic => false;

        /// <summary>
        /// Define any custom code for returning additional properties.
        /// </summary>
        public virtual void GetAdditionalProperties(TreeItemList entity, PropertyBagDefinition propertyBagDefinition)
        {
        }


        /// <summary>
        /// Called by both constructors to replace every per-definition list and log collection with
        /// a fresh one bound to this definition. Children, Processes and transferPointList start
        /// with capacity 2. isInitialized is assigned last, after every collection exists.
        /// </summary>
        private void InitializeDefinition(ModelSession session, Guid definitionId, bool initialized, ObjectDefinition parent)
        {
            // Coordinator becomes the session passed to the constructor, so each definition keeps
            // a reference to the session that built it.
            Coordinator = session;
            // For the root this is the caller's id (BaseTypeId when the internal constructor is
            // used). For a derived definition it is a fresh Guid.
            definitionGuid = definitionId;
            // Each of these collections is created empty, so a new definition starts with no model
            // objects, facility nodes, route links, elements or connectors.
            ModelObjects = new List<IExportContext2>();
            FacilityNodes = new List<FacilityNode>();
            RouteLinks = new List<RouteLink>();
            Elements = new ModelElementList();
            // Filled only for non-root parents, by the derived constructor.
            Children = new List<ObjectDefinition>(2);
            // Capacity 2 sets initial storage only. Count starts at 0, and a third Add makes the
            // list reallocate rather than fail.
            Processes = new List<ProcessElement>(2);
            transferPointList = new List<TokenInstance>(2);
            // Null for the root, and the constructor's parentClass for a derived definition.
            ParentFacility = parent;
            Connectors = new List<NetworkElement>();
            // Each object from here down takes this as its owner. Field names do not follow the
            // types; for example, animationSettings holds an ExpressionPickupLog and
            // statisticsSettings a MapHeaderBlock, so go by the type when tracing a log.
            runSetup = new ChangeoverMatrixCollection(this);
            objectCollection = new FunctionTableCollection(this);
            // Fifteen collections follow, from here to pathCollection, the same count as the log
            // tables bound in the constructors.
            animationSettings = new ExpressionPickupLog(this);
            tagCollection = new ResourceStateLogExpressionList(this);
            dataCollection = new ResourceCapacityLogExpressionList(this);
            stateCollection = new TaskLogExpressionCollection(this);
            statisticsSettings = new MapHeaderBlock(this);
            sourceCollection = new ResourceInfoLogExpressionList(this);
            expressionStore = new ConstraintExpressionList(this);
            resourceSettings = new TransporterLogExpressions(this);
            viewSettings = new MaterialUsageLogExpressions(this);
            taskSettings = new InventoryReviewLogExpressions(this);
            displaySettings = new StateObservationExpressions(this);
            dataTableSettings = new TallyLogExpressionCollection(this);
            chartSettings = new PeriodicOutputStatisticLogExpressions(this);
            eventSettings = new PeriodicStateStatisticLogExpressions(this);
            pathCollection = new PeriodicTallyLogExpressions(this);
            // Assigned last, so code that checks isInitialized sees true only after every
            // collection above exists. The root passes true and a derived definition passes false.
            isInitialized = initialized;
        }

    }

}
