using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AddInLoading;
using Allocation;
using AllocationModel;
using App.Collections;
using App.Inventory;
using App.Reservations;
using Bindings;
using Buffers;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelHelpers;
using Nodes;
using PeriodicStatistics;
using Properties;
using Properties2;
using PropertyGrid;
using Recording;
using ReplicationRunner;
using Routing;
using Schedules;
using Scheduling;
using Steps2;
using Storage;
using Support;
using Tables;
using Textures;
using ValueProviders;
using Visuals;
using Xml;
using Sys = System;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using LicenseManager = Schedules.LicenseManager;
using RunSpacePool = Descriptors.RunSpacePool;
using StatisticRunSpace = Storage.StatisticRunSpace;
using ResourceCapacityRecordTracker = Q.ResourceCapacityRecordTracker;
using ExecutionContext = Calendars.ExecutionContext;
using ObjectDefinition = Storage.ObjectDefinition;

namespace App.Experiments;

internal partial class ModelRun : IRuntimeEventHandler, IDisposable
{
	/// <summary>
	/// Arguments for the seized and released events. A single instance is reused for every raise,
	/// so the next event overwrites the Resource and Owner fields; a handler that needs them later
	/// must copy them.
	/// </summary>
	public class TransferEventArgs : EventArgs
	{
		public ObjectRunSpace Resource;

		public ObjectRunSpace Owner;
	}

	/// <summary>
	/// Hands out consecutive integers from a starting value. With start 1, the calls return 1, 2, 3
	/// in turn. There is no locking, so one sequence must not be advanced from two threads at once.
	/// </summary>
	public class IdSequence
	{
		/// <summary>
		/// The value the next call to Next returns.
		/// </summary>
		private int next;

		public IdSequence(int start = 0)
		{
			next = start;
		}

		/// <summary>
		/// Post-increment: returns the current value, then moves the counter on by one.
		/// </summary>
		public int Next()
		{
			return next++;
		}
	}

	/// <summary>
	/// Scope returned by BeginTokenBatch. While any scope is open, DeferToken collects tokens in
	/// batchedTokens. Disposing a scope moves everything batched so far to the front of
	/// deferredTokens, keeping its order. For example, deferred [A] plus batch [B, C] becomes [B,
	/// C, A]. Each Dispose flushes all batched tokens, including any added while an enclosing scope
	/// was open.
	/// </summary>
	private class TokenBatchScope : IDisposable
	{
		private ModelRun owner;

		public TokenBatchScope(ModelRun run)
		{
			owner = run;
			// A depth count rather than a bool lets scopes nest; IsBatching stays true until the
			// count returns to zero.
			owner.batchDepth++;
		}

		public void Dispose()
		{
			// Inserting at index 0 puts the batched tokens ahead of tokens deferred earlier, so
			// DequeueDeferredToken returns them first.
			owner.deferredTokens.InsertRange(0, owner.batchedTokens);
			owner.batchedTokens.Clear();
			// Clear comes before the decrement, so by the time IsBatching can turn false, no token
			// is left in batchedTokens.
			owner.batchDepth--;
		}
	}

	/// <summary>
	/// Phase stored by SetPhase and read back by CurrentPhase; this class only keeps the value.
	/// </summary>
	public enum ExecutionPhase
	{
		First = 0,
		Running = 1,
		Stepping = 2
	}

	/// <summary>
	/// Model session this run belongs to. It is set only when the constructor gets no instance
	/// override; otherwise it stays null, and methods that read Model() fall back to
	/// replicationContext or to defaults.
	/// </summary>
	private readonly ModelSession model;

	/// <summary>
	/// Root run space for the site objects, built from the definition's root instance or from the
	/// override instance. It can stay null when the definition has no root instance.
	/// </summary>
	private readonly FixedObjectRunSpace siteObjectsRunSpace;

	private readonly Calendar clock;

	/// <summary>
	/// Time zone from the run setup: the local zone when the setup names none, otherwise the named
	/// zone. It stays null when no run setup is given.
	/// </summary>
	private Sys.TimeZoneInfo timeZone;

	/// <summary>
	/// Taken from replicationContext when one is given, then replaced by the model's units provider
	/// when a model is set.
	/// </summary>
	private readonly Calendars.UnitConversions unitConversions;

	private readonly LicenseManager licenseManager;

	private readonly Dictionary<string, string> stringProperties;

	private readonly ScriptRunnerCache scriptRunnerCache;

	/// <summary>
	/// Always the session passed to the constructor, even when model stays null. It is used to
	/// build the rule indexes and to read project limits.
	/// </summary>
	private readonly ModelSession session;

	/// <summary>
	/// Set only on the interactive path of the constructor, so it is false in every other mode and
	/// for override runs.
	/// </summary>
	private readonly bool generateProfileReport;

	/// <summary>
	/// Optional callback polled by ShouldContinue; without it, ShouldContinue always answers true.
	/// </summary>
	private Func<bool> continueCallback;

	private bool isActive;

	private readonly bool debuggingAllowed;

	private readonly ConversionContext conversionContext;

	/// <summary>
	/// Recorders from here to periodicTallyRecorder stay null unless the constructor creates them
	/// or receives them. Every forwarding method checks for null first, so a null recorder simply
	/// turns that log off.
	/// </summary>
	private Bindings.UsageTracker resourceUsageTracker;

	private ResourceStateRecorder resourceStateRecorder;

	private ResourceCapacityRecordTracker resourceCapacityTracker;

	private TransferEventArgs transferEventArgs;

	private EventHandler<TransferEventArgs> resourceSeized;

	private EventHandler<TransferEventArgs> resourceReleased;

	private ValueProviders.UsageTracker transporterUsageTracker;

	private readonly ConstraintRecordRegistry constraintRegistry;

	/// <summary>
	/// Constraint records opened by BeginConstraint and not yet closed by EndConstraint. The key is
	/// entity name, element name and constraint name, so one constraint per entity and element can
	/// be open at a time.
	/// </summary>
	private readonly Dictionary<CompositeKey, ConstraintRecord> openConstraintRecords;

	/// <summary>
	/// True by default; with a run setup it takes the setup's exhaustive constraint checking value.
	/// </summary>
	private readonly bool traceEnabled;

	private ObservationTracker stateObservationTracker;

	private TallyRecordFactory tallyRecordFactory;

	private readonly MaterialUsageRecorder materialUsageRecorder;

	private InventoryReviewPolicyRuntimeLog stateSummaryRecorder;

	private TaskRecordTracker taskRecordTracker;

	private TaskStateRecorder taskStateRecorder;

	private ResourceInfoRecordCreator resourceInfoCreator;

	private PeriodicStatisticCollector periodicStatisticCollector;

	private PeriodicStatisticRecorder periodicStatisticRecorder;

	private PeriodicTallyRecorder periodicTallyRecorder;

	/// <summary>
	/// None except while EndRun clears the site objects; IsCancellationRequested reads it during
	/// that window.
	/// </summary>
	private Sys.Threading.CancellationToken cancellationToken;

	/// <summary>
	/// Created at the end of the constructor and reseeded with the run seed.
	/// </summary>
	private RecordTable eventRegistry;

	private bool randomnessDisabled;

	/// <summary>
	/// The pools from here down are built on their first Get call and reused for the rest of the
	/// run. Creation is not locked, so the getters are meant for the run's own thread.
	/// </summary>
	private RunSpacePoolRegistry runSpacePoolRegistry;

	private FencePool fencePool;

	private AllocationBatchPool allocationBatchPool;

	private BatchMatcherPool batchMatcherPool;

	private MemberRunPool memberRunPool;

	private TransporterPickupRequestPool pickupRequestPool;

	private VisitRequestGroupPool visitRequestGroupPool;

	private SeizeRequestPool seizeRequestPool;

	private TaskSequenceInstancePool taskSequenceInstancePool;

	private ProcessPool processPool;

	private ProcessInterruptionPool processInterruptionPool;

	private PendingInterruptionPool pendingInterruptionPool;

	private TransferRequestPool transferRequestPool;

	private NodeSelectorPool nodeSelectorPool;

	private TrackerPool trackerPool;

	private LinkAvailabilityPool linkAvailabilityPool;

	private SeizeRequestPool2 seizeRequestContextPool;

	private SeizeRecordPool seizeRecordPool;

	private TimedHoldPool timedHoldPool;

	private LotAllocationPool lotAllocationPool;

	private TravelerEdgeNodePool travelerEdgeNodePool;

	private NodeTransferEntryPool nodeTransferEntryPool;

	private TokenPool tokenPool;

	private ResolutionScopePool resolutionScopePool;

	private TransferRequestFactory transferRequestFactory;

	private WaitSubscriptionPool waitSubscriptionPool;

	private RunTrackerPool runTrackerPool;

	private TaskScheduleFactory taskScheduleFactory;

	private TokenRunSpacePool tokenRunSpacePool;

	private RunSpacePool runSpacePool;

	private ScheduledEventPool scheduledEventPool;

	private PendingWatchPool pendingWatchPool;

	private ConstraintPool constraintPool;

	private TimeSeriesSamplerCache samplerCache;

	private RoutingHandlerPool routingHandlerPool;

	private PathSubscriptionPool pathSubscriptionPool;

	private ShortestPathNodePool shortestPathNodePool;

	private TransferPool transferPool;

	private PathTraverserPool pathTraverserPool;

	private readonly AllocationManager allocationManager;

	private StockRequestPool stockRequestPool;

	private EntryPool<ExecutionArgs> stockEntryPool;

	private StockCandidatePool stockCandidatePool;

	private StockReservationRequestPool stockReservationRequestPool;

	private ReservationCandidatePool reservationCandidatePool;

	private StockReservationPool stockReservationPool;

	private AllocationGroupPool allocationGroupPool;

	private AllocationUnitPool allocationUnitPool;

	private AllocationPool allocationPool;

	private StockSelectionPool stockResultPool;

	public readonly Dictionary<string, object> globalVariables;

	/// <summary>
	/// Populations built eagerly in the constructor; sixteen of them are also registered in
	/// typePools so GetPool can find them by type.
	/// </summary>
	public readonly EntryPool<TokenRunSpace2> tokenPopulation;

	public readonly EntryPool<ObjectRunSpace> objectPopulation;

	public readonly EntryPool<TravelingEntity> entityPopulation;

	public readonly EntryPool<ResourceAvailabilityChecker> availabilityCheckerPopulation;

	public readonly EntryPool<IVisitRequest> visitRequestPopulation;

	public readonly EntryPool<TokenStockAllocation> stockAllocationPopulation;

	public readonly EntryPool<TransporterPickupRequest> pickupRequestPopulation;

	public readonly EntryPool<StationAvailabilityTracker> stationTrackerPopulation;

	public readonly EntryPool<LinkAvailability> linkAvailabilityPopulation;

	public readonly EntryPool<BatchMatcher> batchMatcherPopulation;

	public readonly EntryPool<QueueingMember> queueingMemberPopulation;

	public readonly EntryPool<TransferRequest> transferRequestPopulation;

	public readonly EntryPool<TravelerEdgeNode> travelerEdgeNodePopulation;

	public readonly EntryPool<NodeTransferEntry> nodeTransferEntryPopulation;

	public readonly EntryPool<Bindings.TransferRequest> bindingTransferRequestPopulation;

	public readonly EntryPool<FailTokenRequest> failTokenRequestPopulation;

	public readonly EntryPool<PendingWatch> pendingWatchPopulation;

	public readonly EntryPool<EntityTransfer> entityTransferPopulation;

	public readonly EntryPool<ExecutionArgs> executionArgsPopulation;

	/// <summary>
	/// Maps an exact Type to its population. failTokenRequestPopulation, pendingWatchPopulation and
	/// executionArgsPopulation are not registered, so GetPool returns null for those types.
	/// </summary>
	private Dictionary<Type, IEntryPool> typePools;

	/// <summary>
	/// Six independent id sequences; the first two start at 0 and the other four at 1.
	/// </summary>
	private readonly IdSequence firstIds;

	private readonly IdSequence secondIds;

	private readonly IdSequence thirdIds;

	private readonly IdSequence fourthIds;

	private readonly IdSequence fifthIds;

	private readonly IdSequence sixthIds;

	/// <summary>
	/// Nesting depth at which EnterNesting issues the high-agent warning, once per run. Above this
	/// depth, memory is checked every MemoryCheckInterval levels.
	/// </summary>
	private const int AgentWarningThreshold = 20000;

	private const int MemoryCheckInterval = 32;

	/// <summary>
	/// Depth tracked by EnterNesting and ExitNesting. Going from 0 to 1 gates the clock and
	/// returning to 0 ungates it; InitializeRun resets it to 0.
	/// </summary>
	private int nestingDepth;

	private bool agentWarningIssued;

	private bool memoryWarningIssued;

	/// <summary>
	/// Live token count at which IncrementTokenCount issues the high-token warning, once per run.
	/// </summary>
	public const int TokenWarningThreshold = 100000;

	/// <summary>
	/// Live tokens counted through IncrementTokenCount and DecrementTokenCount.
	/// </summary>
	private int tokenCount;

	private bool tokenWarningIssued;

	/// <summary>
	/// Multicast trace handlers, changed only through the lock-free AddTraceHandler and
	/// RemoveTraceHandler.
	/// </summary>
	private TokenValueHandler traceHandlers;

	public ModelSession.TraceCallback runtimeErrorHandlerDelegate;

	private ItemVisitHandler warningHandlers;

	/// <summary>
	/// Run-level trace switch; TraceFlag also turns on when the model has tracing enabled.
	/// </summary>
	private bool traceFlag;

	private readonly NestingCounter traceNesting;

	/// <summary>
	/// Simulation hour of the warning set in warningsAtLastTime. It starts as NaN, which compares
	/// unequal to every hour, so the first warning always starts a fresh set.
	/// </summary>
	private double lastWarningTime;

	/// <summary>
	/// Clones of the warnings already dispatched at lastWarningTime. Repeats at the same hour are
	/// dropped; the list is cleared when the hour changes.
	/// </summary>
	private readonly List<RuntimeWarning> warningsAtLastTime;

	/// <summary>
	/// While a scope from GetAllRunSpaces is open, runtimeErrorHandler and DispatchError throw
	/// instead of reporting.
	/// </summary>
	private NestingCounter errorScopeCounter;

	private readonly NestingCounter accessorNesting;

	private readonly int replicationIndex;

	private readonly ModelSession.RunMode runMode;

	private Dictionary<string, object> runParameters;

	/// <summary>
	/// Experiment information for this replication. It is null for plain interactive runs; when
	/// set, most of the project and replication query methods answer from it first.
	/// </summary>
	private readonly IReplicationContext replicationContext;

	private bool suspendedFlag;

	/// <summary>
	/// Process depth at which PushProcess reports a stack overflow error. The two process arrays
	/// get 201 slots, one more than this value.
	/// </summary>
	private const int MaxProcessDepth = 200;

	/// <summary>
	/// Number of entries currently on processStack and processStepIds.
	/// </summary>
	private int processDepth;

	private readonly StepSequence[] processStack;

	/// <summary>
	/// Step instance id for each process stack level. It holds the resume step's id, or the
	/// sequence's primary exit step's id, and CurrentProcessStackOffset reads the top entry.
	/// </summary>
	private readonly int[] processStepIds;

	private int processStackCount;

	/// <summary>
	/// Step id reported when the process stack is empty. PopProcess copies the new top's id here
	/// while levels remain, so it keeps the last one after the stack empties.
	/// </summary>
	private int currentStepOffset;

	private int processStackLimit;

	/// <summary>
	/// Static, so it is shared by every run in the process. The effective limit is the larger of
	/// this value and the run's own expressionStackSize.
	/// </summary>
	public static int maxExpressionStackSize = 20;

	public const int DefaultExpressionStackSize = 20;

	/// <summary>
	/// Per-run expression stack limit: the default of 20, or the run setup's
	/// MaxExpressionStackSize.
	/// </summary>
	private int expressionStackSize;

	/// <summary>
	/// One reusable ExpressionValue array per nesting level, indexed by expressionStackDepth.
	/// Arrays are grown when too small and never shrunk.
	/// </summary>
	private List<ExpressionValue[]> expressionStacks;

	/// <summary>
	/// Number of expression stacks rented and not yet released.
	/// </summary>
	private int expressionStackDepth;

	/// <summary>
	/// Free double arrays bucketed by length. RentDoubleArray only asks for power-of-two lengths.
	/// </summary>
	private readonly Dictionary<int, Stack<double[]>> doubleArrays;

	private readonly SearchStatePool searchStatePool;

	private readonly HeapNodePool heapNodePool;

	/// <summary>
	/// Free ExpressionValue arrays bucketed by exact length.
	/// </summary>
	private Dictionary<int, Stack<ExpressionValue[]>> valueArrays;

	private HitCountReport hitCountReport;

	private ExecutionPhase currentPhase;

	/// <summary>
	/// Tokens deferred while a batch scope is open; moved to the front of deferredTokens when a
	/// scope is disposed.
	/// </summary>
	private List<TokenRunSpace2> batchedTokens;

	/// <summary>
	/// Tokens waiting for their next step, served first-in first-out from index 0.
	/// </summary>
	private List<TokenRunSpace2> deferredTokens;

	private int batchDepth;

	/// <summary>
	/// Hit state for each breakpoint, created on first request; InitializeRun zeroes the hit
	/// counts.
	/// </summary>
	private Dictionary<BreakpointItem, BreakpointRuntimeState> breakpointStates;

	/// <summary>
	/// Behavior options follow. The constructor gives each a default, some true, and when a run
	/// setup is given it overwrites every one of them with the matching extra setting.
	/// </summary>
	private bool changeNaNToZeroInExpressions;

	private bool dontUnitConvertStateParameters;

	private bool ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes;

	private bool alwaysAllowInfinityAsLinkSelectionWeightValue;

	private bool assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks;

	private bool ignoreShortCircuitEvaluationInExpressions;

	private bool ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction;

	private bool throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction;

	private bool usePerformanceOptimizedSteps;

	/// <summary>
	/// Static and shared by all runs; UsePerformanceOptimizedSteps returns it when the run's own
	/// setting is off.
	/// </summary>
	public static bool unusedFlag = false;

	private string defaultListStateResultsClassificationDataItemString;

	private bool preventMonitorTriggeringDuringStateInitialization;

	private bool harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable;

	private bool alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections;

	private bool setCurrentJobStepWhenSettingRowOnSequenceDestinationTable;

	private bool useConsistentTableReferenceSearches;

	private bool ignoreTableReferencesWhenResolvingScheduleExceptions;

	private bool includeContextObjectInTableReferenceSearches;

	private bool alwaysAllocateResourcesToFirstEligibleSeizeRequests;

	private bool ignoreTableReferencesWhenResolvingTableStatesIndexedByRow;

	private bool automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep;

	private bool useExecutingTokenToEvaluateRouteStepSelectionConditionExpression;

	private bool nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations;

	private bool allowRouteRequestQueueBypassing;

	private bool runOnEvaluatingRouteRequestAsRegularProcess;

	private bool runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess;

	private bool runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess;

	private bool scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased;

	private bool tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken;

	private bool routingGroupAsContextOnEvaluatingToken;

	private bool scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted;

	private bool excludeUnrelatedRowsInTimerArrivalTables;

	private bool reportMaterialConsumptionCostAsUsageCostCharged;

	private bool alwaysTryImmediatelyConsumeMaterial;

	private bool alwaysTryImmediatelyAllocateMaterial;

	private bool evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression;

	private bool alwaysDoFullChecksOfBatchLogicParentQueues;

	private bool alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue;

	private bool automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne;

	private bool autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow;

	private bool allowIndexingPastRelatedRowsForTableStateIndexing;

	private bool searchAssociatedObjectsOfCandidateObjectsForTableReferences;

	private bool searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced;

	private bool onSeizedProcessCompatibilityMode;

	private bool onReleasedProcessCompatibilityMode;

	private bool autoCancelMoveRequestIfResourceReleased;

	private bool searchStepUsesExplicitCopyOverTableRowReferences;

	private bool alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences;

	private bool excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization;

	private bool minimalAutomaticRouteRequestQueueChecking;

	private bool allChangeoverLogicExpressionEvaluationsAllowResourceReferences;

	private bool searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship;

	private bool allowTokenBasedTableRowReferencesInQueueRankingExpressions;

	private bool scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents;

	private bool recordStateVariableValueWheneverStateStatisticFunctionCalled;

	private bool includeStaticAgentObjectInTableReferenceSearches;

	private bool allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules;

	private bool alwaysUsePropertyParentTableReferences;

	private bool alwaysThrowIfSetSequenceTableRowReferenceError;

	private bool useProcessElementTableRowReferences;

	private bool alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep;

	private bool timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows;

	private bool allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections;

	private bool includeTokenInTallyObservationLogExpressionEvaluations;

	private bool includeTallyStatisticInTallyObservationLogExpressionEvaluations;

	private bool includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations;

	private bool automaticNetworkPathExistenceChecksForVisitRequests;

	private bool tableRowReferencesScopedToParent;

	private bool tableRowRuntimeRemovalClearsReferenceToRow;

	private bool useDoubleStorageForDateTimeStates;

	private bool reserveBinsQuantSelectionRuleCanAutoCreateStockQuants;

	private bool treatStockConstraintReservationRequestsAsDemand;

	/// <summary>
	/// Profiler host, created only on the interactive path when IsProfiling is true; null
	/// otherwise. ExpressionObserverAccessor returns it.
	/// </summary>
	private readonly ProfilerHost profiler;

	/// <summary>
	/// The four rule indexes are built by the constructor when the model already holds entries,
	/// otherwise on the first Add* call. While one is null, its check methods let everything
	/// through.
	/// </summary>
	private DependencyIndex seizeDependencies;

	private ResourceListRequirementIndex resourceListRequirements;

	private RoutingIndex routingIndex;

	private NodeListRequirementIndex nodeListRequirements;

	private readonly ObjectPool serviceModule;

	/// <summary>
	/// ArrayPool.Create makes a pool private to this run instead of sharing ArrayPool.Shared.
	/// </summary>
	private readonly Sys.Buffers.ArrayPool<TableReferenceTracker.PotentialRow> potentialRowPool;

	/// <summary>
	/// Queue of tokens waiting on a condition, created by the first AddPendingWatch; null until
	/// then.
	/// </summary>
	private EntryQueue<PendingWatch> pendingWatches;

	private InputSampleCollection commandSource;

	private MercatorProjection expressionTracker;

	private int runCounter;

	private readonly Stack<PropertyInstance> propertyStack;

	[Sys.Runtime.CompilerServices.SpecialName]
	public ModelSession Model()
	{
		return model;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public FixedObjectRunSpace SiteObjectsRunSpace()
	{
		return siteObjectsRunSpace;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public Calendar Clock()
	{
		return clock;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public Sys.TimeZoneInfo TimeZone()
	{
		return timeZone;
	}

	/// <summary>
	/// Private; called only by the constructor while it reads the run setup.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetTimeZone(Sys.TimeZoneInfo value)
	{
		timeZone = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public Calendars.UnitConversions UnitConversions()
	{
		return unitConversions;
	}

	/// <summary>
	/// Returns the object built by LicenseManager.Create in the constructor. Its answers decide
	/// activation, profiling, debugging and IsOperationalPlanning.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public LicenseManager TimeUnitsRegistry()
	{
		return licenseManager;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public Dictionary<string, string> StringProperties()
	{
		return stringProperties;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal ScriptRunnerCache ResultCollector()
	{
		return scriptRunnerCache;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private ModelSession Session()
	{
		return session;
	}

	/// <summary>
	/// Shortest form: interactive mode, no override or experiment, immediate dispatch, debugging
	/// allowed.
	/// </summary>
	public ModelRun(ModelSession modelObject, RunSetup3 runSetup, int seed = 1, int replicationIndex = 1)
		: this(modelObject, runSetup, seed, null, null, replicationIndex, ModelSession.RunMode.InteractiveMode)
	{
	}

	/// <summary>
	/// Passes null for every recorder and false for disableRandomness. Those arguments only matter
	/// when instanceOverride is non-null; otherwise the constructor builds recorders itself.
	/// </summary>
	public ModelRun(ModelSession modelObject, RunSetup3 runSetup, int seed, IExportContext2 instanceOverride, IReplicationContext experimentationInfo, int replicationIndex, ModelSession.RunMode runMode, bool deferDispatch = false, bool allowDebugging = true)
		: this(modelObject, runSetup, seed, instanceOverride, experimentationInfo, replicationIndex, runMode, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, false, deferDispatch, allowDebugging)
	{
	}

	public ModelRun(ModelSession modelObject, RunSetup3 runSetup, int seed, IExportContext2 instanceOverride, IReplicationContext experimentationInfo, int replicationIndex, ModelSession.RunMode runMode, Bindings.UsageTracker resourceUsage, ResourceStateRecorder resourceStates, ResourceCapacityRecordTracker resourceCapacities, ConstraintRecordRegistry constraints, ValueProviders.UsageTracker transporterUsage, ObservationTracker stateObservations, TallyRecordFactory tallyObservations, MaterialUsageRecorder materialUsage, InventoryReviewPolicyRuntimeLog stateSummaries, TaskRecordTracker tasks, TaskStateRecorder taskStates, ResourceInfoRecordCreator resourceInfo, PeriodicStatisticCollector periodicStatistics, PeriodicStatisticRecorder periodicStatisticDetails, PeriodicTallyRecorder periodicTallies, bool disableRandomness, bool deferDispatch, bool allowDebugging = true)
	{
		// Collections, populations, id sequences, counters and flag defaults are set up before the
		// run setup is read, so they exist in every constructor path.
		stringProperties = new Dictionary<string, string>();
		conversionContext = new ConversionContext();
		transferEventArgs = new TransferEventArgs();
		openConstraintRecords = new Dictionary<CompositeKey, ConstraintRecord>();
		traceEnabled = true;
		cancellationToken = Sys.Threading.CancellationToken.None;
		globalVariables = new Dictionary<string, object>();
		tokenPopulation = new EntryPool<TokenRunSpace2>();
		objectPopulation = new EntryPool<ObjectRunSpace>();
		entityPopulation = new EntryPool<TravelingEntity>();
		availabilityCheckerPopulation = new EntryPool<ResourceAvailabilityChecker>();
		visitRequestPopulation = new EntryPool<IVisitRequest>();
		stockAllocationPopulation = new EntryPool<TokenStockAllocation>();
		pickupRequestPopulation = new EntryPool<TransporterPickupRequest>();
		stationTrackerPopulation = new EntryPool<StationAvailabilityTracker>();
		linkAvailabilityPopulation = new EntryPool<LinkAvailability>();
		batchMatcherPopulation = new EntryPool<BatchMatcher>();
		queueingMemberPopulation = new EntryPool<QueueingMember>();
		transferRequestPopulation = new EntryPool<TransferRequest>();
		travelerEdgeNodePopulation = new EntryPool<TravelerEdgeNode>();
		nodeTransferEntryPopulation = new EntryPool<NodeTransferEntry>();
		bindingTransferRequestPopulation = new EntryPool<Bindings.TransferRequest>();
		failTokenRequestPopulation = new EntryPool<FailTokenRequest>();
		pendingWatchPopulation = new EntryPool<PendingWatch>();
		entityTransferPopulation = new EntryPool<EntityTransfer>();
		executionArgsPopulation = new EntryPool<ExecutionArgs>();
		typePools = new Dictionary<Type, IEntryPool>();
		firstIds = new IdSequence();
		secondIds = new IdSequence();
		thirdIds = new IdSequence(1);
		fourthIds = new IdSequence(1);
		fifthIds = new IdSequence(1);
		sixthIds = new IdSequence(1);
		traceNesting = new NestingCounter(null);
		// NaN means no warning has been dispatched yet (see lastWarningTime).
		lastWarningTime = double.NaN;
		warningsAtLastTime = new List<RuntimeWarning>();
		errorScopeCounter = new NestingCounter(null);
		accessorNesting = new NestingCounter(null);
		// 201 slots each, one more than MaxProcessDepth.
		processStack = new StepSequence[201];
		processStepIds = new int[201];
		// Starts at the default of 20; a run setup replaces it with its MaxExpressionStackSize.
		expressionStackSize = DefaultExpressionStackSize;
		expressionStacks = new List<ExpressionValue[]>();
		doubleArrays = new Dictionary<int, Stack<double[]>>();
		searchStatePool = new SearchStatePool();
		heapNodePool = new HeapNodePool();
		valueArrays = new Dictionary<int, Stack<ExpressionValue[]>>();
		batchedTokens = new List<TokenRunSpace2>();
		deferredTokens = new List<TokenRunSpace2>();
		breakpointStates = new Dictionary<BreakpointItem, BreakpointRuntimeState>();
		// These defaults only hold when runSetup is null; with a run setup every flag is
		// overwritten from its extra settings below.
		assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks = true;
		throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction = true;
		usePerformanceOptimizedSteps = true;
		defaultListStateResultsClassificationDataItemString = "Time$(StateValueLabel)";
		preventMonitorTriggeringDuringStateInitialization = true;
		alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections = true;
		useConsistentTableReferenceSearches = true;
		includeContextObjectInTableReferenceSearches = true;
		alwaysAllocateResourcesToFirstEligibleSeizeRequests = true;
		useExecutingTokenToEvaluateRouteStepSelectionConditionExpression = true;
		nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations = true;
		allowRouteRequestQueueBypassing = true;
		runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess = true;
		runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess = true;
		routingGroupAsContextOnEvaluatingToken = true;
		scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted = true;
		excludeUnrelatedRowsInTimerArrivalTables = true;
		reportMaterialConsumptionCostAsUsageCostCharged = true;
		alwaysTryImmediatelyConsumeMaterial = true;
		alwaysTryImmediatelyAllocateMaterial = true;
		alwaysDoFullChecksOfBatchLogicParentQueues = true;
		alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue = true;
		automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne = true;
		autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow = true;
		searchAssociatedObjectsOfCandidateObjectsForTableReferences = true;
		searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced = true;
		propertyStack = new Stack<PropertyInstance>();
		// Experiment information supplies unit conversions first. On the non-override path the
		// model's units provider replaces them later.
		replicationContext = experimentationInfo;
		if (replicationContext != null)
		{
			unitConversions = replicationContext.UnitConversions;
		}
		this.replicationIndex = replicationIndex;
		this.runMode = runMode;
		// Deferred dispatch is chosen only for interactive runs that ask for it; every other case
		// dispatches immediately.
		Calendar.DispatchMode dispatchMode = Calendar.DispatchMode.Immediate;
		if (RunMode() == ModelSession.RunMode.InteractiveMode && deferDispatch)
		{
			dispatchMode = Calendar.DispatchMode.Deferred;
		}
		// The license manager is built before SetActive so its HasLicenseCheck answer can decide
		// the initial active state.
		licenseManager = LicenseManager.Create(modelObject.GetAppContext());
		debuggingAllowed = allowDebugging;
		session = modelObject;
		serviceModule = new ObjectPool(this);
		potentialRowPool = Sys.Buffers.ArrayPool<TableReferenceTracker.PotentialRow>.Create();
		// With no license check the run starts active; otherwise isActive stays false until
		// SetActive(true) is called.
		if (!TimeUnitsRegistry().HasLicenseCheck())
		{
			SetActive(true);
		}
		allocationManager = new AllocationManager(this, modelObject.GetAppContext());
		scriptRunnerCache = new ScriptRunnerCache(this, modelObject.GetObjectDefinition());
		// If validation throws, the cache is disposed before rethrowing, because the caller never
		// receives this object and so can never call Dispose on it.
		try
		{
			ResultCollector().ValidateDependencies();
		}
		catch
		{
			ResultCollector().Dispose();
			throw;
		}
		if (runSetup != null)
		{
			Sys.DateTime startTime = runSetup.StartTime;
			Sys.DateTime endTime = runSetup.EndTime;
			// An empty zone id means the local zone. Any other id goes to FindSystemTimeZoneById,
			// which throws when the system does not know the id.
			SetTimeZone(string.IsNullOrEmpty(runSetup.GetTruncateTimeZone()) ? Sys.TimeZoneInfo.Local : Sys.TimeZoneInfo.FindSystemTimeZoneById(runSetup.GetTruncateTimeZone()));
			// Experiment information replaces the setup's window. For example, a start of 08:00
			// with EndingTimeHours 24.0 ends at 08:00 the next day. An infinite value maps to
			// DateTime.MaxValue, because AddHours cannot represent infinity and would throw.
			if (experimentationInfo != null)
			{
				startTime = experimentationInfo.StartingTime;
				if (double.IsInfinity(experimentationInfo.EndingTimeHours))
				{
					endTime = Sys.DateTime.MaxValue;
				}
				else
				{
					endTime = startTime.AddHours(experimentationInfo.EndingTimeHours);
				}
			}
			// The calendar gets the window, whether the run end type is Terminating,
			// TryScanAndDispatch as its callback, and the dispatch mode chosen above.
			clock = new Calendar(startTime, endTime, runSetup.RunEndType == Dorvetec.RunEndType.Terminating, TryScanAndDispatch, dispatchMode);
			// Both operational planning modes force randomness off whatever the setup says; other
			// modes follow the setup's DisableRandomness.
			if (runMode == ModelSession.RunMode.OperationalPlanningMode || runMode == ModelSession.RunMode.OperationalPlanningModeWithAnimation)
			{
				randomnessDisabled = true;
			}
			else
			{
				randomnessDisabled = runSetup.DisableRandomness;
			}
			changeNaNToZeroInExpressions = runSetup.GetExtraSettings().ChangeNaNToZeroInExpressions;
			dontUnitConvertStateParameters = runSetup.GetExtraSettings().DontUnitConvertStateParameters;
			expressionStackSize = runSetup.GetExtraSettings().MaxExpressionStackSize;
			ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes = runSetup.GetExtraSettings().EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes;
			alwaysAllowInfinityAsLinkSelectionWeightValue = runSetup.GetExtraSettings().AlwaysAllowInfinityAsLinkSelectionWeightValue;
			assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks = runSetup.GetExtraSettings().AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks;
			ignoreShortCircuitEvaluationInExpressions = runSetup.GetExtraSettings().IgnoreShortCircuitEvaluationInExpressions;
			ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction = runSetup.GetExtraSettings().IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction;
			throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction = runSetup.GetExtraSettings().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction;
			usePerformanceOptimizedSteps = runSetup.GetExtraSettings().UsePerformanceOptimizedSteps;
			defaultListStateResultsClassificationDataItemString = runSetup.GetExtraSettings().DefaultListStateResultsClassificationDataItemString;
			preventMonitorTriggeringDuringStateInitialization = runSetup.GetExtraSettings().PreventMonitorTriggeringDuringStateInitialization;
			harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable = runSetup.GetExtraSettings().HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable;
			alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections = runSetup.GetExtraSettings().AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections;
			setCurrentJobStepWhenSettingRowOnSequenceDestinationTable = runSetup.GetExtraSettings().SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable;
			useConsistentTableReferenceSearches = runSetup.GetExtraSettings().UseConsistentTableReferenceSearches;
			ignoreTableReferencesWhenResolvingScheduleExceptions = runSetup.GetExtraSettings().IgnoreTableReferencesWhenResolvingScheduleExceptions;
			includeContextObjectInTableReferenceSearches = runSetup.GetExtraSettings().IncludeContextObjectInTableReferenceSearches;
			alwaysAllocateResourcesToFirstEligibleSeizeRequests = runSetup.GetExtraSettings().AlwaysAllocateResourcesToFirstEligibleSeizeRequests;
			ignoreTableReferencesWhenResolvingTableStatesIndexedByRow = runSetup.GetExtraSettings().IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow;
			automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep = runSetup.GetExtraSettings().AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep;
			useExecutingTokenToEvaluateRouteStepSelectionConditionExpression = runSetup.GetExtraSettings().UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression;
			nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations = runSetup.GetExtraSettings().NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations;
			allowRouteRequestQueueBypassing = runSetup.GetExtraSettings().AllowRouteRequestQueueBypassing;
			runOnEvaluatingRouteRequestAsRegularProcess = runSetup.GetExtraSettings().RunOnEvaluatingRouteRequestAsRegularProcess;
			runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess = runSetup.GetExtraSettings().RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess;
			runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess = runSetup.GetExtraSettings().RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess;
			scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased = runSetup.GetExtraSettings().ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased;
			tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken = runSetup.GetExtraSettings().TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken;
			routingGroupAsContextOnEvaluatingToken = runSetup.GetExtraSettings().RoutingGroupAsContextOnEvaluatingToken;
			scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted = runSetup.GetExtraSettings().ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted;
			excludeUnrelatedRowsInTimerArrivalTables = runSetup.GetExtraSettings().ExcludeUnrelatedRowsInTimerArrivalTables;
			reportMaterialConsumptionCostAsUsageCostCharged = runSetup.GetExtraSettings().ReportMaterialConsumptionCostAsUsageCostCharged;
			alwaysTryImmediatelyConsumeMaterial = runSetup.GetExtraSettings().AlwaysTryImmediatelyConsumeMaterial;
			alwaysTryImmediatelyAllocateMaterial = runSetup.GetExtraSettings().AlwaysTryImmediatelyAllocateMaterial;
			evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression = runSetup.GetExtraSettings().EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression;
			alwaysDoFullChecksOfBatchLogicParentQueues = runSetup.GetExtraSettings().AlwaysDoFullChecksOfBatchLogicParentQueues;
			alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue = runSetup.GetExtraSettings().AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue;
			automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne = runSetup.GetExtraSettings().AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne;
			autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow = runSetup.GetExtraSettings().AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow;
			allowIndexingPastRelatedRowsForTableStateIndexing = runSetup.GetExtraSettings().AllowIndexingPastRelatedRowsForTableStateIndexing;
			searchAssociatedObjectsOfCandidateObjectsForTableReferences = runSetup.GetExtraSettings().SearchAssociatedObjectsOfCandidateObjectsForTableReferences;
			// From here the values go through private setters, which only assign the field, so the
			// effect matches the direct assignments above.
			SetOnSeizedProcessCompatibilityMode(runSetup.GetExtraSettings().OnSeizedProcessCompatibilityMode);
			SetOnReleasedProcessCompatibilityMode(runSetup.GetExtraSettings().OnReleasedProcessCompatibilityMode);
			searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced = runSetup.GetExtraSettings().SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced;
			SetAutoCancelMoveRequestIfResourceReleased(runSetup.GetExtraSettings().AutoCancelMoveRequestIfResourceReleased);
			SetSearchStepUsesExplicitCopyOverTableRowReferences(runSetup.GetExtraSettings().SearchStepUsesExplicitCopyOverTableRowReferences);
			SetAlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences(runSetup.GetExtraSettings().AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences);
			SetExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization(runSetup.GetExtraSettings().ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization);
			SetMinimalAutomaticRouteRequestQueueChecking(runSetup.GetExtraSettings().MinimalAutomaticRouteRequestQueueChecking);
			SetAllChangeoverLogicExpressionEvaluationsAllowResourceReferences(runSetup.GetExtraSettings().AllChangeoverLogicExpressionEvaluationsAllowResourceReferences);
			SetSearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship(runSetup.GetExtraSettings().SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship);
			SetAllowTokenBasedTableRowReferencesInQueueRankingExpressions(runSetup.GetExtraSettings().AllowTokenBasedTableRowReferencesInQueueRankingExpressions);
			SetScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents(runSetup.GetExtraSettings().ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents);
			SetRecordStateVariableValueWheneverStateStatisticFunctionCalled(runSetup.GetExtraSettings().RecordStateVariableValueWheneverStateStatisticFunctionCalled);
			SetIncludeStaticAgentObjectInTableReferenceSearches(runSetup.GetExtraSettings().IncludeStaticAgentObjectInTableReferenceSearches);
			SetAllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules(runSetup.GetExtraSettings().AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules);
			SetAlwaysUsePropertyParentTableReferences(runSetup.GetExtraSettings().AlwaysUsePropertyParentTableReferences);
			SetAlwaysThrowIfSetSequenceTableRowReferenceError(runSetup.GetExtraSettings().AlwaysThrowIfSetSequenceTableRowReferenceError);
			SetUseProcessElementTableRowReferences(runSetup.GetExtraSettings().UseProcessElementTableRowReferences);
			SetAlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep(runSetup.GetExtraSettings().AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep);
			SetTimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows(runSetup.GetExtraSettings().TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows);
			SetAllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections(runSetup.GetExtraSettings().AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections);
			SetIncludeTokenInTallyObservationLogExpressionEvaluations(runSetup.GetExtraSettings().IncludeTokenInTallyObservationLogExpressionEvaluations);
			SetIncludeTallyStatisticInTallyObservationLogExpressionEvaluations(runSetup.GetExtraSettings().IncludeTallyStatisticInTallyObservationLogExpressionEvaluations);
			SetIncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations(runSetup.GetExtraSettings().IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations);
			SetAutomaticNetworkPathExistenceChecksForVisitRequests(runSetup.GetExtraSettings().AutomaticNetworkPathExistenceChecksForVisitRequests);
			SetTableRowReferencesScopedToParent(runSetup.GetExtraSettings().TableRowReferencesScopedToParent);
			SetTableRowRuntimeRemovalClearsReferenceToRow(runSetup.GetExtraSettings().TableRowRuntimeRemovalClearsReferenceToRow);
			SetUseDoubleStorageForDateTimeStates(runSetup.GetExtraSettings().UseDoubleStorageForDateTimeStates);
			SetReserveBinsQuantSelectionRuleCanAutoCreateStockQuants(runSetup.GetExtraSettings().ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants);
			SetTreatStockConstraintReservationRequestsAsDemand(runSetup.GetExtraSettings().TreatStockConstraintReservationRequestsAsDemand);
			// Each rule index is built now only if the model already has entries; otherwise it
			// waits for the first Add* call.
			if (modelObject.GetSeizeDependencies().Count > 0)
			{
				CreateSeizeDependencyIndex(Session());
			}
			if (modelObject.GetResourceListRequirements().Count > 0)
			{
				CreateResourceListRequirementIndex(Session());
			}
			if (modelObject.GetRoutingDependencies().Count > 0)
			{
				CreateRoutingIndex(Session());
			}
			if (modelObject.GetNodeListRequirements().Count > 0)
			{
				CreateNodeListRequirementIndex(Session());
			}
			SetExpressionTracker(runSetup?.GetGeographicPoint());
			// Exhaustive constraint checking from the setup replaces the default of true.
			traceEnabled = runSetup.GetExhaustiveConstraintChecking();
		}
		else
		{
			// With no run setup, the clock gets a 24-hour Terminating window starting 2000-01-01,
			// and the time zone stays null.
			clock = new Calendar(new Sys.DateTime(2000, 1, 1), new Sys.DateTime(2000, 1, 1).AddHours(24.0), true, TryScanAndDispatch, dispatchMode);
		}
		eventRegistry = new RecordTable();
		// The seed is cast to uint. In the default unchecked context a negative seed such as -1
		// becomes 4294967295.
		EventRegistry().Reseed((uint)seed);
		// Registers sixteen populations by exact type for GetPool; the remaining three populations
		// are left out.
		typePools.Add(typeof(TokenRunSpace2), tokenPopulation);
		typePools.Add(typeof(ObjectRunSpace), objectPopulation);
		typePools.Add(typeof(TravelingEntity), entityPopulation);
		typePools.Add(typeof(ResourceAvailabilityChecker), availabilityCheckerPopulation);
		typePools.Add(typeof(IVisitRequest), visitRequestPopulation);
		typePools.Add(typeof(TokenStockAllocation), stockAllocationPopulation);
		typePools.Add(typeof(TransporterPickupRequest), pickupRequestPopulation);
		typePools.Add(typeof(StationAvailabilityTracker), stationTrackerPopulation);
		typePools.Add(typeof(LinkAvailability), linkAvailabilityPopulation);
		typePools.Add(typeof(BatchMatcher), batchMatcherPopulation);
		typePools.Add(typeof(QueueingMember), queueingMemberPopulation);
		typePools.Add(typeof(TransferRequest), transferRequestPopulation);
		typePools.Add(typeof(TravelerEdgeNode), travelerEdgeNodePopulation);
		typePools.Add(typeof(NodeTransferEntry), nodeTransferEntryPopulation);
		typePools.Add(typeof(Bindings.TransferRequest), bindingTransferRequestPopulation);
		typePools.Add(typeof(EntityTransfer), entityTransferPopulation);
		// Without an override, the run is bound to the model and builds its own recorders by run
		// mode. With an override, it wraps the override instance and takes the recorders it was
		// given.
		if (instanceOverride == null)
		{
			model = modelObject;
			// Registers this run as the model's current run before any recorder is built.
			modelObject.currentRun = this;
			if (model != null)
			{
				unitConversions = model.GetRunSettings().GetUnitsProvider();
			}
			if (modelObject.GetObjectDefinition() != null && modelObject.GetObjectDefinition().RootInstance != null)
			{
				siteObjectsRunSpace = new FixedObjectRunSpace(null, this, modelObject.GetObjectDefinition().RootInstance);
			}
			// Only OperationalPlanningMode, not the animated variant, gets the full set of
			// recorders, all on the model's main statistics collector.
			if (modelObject.GetObjectDefinition() != null && runMode == ModelSession.RunMode.OperationalPlanningMode)
			{
				// With no project, the row limit falls back to int.MaxValue (2147483647). The
				// over-limit warning callback is passed only when the project asks for it;
				// otherwise null is passed.
				resourceUsageTracker = new Bindings.UsageTracker(modelObject.GetStatisticsCollector().GetResourceUsageLog(), Model().GetObjectDefinition().getAnimationSettings(), modelObject, modelObject.Project?.UsageLogRowLimit() ?? 2147483647, (!(modelObject.Project?.WarnOnUsageLogLimit() ?? false)) ? ((Sys.Action)null) : WarnResourceUsageLogLarge);
				resourceStateRecorder = new ResourceStateRecorder(modelObject.GetStatisticsCollector().GetResourceStateLog(), Model().GetObjectDefinition().getTagCollection(), modelObject);
				resourceCapacityTracker = new ResourceCapacityRecordTracker(modelObject.GetStatisticsCollector().GetResourceCapacityLog(), Model().GetObjectDefinition().getDataCollection(), modelObject);
				constraintRegistry = new ConstraintRecordRegistry(modelObject.GetStatisticsCollector().GetConstraintLog(), Model().GetObjectDefinition().getExpressionStore(), modelObject);
				transporterUsageTracker = new ValueProviders.UsageTracker(modelObject.GetStatisticsCollector().GetTransporterUsageLog(), Model().GetObjectDefinition().getResourceSettings(), modelObject, modelObject.Project?.UsageLogRowLimit() ?? 2147483647, (!(modelObject.Project?.WarnOnUsageLogLimit() ?? false)) ? ((Sys.Action)null) : WarnTransporterUsageLogLarge);
				stateObservationTracker = new ObservationTracker(modelObject.GetStatisticsCollector().GetStateObservationLog(), Model().GetObjectDefinition().GetResourceCollection(), modelObject);
				tallyRecordFactory = new TallyRecordFactory(modelObject.GetStatisticsCollector().GetTallyObservationLog(), Model().GetObjectDefinition().GetNodeCollection(), modelObject);
				materialUsageRecorder = new MaterialUsageRecorder(modelObject.GetStatisticsCollector().GetMaterialUsageLog(), Model().GetObjectDefinition().getViewSettings(), modelObject);
				stateSummaryRecorder = new InventoryReviewPolicyRuntimeLog(modelObject.GetStatisticsCollector().GetInventoryReviewLog(), Model().GetObjectDefinition().getTaskSettings(), modelObject);
				taskRecordTracker = new TaskRecordTracker(modelObject.GetStatisticsCollector().GetTaskLog(), Model().GetObjectDefinition().getStateCollection(), modelObject);
				taskStateRecorder = new TaskStateRecorder(modelObject.GetStatisticsCollector().GetTaskStateLog(), Model().GetObjectDefinition().getStatisticsSettings(), modelObject);
				resourceInfoCreator = new ResourceInfoRecordCreator(modelObject.GetStatisticsCollector().GetResourceInfoLog(), Model().GetObjectDefinition().getSourceCollection(), modelObject);
				periodicStatisticCollector = new PeriodicStatisticCollector(modelObject.GetStatisticsCollector().GetPeriodicOutputStatisticLog(), Model().GetObjectDefinition().GetLinkCollection(), modelObject);
				periodicStatisticRecorder = new PeriodicStatisticRecorder(modelObject.GetStatisticsCollector().GetPeriodicStateStatisticLog(), Model().GetObjectDefinition().GetRouteCollection(), modelObject);
				periodicTallyRecorder = new PeriodicTallyRecorder(modelObject.GetStatisticsCollector().GetPeriodicTallyStatisticLog(), Model().GetObjectDefinition().GetPathCollection(), modelObject);
			}
			// Only interactive runs with a definition go further; every other mode stops here,
			// keeping whatever recorders were built above and skipping profiling.
			if (!(modelObject.GetObjectDefinition() != null && runMode == ModelSession.RunMode.InteractiveMode))
			{
				return;
			}
			// Runtime logging to the interactive collector happens only when the setup asks for
			// it.
			if (runSetup != null && runSetup.LogInteractiveRuntimeData)
			{
				// Comparing with == false means a missing project or a null answer counts as
				// enabled; only an explicit false turns a group off.
				bool logResourceStates = !(modelObject.Project?.LogResourceStates() == false);
				bool logUsages = !(modelObject.Project?.LogUsages() == false);
				bool logPeriodicStatistics = !(modelObject.Project?.LogPeriodicStatistics() == false);
				// Usage, task, transporter, material and resource info logs are on if either
				// resource states or usages are logged.
				if (logResourceStates || logUsages)
				{
					resourceUsageTracker = new Bindings.UsageTracker(modelObject.GetInteractiveStatisticsCollector().GetResourceUsageLog(), Model().GetObjectDefinition().getAnimationSettings(), modelObject, modelObject.Project?.UsageLogRowLimit() ?? 2147483647, (!(modelObject.Project?.WarnOnUsageLogLimit() ?? false)) ? ((Sys.Action)null) : WarnResourceUsageLogLarge);
					taskRecordTracker = new TaskRecordTracker(modelObject.GetInteractiveStatisticsCollector().GetTaskLog(), Model().GetObjectDefinition().getStateCollection(), modelObject);
					transporterUsageTracker = new ValueProviders.UsageTracker(modelObject.GetInteractiveStatisticsCollector().GetTransporterUsageLog(), Model().GetObjectDefinition().getResourceSettings(), modelObject, modelObject.Project?.UsageLogRowLimit() ?? 2147483647, (!(modelObject.Project?.WarnOnUsageLogLimit() ?? false)) ? ((Sys.Action)null) : WarnTransporterUsageLogLarge);
					materialUsageRecorder = new MaterialUsageRecorder(modelObject.GetInteractiveStatisticsCollector().GetMaterialUsageLog(), Model().GetObjectDefinition().getViewSettings(), modelObject);
					resourceInfoCreator = new ResourceInfoRecordCreator(modelObject.GetInteractiveStatisticsCollector().GetResourceInfoLog(), Model().GetObjectDefinition().getSourceCollection(), modelObject);
				}
				// State, capacity, constraint, task state and inventory review logs follow the
				// resource-state option alone.
				if (logResourceStates)
				{
					resourceStateRecorder = new ResourceStateRecorder(modelObject.GetInteractiveStatisticsCollector().GetResourceStateLog(), Model().GetObjectDefinition().getTagCollection(), modelObject);
					resourceCapacityTracker = new ResourceCapacityRecordTracker(modelObject.GetInteractiveStatisticsCollector().GetResourceCapacityLog(), Model().GetObjectDefinition().getDataCollection(), modelObject);
					constraintRegistry = new ConstraintRecordRegistry(modelObject.GetInteractiveStatisticsCollector().GetConstraintLog(), Model().GetObjectDefinition().getExpressionStore(), modelObject);
					taskStateRecorder = new TaskStateRecorder(modelObject.GetInteractiveStatisticsCollector().GetTaskStateLog(), Model().GetObjectDefinition().getStatisticsSettings(), modelObject);
					stateSummaryRecorder = new InventoryReviewPolicyRuntimeLog(modelObject.GetInteractiveStatisticsCollector().GetInventoryReviewLog(), Model().GetObjectDefinition().getTaskSettings(), modelObject);
				}
				if (logPeriodicStatistics)
				{
					periodicStatisticCollector = new PeriodicStatisticCollector(modelObject.GetInteractiveStatisticsCollector().GetPeriodicOutputStatisticLog(), Model().GetObjectDefinition().GetLinkCollection(), modelObject);
					periodicStatisticRecorder = new PeriodicStatisticRecorder(modelObject.GetInteractiveStatisticsCollector().GetPeriodicStateStatisticLog(), Model().GetObjectDefinition().GetRouteCollection(), modelObject);
					periodicTallyRecorder = new PeriodicTallyRecorder(modelObject.GetInteractiveStatisticsCollector().GetPeriodicTallyStatisticLog(), Model().GetObjectDefinition().GetPathCollection(), modelObject);
				}
			}
			// State and tally observation trackers are created for every interactive run, whether
			// or not runtime logging is on.
			stateObservationTracker = new ObservationTracker(modelObject.GetInteractiveStatisticsCollector().GetStateObservationLog(), Model().GetObjectDefinition().GetResourceCollection(), modelObject);
			tallyRecordFactory = new TallyRecordFactory(modelObject.GetInteractiveStatisticsCollector().GetTallyObservationLog(), Model().GetObjectDefinition().GetNodeCollection(), modelObject);
			generateProfileReport = runSetup?.GenerateProfileReport ?? false;
			// Profiling is decided after generateProfileReport is set, since IsProfiling reads it.
			if (IsProfiling())
			{
				modelObject.GetProfileData().Reset();
				// The profiler gets a lambda rather than a value, so it reads the clock's current
				// hours each time it asks.
				profiler = new ProfilerHost(modelObject.GetProfileData(), () => Clock().CurrentHours());
				Clock().Tracer = ExpressionObserverAccessor();
			}
		}
		else
		{
			// Override path: the caller supplies the root instance and every recorder, any of
			// which may be null; model stays null.
			siteObjectsRunSpace = new FixedObjectRunSpace(null, this, instanceOverride);
			resourceUsageTracker = resourceUsage;
			resourceStateRecorder = resourceStates;
			resourceCapacityTracker = resourceCapacities;
			constraintRegistry = constraints;
			transporterUsageTracker = transporterUsage;
			stateObservationTracker = stateObservations;
			tallyRecordFactory = tallyObservations;
			materialUsageRecorder = materialUsage;
			stateSummaryRecorder = stateSummaries;
			taskRecordTracker = tasks;
			taskStateRecorder = taskStates;
			resourceInfoCreator = resourceInfo;
			periodicStatisticCollector = periodicStatistics;
			periodicStatisticRecorder = periodicStatisticDetails;
			periodicTallyRecorder = periodicTallies;
			randomnessDisabled = disableRandomness;
		}
	}

	/// <summary>
	/// Given to the resource usage tracker only when the project asks for the warning, so
	/// Session().Project is non-null whenever this runs.
	/// </summary>
	private void WarnResourceUsageLogLarge()
	{
		runtimeWarningHandler(SiteObjectsRunSpace(), new RuntimeWarning("ResUsageLog_Large"), null, ResourceStrings.WarningResourceUsageLogExceededLimitHeading, string.Format(ResourceStrings.WarningResourceUsageLogExceededLimitDetails, Session().Project.UsageLogRowLimit()), null);
	}

	/// <summary>
	/// Same as WarnResourceUsageLogLarge, for the transporter usage log.
	/// </summary>
	private void WarnTransporterUsageLogLarge()
	{
		runtimeWarningHandler(SiteObjectsRunSpace(), new RuntimeWarning("TransUsageLog_Large"), null, ResourceStrings.WarningTransporterUsageLogExceededLimitHeading, string.Format(ResourceStrings.WarningTransporterUsageLogExceededLimitDetails, Session().Project.UsageLogRowLimit()), null);
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private bool IsProfiling()
	{
		// generateProfileReport is only true on the interactive path, where the model is set.
		// Because && stops at a false first operand, Model() is never read here when it is null.
		if (generateProfileReport && !Model().IsProfileDisabled())
		{
			return TimeUnitsRegistry().AllowsProfiling();
		}
		return false;
	}

	/// <summary>
	/// Clears earlier profile data and starts the model's profiler with this run's clock and
	/// profiler host; does nothing when profiling is off.
	/// </summary>
	internal void StartProfiling()
	{
		if (IsProfiling())
		{
			Model().GetProfiler().Clear();
			Model().GetProfiler().Begin(Clock(), ExpressionObserverAccessor());
		}
	}

	/// <summary>
	/// Tells the model's profiler which run request now runs, so time is split by request phase.
	/// </summary>
	internal void ProfileRunRequest(ModelSession.RunRequest request)
	{
		if (IsProfiling())
		{
			Model().GetProfiler().SetPhase(request, Clock(), ExpressionObserverAccessor());
		}
	}

	private readonly Dictionary<string, string> writtenFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// The files this run wrote, by the file name the model asked for (key) and the name
	/// actually written (value; a replication of an experiment writes its own copy, merged
	/// afterwards by ExperimentSession.MergeWrittenFiles).
	/// </summary>
	public Dictionary<string, string> WrittenFiles => writtenFiles;

	/// <summary>
	/// Records that the file the model named <paramref name="originalFileName"/> was written as
	/// <paramref name="writtenFileName"/>; a later write of the same file replaces the entry.
	/// </summary>
	public void RecordWrittenFile(string originalFileName, string writtenFileName)
	{
		// Null or empty names are ignored.
		if (string.IsNullOrEmpty(originalFileName))
		{
			return;
		}
		// The lock covers writers that call this from other threads. A null written name records
		// the original name as written. Keys compare ignoring case, so "Out.csv" and "out.csv"
		// share one entry.
		lock (writtenFiles)
		{
			writtenFiles[originalFileName] = writtenFileName ?? originalFileName;
		}
	}

	internal void SetContinueCallback(Sys.Func<bool> callback)
	{
		continueCallback = callback;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ShouldContinue()
	{
		// Without a registered callback the run always continues.
		if (continueCallback != null)
		{
			return continueCallback();
		}
		return true;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IsActive()
	{
		return isActive;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetActive(bool value)
	{
		isActive = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IsDebuggingAllowed()
	{
		// Both the license manager and the allowDebugging constructor argument must allow
		// debugging.
		if (TimeUnitsRegistry().AllowsDebugging())
		{
			return debuggingAllowed;
		}
		return false;
	}

	/// <summary>
	/// Forwards a seize to the usage and capacity recorders, then raises the seized event with the
	/// shared args object.
	/// </summary>
	internal void OnResourceSeized(ObjectRunSpace resource, ObjectRunSpace owner, int units, double amount, ListReference2 list, ListReference2 resourceList, ElementRunSpace element)
	{
		if (resourceUsageTracker != null)
		{
			// amount is truncated to int, so 2.9 becomes 2. The owner's current location parent is
			// recorded as the usage location.
			resourceUsageTracker.StartUsage(SiteObjectsRunSpace(), resource, owner, units, (int)amount, Clock().CurrentTime(), list, resourceList, element, owner.CurrentLocationParent, conversionContext);
		}
		if (resourceCapacityTracker != null)
		{
			resourceCapacityTracker.UpdateRecord(SiteObjectsRunSpace(), resource, Clock().CurrentTime(), conversionContext, false);
		}
		if (resourceSeized != null)
		{
			transferEventArgs.Resource = resource;
			transferEventArgs.Owner = owner;
			resourceSeized(this, transferEventArgs);
		}
	}

	/// <summary>
	/// Mirrors OnResourceSeized for a release: closes the usage, refreshes capacity, then raises
	/// the released event with the shared args.
	/// </summary>
	internal void OnResourceReleased(ObjectRunSpace resource, ObjectRunSpace owner, double amount, ListReference2 list)
	{
		if (resourceUsageTracker != null)
		{
			resourceUsageTracker.RecordUsage(SiteObjectsRunSpace(), resource, owner, (int)amount, Clock().CurrentTime(), list);
		}
		if (resourceCapacityTracker != null)
		{
			resourceCapacityTracker.UpdateRecord(SiteObjectsRunSpace(), resource, Clock().CurrentTime(), conversionContext, false);
		}
		if (resourceReleased != null)
		{
			transferEventArgs.Resource = resource;
			transferEventArgs.Owner = owner;
			resourceReleased(this, transferEventArgs);
		}
	}

	/// <summary>
	/// Usages open on the resource are closed at the current time before the state and capacity
	/// records are updated.
	/// </summary>
	internal void OnResourceStateChanged(ObjectRunSpace resource)
	{
		if (resourceUsageTracker != null)
		{
			resourceUsageTracker.CloseUsagesAt(resource, Clock().CurrentTime(), false);
		}
		if (resourceStateRecorder != null)
		{
			resourceStateRecorder.UpdateRecord(SiteObjectsRunSpace(), resource, Clock().CurrentTime(), conversionContext, false);
		}
		if (resourceCapacityTracker != null)
		{
			resourceCapacityTracker.UpdateRecord(SiteObjectsRunSpace(), resource, Clock().CurrentTime(), conversionContext, false);
		}
	}

	internal void OnResourceCapacityChanged(ObjectRunSpace resource)
	{
		if (resourceCapacityTracker != null)
		{
			resourceCapacityTracker.UpdateRecord(SiteObjectsRunSpace(), resource, Clock().CurrentTime(), conversionContext, false);
		}
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void AddResourceSeizedHandler(EventHandler<TransferEventArgs> handler)
	{
		// Lock-free add: read the delegate, combine the handler in, and swap it in with
		// CompareExchange only if the field still holds what was read. If another thread changed
		// it meanwhile, the loop retries with the new value. The other add and remove handler
		// methods in this class use the same loop.
		EventHandler<TransferEventArgs> eventHandler = resourceSeized;
		EventHandler<TransferEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<TransferEventArgs> value = (EventHandler<TransferEventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = Sys.Threading.Interlocked.CompareExchange(ref resourceSeized, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void RemoveResourceSeizedHandler(EventHandler<TransferEventArgs> handler)
	{
		// Delegate.Remove drops the last matching occurrence; removing a handler that is not
		// present leaves the list unchanged.
		EventHandler<TransferEventArgs> eventHandler = resourceSeized;
		EventHandler<TransferEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<TransferEventArgs> value = (EventHandler<TransferEventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = Sys.Threading.Interlocked.CompareExchange(ref resourceSeized, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void AddResourceReleasedHandler(EventHandler<TransferEventArgs> handler)
	{
		EventHandler<TransferEventArgs> eventHandler = resourceReleased;
		EventHandler<TransferEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<TransferEventArgs> value = (EventHandler<TransferEventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = Sys.Threading.Interlocked.CompareExchange(ref resourceReleased, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void RemoveResourceReleasedHandler(EventHandler<TransferEventArgs> handler)
	{
		EventHandler<TransferEventArgs> eventHandler = resourceReleased;
		EventHandler<TransferEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<TransferEventArgs> value = (EventHandler<TransferEventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = Sys.Threading.Interlocked.CompareExchange(ref resourceReleased, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Opens a transporter usage entry for the rider at the current time; does nothing when
	/// transporter logging is off.
	/// </summary>
	public void OpenTransporterUsage(TransporterRunSpace transporter, TravelingEntity rider, int units)
	{
		if (transporterUsageTracker != null)
		{
			transporterUsageTracker.OpenEntry(SiteObjectsRunSpace(), transporter, rider, units, Clock().CurrentTime(), conversionContext);
		}
	}

	/// <summary>
	/// Marks the moment the ride starts on the open entry.
	/// </summary>
	public void MarkRideStart(TransporterRunSpace transporter, TravelingEntity rider)
	{
		if (transporterUsageTracker != null)
		{
			transporterUsageTracker.MarkStartRide(SiteObjectsRunSpace(), transporter, rider, Clock().CurrentTime());
		}
	}

	/// <summary>
	/// Sets the context of the open entry; no time is passed.
	/// </summary>
	public void SetTransporterUsageContext(TransporterRunSpace transporter, TravelingEntity rider)
	{
		if (transporterUsageTracker != null)
		{
			transporterUsageTracker.SetEntryContext(SiteObjectsRunSpace(), transporter, rider, conversionContext);
		}
	}

	/// <summary>
	/// Marks the moment the ride ends on the open entry.
	/// </summary>
	public void MarkRideEnd(TransporterRunSpace transporter, TravelingEntity rider)
	{
		if (transporterUsageTracker != null)
		{
			transporterUsageTracker.MarkEndRide(SiteObjectsRunSpace(), transporter, rider, Clock().CurrentTime());
		}
	}

	/// <summary>
	/// Closes the entry at the current time.
	/// </summary>
	public void CompleteTransporterUsage(TransporterRunSpace transporter, TravelingEntity rider)
	{
		if (transporterUsageTracker != null)
		{
			transporterUsageTracker.CompleteEntry(SiteObjectsRunSpace(), transporter, rider, Clock().CurrentTime());
		}
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IsConstraintLogEnabled()
	{
		// Constraint logging is on exactly when a constraint registry exists.
		return constraintRegistry != null;
	}

	/// <summary>
	/// entity is cast with as, so a non-traveling entity is logged with a null entity. Returns null
	/// when logging is off; EndConstraintRecord accepts the result.
	/// </summary>
	public ConstraintRecord CreateConstraintRecord(ObjectRunSpace entity, int constraintType, string constraintName, string elementName, string elementPath, string description)
	{
		if (constraintRegistry != null)
		{
			return constraintRegistry.CreateRecord(entity as TravelingEntity, constraintType, constraintName, elementName, elementPath, description, Clock().CurrentTime(), conversionContext);
		}
		return null;
	}

	public void EndConstraintRecord(ConstraintRecord record)
	{
		if (constraintRegistry != null)
		{
			constraintRegistry.EndRecord(record, Clock().CurrentTime());
		}
	}

	/// <summary>
	/// Returns false when a record with the same entity, element and constraint names is already
	/// open, leaving the first record in place. Returns true when a record is opened, and also when
	/// logging is off.
	/// </summary>
	public bool BeginConstraint(TravelingEntity entity, ElementRunSpace element, string constraintName, int constraintType)
	{
		if (constraintRegistry != null)
		{
			CompositeKey key = new CompositeKey(entity?.HierarchicalName, element?.HierarchicalName, constraintName);
			if (openConstraintRecords.ContainsKey(key))
			{
				return false;
			}
			ConstraintRecord record = constraintRegistry.CreateRecord(entity, constraintType, constraintName, element.HierarchicalName, element.GetDisplayPath(), element.GetDescriptionOrName(), Clock().CurrentTime(), conversionContext);
			openConstraintRecords.Add(key, record);
		}
		return true;
	}

	/// <summary>
	/// Closes and forgets the matching open record. Returns false only when logging is on and no
	/// such record is open.
	/// </summary>
	public bool EndConstraint(TravelingEntity entity, ElementRunSpace element, string constraintName)
	{
		if (constraintRegistry != null)
		{
			CompositeKey key = new CompositeKey(entity?.HierarchicalName, element?.HierarchicalName, constraintName);
			if (!openConstraintRecords.TryGetValue(key, out var value))
			{
				return false;
			}
			constraintRegistry.EndRecord(value, Clock().CurrentTime());
			openConstraintRecords.Remove(key);
		}
		return true;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IsTraceEnabled()
	{
		return traceEnabled;
	}

	/// <summary>
	/// Uses the time argument, not the clock, so callers can log observations for earlier moments.
	/// </summary>
	public void RecordStateObservation(Sys.DateTime time, ElementRunSpace element, string name, string objectName, string objectType, string dataSource, string category, double value, double previousValue, double duration, Dorvetec.DorvetecEnums.UnitType unitType, string units, string details)
	{
		if (stateObservationTracker != null)
		{
			stateObservationTracker.Record(SiteObjectsRunSpace(), time, element, name, objectName, objectType, dataSource, category, value, previousValue, duration, unitType, units, conversionContext, details);
		}
	}

	public void RecordTallyObservation(TokenRunSpace2 token, StatisticRunSpace statistic, Sys.DateTime time, string name, string objectName, string objectType, string dataSource, string category, double value, Dorvetec.DorvetecEnums.UnitType unitType)
	{
		// The null-conditional call has the same effect as the null checks in the other forwarding
		// methods.
		tallyRecordFactory?.LogObservation(SiteObjectsRunSpace(), token, statistic, time, objectType, objectName, dataSource, category, name, value, unitType, conversionContext);
	}

	public void RecordMaterialUsage(Sys.DateTime time, TokenRunSpace2 tokenRunSpace, ObjectRunSpace owner, InventoryRunSpace inventory, FixedObjectRunSpace siteObjectRunSpace, ElementRunSpace material, string materialName, string lotId, string location, int usageType, string objectName, string objectType, string dataSource, double quantity, double cost, double remaining)
	{
		materialUsageRecorder?.Record(SiteObjectsRunSpace(), time, tokenRunSpace, owner, inventory, siteObjectRunSpace, material, materialName, lotId, location, usageType, objectName, objectType, dataSource, quantity, cost, remaining, conversionContext);
	}

	public void RecordStateSummary(Sys.DateTime time, ObjectRunSpace owner, ElementRunSpace element, string name, string category, string dataSource, double value1, double value2, double value3, double value4, double value5, double? optional1, double? optional2, double? optional3, double? optional4, double? optional5, double duration)
	{
		if (stateSummaryRecorder != null)
		{
			stateSummaryRecorder.AddRecord(SiteObjectsRunSpace(), owner, element, time, name, category, dataSource, value1, value2, value3, value4, value5, optional1, optional2, optional3, optional4, optional5, duration, conversionContext);
		}
	}

	public void ClearTask(int taskId)
	{
		if (taskStateRecorder != null)
		{
			taskStateRecorder.ClearTask(taskId);
		}
	}

	/// <summary>
	/// Returns the tracker's record, or null when task logging is off; the caller hands it back to
	/// ReleaseTaskRecord.
	/// </summary>
	public object CreateTaskRecord(TokenRunSpace2 token, ObjectRunSpace owner, IModelScope scope, int taskId, string taskName, Dorvetec.Engine.TaskSequences.TaskState state)
	{
		if (taskRecordTracker != null)
		{
			return taskRecordTracker.CreateRecord(token, owner, scope, taskId, taskName, state, Clock().CurrentTime(), conversionContext);
		}
		return null;
	}

	/// <summary>
	/// The task state is ended before the task record is released, both at the current time.
	/// </summary>
	public void ReleaseTaskRecord(object record, TokenRunSpace2 token, ObjectRunSpace owner, IModelScope scope, int taskId)
	{
		if (taskStateRecorder != null)
		{
			taskStateRecorder.EndTask(taskId, SiteObjectsRunSpace(), owner, Clock().CurrentTime());
		}
		if (taskRecordTracker != null)
		{
			taskRecordTracker.ReleaseRecord(record, Clock().CurrentTime(), token, owner, scope);
		}
	}

	/// <summary>
	/// Updates every task record with this id, then the task state log, both at the current time.
	/// </summary>
	public void UpdateTaskState(ObjectRunSpace owner, int taskId, Dorvetec.Engine.TaskSequences.TaskState state)
	{
		if (taskRecordTracker != null)
		{
			taskRecordTracker.UpdateRecordsByTaskId(taskId, state, Clock().CurrentTime());
		}
		if (taskStateRecorder != null)
		{
			taskStateRecorder.UpdateTask(taskId, state, SiteObjectsRunSpace(), owner, null, null, Clock().CurrentTime(), conversionContext, false, null);
		}
	}

	/// <summary>
	/// Hands the resource to the resource info log when that log is on.
	/// </summary>
	public void CollectResourceInfo(ObjectRunSpace resource)
	{
		if (resourceInfoCreator != null)
		{
			resourceInfoCreator.Collect(resource);
		}
	}

	/// <summary>
	/// Each periodic method forwards one period's row to its recorder together with the site run
	/// space and conversion context.
	/// </summary>
	public void RecordPeriodicStatistic(string name, Sys.DateTime periodStart, Sys.DateTime periodEnd, string objectName, string objectType, string dataSource, string category, string dataItem, double value, double duration, Dorvetec.DorvetecEnums.UnitType unitType)
	{
		if (periodicStatisticCollector != null)
		{
			periodicStatisticCollector.AddRecord(SiteObjectsRunSpace(), name, periodStart, periodEnd, objectName, objectType, dataSource, category, dataItem, value, duration, unitType, conversionContext);
		}
	}

	public void RecordPeriodicStatisticDetail(string name, Sys.DateTime periodStart, Sys.DateTime periodEnd, string objectName, string objectType, string dataSource, string category, string dataItem, double average, double minimum, double maximum, double last, double duration, Dorvetec.DorvetecEnums.UnitType unitType)
	{
		if (periodicStatisticRecorder != null)
		{
			periodicStatisticRecorder.AddRecord(SiteObjectsRunSpace(), name, periodStart, periodEnd, objectName, objectType, dataSource, category, dataItem, average, minimum, maximum, last, duration, unitType, conversionContext);
		}
	}

	public void RecordPeriodicTally(string name, Sys.DateTime periodStart, Sys.DateTime periodEnd, string objectName, string objectType, string dataSource, string category, string dataItem, int observations, double average, double minimum, double maximum, Dorvetec.DorvetecEnums.UnitType unitType)
	{
		if (periodicTallyRecorder != null)
		{
			periodicTallyRecorder.AddRecord(SiteObjectsRunSpace(), name, periodStart, periodEnd, objectName, objectType, dataSource, category, dataItem, observations, average, minimum, maximum, unitType, conversionContext);
		}
	}

	/// <summary>
	/// Sets the clock state, then activates the site objects through Clock().Execute inside a
	/// lifetime scope. It also zeroes nesting and breakpoint hit counts, so a re-initialized run
	/// starts counting from scratch.
	/// </summary>
	public void InitializeRun(TableOption option = TableOption.Option0)
	{
		Clock().SetClockState(option);
		using (NestingCounter.CounterScope scope = Clock().Lifetime.CreateScope())
		{
			nestingDepth = 0;
			Clock().Execute(ActivateSiteObjects);
			foreach (BreakpointRuntimeState value in breakpointStates.Values)
			{
				value.HitCount = 0;
			}
			// The completion trace is written only when the site run space has tracing on.
			if (SiteObjectsRunSpace().TraceFlag)
			{
				SiteObjectsRunSpace().traceMethod(null, ScopeKind.Scope0, ResourceStrings.TraceSystemInitializationCompleted());
			}
		}
	}

	/// <summary>
	/// The warm-up-ending processes are started before the site objects are re-initialized.
	/// </summary>
	public void ReinitializeAfterWarmUp()
	{
		SiteObjectsRunSpace().InitiateAllOnRunWarmUpEndingProcesses();
		SiteObjectsRunSpace().Initialize(false, true);
	}

	/// <summary>
	/// Tells every recorder that the simulation ended at the current time and collects whether any
	/// reported a change. It then calls onEnded and clears the site objects with the given
	/// cancellation token.
	/// </summary>
	internal void EndRun(Sys.Action onEnded = null, Sys.Threading.CancellationToken token = default(Sys.Threading.CancellationToken))
	{
		Sys.DateTime dateTime = Clock().CurrentTime();
		bool flag = false;
		if (resourceUsageTracker != null)
		{
			// |= evaluates its right side every time, so every recorder is notified even after one
			// has returned true.
			flag |= resourceUsageTracker.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (resourceStateRecorder != null)
		{
			flag |= resourceStateRecorder.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (resourceCapacityTracker != null)
		{
			flag |= resourceCapacityTracker.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (transporterUsageTracker != null)
		{
			flag |= transporterUsageTracker.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (constraintRegistry != null)
		{
			flag |= constraintRegistry.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (materialUsageRecorder != null)
		{
			flag |= materialUsageRecorder.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (stateSummaryRecorder != null)
		{
			flag |= stateSummaryRecorder.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (taskRecordTracker != null)
		{
			flag |= taskRecordTracker.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (taskStateRecorder != null)
		{
			flag |= taskStateRecorder.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (stateObservationTracker != null)
		{
			flag |= stateObservationTracker.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (tallyRecordFactory != null)
		{
			flag |= tallyRecordFactory.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (resourceInfoCreator != null)
		{
			flag |= resourceInfoCreator.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (periodicStatisticCollector != null)
		{
			flag |= periodicStatisticCollector.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (periodicStatisticRecorder != null)
		{
			flag |= periodicStatisticRecorder.NotifySimulationEnded(dateTime, conversionContext);
		}
		if (periodicTallyRecorder != null)
		{
			flag |= periodicTallyRecorder.NotifySimulationEnded(dateTime, conversionContext);
		}
		// Only planning runs push an entity definition change back to the model, and only when
		// some recorder reported one.
		if (flag && (RunMode() == ModelSession.RunMode.OperationalPlanningMode || RunMode() == ModelSession.RunMode.OperationalPlanningModeWithAnimation))
		{
			Model()?.ApplyDefinitionChange(ObjectDefinition.ChangeFlags.Entities);
		}
		onEnded?.Invoke();
		try
		{
			// The token is visible through IsCancellationRequested only while Clear runs; finally
			// restores None even if Clear throws.
			cancellationToken = token;
			SiteObjectsRunSpace()?.Clear(DisplayMode.Mode0);
		}
		finally
		{
			cancellationToken = Sys.Threading.CancellationToken.None;
		}
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal bool IsCancellationRequested()
	{
		return cancellationToken.IsCancellationRequested;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public RecordTable EventRegistry()
	{
		return eventRegistry;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool RandomnessDisabled()
	{
		return randomnessDisabled;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public EventPool GetEventPool()
	{
		// The event pool belongs to the clock; this only exposes it.
		return Clock().Pool();
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public RunSpacePoolRegistry GetRunSpacePoolRegistry()
	{
		if (runSpacePoolRegistry == null)
		{
			runSpacePoolRegistry = new RunSpacePoolRegistry(this);
		}
		return runSpacePoolRegistry;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public FencePool GetFencePool()
	{
		if (fencePool == null)
		{
			fencePool = new FencePool(this);
		}
		return fencePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal AllocationBatchPool GetAllocationBatchPool()
	{
		if (allocationBatchPool == null)
		{
			allocationBatchPool = new AllocationBatchPool(this);
		}
		return allocationBatchPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public BatchMatcherPool GetBatchMatcherPool()
	{
		if (batchMatcherPool == null)
		{
			batchMatcherPool = new BatchMatcherPool(this);
		}
		return batchMatcherPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public MemberRunPool GetMemberRunPool()
	{
		if (memberRunPool == null)
		{
			memberRunPool = new MemberRunPool(this);
		}
		return memberRunPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TransporterPickupRequestPool GetPickupRequestPool()
	{
		if (pickupRequestPool == null)
		{
			pickupRequestPool = new TransporterPickupRequestPool();
		}
		return pickupRequestPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public VisitRequestGroupPool GetVisitRequestGroupPool()
	{
		if (visitRequestGroupPool == null)
		{
			visitRequestGroupPool = new VisitRequestGroupPool();
		}
		return visitRequestGroupPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public SeizeRequestPool GetSeizeRequestPool()
	{
		if (seizeRequestPool == null)
		{
			seizeRequestPool = new SeizeRequestPool();
		}
		return seizeRequestPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TaskSequenceInstancePool GetTaskSequenceInstancePool()
	{
		if (taskSequenceInstancePool == null)
		{
			taskSequenceInstancePool = new TaskSequenceInstancePool();
		}
		return taskSequenceInstancePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public ProcessPool GetProcessPool()
	{
		if (processPool == null)
		{
			processPool = new ProcessPool();
		}
		return processPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public ProcessInterruptionPool GetProcessInterruptionPool()
	{
		if (processInterruptionPool == null)
		{
			processInterruptionPool = new ProcessInterruptionPool();
		}
		return processInterruptionPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public PendingInterruptionPool GetPendingInterruptionPool()
	{
		if (pendingInterruptionPool == null)
		{
			pendingInterruptionPool = new PendingInterruptionPool();
		}
		return pendingInterruptionPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TransferRequestPool GetTransferRequestPool()
	{
		if (transferRequestPool == null)
		{
			transferRequestPool = new TransferRequestPool();
		}
		return transferRequestPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public NodeSelectorPool GetNodeSelectorPool()
	{
		if (nodeSelectorPool == null)
		{
			nodeSelectorPool = new NodeSelectorPool();
		}
		return nodeSelectorPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TrackerPool GetTrackerPool()
	{
		if (trackerPool == null)
		{
			trackerPool = new TrackerPool();
		}
		return trackerPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public LinkAvailabilityPool GetLinkAvailabilityPool()
	{
		if (linkAvailabilityPool == null)
		{
			linkAvailabilityPool = new LinkAvailabilityPool();
		}
		return linkAvailabilityPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public SeizeRequestPool2 GetSeizeRequestContextPool()
	{
		if (seizeRequestContextPool == null)
		{
			seizeRequestContextPool = new SeizeRequestPool2();
		}
		return seizeRequestContextPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public SeizeRecordPool GetSeizeRecordPool()
	{
		if (seizeRecordPool == null)
		{
			seizeRecordPool = new SeizeRecordPool(this);
		}
		return seizeRecordPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TimedHoldPool GetTimedHoldPool()
	{
		if (timedHoldPool == null)
		{
			timedHoldPool = new TimedHoldPool(this);
		}
		return timedHoldPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal LotAllocationPool GetLotAllocationPool()
	{
		if (lotAllocationPool == null)
		{
			lotAllocationPool = new LotAllocationPool(this);
		}
		return lotAllocationPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TravelerEdgeNodePool GetTravelerEdgeNodePool()
	{
		if (travelerEdgeNodePool == null)
		{
			travelerEdgeNodePool = new TravelerEdgeNodePool();
		}
		return travelerEdgeNodePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public NodeTransferEntryPool GetNodeTransferEntryPool()
	{
		if (nodeTransferEntryPool == null)
		{
			nodeTransferEntryPool = new NodeTransferEntryPool();
		}
		return nodeTransferEntryPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TokenPool GetTokenPool()
	{
		if (tokenPool == null)
		{
			tokenPool = new TokenPool();
		}
		return tokenPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public ResolutionScopePool GetResolutionScopePool()
	{
		if (resolutionScopePool == null)
		{
			// The resolution scope pool shares the run's fence pool, creating it if needed.
			resolutionScopePool = new ResolutionScopePool(GetFencePool());
		}
		return resolutionScopePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TransferRequestFactory GetTransferRequestFactory()
	{
		if (transferRequestFactory == null)
		{
			transferRequestFactory = new TransferRequestFactory();
		}
		return transferRequestFactory;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public WaitSubscriptionPool GetWaitSubscriptionPool()
	{
		if (waitSubscriptionPool == null)
		{
			waitSubscriptionPool = new WaitSubscriptionPool();
		}
		return waitSubscriptionPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public RunTrackerPool GetRunTrackerPool()
	{
		if (runTrackerPool == null)
		{
			runTrackerPool = new RunTrackerPool();
		}
		return runTrackerPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TaskScheduleFactory GetTaskScheduleFactory()
	{
		if (taskScheduleFactory == null)
		{
			taskScheduleFactory = new TaskScheduleFactory(this);
		}
		return taskScheduleFactory;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TokenRunSpacePool GetTokenRunSpacePool()
	{
		if (tokenRunSpacePool == null)
		{
			tokenRunSpacePool = new TokenRunSpacePool(this);
		}
		return tokenRunSpacePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public RunSpacePool GetRunSpacePool()
	{
		if (runSpacePool == null)
		{
			runSpacePool = new RunSpacePool(this);
		}
		return runSpacePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public ScheduledEventPool GetScheduledEventPool()
	{
		if (scheduledEventPool == null)
		{
			scheduledEventPool = new ScheduledEventPool();
		}
		return scheduledEventPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public PendingWatchPool GetPendingWatchPool()
	{
		if (pendingWatchPool == null)
		{
			pendingWatchPool = new PendingWatchPool();
		}
		return pendingWatchPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public ConstraintPool GetConstraintPool()
	{
		if (constraintPool == null)
		{
			constraintPool = new ConstraintPool(this);
		}
		return constraintPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public TimeSeriesSamplerCache GetSamplerCache()
	{
		if (samplerCache == null)
		{
			// The sampler cache and the routing handler pool below are tied to this run's clock.
			samplerCache = new TimeSeriesSamplerCache(Clock());
		}
		return samplerCache;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public RoutingHandlerPool GetRoutingHandlerPool()
	{
		if (routingHandlerPool == null)
		{
			routingHandlerPool = new RoutingHandlerPool(Clock());
		}
		return routingHandlerPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal PathSubscriptionPool GetPathSubscriptionPool()
	{
		if (pathSubscriptionPool == null)
		{
			pathSubscriptionPool = new PathSubscriptionPool();
		}
		return pathSubscriptionPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal ShortestPathNodePool GetShortestPathNodePool()
	{
		if (shortestPathNodePool == null)
		{
			shortestPathNodePool = new ShortestPathNodePool();
		}
		return shortestPathNodePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal TransferPool GetTransferPool()
	{
		if (transferPool == null)
		{
			transferPool = new TransferPool(this);
		}
		return transferPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal PathTraverserPool GetPathTraverserPool()
	{
		if (pathTraverserPool == null)
		{
			pathTraverserPool = new PathTraverserPool(this);
		}
		return pathTraverserPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal AllocationManager GetAllocationManager()
	{
		return allocationManager;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal StockRequestPool GetStockRequestPool()
	{
		if (stockRequestPool == null)
		{
			stockRequestPool = new StockRequestPool(this);
		}
		return stockRequestPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal EntryPool<ExecutionArgs> GetStockEntryPool()
	{
		if (stockEntryPool == null)
		{
			stockEntryPool = new EntryPool<ExecutionArgs>();
		}
		return stockEntryPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal StockCandidatePool GetStockCandidatePool()
	{
		if (stockCandidatePool == null)
		{
			stockCandidatePool = new StockCandidatePool(this);
		}
		return stockCandidatePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal StockReservationRequestPool GetStockReservationRequestPool()
	{
		if (stockReservationRequestPool == null)
		{
			stockReservationRequestPool = new StockReservationRequestPool();
		}
		return stockReservationRequestPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal ReservationCandidatePool GetReservationCandidatePool()
	{
		if (reservationCandidatePool == null)
		{
			reservationCandidatePool = new ReservationCandidatePool();
		}
		return reservationCandidatePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal StockReservationPool GetStockReservationPool()
	{
		if (stockReservationPool == null)
		{
			stockReservationPool = new StockReservationPool(this);
		}
		return stockReservationPool;
	}

	private StockFactory stockFactory;

	/// <summary>
	/// The stock requirement being served by the ReserveStock step that is selecting stock, so
	/// the stock selection functions can read it.
	/// </summary>
	internal StockRequirement CurrentStockRequest { get; set; }

	/// <summary>
	/// Makes and recycles the run's stock quants and storage stock reservations.
	/// </summary>
	internal StockFactory StockFactory()
	{
		// Built on first use and reused for the rest of the run, like the pool getters.
		if (stockFactory == null)
		{
			stockFactory = new StockFactory(this);
		}
		return stockFactory;
	}

	/// <summary>
	/// Keeps the stock selections that storage bins make for putaway and removal.
	/// </summary>
	internal StockSelectionPool StockSelections()
	{
		return GetStockResultPool();
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal AllocationGroupPool GetAllocationGroupPool()
	{
		if (allocationGroupPool == null)
		{
			allocationGroupPool = new AllocationGroupPool(this);
		}
		return allocationGroupPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal AllocationUnitPool GetAllocationUnitPool()
	{
		if (allocationUnitPool == null)
		{
			allocationUnitPool = new AllocationUnitPool(this);
		}
		return allocationUnitPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal AllocationPool GetAllocationPool()
	{
		if (allocationPool == null)
		{
			allocationPool = new AllocationPool();
		}
		return allocationPool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal StockSelectionPool GetStockResultPool()
	{
		if (stockResultPool == null)
		{
			stockResultPool = new StockSelectionPool();
		}
		return stockResultPool;
	}

	/// <summary>
	/// Looks up by exact type only; a derived type or an unregistered one returns null.
	/// </summary>
	public IEntryPool GetPool(Sys.Type type)
	{
		typePools.TryGetValue(type, out var value);
		return value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public IdSequence FirstIdSequence()
	{
		return firstIds;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public IdSequence SecondIdSequence()
	{
		return secondIds;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public IdSequence ThirdIdSequence()
	{
		return thirdIds;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public IdSequence FourthIdSequence()
	{
		return fourthIds;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public IdSequence FifthIdSequence()
	{
		return fifthIds;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public IdSequence SixthIdSequence()
	{
		return sixthIds;
	}

	/// <summary>
	/// The clock is gated while depth is at least 1. For example, the step to 20000 issues the
	/// one-time agent warning. Depths 20032, 20064 and so on, the multiples of 32 above 20000, run
	/// a memory check; 20000 itself does not.
	/// </summary>
	public void EnterNesting()
	{
		nestingDepth++;
		if (nestingDepth == 1)
		{
			Clock().SetGated(true);
		}
		if (nestingDepth == AgentWarningThreshold)
		{
			WarnHighAgentCount();
		}
		if (nestingDepth > AgentWarningThreshold && nestingDepth % MemoryCheckInterval == 0)
		{
			CheckMemoryPressure();
		}
	}

	/// <summary>
	/// No lower-bound check: each call must pair with an earlier EnterNesting, or the gate state
	/// and depth drift.
	/// </summary>
	public void ExitNesting()
	{
		nestingDepth--;
		if (nestingDepth == 0)
		{
			Clock().SetGated(false);
		}
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public int NestingDepth()
	{
		return nestingDepth;
	}

	private void WarnHighAgentCount()
	{
		if (!agentWarningIssued)
		{
			// The flag keeps the warning to once per run even if depth falls and rises past the
			// threshold again.
			runtimeWarningHandler(null, new RuntimeWarning("Model_HighNumberOfAgentsInSystem"), null, string.Format(ResourceStrings.WarningModelHighNumberOfAgentsInSystemHeading(), AgentWarningThreshold), ResourceStrings.WarningModelHighNumberOfAgentsInSystemContent(), null);
			agentWarningIssued = true;
		}
	}

	/// <summary>
	/// A low x86 address space throws and stops the run. A low x64 memory status warns once per
	/// run. Any other status does nothing.
	/// </summary>
	public void CheckMemoryPressure()
	{
		switch (MemoryMonitor.GetStatus())
		{
		case MemoryMonitor.MemoryStatus.X86AddressSpaceLow:
			throw new GalteZa.DorvetecRuntimeException(ResourceStrings.ErrorCloseToOutOfx86ProcessAddressSpace());
		case MemoryMonitor.MemoryStatus.X64MemoryLow:
			if (!memoryWarningIssued)
			{
				memoryWarningIssued = true;
				runtimeWarningHandler(SiteObjectsRunSpace(), new RuntimeWarning("CloseToOutOfx64Memory"), null, ResourceStrings.WarningCloseToOutOfx64MemoryHeading(), ResourceStrings.WarningCloseToOutOfx64MemoryContent(), null);
			}
			break;
		}
	}

	/// <summary>
	/// The warning fires when the count reaches exactly 100000, and only once per run, even if the
	/// count drops and climbs back.
	/// </summary>
	public void IncrementTokenCount()
	{
		tokenCount++;
		if (tokenCount == TokenWarningThreshold)
		{
			WarnHighTokenCount();
		}
	}

	public void DecrementTokenCount()
	{
		tokenCount--;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public int TokenCount()
	{
		return tokenCount;
	}

	private void WarnHighTokenCount()
	{
		if (!tokenWarningIssued)
		{
			runtimeWarningHandler(null, new RuntimeWarning("Model_HighNumberOfTokensInSystem"), null, string.Format(ResourceStrings.WarningModelHighNumberOfTokensInSystemHeading(), TokenWarningThreshold), ResourceStrings.WarningModelHighNumberOfTokensInSystemContent(), DescribeTopTokenCounts());
			tokenWarningIssued = true;
		}
	}

	/// <summary>
	/// Yields the site run space, then, for each descendant, either the agents of a static-parent
	/// population followed by that agent's descendants, or the descendant's own descendants. The
	/// sequence is lazy, so it reflects the run spaces at the time it is walked.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	private IEnumerable<ObjectRunSpace> EnumerateRunSpaces()
	{
		yield return SiteObjectsRunSpace();
		foreach (ObjectRunSpace item in SiteObjectsRunSpace().EnumerateDescendants().SelectMany((ObjectRunSpace runSpace) => (runSpace is PopulationAgent agent && agent.IsAgentPopulationStaticParent) ? Enumerable.Concat<ObjectRunSpace>(agent.GetDisplayPath().Agents, agent.EnumerateDescendants()) : runSpace.EnumerateDescendants()))
		{
			yield return item;
		}
	}

	/// <summary>
	/// Sums live tokens per process twice: by runtime hierarchical name and by parent definition
	/// name plus "." plus process instance name. For example, two sequences of definition D's
	/// process P holding 5 and 3 tokens give runtime rows 5 and 3 and one definition row "D.P" with
	/// 8.
	/// </summary>
	private string DescribeTopTokenCounts()
	{
		Dictionary<string, int> runtimeCounts = new Dictionary<string, int>();
		Dictionary<string, int> definitionCounts = new Dictionary<string, int>();
		// Empty process run spaces and sequences with no tokens are skipped, so only processes
		// holding tokens appear.
		foreach (StepSequence item in from sequence in EnumerateRunSpaces().SelectMany((ObjectRunSpace runSpace) => runSpace.ProcessRunSpaces)
			where sequence != null && sequence.TokenCount() != 0
			select sequence)
		{
			string hierarchicalName = item.HierarchicalName;
			string key = item.ParentRunSpace.ElementDefinition.DefinitionName + "." + item.ElementDefinition.InstanceName;
			if (!runtimeCounts.TryGetValue(hierarchicalName, out var value))
			{
				value = 0;
			}
			runtimeCounts[hierarchicalName] = value + item.TokenCount();
			if (!definitionCounts.TryGetValue(key, out value))
			{
				value = 0;
			}
			definitionCounts[key] = value + item.TokenCount();
		}
		return string.Format("Top token counts by process definition location:\n{0}\n\nTop token counts by process runtime location:\n{1}\n", FormatTopCounts(definitionCounts), FormatTopCounts(runtimeCounts));
	}

	/// <summary>
	/// Sorts by count, highest first, keeps at most six, and writes each as "count name" on its own
	/// line. OrderByDescending is stable, so ties keep the dictionary's enumeration order.
	/// </summary>
	private string FormatTopCounts(Dictionary<string, int> counts)
	{
		IEnumerable<string> values = (from pair in counts
				select new
				{
					Name = pair.Key,
					Count = pair.Value
				} into entry
				orderby entry.Count descending
				select entry).Select(entry => string.Format("{0} {1}", entry.Count, entry.Name))
			.Take(6);
		return string.Join(Sys.Environment.NewLine, values);
	}

	/// <summary>
	/// Returns null if either side is null, and the other object when one is the other's current
	/// facility. Otherwise both facility chains are walked upward, starting at each object itself
	/// if it has a facility view. The first facility in first's chain that also appears in second's
	/// chain wins. For example, F1 inside F0 against F2 inside F0 gives F0. Null means no shared
	/// facility.
	/// </summary>
	public static ObjectRunSpace FindCommonFacility(ObjectRunSpace first, ObjectRunSpace second)
	{
		if (first == null || second == null)
		{
			return null;
		}
		if (first == second.CurrentFacilityRunSpace)
		{
			return first;
		}
		if (second == first.CurrentFacilityRunSpace)
		{
			return second;
		}
		ObjectRunSpace result = null;
		// The outer loop also stops once result is set, so the first match closest to first is
		// kept.
		for (ObjectRunSpace firstFacility = (first.HasFacilityView() ? first : first.CurrentFacilityRunSpace); firstFacility != null && result == null; firstFacility = firstFacility.CurrentFacilityRunSpace)
		{
			for (ObjectRunSpace secondFacility = (second.HasFacilityView() ? second : second.CurrentFacilityRunSpace); secondFacility != null; secondFacility = secondFacility.CurrentFacilityRunSpace)
			{
				if (firstFacility == secondFacility)
				{
					result = firstFacility;
					break;
				}
			}
		}
		return result;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void AddTraceHandler(TokenValueHandler handler)
	{
		TokenValueHandler current = traceHandlers;
		TokenValueHandler previous;
		do
		{
			previous = current;
			TokenValueHandler value = (TokenValueHandler)Delegate.Combine(previous, handler);
			current = Sys.Threading.Interlocked.CompareExchange(ref traceHandlers, value, previous);
		}
		while (current != previous);
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void RemoveTraceHandler(TokenValueHandler handler)
	{
		TokenValueHandler current = traceHandlers;
		TokenValueHandler previous;
		do
		{
			previous = current;
			TokenValueHandler value = (TokenValueHandler)Delegate.Remove(previous, handler);
			current = Sys.Threading.Interlocked.CompareExchange(ref traceHandlers, value, previous);
		}
		while (current != previous);
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void AddWarningHandler(ItemVisitHandler handler)
	{
		ItemVisitHandler current = warningHandlers;
		ItemVisitHandler previous;
		do
		{
			previous = current;
			ItemVisitHandler value = (ItemVisitHandler)Delegate.Combine(previous, handler);
			current = Sys.Threading.Interlocked.CompareExchange(ref warningHandlers, value, previous);
		}
		while (current != previous);
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void RemoveWarningHandler(ItemVisitHandler handler)
	{
		ItemVisitHandler current = warningHandlers;
		ItemVisitHandler previous;
		do
		{
			previous = current;
			ItemVisitHandler value = (ItemVisitHandler)Delegate.Remove(previous, handler);
			current = Sys.Threading.Interlocked.CompareExchange(ref warningHandlers, value, previous);
		}
		while (current != previous);
	}

	public void SetRuntimeErrorHandler(ModelSession.TraceCallback handler)
	{
		runtimeErrorHandlerDelegate = handler;
	}

	private bool IsWarningSuppressed(RuntimeWarning warning)
	{
		if (replicationContext != null)
		{
			return replicationContext.IsWarningSuppressed(warning);
		}
		if (Model() != null)
		{
			return Model().HasSuppressedWarning(warning);
		}
		return false;
	}

	/// <summary>
	/// True when the run's own flag is set, otherwise the model's tracing setting, and false when
	/// there is no model.
	/// </summary>
	public bool TraceFlag
	{
		get
		{
			if (!traceFlag)
			{
				if (Model() != null)
				{
					return Model().IsTraceEnabled();
				}
				return false;
			}
			return true;
		}
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetTraceFlag(bool value)
	{
		traceFlag = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IsDebugFlag()
	{
		// Without a model this and the two similar flags below answer false.
		return model?.IsTraceResolveTableRow() ?? false;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public NestingCounter TraceNesting()
	{
		return traceNesting;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IsProfilingFlag()
	{
		return model?.IsStepLevelTrace() ?? false;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool HasNoAgentsFlag()
	{
		return model?.IsProcessLevelTrace() ?? false;
	}

	/// <summary>
	/// Stamps the message with the clock's current hours.
	/// </summary>
	public void traceMethod(TokenRunSpace2 tokenRunSpace, ScopeKind scope, string message)
	{
		traceMethod(Clock().CurrentHours(), tokenRunSpace, scope, message);
	}

	/// <summary>
	/// Sends the message to the run's handlers and to the model's trace event when a model exists.
	/// </summary>
	public void traceMethod(double time, TokenRunSpace2 tokenRunSpace, ScopeKind scope, string message)
	{
		if (traceHandlers != null)
		{
			traceHandlers(time, tokenRunSpace, scope, message);
		}
		if (Model() != null)
		{
			Model().RaiseTrace(time, tokenRunSpace, scope, message);
		}
	}

	/// <summary>
	/// Stamps the warning with the clock's current hours.
	/// </summary>
	public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, TokenRunSpace2 tokenRunSpace, string heading, string content, string details)
	{
		runtimeWarningHandler(objectRunSpace, warning, Clock().CurrentHours(), tokenRunSpace, heading, content, details);
	}

	/// <summary>
	/// The arguments, including time, are captured in a closure and handed to Clock().Post;
	/// filtering and delivery happen in DispatchWarning.
	/// </summary>
	public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, double time, TokenRunSpace2 tokenRunSpace, string heading, string content, string details)
	{
		Clock().Post(() => DispatchWarning(objectRunSpace, warning, time, tokenRunSpace, heading, content, details));
	}

	/// <summary>
	/// Filters a warning, then delivers it. It checks suppression by the element definitions it
	/// climbs through, then run-level suppression, then drops repeats at the same simulation hour.
	/// Survivors go to the run's handlers and to the model, or become a runtime error when the
	/// model reports warnings that way.
	/// </summary>
	private void DispatchWarning(ObjectRunSpace objectRunSpace, RuntimeWarning warning, double time, TokenRunSpace2 tokenRunSpace, string heading, string content, string details)
	{
		IExportContext2 definition = null;
		// Climbs from the reporting run space toward the root, stopping before the root. Before
		// each step up, the previous definition's instance name is pushed onto the warning, so it
		// gathers a name path as it climbs.
		for (ObjectRunSpace runSpace = objectRunSpace; runSpace != null && !((ElementRunSpace)runSpace).IsRoot(); runSpace = runSpace.ParentRunSpace)
		{
			if (definition != null)
			{
				warning.Push(definition.InstanceName);
			}
			definition = runSpace.ElementDefinition as IExportContext2;
			// Any definition on the way that suppresses the warning ends the dispatch.
			if (definition?.SuppressesWarning(warning) == true)
			{
				return;
			}
		}
		// Run-level suppression: the experiment decides when there is one, else the model, else
		// nothing is suppressed.
		if (!IsWarningSuppressed(warning))
		{
			// De-duplication is per simulation hour: an equal warning already seen at this hour is
			// dropped, and a new hour empties the list first.
			if (lastWarningTime == Clock().CurrentHours())
			{
				if (warningsAtLastTime.Contains(warning))
				{
					return;
				}
			}
			else
			{
				lastWarningTime = Clock().CurrentHours();
				warningsAtLastTime.Clear();
			}
			// A clone is stored, so later Push calls on the same warning object do not change the
			// stored copy.
			warningsAtLastTime.Add(warning.Clone() as RuntimeWarning);
			WarningEventArgs args = new WarningEventArgs(time, tokenRunSpace, heading, content, details, warning);
			if (warningHandlers != null)
			{
				warningHandlers(this, args);
			}
			if (Model() != null)
			{
				// When the model reports warnings as runtime errors, the warning's content goes
				// through runtimeErrorHandler instead, and no warning event reaches the model.
				if (Model().GetRunSettings().GetWarningNotificationLevel() == Dorvetec.WarningNotificationLevel.ReportAsRuntimeError)
				{
					runtimeErrorHandler(time, (ExecutionContext)objectRunSpace, null, null, content, null);
					return;
				}
				Model().RaiseResult(this, args);
				// If a handler marked the warning handled, the model records it as suppressed
				// together with the last definition reached in the climb, which is null when none
				// was passed.
				if (args.GetIsHandled())
				{
					Model().AddSuppressedWarning(warning, definition);
				}
			}
		}
	}

	/// <summary>
	/// Stamps the error with the clock's current hours.
	/// </summary>
	public void runtimeErrorHandler(ExecutionContext runSpaceContext, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
	{
		runtimeErrorHandler(Clock().CurrentHours(), runSpaceContext, instance, property, message, foreignElementRunSpace);
	}

	/// <summary>
	/// Strips marker-enclosed spans from the message and throws at once if an error scope is open.
	/// For token contexts, it traces each non-blank line before posting the error for
	/// DispatchError.
	/// </summary>
	public void runtimeErrorHandler(double time, ExecutionContext runSpaceContext, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
	{
		string text = message;
		if (message.Contains("__INSTRUCTION_FAILURE_INDICATOR__"))
		{
			// Non-greedy removal of each span from one marker to the next, markers included. For
			// example, "x M a M y M b M z" with M as the marker becomes "x  y  z". [\s\S] lets a
			// span cross line breaks, and a match running past the 2-second timeout throws
			// RegexMatchTimeoutException.
			text = Sys.Text.RegularExpressions.Regex.Replace(text, "__INSTRUCTION_FAILURE_INDICATOR__[\\s\\S]*?__INSTRUCTION_FAILURE_INDICATOR__", "", Sys.Text.RegularExpressions.RegexOptions.None, Sys.TimeSpan.FromSeconds(2.0));
		}
		// Inside a scope from GetAllRunSpaces the error becomes an exception instead of a report.
		if (errorScopeCounter.IsActive)
		{
			throw new GalteZa.DorvetecRuntimeException(text);
		}
		// Each non-blank line goes to the model's trace separately, tagged with the token.
		if (runSpaceContext is TokenRunSpace2 token && Model() != null)
		{
			string[] lines = text.Split('\n');
			foreach (string line in lines)
			{
				if (!string.IsNullOrWhiteSpace(line))
				{
					Model().RaiseTrace(time, token, ScopeKind.Scope2, line);
				}
			}
		}
		Clock().Post(() => DispatchError(time, runSpaceContext, instance, property, message, foreignElementRunSpace));
	}

	/// <summary>
	/// Delivers a posted error to the run's handler and to the model's callback.
	/// </summary>
	private void DispatchError(double time, ExecutionContext runSpaceContext, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
	{
		// The scope is checked again when the posted work runs, since a scope may be open at that
		// moment.
		if (errorScopeCounter.IsActive)
		{
			throw new GalteZa.DorvetecRuntimeException(message);
		}
		if (runtimeErrorHandlerDelegate != null)
		{
			runtimeErrorHandlerDelegate(time, runSpaceContext, instance, property, message, foreignElementRunSpace);
		}
		if (Model() != null)
		{
			Model().traceCallback(time, runSpaceContext, instance, property, message, foreignElementRunSpace);
		}
	}

	/// <summary>
	/// Opens a scope on the error counter. While it is held, runtimeErrorHandler and DispatchError
	/// throw DorvetecRuntimeException instead of reporting. Dispose the scope to end this.
	/// </summary>
	public NestingCounter.CounterScope GetAllRunSpaces()
	{
		// Every scope created here must be disposed; while any is held, errors throw.
		return errorScopeCounter.CreateScope();
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public NestingCounter RootRunSpaceAccessor()
	{
		return accessorNesting;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public int ReplicationIndex()
	{
		return replicationIndex;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public ModelSession.RunMode RunMode()
	{
		return runMode;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public Dictionary<string, object> RunParameters()
	{
		return runParameters;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetRunParameters(Dictionary<string, object> parameters)
	{
		runParameters = parameters;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public string ProjectName()
	{
		if (Model() != null && Model().Project != null)
		{
			return Model().Project.Name;
		}
		if (replicationContext != null)
		{
			return replicationContext.ProjectName;
		}
		return null;
	}

	/// <summary>
	/// With a model, the folder comes from the project file name. Any exception, a missing project
	/// included, gives null, and the experiment is not asked.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public string ProjectFolder()
	{
		string result;
		if (Model() != null)
		{
			try
			{
				result = Sys.IO.Path.GetDirectoryName(Model().Project.FileName);
			}
			catch
			{
				result = null;
			}
		}
		else
		{
			if (replicationContext != null)
			{
				return replicationContext.ProjectFolder;
			}
			result = null;
		}
		return result;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public string ModelName()
	{
		if (Model() != null)
		{
			return Model().Name;
		}
		if (replicationContext != null)
		{
			return replicationContext.ModelName;
		}
		return null;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public string ExperimentName()
	{
		if (replicationContext != null)
		{
			return replicationContext.ExperimentName;
		}
		return null;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public double WarmUpPeriod()
	{
		if (replicationContext != null)
		{
			return replicationContext.WarmUpPeriod;
		}
		return 0.0;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public string ScenarioName()
	{
		if (replicationContext != null)
		{
			return replicationContext.ScenarioName;
		}
		return null;
	}

	/// <summary>
	/// The experiment's number first. Without an experiment, the model's run settings are read, so
	/// Model() must not be null there.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public int ReplicationNumber()
	{
		if (replicationContext != null)
		{
			return replicationContext.ReplicationNumber;
		}
		if (RunMode() == ModelSession.RunMode.GenerateNeuralNetworkTrainingData)
		{
			return Model().GetRunSettings().GetNeuralNetworkReplicationNumber();
		}
		return Model().GetRunSettings().SpecificReplicationNumber;
	}

	/// <summary>
	/// Without an experiment, it picks the plan or regular result set by the model's last run mode,
	/// not by this run's mode.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public Sys.Guid ResultSetId()
	{
		if (replicationContext != null)
		{
			return replicationContext.ResultSetId;
		}
		if (Model().GetLastRunMode() == ModelSession.RunMode.OperationalPlanningMode || Model().GetLastRunMode() == ModelSession.RunMode.OperationalPlanningModeWithAnimation)
		{
			return Model().GetPlanResultSetId();
		}
		return Model().GetResultSetId();
	}

	/// <summary>
	/// Follows the same choice as ResultSetId for the time stamp.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public Sys.DateTime ResultSetTimeStampUtc()
	{
		if (replicationContext != null)
		{
			return replicationContext.ResultSetTimeStampUtc;
		}
		if (Model().GetLastRunMode() == ModelSession.RunMode.OperationalPlanningMode || Model().GetLastRunMode() == ModelSession.RunMode.OperationalPlanningModeWithAnimation)
		{
			return Model().GetPlanResultSetTime();
		}
		return Model().GetResultSetTime();
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public int ReplicationsRequired()
	{
		if (replicationContext != null)
		{
			return replicationContext.ReplicationsRequired;
		}
		return 0;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel()
	{
		if (replicationContext != null)
		{
			return replicationContext.ConfidenceLevel;
		}
		return Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.NinetyFive;
	}

	/// <summary>
	/// The model's setting wins, then the experiment's, then 1 hour.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public double UpdateIntervalHours()
	{
		if (Model() != null)
		{
			return Model().GetRunSettings().ComputeUpdateIntervalHours();
		}
		if (replicationContext != null)
		{
			return replicationContext.UpdateIntervalHours;
		}
		return 1.0;
	}

	/// <summary>
	/// Non-zero only when the license manager is active and a model exists.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public double ProfileReportInterval()
	{
		if (TimeUnitsRegistry().IsActive() && Model() != null)
		{
			return Model().GetRunSettings().GetFreezePeriod();
		}
		return 0.0;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IsOperationalPlanning()
	{
		return TimeUnitsRegistry().HasExtendedFeatures();
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool SuspendedFlag()
	{
		return suspendedFlag;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetSuspendedFlag(bool value)
	{
		suspendedFlag = value;
	}

	/// <summary>
	/// Pushes a process level. The recorded step id is the resume step's id when given, else the
	/// sequence's primary exit step's id.
	/// </summary>
	internal void PushProcess(TokenRunSpace2 token, StepSequence sequence, ModelStep resumingFromStep = null)
	{
		processStack[processDepth] = sequence;
		processStepIds[processDepth] = ((resumingFromStep != null) ? resumingFromStep.InstanceId : sequence.PrimaryExitStep().InstanceId);
		processDepth++;
		// Reaching MaxProcessDepth reports a stack overflow error in the token's context, listing
		// at most ten of the stacked process names.
		if (processDepth >= MaxProcessDepth)
		{
			IEnumerable<StepSequence> values = CollectionHelper.AsReadonlySegment(processStack, processDepth - 1).Take(10);
			Properties.ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorProcessStackOverflow(), string.Join(Sys.Environment.NewLine, values.Select((StepSequence item) => item.HierarchicalName))));
		}
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal int ProcessDepth()
	{
		return processDepth;
	}

	/// <summary>
	/// Callers must pair this with PushProcess; the freed slot is cleared so the stack holds no
	/// stale sequence.
	/// </summary>
	internal void PopProcess()
	{
		processDepth--;
		processStack[processDepth] = null;
		processStepIds[processDepth] = 0;
		// While levels remain, currentStepOffset follows the new top; after the last pop it keeps
		// the value it had.
		if (processDepth > 0)
		{
			currentStepOffset = processStepIds[processDepth - 1];
		}
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public int ProcessStackCount()
	{
		return processStackCount;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetProcessStackCount(int value)
	{
		processStackCount = value;
	}

	/// <summary>
	/// Overwrites the top level's step id and the fallback offset. processDepth must be at least 1,
	/// or the index -1 throws IndexOutOfRangeException.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetCurrentProcessStackOffset(int value)
	{
		processStepIds[processDepth - 1] = value;
		currentStepOffset = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public int CurrentProcessStackOffset()
	{
		// The top level's id when the stack is non-empty, otherwise the fallback offset.
		if (processDepth > 0)
		{
			return processStepIds[processDepth - 1];
		}
		return currentStepOffset;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public int ProcessStackLimit()
	{
		return processStackLimit;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetProcessStackLimit(int value)
	{
		processStackLimit = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public int MaxExpressionStackLimit()
	{
		// For example, a static 50 and a per-run 20 give a limit of 50.
		return Sys.Math.Max(maxExpressionStackSize, expressionStackSize);
	}

	/// <summary>
	/// Hands out the reusable array for the current nesting level, growing it if it is shorter than
	/// size. The array may be longer than size and still hold values from an earlier use. Depth is
	/// checked before the increment, so with a limit of 20, rents at depths 0 through 20 pass and
	/// the 22nd nested rent reports an overflow.
	/// </summary>
	internal ExpressionValue[] RentExpressionStack(int size, ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, IErrorReporter reporter)
	{
		if (expressionStackDepth > MaxExpressionStackLimit())
		{
			reporter.ReportError(ResourceStrings.ErrorExpressionEvaluationStackOverflowError(), tokenRunSpace, objectRunSpace, null);
		}
		if (expressionStacks.Count <= expressionStackDepth)
		{
			expressionStacks.Add(new ExpressionValue[size]);
		}
		else if (expressionStacks[expressionStackDepth].Length < size)
		{
			expressionStacks[expressionStackDepth] = new ExpressionValue[size];
		}
		expressionStackDepth++;
		return expressionStacks[expressionStackDepth - 1];
	}

	/// <summary>
	/// Only the depth is tracked, so releases must come in reverse order of the rents.
	/// </summary>
	internal void ReleaseExpressionStack(ExpressionValue[] stack)
	{
		expressionStackDepth--;
		if (expressionStackDepth < 0)
		{
			throw new GalteZa.DorvetecRuntimeException("ReleaseExpressionEvaluationStack called at bad time.");
		}
	}

	/// <summary>
	/// Rounds the size up to a power of two and reuses a free array of that length when one exists.
	/// For example, 5 gives 8, 8 stays 8, and 1 gives 1. The array is not cleared and is longer
	/// than size when size is not a power of two.
	/// </summary>
	internal double[] RentDoubleArray(int size)
	{
		int key = (int)Sys.Math.Pow(2.0, Sys.Math.Ceiling(Sys.Math.Log(size, 2.0)));
		if (!doubleArrays.TryGetValue(key, out var value))
		{
			value = null;
		}
		if (value != null && value.Count > 0)
		{
			return value.Pop();
		}
		return new double[key];
	}

	/// <summary>
	/// Buckets by actual length, so arrays from RentDoubleArray return to the bucket they came
	/// from; null is ignored.
	/// </summary>
	internal void ReturnDoubleArray(double[] array)
	{
		if (array == null)
		{
			return;
		}
		if (!doubleArrays.TryGetValue(array.Length, out var value))
		{
			value = new Stack<double[]>();
			doubleArrays[array.Length] = value;
		}
		value.Push(array);
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal SearchStatePool ExpressionPool()
	{
		return searchStatePool;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal HeapNodePool StatisticsPool()
	{
		return heapNodePool;
	}

	/// <summary>
	/// Exact-size reuse; a returned array keeps whatever values it held.
	/// </summary>
	public ExpressionValue[] RentValueArray(int size)
	{
		if (!valueArrays.TryGetValue(size, out var value))
		{
			value = null;
		}
		if (value != null && value.Count > 0)
		{
			return value.Pop();
		}
		return new ExpressionValue[size];
	}

	/// <summary>
	/// There is no null check here, unlike ReturnDoubleArray, so callers must pass a real array.
	/// </summary>
	public void ReturnValueArray(ExpressionValue[] array)
	{
		int key = array.Length;
		if (!valueArrays.TryGetValue(key, out var value))
		{
			value = new Stack<ExpressionValue[]>();
			valueArrays[key] = value;
		}
		value.Push(array);
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public HitCountReport GetHitCountReport()
	{
		if (hitCountReport == null)
		{
			hitCountReport = new HitCountReport();
		}
		return hitCountReport;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public ExecutionPhase CurrentPhase()
	{
		return currentPhase;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetPhase(ExecutionPhase phase)
	{
		currentPhase = phase;
	}

	/// <summary>
	/// Adds the token to the batch while a batch scope is open, otherwise to the deferred list.
	/// Returns false when the token is already in the list it would join. Only that one list is
	/// checked.
	/// </summary>
	public bool DeferToken(TokenRunSpace2 token)
	{
		if (IsBatching())
		{
			if (batchedTokens.Contains(token))
			{
				return false;
			}
			batchedTokens.Add(token);
		}
		else
		{
			if (deferredTokens.Contains(token))
			{
				return false;
			}
			deferredTokens.Add(token);
		}
		return true;
	}

	/// <summary>
	/// The tokens paused before their next step and waiting to take it: those deferred and those
	/// collected by an open batch scope.
	/// </summary>
	public int PendingStepCount()
	{
		return deferredTokens.Count + batchedTokens.Count;
	}

	/// <summary>
	/// Returns the oldest deferred token, or null when none is waiting. Batched tokens are not
	/// reached until their scope is disposed.
	/// </summary>
	public TokenRunSpace2 DequeueDeferredToken()
	{
		TokenRunSpace2 result = null;
		if (deferredTokens.Count > 0)
		{
			result = deferredTokens[0];
			deferredTokens.RemoveAt(0);
		}
		return result;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal bool IsBatching()
	{
		return batchDepth > 0;
	}

	/// <summary>
	/// Dispose the returned scope to move the collected tokens to the front of the deferred list.
	/// </summary>
	public IDisposable BeginTokenBatch()
	{
		return new TokenBatchScope(this);
	}

	/// <summary>
	/// Creates the state on first request, so every breakpoint asked about has an entry afterward.
	/// </summary>
	internal BreakpointRuntimeState GetBreakpointState(BreakpointItem breakpoint)
	{
		BreakpointRuntimeState value = null;
		if (!breakpointStates.TryGetValue(breakpoint, out value))
		{
			value = new BreakpointRuntimeState();
			breakpointStates[breakpoint] = value;
		}
		return value;
	}

	/// <summary>
	/// Converts a value to the model's display units through the run settings for the twelve listed
	/// unit types. Other types, or a run with no model, return the value unchanged.
	/// </summary>
	public double ScaleToDisplayUnits(double value, Dorvetec.DorvetecEnums.UnitType unitType)
	{
		if (Model() != null)
		{
			switch (unitType)
			{
			case Dorvetec.DorvetecEnums.UnitType.Time:
				return Model().GetRunSettings().ScaleTime(value);
			case Dorvetec.DorvetecEnums.UnitType.Length:
				return Model().GetRunSettings().ScaleLength(value);
			case Dorvetec.DorvetecEnums.UnitType.TravelRate:
				return Model().GetRunSettings().ScaleRate(value);
			case Dorvetec.DorvetecEnums.UnitType.Acceleration:
				return Model().GetRunSettings().ScaleTenth(value);
			case Dorvetec.DorvetecEnums.UnitType.Currency:
				return Model().GetRunSettings().ScaleFourth(value);
			case Dorvetec.DorvetecEnums.UnitType.CurrencyPerTimeUnit:
				return Model().GetRunSettings().ScaleFifth(value);
			case Dorvetec.DorvetecEnums.UnitType.Area:
				return Model().GetRunSettings().ScaleArea(value);
			case Dorvetec.DorvetecEnums.UnitType.AreaFlowRate:
				return Model().GetRunSettings().ScaleAreaFlow(value);
			case Dorvetec.DorvetecEnums.UnitType.Volume:
				return Model().GetRunSettings().ScaleVolume(value);
			case Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate:
				return Model().GetRunSettings().ScaleVolumeFlow(value);
			case Dorvetec.DorvetecEnums.UnitType.Weight:
				return Model().GetRunSettings().ScaleMass(value);
			case Dorvetec.DorvetecEnums.UnitType.WeightFlowRate:
				return Model().GetRunSettings().ScaleMassFlow(value);
			}
		}
		return value;
	}

	/// <summary>
	/// Display unit names come from the model's run settings when there is a model. Otherwise each
	/// type gets the conversions library's name for its first unit, a packed pair of first units
	/// for rate types, or the catalog's base or default currency. Unknown types give an empty
	/// string.
	/// </summary>
	public string GetDisplayUnitName(Dorvetec.DorvetecEnums.UnitType unitType)
	{
		if (Model() != null)
		{
			switch (unitType)
			{
			case Dorvetec.DorvetecEnums.UnitType.Time:
				return Model().GetRunSettings().GetTimeUnits();
			case Dorvetec.DorvetecEnums.UnitType.Length:
				return Model().GetRunSettings().GetLengthUnits();
			case Dorvetec.DorvetecEnums.UnitType.TravelRate:
				return Model().GetRunSettings().GetRateUnits();
			case Dorvetec.DorvetecEnums.UnitType.Acceleration:
				return Model().GetRunSettings().GetTenthUnits();
			case Dorvetec.DorvetecEnums.UnitType.Currency:
				return Model().GetRunSettings().GetFourthUnits();
			case Dorvetec.DorvetecEnums.UnitType.CurrencyPerTimeUnit:
				return Model().GetRunSettings().GetFifthUnits();
			case Dorvetec.DorvetecEnums.UnitType.Area:
				return Model().GetRunSettings().GetAreaUnits();
			case Dorvetec.DorvetecEnums.UnitType.AreaFlowRate:
				return Model().GetRunSettings().GetAreaFlowUnits();
			case Dorvetec.DorvetecEnums.UnitType.Volume:
				return Model().GetRunSettings().GetVolumeUnits();
			case Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate:
				return Model().GetRunSettings().GetVolumeFlowUnits();
			case Dorvetec.DorvetecEnums.UnitType.Weight:
				return Model().GetRunSettings().GetMassUnits();
			case Dorvetec.DorvetecEnums.UnitType.WeightFlowRate:
				return Model().GetRunSettings().GetMassFlowUnits();
			default:
				return string.Empty;
			}
		}
		switch (unitType)
		{
		case Dorvetec.DorvetecEnums.UnitType.Time:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Time, 0);
		case Dorvetec.DorvetecEnums.UnitType.Length:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Length, 0);
		case Dorvetec.DorvetecEnums.UnitType.TravelRate:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.TravelRate, 0);
		case Dorvetec.DorvetecEnums.UnitType.Acceleration:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Acceleration, ComponentExtensions.UnitConversions.PackUnitIds(0, 0));
		case Dorvetec.DorvetecEnums.UnitType.Currency:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Currency, CurrencyCatalog.BaseCurrencyIndex);
		case Dorvetec.DorvetecEnums.UnitType.CurrencyPerTimeUnit:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.CurrencyPerTimeUnit, CurrencyCatalog.DefaultCurrencyKey);
		case Dorvetec.DorvetecEnums.UnitType.Area:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Area, 0);
		case Dorvetec.DorvetecEnums.UnitType.AreaFlowRate:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.AreaFlowRate, ComponentExtensions.UnitConversions.PackUnitIds(0, 0));
		case Dorvetec.DorvetecEnums.UnitType.Volume:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Volume, 0);
		case Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate, ComponentExtensions.UnitConversions.PackUnitIds(0, 0));
		case Dorvetec.DorvetecEnums.UnitType.Weight:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Weight, 0);
		case Dorvetec.DorvetecEnums.UnitType.WeightFlowRate:
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.WeightFlowRate, ComponentExtensions.UnitConversions.PackUnitIds(0, 0));
		default:
			return string.Empty;
		}
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ChangeNaNToZeroInExpressions()
	{
		return changeNaNToZeroInExpressions;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool DontUnitConvertStateParameters()
	{
		return dontUnitConvertStateParameters;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes()
	{
		return ensureForeignNodesCastToNonNodeTypesAreAssociatedNodes;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysAllowInfinityAsLinkSelectionWeightValue()
	{
		return alwaysAllowInfinityAsLinkSelectionWeightValue;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks()
	{
		return assumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IgnoreShortCircuitEvaluationInExpressions()
	{
		return ignoreShortCircuitEvaluationInExpressions;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction()
	{
		return ignorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction()
	{
		return throwErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool UsePerformanceOptimizedSteps()
	{
		// When the run's setting is off, the static unusedFlag decides instead.
		if (!usePerformanceOptimizedSteps)
		{
			return unusedFlag;
		}
		return true;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public string DefaultListStateResultsClassificationDataItemString()
	{
		return defaultListStateResultsClassificationDataItemString;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool PreventMonitorTriggeringDuringStateInitialization()
	{
		return preventMonitorTriggeringDuringStateInitialization;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable()
	{
		return harvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections()
	{
		return alwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable()
	{
		return setCurrentJobStepWhenSettingRowOnSequenceDestinationTable;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool UseConsistentTableReferenceSearches()
	{
		return useConsistentTableReferenceSearches;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IgnoreTableReferencesWhenResolvingScheduleExceptions()
	{
		return ignoreTableReferencesWhenResolvingScheduleExceptions;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IncludeContextObjectInTableReferenceSearches()
	{
		return includeContextObjectInTableReferenceSearches;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysAllocateResourcesToFirstEligibleSeizeRequests()
	{
		return alwaysAllocateResourcesToFirstEligibleSeizeRequests;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow()
	{
		return ignoreTableReferencesWhenResolvingTableStatesIndexedByRow;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep()
	{
		return automaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression()
	{
		return useExecutingTokenToEvaluateRouteStepSelectionConditionExpression;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations()
	{
		return nodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AllowRouteRequestQueueBypassing()
	{
		return allowRouteRequestQueueBypassing;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool RunOnEvaluatingRouteRequestAsRegularProcess()
	{
		return runOnEvaluatingRouteRequestAsRegularProcess;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess()
	{
		return runResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess()
	{
		return runResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased()
	{
		return scheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken()
	{
		return tokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool RoutingGroupAsContextOnEvaluatingToken()
	{
		return routingGroupAsContextOnEvaluatingToken;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted()
	{
		return scheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ExcludeUnrelatedRowsInTimerArrivalTables()
	{
		return excludeUnrelatedRowsInTimerArrivalTables;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ReportMaterialConsumptionCostAsUsageCostCharged()
	{
		return reportMaterialConsumptionCostAsUsageCostCharged;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysTryImmediatelyConsumeMaterial()
	{
		return alwaysTryImmediatelyConsumeMaterial;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysTryImmediatelyAllocateMaterial()
	{
		return alwaysTryImmediatelyAllocateMaterial;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression()
	{
		return evaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysDoFullChecksOfBatchLogicParentQueues()
	{
		return alwaysDoFullChecksOfBatchLogicParentQueues;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue()
	{
		return alwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne()
	{
		return automaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow()
	{
		return autoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AllowIndexingPastRelatedRowsForTableStateIndexing()
	{
		return allowIndexingPastRelatedRowsForTableStateIndexing;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool SearchAssociatedObjectsOfCandidateObjectsForTableReferences()
	{
		return searchAssociatedObjectsOfCandidateObjectsForTableReferences;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced()
	{
		return searchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool OnSeizedProcessCompatibilityMode()
	{
		return onSeizedProcessCompatibilityMode;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetOnSeizedProcessCompatibilityMode(bool value)
	{
		onSeizedProcessCompatibilityMode = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool OnReleasedProcessCompatibilityMode()
	{
		return onReleasedProcessCompatibilityMode;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetOnReleasedProcessCompatibilityMode(bool value)
	{
		onReleasedProcessCompatibilityMode = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AutoCancelMoveRequestIfResourceReleased()
	{
		return autoCancelMoveRequestIfResourceReleased;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAutoCancelMoveRequestIfResourceReleased(bool value)
	{
		autoCancelMoveRequestIfResourceReleased = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool SearchStepUsesExplicitCopyOverTableRowReferences()
	{
		return searchStepUsesExplicitCopyOverTableRowReferences;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetSearchStepUsesExplicitCopyOverTableRowReferences(bool value)
	{
		searchStepUsesExplicitCopyOverTableRowReferences = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences()
	{
		return alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences(bool value)
	{
		alwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization()
	{
		return excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization(bool value)
	{
		excludeEntitiesTransferringOutOfChildStationsFromResourceUtilization = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool MinimalAutomaticRouteRequestQueueChecking()
	{
		return minimalAutomaticRouteRequestQueueChecking;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetMinimalAutomaticRouteRequestQueueChecking(bool value)
	{
		minimalAutomaticRouteRequestQueueChecking = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AllChangeoverLogicExpressionEvaluationsAllowResourceReferences()
	{
		return allChangeoverLogicExpressionEvaluationsAllowResourceReferences;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAllChangeoverLogicExpressionEvaluationsAllowResourceReferences(bool value)
	{
		allChangeoverLogicExpressionEvaluationsAllowResourceReferences = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship()
	{
		return searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetSearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship(bool value)
	{
		searchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AllowTokenBasedTableRowReferencesInQueueRankingExpressions()
	{
		return allowTokenBasedTableRowReferencesInQueueRankingExpressions;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAllowTokenBasedTableRowReferencesInQueueRankingExpressions(bool value)
	{
		allowTokenBasedTableRowReferencesInQueueRankingExpressions = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents()
	{
		return scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents(bool value)
	{
		scheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool RecordStateVariableValueWheneverStateStatisticFunctionCalled()
	{
		return recordStateVariableValueWheneverStateStatisticFunctionCalled;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetRecordStateVariableValueWheneverStateStatisticFunctionCalled(bool value)
	{
		recordStateVariableValueWheneverStateStatisticFunctionCalled = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IncludeStaticAgentObjectInTableReferenceSearches()
	{
		return includeStaticAgentObjectInTableReferenceSearches;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetIncludeStaticAgentObjectInTableReferenceSearches(bool value)
	{
		includeStaticAgentObjectInTableReferenceSearches = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules()
	{
		return allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules(bool value)
	{
		allowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysUsePropertyParentTableReferences()
	{
		return alwaysUsePropertyParentTableReferences;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAlwaysUsePropertyParentTableReferences(bool value)
	{
		alwaysUsePropertyParentTableReferences = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysThrowIfSetSequenceTableRowReferenceError()
	{
		return alwaysThrowIfSetSequenceTableRowReferenceError;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAlwaysThrowIfSetSequenceTableRowReferenceError(bool value)
	{
		alwaysThrowIfSetSequenceTableRowReferenceError = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool UseProcessElementTableRowReferences()
	{
		return useProcessElementTableRowReferences;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetUseProcessElementTableRowReferences(bool value)
	{
		useProcessElementTableRowReferences = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep()
	{
		return alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep(bool value)
	{
		alwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows()
	{
		return timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetTimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows(bool value)
	{
		timeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections()
	{
		return allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections(bool value)
	{
		allowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IncludeTokenInTallyObservationLogExpressionEvaluations()
	{
		return includeTokenInTallyObservationLogExpressionEvaluations;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetIncludeTokenInTallyObservationLogExpressionEvaluations(bool value)
	{
		includeTokenInTallyObservationLogExpressionEvaluations = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IncludeTallyStatisticInTallyObservationLogExpressionEvaluations()
	{
		return includeTallyStatisticInTallyObservationLogExpressionEvaluations;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetIncludeTallyStatisticInTallyObservationLogExpressionEvaluations(bool value)
	{
		includeTallyStatisticInTallyObservationLogExpressionEvaluations = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations()
	{
		return includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetIncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations(bool value)
	{
		includeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool AutomaticNetworkPathExistenceChecksForVisitRequests()
	{
		return automaticNetworkPathExistenceChecksForVisitRequests;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetAutomaticNetworkPathExistenceChecksForVisitRequests(bool value)
	{
		automaticNetworkPathExistenceChecksForVisitRequests = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool TableRowReferencesScopedToParent()
	{
		return tableRowReferencesScopedToParent;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetTableRowReferencesScopedToParent(bool value)
	{
		tableRowReferencesScopedToParent = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool TableRowRuntimeRemovalClearsReferenceToRow()
	{
		return tableRowRuntimeRemovalClearsReferenceToRow;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetTableRowRuntimeRemovalClearsReferenceToRow(bool value)
	{
		tableRowRuntimeRemovalClearsReferenceToRow = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool UseDoubleStorageForDateTimeStates()
	{
		return useDoubleStorageForDateTimeStates;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetUseDoubleStorageForDateTimeStates(bool value)
	{
		useDoubleStorageForDateTimeStates = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants()
	{
		return reserveBinsQuantSelectionRuleCanAutoCreateStockQuants;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetReserveBinsQuantSelectionRuleCanAutoCreateStockQuants(bool value)
	{
		reserveBinsQuantSelectionRuleCanAutoCreateStockQuants = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool TreatStockConstraintReservationRequestsAsDemand()
	{
		return treatStockConstraintReservationRequestsAsDemand;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetTreatStockConstraintReservationRequestsAsDemand(bool value)
	{
		treatStockConstraintReservationRequestsAsDemand = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public ProfilerHost ExpressionObserverAccessor()
	{
		return profiler;
	}

	/// <summary>
	/// Reports whether the seize dependency index exists, without building it.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public bool HasSeizeRuleSetCreated()
	{
		return seizeDependencies != null;
	}

	/// <summary>
	/// Builds the index from the session on first use.
	/// </summary>
	private DependencyIndex GetSeizeDependencyIndex()
	{
		if (seizeDependencies == null)
		{
			CreateSeizeDependencyIndex(Session());
		}
		return seizeDependencies;
	}

	private void CreateSeizeDependencyIndex(ModelSession owner)
	{
		seizeDependencies = new DependencyIndex(owner.GetSeizeDependencies());
	}

	/// <summary>
	/// Builds a dependency against the session's definition and adds it to the index, creating the
	/// index if needed; true is passed as AddDependency's second argument.
	/// </summary>
	public void AddSeizeDependency(string resourceOrListName, string candidateEntity, string followsEntity, int priorUsageCount, string seizeLocation)
	{
		AllocationDependency dependency = new AllocationDependency(Session().GetObjectDefinition());
		dependency.ResourceOrListName = resourceOrListName;
		dependency.CandidateEntity = candidateEntity;
		dependency.FollowsEntity = followsEntity;
		dependency.PriorUsageCount = priorUsageCount;
		dependency.SeizeLocation = seizeLocation;
		GetSeizeDependencyIndex().AddDependency(dependency, true);
	}

	/// <summary>
	/// With no index every seize is allowed; otherwise the index decides for the resource or list,
	/// candidate and follower.
	/// </summary>
	public bool IsSeizeAllowed(string resourceOrListName, string candidateEntity, string followsEntity)
	{
		if (seizeDependencies != null)
		{
			return seizeDependencies.IsAllowed(resourceOrListName, candidateEntity, followsEntity);
		}
		return true;
	}

	/// <summary>
	/// Keys on the resource's display path and the list's instance name, or the candidate's display
	/// path when the list is empty, plus the follower's hierarchical name, which may be null.
	/// Stage0 is returned when no index exists.
	/// </summary>
	public FactoryStage GetSeizeStatus(ObjectRunSpace resource, ListReference2 list, ObjectRunSpace candidate, ObjectRunSpace follows)
	{
		if (seizeDependencies != null)
		{
			return seizeDependencies.GetStatus(((ElementRunSpace)resource).GetDisplayPath(), (!list.IsEmpty()) ? list.GetInstanceName() : ((ElementRunSpace)candidate).GetDisplayPath(), follows?.HierarchicalName);
		}
		return FactoryStage.Stage0;
	}

	/// <summary>
	/// Reports whether the resource list requirement index exists.
	/// </summary>
	[Sys.Runtime.CompilerServices.SpecialName]
	public bool HasSeizeRuleSet()
	{
		return resourceListRequirements != null;
	}

	private ResourceListRequirementIndex GetResourceListRequirementIndex()
	{
		if (resourceListRequirements == null)
		{
			CreateResourceListRequirementIndex(Session());
		}
		return resourceListRequirements;
	}

	private void CreateResourceListRequirementIndex(ModelSession owner)
	{
		resourceListRequirements = new ResourceListRequirementIndex(owner.GetResourceListRequirements());
	}

	/// <summary>
	/// Adds a requirement built against the session's definition, creating the index if needed.
	/// </summary>
	public void AddResourceListRequirement(string candidateEntity, string resourceListName, string requiredResource, string seizeLocation)
	{
		ResourceListRequirement requirement = new ResourceListRequirement(Session().GetObjectDefinition());
		requirement.CandidateEntity = candidateEntity;
		requirement.ResourceListName = resourceListName;
		requirement.RequiredResource = requiredResource;
		requirement.SeizeLocation = seizeLocation;
		GetResourceListRequirementIndex().Add(requirement);
	}

	/// <summary>
	/// With no index every resource list choice is allowed.
	/// </summary>
	public bool IsResourceListAllowed(string candidateEntity, string resourceListName, string requiredResource, string seizeLocation)
	{
		if (resourceListRequirements != null)
		{
			return resourceListRequirements.IsAllowed(candidateEntity, resourceListName, requiredResource, seizeLocation);
		}
		return true;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool HasRoutingRuleSet()
	{
		return routingIndex != null;
	}

	private RoutingIndex GetRoutingIndex()
	{
		if (routingIndex == null)
		{
			CreateRoutingIndex(Session());
		}
		return routingIndex;
	}

	private void CreateRoutingIndex(ModelSession owner)
	{
		routingIndex = new RoutingIndex(owner.GetRoutingDependencies());
	}

	/// <summary>
	/// Adds a routing dependency, creating the index if needed; true is passed as AddEntry's second
	/// argument.
	/// </summary>
	public void AddRoutingDependency(string nodeListName, string candidateEntity, string followsEntity, int priorUsageCount, string routingGroup)
	{
		RoutingDependency dependency = new RoutingDependency(Session().GetObjectDefinition());
		dependency.NodeListName = nodeListName;
		dependency.CandidateEntity = candidateEntity;
		dependency.FollowsEntity = followsEntity;
		dependency.PriorUsageCount = priorUsageCount;
		dependency.RoutingGroup = routingGroup;
		GetRoutingIndex().AddEntry(dependency, true);
	}

	/// <summary>
	/// Returns the index's IsExcluded answer, or true when no routing index exists.
	/// </summary>
	public bool CheckRoutingDependency(string nodeListName, string candidateEntity, string followsEntity)
	{
		if (routingIndex != null)
		{
			return routingIndex.IsExcluded(nodeListName, candidateEntity, followsEntity);
		}
		return true;
	}

	/// <summary>
	/// Keys on the entity's display path, the list's instance name and the routing group's
	/// hierarchical name; Kind0 when no index exists.
	/// </summary>
	public FactoryKind EvaluateRouting(ObjectRunSpace entity, ListReference2 list, ElementRunSpace routingGroup)
	{
		if (routingIndex != null)
		{
			return routingIndex.Evaluate(((ElementRunSpace)entity).GetDisplayPath(), list.GetInstanceName(), routingGroup.HierarchicalName);
		}
		return FactoryKind.Kind0;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public bool HasQueueRuleSet()
	{
		return nodeListRequirements != null;
	}

	private NodeListRequirementIndex GetNodeListRequirementIndex()
	{
		if (nodeListRequirements == null)
		{
			CreateNodeListRequirementIndex(Session());
		}
		return nodeListRequirements;
	}

	private void CreateNodeListRequirementIndex(ModelSession owner)
	{
		nodeListRequirements = new NodeListRequirementIndex(owner.GetNodeListRequirements());
	}

	/// <summary>
	/// Adds a node list requirement built against the session's definition, creating the index if
	/// needed.
	/// </summary>
	public void AddNodeListRequirement(string candidateEntity, string nodeListName, string requiredNode, string routingGroup)
	{
		NodeListRequirement requirement = new NodeListRequirement(Session().GetObjectDefinition());
		requirement.CandidateEntity = candidateEntity;
		requirement.NodeListName = nodeListName;
		requirement.RequiredNode = requiredNode;
		requirement.RoutingGroup = routingGroup;
		GetNodeListRequirementIndex().Add(requirement);
	}

	/// <summary>
	/// With no index every node list choice is allowed.
	/// </summary>
	public bool IsNodeListAllowed(string candidateEntity, string nodeListName, string requiredNode, string routingGroup)
	{
		if (nodeListRequirements != null)
		{
			return nodeListRequirements.IsAllowed(candidateEntity, nodeListName, requiredNode, routingGroup);
		}
		return true;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public ObjectPool ServiceModule()
	{
		return serviceModule;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal Sys.Buffers.ArrayPool<TableReferenceTracker.PotentialRow> ArrayPoolAccessor()
	{
		return potentialRowPool;
	}

	/// <summary>
	/// Registers a token that waits for a condition, creating the queue on first use with
	/// FirstInFirstOut passed to Drain. Each watch is inserted with the current hours, so
	/// TryScanAndDispatch checks watches in insertion order.
	/// </summary>
	public void AddPendingWatch(TokenRunSpace2 token, NumericExpression condition)
	{
		if (pendingWatches == null)
		{
			pendingWatches = new EntryQueue<PendingWatch>(pendingWatchPopulation);
			pendingWatches.Drain(Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut);
		}
		PendingWatch watch = GetPendingWatchPool().Acquire(token, condition);
		QueueEntry<PendingWatch> entry = pendingWatchPopulation.Acquire(watch);
		pendingWatches.Insert(entry, Clock().CurrentHours());
	}

	/// <summary>
	/// Removes only the first watch belonging to the token, returning its entry and watch to their
	/// pools. AddPendingWatch must have run before, since the queue is null until then.
	/// </summary>
	public void RemovePendingWatch(TokenRunSpace2 token)
	{
		QueueEntry<PendingWatch> found = null;
		using (EntryQueue<PendingWatch>.EntryEnumerator enumerator = pendingWatches.CreateEnumerator())
		{
			while (enumerator.MoveNext())
			{
				QueueEntry<PendingWatch> current = enumerator.Current;
				if (current.GetItem().GetUnit() == token)
				{
					found = current;
					break;
				}
			}
		}
		if (found != null)
		{
			PendingWatch watch = found.GetItem();
			pendingWatches.Remove(found);
			pendingWatches.Pool.Release(found);
			GetPendingWatchPool().Recycle(watch);
		}
	}

	/// <summary>
	/// Scans the watches from the head. The first one whose condition holds is removed, and its
	/// token continues at its primary exit; the call then returns true. At most one token is
	/// released per call, and false means none qualified. TryScanAndDispatch is handed to the
	/// calendar as its callback.
	/// </summary>
	public bool TryScanAndDispatch()
	{
		if (pendingWatches != null && pendingWatches.Count() > 0)
		{
			// The scope is opened only when a profiler exists; a using on null does nothing.
			using (ExpressionObserverAccessor()?.BeginScope("Scan Conditions", null))
			{
				for (QueueEntry<PendingWatch> entry = pendingWatches.Head(); entry != null; entry = entry.GetNext())
				{
					PendingWatch watch = entry.GetItem();
					if (watch.IsConditionMet())
					{
						if (TraceFlag)
						{
							traceMethod(watch.GetUnit(), ScopeKind.Scope0, ResourceStrings.ScanStepReleasingToken());
						}
						// The entry is taken out of the queue before the token runs, so work the
						// token does cannot meet its own watch again.
						pendingWatches.Remove(entry);
						pendingWatches.Pool.Release(entry);
						watch.GetUnit().traceInfo.PrimaryExit.Execute(watch.GetUnit());
						// The watch is recycled only after Execute returns, so it stays valid
						// while the token runs.
						GetPendingWatchPool().Recycle(watch);
						return true;
					}
				}
			}
		}
		return false;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public InputSampleCollection CommandSource()
	{
		return commandSource;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetCommandSource(InputSampleCollection samples)
	{
		commandSource = samples;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal MercatorProjection ExpressionTracker()
	{
		return expressionTracker;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	private void SetExpressionTracker(MercatorProjection projection)
	{
		expressionTracker = projection;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public int RunCounter()
	{
		return runCounter;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	public void SetRunCounter(int value)
	{
		runCounter = value;
	}

	[Sys.Runtime.CompilerServices.SpecialName]
	internal Stack<PropertyInstance> TokenStack()
	{
		return propertyStack;
	}

	/// <summary>
	/// Only the script runner cache is disposed here; the recorders and pools are left as they are.
	/// </summary>
	public void Dispose()
	{
		ResultCollector().Dispose();
	}

	/// <summary>
	/// Executed through Clock().Execute by InitializeRun.
	/// </summary>
	private void ActivateSiteObjects()
	{
		SiteObjectsRunSpace().Activate();
	}
}
