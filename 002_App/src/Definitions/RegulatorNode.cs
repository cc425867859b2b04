using System;
using System.Collections.Generic;
using System.Linq;
using AllocationModel;
using App.Collections;
using App.Experiments;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using Nodes;
using Properties;
using Properties2;
using Routing;
using Scheduling;
using Storage;
using Support;
using Tables;
using Textures;
using TransferRequest = Bindings.TransferRequest;
using RegulatorElement2 = Resources2.RegulatorElement2;
using ExecutionContext = Calendars.ExecutionContext;
using ErrorReporter = Properties.ErrorReporter;

namespace Definitions {
    /// <summary>
    /// Every rate passed between these methods is in the unit chosen by flowRateUnitType, so volume
    /// and weight variants are picked by switching on that field rather than by separate code
    /// paths.
    /// </summary>
    internal class RegulatorNode : LogExpressions.ElementRunSpace {
        /// <summary>
        /// Cast from ElementDefinition in the constructor and read again by Initialize and
        /// EvaluateMergeProportion; a definition of another type would leave it null and make those
        /// calls throw.
        /// </summary>
        private RegulatorElement2 regulatorDefinition;
        /// <summary>
        /// Raised only while ResetFlows or the starvation release runs; RemoveAllocation reads it
        /// so that outflows are not restarted in the middle of a teardown.
        /// </summary>
        private bool isResettingFlows;
        /// <summary>
        /// Pooled calendar event rented on first use by AllocationUpdateEvent; its callback
        /// recomputes rates and redistributes outflows.
        /// </summary>
        private CalendarEvent allocationUpdateEvent;
        /// <summary>
        /// Pooled event rented on first use by RetryOutflowsEvent; its priority also records the
        /// hour it was last scheduled, which ScheduleRetryOutflows compares with the clock.
        /// </summary>
        private CalendarEvent retryOutflowsEvent;
        /// <summary>
        /// Entity type forced during TrySwitchOutputEntity; SelectOutputEntity returns it before
        /// anything else, and it is null outside that method.
        /// </summary>
        private TravelingEntity switchOutputEntity;
        /// <summary>
        /// True during TrySwitchOutputEntity, so RegisterOutflow and OnOutflowCompleted do not
        /// schedule another output-entity check from inside the switch.
        /// </summary>
        private bool isSwitchingOutputEntity;
        /// <summary>
        /// Rented from the run context's event pool, unlike the allocation and retry events, and
        /// Clear returns it to that same pool.
        /// </summary>
        private CalendarEvent outputEntityCheckEvent;
        /// <summary>
        /// Created once so the identical delegate instance can be added to and later removed from
        /// each queued entity's arrival handlers.
        /// </summary>
        private readonly Action<TravelingEntity> entityArrivedHandler;
        /// <summary>
        /// Request whose entity currently feeds the outflows; normally changed through
        /// SetCurrentRequest so the destroyed-agent callback follows it.
        /// </summary>
        private TransferRequest currentRequest;
        /// <summary>
        /// Queue head captured when the first request of a batch is enqueued; FinishNewRequests
        /// compares it with the head at finish time to tell whether the head changed.
        /// </summary>
        private QueueEntry<TransferRequest> headAtBatchStart;
        /// <summary>
        /// Tells whether headAtBatchStart holds a captured head; cleared when the batch is finished
        /// or when all its requests are removed.
        /// </summary>
        private bool hasBatchHead;
        /// <summary>
        /// Urgent event that settles the current batch of new requests through FinishNewRequests.
        /// </summary>
        private CalendarEvent finishTransferEvent;
        /// <summary>
        /// Read from the definition in Initialize; selects between feeding only the current request
        /// and merging compatible requests.
        /// </summary>
        private Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy inputFlowStrategy;
        /// <summary>
        /// Under MergeInputFlows, decides whether merged requests must share the entity definition
        /// or may be of any type.
        /// </summary>
        private Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule mergeMatchingRule;
        /// <summary>
        /// Under MergeInputFlows, picks the inflow sharing scheme used by DistributeInflows.
        /// </summary>
        private Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule mergeAllocationRule;
        /// <summary>
        /// Reentrancy guard for DistributeInflows: a nested call only sets redistributeRequested,
        /// and the outer loop runs again until no nested request is left.
        /// </summary>
        private bool isDistributingInflows;
        /// <summary>
        /// Set by a nested DistributeInflows call so the outer call repeats its pass.
        /// </summary>
        private bool redistributeRequested;
        /// <summary>
        /// Cached result of HasAllSelectionWeights; null means stale, and UpdateMergeProportions
        /// and Clear set it back to null.
        /// </summary>
        private bool? allSelectionWeightsCache;
        /// <summary>
        /// Pooled event that runs DistributeOutflows later in the same instant, used when several
        /// allocations change together.
        /// </summary>
        private CalendarEvent outflowUpdateEvent;
        /// <summary>
        /// Unit for every rate in this class; read from the definition in Initialize.
        /// </summary>
        private Dorvetec.DorvetecEnums.FlowRateUnitType flowRateUnitType;
        /// <summary>
        /// Total inflow cap set by DistributeInflowsByProportion when the merge proportions force a
        /// rate below OutflowRate; null reads as unlimited through MergeConstraint, and each merge
        /// pass in DistributeInflows restarts it at positive infinity.
        /// </summary>
        private double? mergeConstraint;
        /// <summary>
        /// Last total requested inflow from UpdateFlowRates. Null until first computed, and read as
        /// 0 through CurrentFlowRate; because null differs from 0 in the nullable comparison, a
        /// first computed 0 still counts as a change.
        /// </summary>
        private double? currentFlowRate;
        /// <summary>
        /// Last available outflow from UpdateFlowRates, with the same null handling as
        /// currentFlowRate, read through OutflowRate.
        /// </summary>
        private double? outflowRate;
        /// <summary>
        /// Whether a starvation check event is outstanding; OnStarvationCheck acts only while it is
        /// still true.
        /// </summary>
        private bool starvationCheckPending;
        /// <summary>
        /// True while OnStarvationCheck releases allocations on ending links; ClearOutflows and
        /// UnregisterOutflow test it so the outflow list is not cleared or released from under that
        /// loop.
        /// </summary>
        private bool isReleasingOutflows;
        /// <summary>
        /// Cached handler passed to every starvation check event rented in
        /// SetStarvationCheckPending.
        /// </summary>
        private readonly TableRowHandler starvationCheckCallback;
        /// <summary>
        /// Output amount per unit of input. Copied from OutputYieldInput when it changes,
        /// multiplied into outflow rates and statistics, and divided into available outflow; Clear
        /// sets it to 0.
        /// </summary>
        private double outputYieldFactor;
        /// <summary>
        /// Output entity type chosen through ExpressionValueInput; SelectOutputEntity returns it
        /// unless a switch entity is set.
        /// </summary>
        private TravelingEntity expressionOutputEntity;
        /// <summary>
        /// Effective maximum rate: the MaxFlowRateInput value while enabled and not suspended,
        /// otherwise 0. It caps both ComputeRequestedFlow and ComputeAvailableFlow, so 0 stops all
        /// flow.
        /// </summary>
        private double maximumFlowRate;
        /// <summary>
        /// Enabled value seen by the previous OnEnabledChanged, so that only real transitions run
        /// the enable or disable paths.
        /// </summary>
        private bool wasEnabled;
        /// <summary>
        /// Nesting count of BeginFlowSuspension calls; while above 0 the maximum rate is held at 0
        /// and outflows cannot start.
        /// </summary>
        private int suspensionCount;
        /// <summary>
        /// Sum of inlet volume over all inflows, refreshed at most once per simulation hour by
        /// RefreshInletCache.
        /// </summary>
        private double cachedInletVolume;
        /// <summary>
        /// Sum of inlet weight over all inflows, refreshed alongside cachedInletVolume.
        /// </summary>
        private double cachedInletWeight;
        /// <summary>
        /// Statistic value captured when statistics are reset; the *Change methods report growth
        /// since this value.
        /// </summary>
        private double flowRateBaseline;
        /// <summary>
        /// Baseline for VolumeStatistic, captured in Initialize when statistics are reset.
        /// </summary>
        private double volumeBaseline;
        /// <summary>
        /// Baseline for SecondaryFlowRateStatistic, captured in Initialize when statistics are
        /// reset.
        /// </summary>
        private double secondaryFlowRateBaseline;
        /// <summary>
        /// Baseline for SecondaryVolumeStatistic, captured in Initialize when statistics are reset.
        /// </summary>
        private double secondaryVolumeBaseline;
        /// <summary>
        /// Active while OnAllocationUpdate runs; ScheduleAllocationUpdate then schedules a shifted
        /// event instead of an urgent one.
        /// </summary>
        private readonly NestingCounter allocationUpdateNesting = new NestingCounter(null);
        /// <summary>
        /// Requests enqueued since the last FinishNewRequests; they are settled together when the
        /// finish event fires.
        /// </summary>
        private List<TransferRequest> newRequests = new List<TransferRequest>();
        /// <summary>
        /// Active while StartOutflows hands output entities to links, containers or nodes;
        /// OnAllocationChanged skips its own rate update inside that scope.
        /// </summary>
        private NestingCounter outflowStartNesting = new NestingCounter(null);
        /// <summary>
        /// One entry per registered inbound constraint, in registration order; the single-input
        /// path and SoleOutflowTarget read only index 0.
        /// </summary>
        private readonly List<PendingTransfer> inflows = new List<PendingTransfer>();
        /// <summary>
        /// Output branches of the current request, rebuilt by SelectNextTransfer: one per link or
        /// weighted link, or a single entry without a link for other targets.
        /// </summary>
        private readonly List<OutflowLink> outflows = new List<OutflowLink>();
        /// <summary>
        /// Outbound constraints reported through AddAllocation and RemoveAllocation; an empty list
        /// means nothing downstream is receiving output.
        /// </summary>
        private List<FlowLinkConstraint> allocations = new List<FlowLinkConstraint>();
        /// <summary>
        /// Simulation hour of the last inlet cache refresh; the -1 start value differs from a clock
        /// at 0, so the first refresh after construction or Clear recomputes.
        /// </summary>
        private double inletCacheTime = -1d;
        /// <summary>
        /// Static delegate registered on the current entity with this node as state;
        /// OnAgentDestroyed casts the state back to reach the instance.
        /// </summary>
        private static readonly Action<object, PopulationAgent> AgentDestroyedCallback = new Action<object, PopulationAgent>(OnAgentDestroyed);

        /// <summary>
        /// Caches handlers and subscribes to the maximum-rate, yield, expression and enabled inputs
        /// and to queue insert and remove events, so changes to those states and to the queue drive
        /// the node's recalculation.
        /// </summary>
        public RegulatorNode(ObjectRunSpace parent, ModelRun run, RegulatorElement2 definition) : base(parent, run, definition) {
            regulatorDefinition = ElementDefinition as RegulatorElement2;
            starvationCheckCallback = new TableRowHandler(OnStarvationCheck);
            entityArrivedHandler = new Action<TravelingEntity>(OnEntityArrived);
            MaxFlowRateInput().AddSubscription(new RuleVisitor(OnMaximumFlowRateChanged), null);
            OutputYieldInput().AddSubscription(new RuleVisitor(OnOutputYieldChanged), null);
            ExpressionValueInput().AddSubscription(new RuleVisitor(OnExpressionValueChanged), null);
            EnabledInput().AddSubscription(new RuleVisitor(OnEnabledChanged), null);
            RegulatorQueue().QueueItemInserted += OnQueueItemInserted;
            RegulatorQueue().QueueItemRemoved += OnQueueItemRemoved;
        }

        /// <summary>
        /// Each accessor casts a fixed slot of StateRunSpaces: 0 queue, 1 maximum rate, 2 output
        /// yield, 3 enabled, 4 to 7 the four statistics, 8 the expression value. A slot holding
        /// another type makes the explicit cast throw InvalidCastException.
        /// </summary>
        public QueueState<TransferRequest> RegulatorQueue() {
            return (QueueState<TransferRequest>)StateRunSpaces[0];
        }

        public DoubleState MaxFlowRateInput() {
            return (DoubleState)StateRunSpaces[1];
        }

        public DoubleState OutputYieldInput() {
            return (DoubleState)StateRunSpaces[2];
        }

        public BooleanColumn EnabledInput() {
            return (BooleanColumn)StateRunSpaces[3];
        }

        /// <summary>
        /// Slots 4 and 5 hold the primary flow and volume statistics and 6 and 7 their secondary
        /// counterparts; UpdateStatistics and TryDistributeFlow write them in matching pairs.
        /// </summary>
        public CostValues FlowRateStatistic() {
            return (CostValues)StateRunSpaces[4];
        }

        public CostValues VolumeStatistic() {
            return (CostValues)StateRunSpaces[5];
        }

        public CostValues SecondaryFlowRateStatistic() {
            return (CostValues)StateRunSpaces[6];
        }

        public CostValues SecondaryVolumeStatistic() {
            return (CostValues)StateRunSpaces[7];
        }

        public AssignableVariable ExpressionValueInput() {
            return (AssignableVariable)StateRunSpaces[8];
        }

        /// <summary>
        /// Builds the inbound constraint that ties the request's entity to this regulator and to
        /// the request; the trace message is formatted only when tracing is on.
        /// </summary>
        private TransferConstraint CreateTransferConstraint(TransferRequest request) {
            if (GetRunContext().TraceFlag) {
                string message = string.Format(ResourceStrings.RegulatorCreatingNewInboundFlow(), HierarchicalName, request.GetEntity().HierarchicalName);
                GetRunContext().traceMethod(request.GetTokenRunSpace(), ScopeKind.Scope0, message);
            }
            return new TransferConstraint(request.GetEntity(), this, request);
        }

        /// <summary>
        /// Iterates a snapshot so the loop is unaffected if a release removes entries from
        /// allocations, as RemoveAllocation does.
        /// </summary>
        private void ReleaseAllocations() {
            foreach (FlowLinkConstraint allocation in allocations.ToArray()) {
                allocation.ReleaseEntityGuarded();
            }
        }

        /// <summary>
        /// Releases every registered inbound constraint, iterating a snapshot because
        /// UnregisterOutflow removes entries from inflows.
        /// </summary>
        private void ReleaseInflows() {
            PendingTransfer[] pending = inflows.ToArray();
            for (int i = 0; i < pending.Length; i++) {
                pending[i].Outflow.Release(false);
            }
        }

        /// <summary>
        /// Tears down all flow: outbound allocations first, then inbound constraints, then every
        /// queued entity goes back to waiting without a constraint. isResettingFlows stays raised
        /// for the whole span so RemoveAllocation does not restart outflows mid-reset.
        /// </summary>
        private void ResetFlows() {
            isResettingFlows = true;
            ReleaseAllocations();
            ReleaseInflows();
            // Covers every queued request, current or waiting, so the following SelectNextTransfer
            // sees a queue with no attached constraints.
            using (EntryQueue<TransferRequest>.EntryEnumerator entries = RegulatorQueue().GetItemQueue().CreateEnumerator()) {
                while (entries.MoveNext()) {
                    QueueEntry<TransferRequest> entry = entries.Current;
                    entry.GetItem().GetEntity().SetTransitionState(Dorvetec.EntityLocationTransitionState.WaitingToFlowThroughRegulator);
                    entry.GetItem().SetTransferConstraint(null);
                }
            }
            isResettingFlows = false;
        }

        /// <summary>
        /// Releases one request's inbound constraint if it has one. The transition state is reset
        /// only for entities not flagged as on the population free list; a request without a
        /// constraint is left untouched.
        /// </summary>
        private void DetachRequestConstraint(TransferRequest request) {
            if (request.GetTransferConstraint() != null) {
                request.GetTransferConstraint().Release(false);
                if (!request.GetEntity().IsAgentPopulationMemberOnFreeList) {
                    request.GetEntity().SetTransitionState(Dorvetec.EntityLocationTransitionState.WaitingToFlowThroughRegulator);
                }
                request.SetTransferConstraint(null);
            }
        }

        /// <summary>
        /// Reuses a matching container neighbor if FindExistingOutputEntity finds one. Otherwise
        /// creates a hidden entity standing on a link from the template's display path at the
        /// source entity's facility and location, then copies state, nodes and destination flag
        /// from the source.
        /// </summary>
        private TravelingEntity CreateOutputEntity(TransferRequest request, TravelingEntity template, double? height, bool limitVolume) {
            TravelingEntity existing = FindExistingOutputEntity(request, template);
            if (existing != null) {
                return existing;
            }
            TravelingEntity source = request.GetEntity();
            TravelingEntity created = ((PopulationAgent)template).GetDisplayPath().CreateObject((TokenRunSpace2)null, source.CurrentFacilityRunSpace, source.Location, source.tableRowReferences, Dorvetec.ObjectCreationReason.RegulatorElement) as TravelingEntity;
            created.SetHidden(true);
            created.SetStandingOnLink(true);
            created.CopyFrom(source);
            // Copies the computed length into the size state when the source is on a link with a
            // zero stored length but a positive computed length, so the new entity does not start
            // with a zero length.
            if (source.GetTailLink() != null && ((ObjectRunSpace)source).GetSizeState().Length() == 0d && ((ObjectRunSpace)source).SizeLength() > 0d) {
                ((ObjectRunSpace)created).GetSizeState().SetLength(((ObjectRunSpace)source).SizeLength());
            }
            created.CurrentNode = source.CurrentNode;
            created.DestinationNode = source.DestinationNode;
            created.SetHasDestinationFlag(source.HasDestinationFlag());
            // A given height that is zero or negative becomes 1, e.g. height 0 gives size (0, 1,
            // 1); with no height the copied size is kept.
            if (height.HasValue) {
                double entityHeight = height.Value;
                if (entityHeight <= 0d) {
                    entityHeight = 1d;
                }
                ((ObjectRunSpace)created).GetSizeState().SetSize(0d, entityHeight, 1d);
            }
            // For ending links the size is taken from the created entity's own volume definition.
            if (limitVolume) {
                ((ObjectRunSpace)created).GetSizeState().UpdateFrom((created.ElementDefinition as VolumeElement).Size);
            }
            // Zeroes the volume segment and the statistic end so the output entity starts empty.
            created.GetVolumeState().InitializeSegment(0d, 0d);
            ((PopulationAgent)created).ShouldReportStatistics().SetEnd(0d);
            return created;
        }

        /// <summary>
        /// Only container transfers reuse entities: the source entity's two queue neighbors in the
        /// container are tested, first then second, so output joins an adjacent entity of the same
        /// type instead of creating a new one. Returns null in every other case.
        /// </summary>
        private TravelingEntity FindExistingOutputEntity(TransferRequest request, TravelingEntity template) {
            if (request.GetTransferToType() == Dorvetec.DorvetecEnums.TransferToType.Container) {
                ContainerRunSpace container = request.GetTransferObject() as ContainerRunSpace;
                if (container != null) {
                    Tuple<TravelingEntity, TravelingEntity> neighbors = container.EntityQueue().GetNeighbors(request.GetTokenRunSpace(), (ObjectRunSpace)request.GetEntity());
                    if (IsMatchingEntity(neighbors.Item1, template)) {
                        return neighbors.Item1;
                    }
                    if (IsMatchingEntity(neighbors.Item2, template)) {
                        return neighbors.Item2;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Requires the same definition; the destination must also match only when the template has
        /// one, so a template without a destination matches any candidate.
        /// </summary>
        private bool IsMatchingEntity(TravelingEntity candidate, TravelingEntity template) {
            return candidate != null && (object)candidate.ElementDefinition == (object)template.ElementDefinition && (template.DestinationNode == null || (object)candidate.DestinationNode == (object)template.DestinationNode);
        }

        /// <summary>
        /// Rents the event on first use and keeps it inactive with OnAllocationUpdate as callback;
        /// later calls return the same event.
        /// </summary>
        private CalendarEvent AllocationUpdateEvent() {
            if (allocationUpdateEvent == null) {
                allocationUpdateEvent = GetModelContext().Pool().Rent();
                allocationUpdateEvent.SetActive(false);
                allocationUpdateEvent.SetCallback(new TableRowHandler(OnAllocationUpdate));
            }
            return allocationUpdateEvent;
        }

        /// <summary>
        /// Schedules at most one pending update. Inside OnAllocationUpdate the nesting counter is
        /// active, so the event is shifted before the current position instead of being made
        /// urgent, avoiding a nested urgent run of the same handler.
        /// </summary>
        private void ScheduleAllocationUpdate() {
            if (!AllocationUpdateEvent().IsScheduled()) {
                AllocationUpdateEvent().SetPriority(GetModelContext().CurrentHours());
                if (allocationUpdateNesting.IsActive) {
                    GetModelContext().ScheduleShifted(AllocationUpdateEvent(), Calendar.ShiftMode.Before);
                    return;
                }
                GetModelContext().ScheduleUrgentNow(AllocationUpdateEvent());
            }
        }

        /// <summary>
        /// Rents the retry event on first use with OnRetryOutflows as its callback.
        /// </summary>
        private CalendarEvent RetryOutflowsEvent() {
            if (retryOutflowsEvent == null) {
                retryOutflowsEvent = GetModelContext().Pool().Rent();
                retryOutflowsEvent.SetActive(false);
                retryOutflowsEvent.SetCallback(new TableRowHandler(OnRetryOutflows));
            }
            return retryOutflowsEvent;
        }

        /// <summary>
        /// Runs at most once per simulation hour: the priority stores the hour of the last
        /// schedule, so a second request at the same hour is dropped even after the first has
        /// fired.
        /// </summary>
        private void ScheduleRetryOutflows() {
            if (!RetryOutflowsEvent().IsScheduled() && GetModelContext().CurrentHours() != RetryOutflowsEvent().Priority()) {
                RetryOutflowsEvent().SetPriority(GetModelContext().CurrentHours());
                GetModelContext().ScheduleUrgentNow(RetryOutflowsEvent());
            }
        }

        /// <summary>
        /// Thin wrapper returning only the flag from CheckOutputEntitySwitch.
        /// </summary>
        private bool NeedsOutputEntitySwitch() {
            return CheckOutputEntitySwitch().Item1;
        }

        /// <summary>
        /// A switch is reported only with a current request and outflows, when SelectOutputEntity
        /// picks a type and the first outflow holding an entity has a different definition. If no
        /// outflow holds an entity, or nothing is selected, no switch is reported.
        /// </summary>
        private Tuple<bool, TravelingEntity> CheckOutputEntitySwitch() {
            if (currentRequest != null && outflows.Count > 0) {
                TravelingEntity selected = SelectOutputEntity(currentRequest, false);
                if (selected == null) {
                    return Tuple.Create<bool, TravelingEntity>(false, null);
                }
                OutflowLink firstWithEntity = outflows.FirstOrDefault(outflow => outflow.Entity() != null);
                if (firstWithEntity != null && (object)selected.ElementDefinition != (object)firstWithEntity.Entity().ElementDefinition) {
                    return Tuple.Create<bool, TravelingEntity>(true, selected);
                }
            }
            return Tuple.Create<bool, TravelingEntity>(false, null);
        }

        /// <summary>
        /// Does nothing while disabled or suspended. When a switch is needed, the chosen entity is
        /// held in switchOutputEntity while allocations are released and unbound, so any
        /// SelectOutputEntity call during that span returns it; both flags are cleared afterwards.
        /// </summary>
        private bool TrySwitchOutputEntity() {
            if (!EnabledInput().GetValue() || suspensionCount > 0) {
                return false;
            }
            isSwitchingOutputEntity = true;
            Tuple<bool, TravelingEntity> check = CheckOutputEntitySwitch();
            if (check.Item1) {
                switchOutputEntity = check.Item2;
                ReleaseAllocations();
                UnbindAllocations();
                isSwitchingOutputEntity = false;
                switchOutputEntity = null;
                return true;
            }
            isSwitchingOutputEntity = false;
            return false;
        }

        /// <summary>
        /// Rented from the run context's pool; its priority is set only once, at the hour it is
        /// first rented.
        /// </summary>
        private CalendarEvent OutputEntityCheckEvent() {
            if (outputEntityCheckEvent == null) {
                outputEntityCheckEvent = GetRunContext().GetEventPool().Rent();
                outputEntityCheckEvent.SetActive(false);
                outputEntityCheckEvent.SetCallback(new TableRowHandler(OnOutputEntityCheck));
                outputEntityCheckEvent.SetPriority(GetModelContext().CurrentHours());
            }
            return outputEntityCheckEvent;
        }

        /// <summary>
        /// Event callback; the switch result is not used here.
        /// </summary>
        private void OnOutputEntityCheck(CalendarEvent calendarEvent) {
            TrySwitchOutputEntity();
        }

        /// <summary>
        /// Schedules one urgent check at a time; a check already pending absorbs further requests.
        /// </summary>
        private void ScheduleOutputEntityCheck() {
            if (!OutputEntityCheckEvent().IsScheduled()) {
                GetModelContext().ScheduleUrgentNow(OutputEntityCheckEvent());
            }
        }

        /// <summary>
        /// Merging needs MergeInputFlows and a current request with the same transfer type, the
        /// same transfer object unless the type is OutboundLink, and the same destination node;
        /// SameEntityType also needs the same definition. The current request passes its own test,
        /// so loops over the whole queue count it as mergeable.
        /// </summary>
        private bool CanMergeWithCurrent(TransferRequest request) {
            if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows) {
                if (currentRequest == null) {
                    return false;
                }
                if (currentRequest.GetTransferToType() != request.GetTransferToType()) {
                    return false;
                }
                if (currentRequest.GetTransferToType() != Dorvetec.DorvetecEnums.TransferToType.OutboundLink && currentRequest.GetTransferObject() != request.GetTransferObject()) {
                    return false;
                }
                if ((object)currentRequest.GetEntity().DestinationNode != (object)request.GetEntity().DestinationNode) {
                    return false;
                }
                if (mergeMatchingRule == Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule.SameEntityType && (object)currentRequest.GetEntity().ElementDefinition != (object)request.GetEntity().ElementDefinition) {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attaches a new inbound constraint to a compatible request, but only once the current
        /// request already has its own constraint; otherwise nothing changes and false is returned.
        /// </summary>
        private bool TryMergeWithCurrent(TransferRequest request) {
            if (CanMergeWithCurrent(request) && currentRequest.GetTransferConstraint() != null) {
                AttachTransferConstraint(request);
                return true;
            }
            return false;
        }

        private void AttachTransferConstraint(TransferRequest request) {
            request.SetTransferConstraint(CreateTransferConstraint(request));
        }

        /// <summary>
        /// Tries each queued request after the head and reports whether any merged; under
        /// SingleInputFlow it returns false without looking.
        /// </summary>
        private bool MergeWaitingRequests() {
            bool merged = false;
            if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows) {
                foreach (TransferRequest request in WaitingRequests()) {
                    if (TryMergeWithCurrent(request)) {
                        merged = true;
                    }
                }
            }
            return merged;
        }

        /// <summary>
        /// Skips the first queue entry, which is the head that SelectNextTransfer makes current.
        /// </summary>
        private IEnumerable<TransferRequest> WaitingRequests() {
            return ((IEnumerable<QueueEntry<TransferRequest>>)RegulatorQueue().GetItemQueue()).Skip(1).Select(entry => entry.GetItem());
        }

        /// <summary>
        /// Picks the output type by flow weight: each mergeable queued request adds its rate to its
        /// definition's score, keeping the queue index of the first entity of that type. The
        /// highest positive score wins and ties go to the lower index; if every score is 0 the
        /// result is null. Example: type A at index 0 with rates 2 and 1 ties type B at index 1
        /// with rate 3, so A's first entity is returned.
        /// </summary>
        private TravelingEntity SelectOutputEntity(TransferRequest request, bool useStarvingRates = false) {
            if (switchOutputEntity != null) {
                return switchOutputEntity;
            }
            if (expressionOutputEntity != null) {
                return expressionOutputEntity;
            }
            Dictionary<VolumeElement, CandidateScore> scores = null;
            int index = 0;
            TravelingEntity selected;
            using (EntryQueue<TransferRequest>.EntryEnumerator entries = RegulatorQueue().GetItemQueue().CreateEnumerator()) {
                while (entries.MoveNext()) {
                    QueueEntry<TransferRequest> entry = entries.Current;
                    if (CanMergeWithCurrent(entry.GetItem())) {
                        double rate = 0d;
                        // Requests without an inbound constraint add 0 but still give their type
                        // an entry; useStarvingRates switches from live constraint rates to
                        // requested limits.
                        if (entry.GetItem().GetTransferConstraint() != null) {
                            if (useStarvingRates) {
                                rate = GetRequestedFlow(entry.GetItem());
                            } else {
                                rate = GetCurrentRate(entry.GetItem().GetTransferConstraint());
                            }
                        }
                        if (scores == null) {
                            scores = new Dictionary<VolumeElement, CandidateScore>();
                        }
                        VolumeElement entityType = entry.GetItem().GetEntity().ElementDefinition as VolumeElement;
                        CandidateScore score;
                        if (!scores.TryGetValue(entityType, out score)) {
                            score = new CandidateScore(0d, entry.GetItem().GetEntity(), index);
                        }
                        scores[entityType] = new CandidateScore(score.Weight + rate, score.Target, score.Order);
                    }
                    index++;
                }
            }
            selected = null;
            if (scores != null) {
                double bestWeight = 0d;
                int bestOrder = int.MaxValue;
                foreach (KeyValuePair<VolumeElement, CandidateScore> pair in scores) {
                    double weight = pair.Value.Weight;
                    // Weight must be strictly above the running best, or equal and positive with a
                    // lower order; since the best starts at 0, zero-weight types can never be
                    // chosen.
                    if (weight > bestWeight || weight > 0d && weight == bestWeight && pair.Value.Order < bestOrder) {
                        bestWeight = weight;
                        bestOrder = pair.Value.Order;
                        selected = pair.Value.Target;
                    }
                }
            }
            return selected;
        }

        /// <summary>
        /// Hooks the arrival of each queued entity so OnEntityArrived can react to it.
        /// </summary>
        private void OnQueueItemInserted(object sender, EntityEventArgs args) {
            (args.Source() as QueueEntry<TransferRequest>).GetItem().GetEntity().AddArrivedHandler(entityArrivedHandler);
        }

        /// <summary>
        /// Unhooks the arrival handler. When the removed request was the last one of an unfinished
        /// batch, the batch markers are reset and the pending finish event is cancelled, since
        /// nothing is left to settle.
        /// </summary>
        private void OnQueueItemRemoved(object sender, ResourceEventArgs args) {
            QueueEntry<TransferRequest> entry = args.Source() as QueueEntry<TransferRequest>;
            entry.GetItem().GetEntity().RemoveArrivedHandler(entityArrivedHandler);
            if (newRequests.Remove(entry.GetItem()) && newRequests.Count == 0) {
                hasBatchHead = false;
                headAtBatchStart = null;
                if (FinishTransferEvent().IsScheduled()) {
                    GetModelContext().Unschedule(FinishTransferEvent());
                }
            }
        }

        /// <summary>
        /// Under MergeInputFlows, arrival of the current entity resets and moves to the next
        /// transfer. A queued mergeable entity is merged and rates are recomputed; a non-mergeable
        /// one just loses its constraint. Under SingleInputFlow only the current entity's arrival
        /// matters.
        /// </summary>
        private void OnEntityArrived(TravelingEntity entity) {
            if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows && currentRequest != null) {
                if ((object)currentRequest.GetEntity() == (object)entity) {
                    ResetFlows();
                    SelectNextTransfer(null);
                    return;
                }
                TransferRequest request = ((IEnumerable<QueueEntry<TransferRequest>>)RegulatorQueue().GetItemQueue()).Select(entry => entry.GetItem()).FirstOrDefault(candidate => (object)candidate.GetEntity() == (object)entity);
                if (request != null) {
                    if (CanMergeWithCurrent(request)) {
                        // A mergeable request whose merge fails, because the current request has
                        // no constraint yet, falls through without action.
                        if (TryMergeWithCurrent(request)) {
                            UpdateFlowRates(DispatchFlags.All);
                            DistributeInflows();
                            return;
                        }
                    } else {
                        DetachRequestConstraint(request);
                        return;
                    }
                }
            } else if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.SingleInputFlow && currentRequest != null && (object)currentRequest.GetEntity() == (object)entity) {
                ResetFlows();
                SelectNextTransfer(null);
            }
        }

        /// <summary>
        /// Moves the destroyed-agent callback from the old current entity to the new one, so only
        /// the current entity can trigger OnCurrentEntityDestroyed; a null request clears it.
        /// </summary>
        private void SetCurrentRequest(TransferRequest request) {
            if (currentRequest != null && currentRequest.GetEntity() != null) {
                ((PopulationAgent)currentRequest.GetEntity()).UnregisterCallback(this);
            }
            currentRequest = request;
            if (currentRequest != null && currentRequest.GetEntity() != null) {
                currentRequest.GetEntity().RegisterCallback(this, AgentDestroyedCallback);
            }
        }

        /// <summary>
        /// Static so one delegate can serve every node; the state object is the registering
        /// RegulatorNode.
        /// </summary>
        private static void OnAgentDestroyed(object state, PopulationAgent agent) {
            (state as RegulatorNode).OnCurrentEntityDestroyed(agent);
        }

        /// <summary>
        /// Acts only while no outbound allocation remains; with allocations still present, the
        /// destroyed current entity is left in place.
        /// </summary>
        private void OnCurrentEntityDestroyed(PopulationAgent agent) {
            if (currentRequest != null && (object)currentRequest.GetEntity() == (object)agent && allocations.Count == 0) {
                ResetFlows();
                SetCurrentRequest(null);
                SelectNextTransfer(null);
            }
        }

        /// <summary>
        /// Uses default link selection, SingleOutboundFlow and EqualSplit, and no node input.
        /// </summary>
        public void EnqueueTransfer(TokenRunSpace2 token, TravelingEntity entity, Dorvetec.DorvetecEnums.TransferToType transferType, object transferObject) {
            EnqueueTransferCore(token, entity, transferType, transferObject, LinkSelector.SelectionCriteria.Default, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SingleOutboundFlow, Dorvetec.DorvetecEnums.NodeSplitAllocationRule.EqualSplit, null);
        }

        /// <summary>
        /// Passes a node input instead of a transfer object; the target is resolved later from the
        /// node's source.
        /// </summary>
        public void EnqueueTransferWithNode(TokenRunSpace2 token, TravelingEntity entity, Dorvetec.DorvetecEnums.TransferToType transferType, NodeInput nodeInput) {
            EnqueueTransferCore(token, entity, transferType, null, LinkSelector.SelectionCriteria.Default, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SingleOutboundFlow, Dorvetec.DorvetecEnums.NodeSplitAllocationRule.EqualSplit, nodeInput);
        }

        /// <summary>
        /// Lets the caller choose the output strategy and split rule, keeping the default link
        /// selection.
        /// </summary>
        public void EnqueueTransferWithStrategy(TokenRunSpace2 token, TravelingEntity entity, Dorvetec.DorvetecEnums.TransferToType transferType, object transferObject, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy outputFlowStrategy, Dorvetec.DorvetecEnums.NodeSplitAllocationRule splitAllocationRule) {
            EnqueueTransferCore(token, entity, transferType, transferObject, LinkSelector.SelectionCriteria.Default, outputFlowStrategy, splitAllocationRule, null);
        }

        public void EnqueueTransferWithSelection(TokenRunSpace2 token, TravelingEntity entity, Dorvetec.DorvetecEnums.TransferToType transferType, object transferObject, LinkSelector.SelectionCriteria selection, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy outputFlowStrategy, Dorvetec.DorvetecEnums.NodeSplitAllocationRule splitAllocationRule) {
            EnqueueTransferCore(token, entity, transferType, transferObject, selection, outputFlowStrategy, splitAllocationRule, null);
        }

        /// <summary>
        /// Marks the entity as waiting, adds the request to the current batch, inserts it into the
        /// ranked queue at the current hour and schedules an urgent finish event if none is
        /// pending. The batch's starting head is captured before insertion, so FinishNewRequests
        /// can tell whether this batch changed the head.
        /// </summary>
        private void EnqueueTransferCore(TokenRunSpace2 token, TravelingEntity entity, Dorvetec.DorvetecEnums.TransferToType transferType, object transferObject, LinkSelector.SelectionCriteria selection, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy outputFlowStrategy, Dorvetec.DorvetecEnums.NodeSplitAllocationRule splitAllocationRule, NodeInput nodeInput) {
            TransferRequest request;
            if (token.TraceFlag) {
                string message = string.Format(ResourceStrings.TraceTransferStepAddingEntityFlowTransferRequest(), entity.HierarchicalName, transferType, HierarchicalName);
                token.traceMethod(token, ScopeKind.Scope0, message);
            }
            request = GetRunContext().GetTransferRequestFactory().Create(token, entity, transferType, transferObject, selection, outputFlowStrategy, splitAllocationRule, nodeInput);
            entity.SetTransitionState(Dorvetec.EntityLocationTransitionState.WaitingToFlowThroughRegulator);
            newRequests.Add(request);
            if (!hasBatchHead) {
                hasBatchHead = true;
                headAtBatchStart = RegulatorQueue().GetItemQueue().Head();
            }
            // When enabled and the node input is already satisfied, the target object is taken
            // from the node's current source at once.
            if (EnabledInput().GetValue() && request.GetTransferNode() != null && request.GetTransferNode().IsSatisfied()) {
                request.SetTransferObject(request.GetTransferNode().GetCurrentSource());
            }
            RegulatorQueue().InsertItemWithRank(GetRunContext().bindingTransferRequestPopulation.Acquire(request), GetModelContext().CurrentHours());
            if (!FinishTransferEvent().IsScheduled()) {
                GetModelContext().ScheduleUrgentNow(FinishTransferEvent());
            }
        }

        /// <summary>
        /// Settles the batch: copies and clears newRequests and the batch markers, tries to merge
        /// each added request with the current one, and redistributes if any merged. If the queue
        /// head differs from the head at batch start, the new head is merged or flows are reset,
        /// then SelectNextTransfer runs and true is returned.
        /// </summary>
        private bool FinishNewRequests(TravelingEntity outputEntity = null) {
            if (newRequests.Count == 0) {
                return false;
            }
            List<TransferRequest> added = new List<TransferRequest>(newRequests);
            newRequests.Clear();
            QueueEntry<TransferRequest> previousHead = headAtBatchStart;
            headAtBatchStart = null;
            hasBatchHead = false;
            QueueEntry<TransferRequest> head = RegulatorQueue().GetItemQueue().Head();
            bool merged;
            if (GetRunContext().TraceFlag) {
                string message = string.Format(ResourceStrings.RegulatorFinishingTransfer(), HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                GetRunContext().traceMethod(head.GetItem().GetTokenRunSpace(), ScopeKind.Scope0, message);
            }
            merged = false;
            foreach (TransferRequest request in added) {
                // If the head is unchanged every added request is tried; if it changed, the
                // request that became the head is skipped here and handled by the block below.
                if ((object)head == (object)previousHead || (object)head.GetItem() != (object)request) {
                    if (TryMergeWithCurrent(request)) {
                        merged = true;
                    }
                }
            }
            if (merged) {
                UpdateFlowRates(DispatchFlags.All);
                DistributeInflows();
            }
            // A changed head needs a fresh transfer: if the new head cannot merge into the current
            // flow, all flows are torn down before selecting.
            if ((object)head != (object)previousHead) {
                if (!TryMergeWithCurrent(head.GetItem())) {
                    ResetFlows();
                }
                SelectNextTransfer(outputEntity);
                return true;
            }
            return false;
        }

        private CalendarEvent FinishTransferEvent() {
            if (finishTransferEvent == null) {
                finishTransferEvent = GetRunContext().GetEventPool().Rent();
                finishTransferEvent.SetActive(false);
                finishTransferEvent.SetCallback(new TableRowHandler(OnFinishTransfer));
            }
            return finishTransferEvent;
        }

        /// <summary>
        /// Wraps the batch settlement in an optional profiler scope that is disposed even if
        /// settlement throws.
        /// </summary>
        private void OnFinishTransfer(CalendarEvent calendarEvent) {
            ProfilerHost.ProfilerScope? profilerScope = GetRunContext().ExpressionObserverAccessor()?.BeginScope(string.Concat(HierarchicalName, " (FinishTransferThroughRegulator Event)"), (object)ElementDefinition);
            try {
                FinishNewRequests(null);
            } finally {
                profilerScope?.Dispose();
            }
        }

        /// <summary>
        /// Starts the next transfer only when nothing is current; with a current request it does
        /// nothing.
        /// </summary>
        public void ReleaseWhenIdle() {
            if (currentRequest == null) {
                SelectNextTransfer(null);
            }
        }

        /// <summary>
        /// Attaches a constraint to the current request and merges waiting requests. Inflows are
        /// distributed right away when something merged or the maximum rate is infinite; the result
        /// reports only whether a waiting request merged.
        /// </summary>
        private bool StartInflows() {
            bool merged = false;
            AttachTransferConstraint(currentRequest);
            if (MergeWaitingRequests()) {
                merged = true;
            }
            if (merged || double.IsInfinity(maximumFlowRate)) {
                DistributeInflows();
                UpdateFlowRates(DispatchFlags.Distribute);
            }
            return merged;
        }

        private bool IsStartingOutflows() {
            return outflowStartNesting.IsActive;
        }

        /// <summary>
        /// Picks the queue head as current. A head that already has an inbound constraint just gets
        /// its inflows redistributed, unless an output-type switch is needed. A head without one,
        /// whose entity is not idle and empty, gets a full rebuild of outflows and inflows. An
        /// empty queue leaves state unchanged.
        /// </summary>
        private void SelectNextTransfer(TravelingEntity outputEntity = null) {
            // A pending batch is settled first; if that already reselected because the head
            // changed, there is nothing more to do.
            if (FinishTransferEvent().IsScheduled()) {
                GetModelContext().Unschedule(FinishTransferEvent());
                if (FinishNewRequests(outputEntity)) {
                    return;
                }
            }
            if (RegulatorQueue().GetItemQueue().Count() > 0) {
                QueueEntry<TransferRequest> head = RegulatorQueue().GetItemQueue().Head();
                if (GetRunContext().TraceFlag) {
                    string message = string.Format(ResourceStrings.RegulatorSelectingNextTransfer(), HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                    GetRunContext().traceMethod(head.GetItem().GetTokenRunSpace(), ScopeKind.Scope0, message);
                }
                // The head becomes current even when neither branch below applies, such as an idle
                // and empty entity without a constraint.
                SetCurrentRequest(head.GetItem());
                if (currentRequest.GetTransferConstraint() != null) {
                    if (GetRunContext().TraceFlag) {
                        string message = string.Format(ResourceStrings.RegulatorSelectingNextTransferAlreadyHasInboundFlow(), HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                        GetRunContext().traceMethod(head.GetItem().GetTokenRunSpace(), ScopeKind.Scope0, message);
                    }
                    DistributeInflows();
                    // Under AnyEntityType merging, the current output type may no longer match the
                    // heaviest inflow type, so the flow is changed over.
                    if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows && mergeMatchingRule == Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule.AnyEntityType && NeedsOutputEntitySwitch()) {
                        // For a single link chosen by largest link weight, flows are torn down and
                        // selection restarts at once; otherwise only the allocations are released,
                        // letting outflows finish before a new type starts.
                        if (currentRequest.GetTransferObject() is LinkElement2 && currentRequest.GetOutputRoute().Rule == LinkSelector.SelectionRule.LargestLinkWeight) {
                            if (GetRunContext().TraceFlag) {
                                string message = string.Format(ResourceStrings.RegulatorSelectingNextTransferShuttingDownFlowAndSelectingNextTransfer(), HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                                GetRunContext().traceMethod(head.GetItem().GetTokenRunSpace(), ScopeKind.Scope0, message);
                            }
                            ResetFlows();
                            SelectNextTransfer(null);
                            return;
                        }
                        if (GetRunContext().TraceFlag) {
                            string message = string.Format(ResourceStrings.RegulatorSelectingNextTransferFinishAllOutboundFlows(), HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                            GetRunContext().traceMethod(head.GetItem().GetTokenRunSpace(), ScopeKind.Scope0, message);
                        }
                        ReleaseAllocations();
                        return;
                    }
                } else if (!currentRequest.GetEntity().IsIdleEmpty()) {
                    WeightedLink[] weightedLinks;
                    if (GetRunContext().TraceFlag) {
                        string message = string.Format(ResourceStrings.RegulatorSelectingNextTransferNeedsInboundFlow(), HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                        GetRunContext().traceMethod(head.GetItem().GetTokenRunSpace(), ScopeKind.Scope0, message);
                    }
                    // Clears everything tied to the previous request, including the cached rates
                    // and merge cap, so UpdateFlowRates below sees a change even if the new values
                    // are 0.
                    ResetFlows();
                    ClearOutflows();
                    mergeConstraint = null;
                    currentFlowRate = null;
                    outflowRate = null;
                    // The transfer object decides the branches: a weighted link array gives one
                    // outflow per link, a single link gives one outflow of weight 1, and any other
                    // target gives one outflow without a link and with NaN weight.
                    weightedLinks = currentRequest.GetTransferObject() as WeightedLink[];
                    if (weightedLinks == null) {
                        LinkElement2 link = currentRequest.GetTransferObject() as LinkElement2;
                        if (link != null) {
                            outflows.Add(new OutflowLink(link, 1d, this));
                        } else {
                            outflows.Add(new OutflowLink(this));
                        }
                    } else {
                        foreach (WeightedLink weightedLink in weightedLinks) {
                            // Under LimitPerDownstreamLink, links with zero or negative weight get
                            // no outflow; every other rule keeps all links.
                            if (!(currentRequest.GetSplitAllocationRule() == Dorvetec.DorvetecEnums.NodeSplitAllocationRule.LimitPerDownstreamLink && weightedLink.Weight <= 0d)) {
                                OutflowLink outflow = new OutflowLink(weightedLink.Link, weightedLink.Weight, this);
                                outflows.Add(outflow);
                            }
                        }
                    }
                    // Drops any constraint reference so StartInflows attaches a fresh one; rates
                    // are then recomputed and inflows distributed against the new outflows.
                    currentRequest.SetTransferConstraint(null);
                    StartInflows();
                    StartOutflows(outflows, outputEntity, true, head?.GetItem()?.GetTokenRunSpace());
                    UpdateFlowRates(DispatchFlags.All);
                    DistributeInflows();
                }
            }
        }

        /// <summary>
        /// Queue removal callback registered in Initialize. Removes the entry, detaches and resets
        /// the entity, raises its transferred event, drops it from the batch and returns the
        /// request to its pool. If the request was current or mergeable with it, the current
        /// request is cleared and the next transfer is selected.
        /// </summary>
        private void RemoveRequest(ExecutionContext context, QueueEntry<TransferRequest> entry) {
            TransferRequest request = entry.GetItem();
            // Removal during DistributeInflows is reported as an error in the given context, but
            // the removal still goes ahead.
            if (isDistributingInflows) {
                ErrorReporter.ReportErrorInContext(context, string.Format(ResourceStrings.ErrorRemoveFromRegulatorFlowRequestQueueWhenItsDoingSomething(), HierarchicalName));
            }
            entry.RemoveFromParentQueueState(false);
            bool wasActive = false;
            // Mergeability is tested before the request is returned to the pool, while its fields
            // are still valid.
            if ((object)request == (object)currentRequest || CanMergeWithCurrent(request)) {
                wasActive = true;
            }
            DetachRequestConstraint(request);
            request.GetEntity().SetTransitionState(Dorvetec.EntityLocationTransitionState.None);
            request.GetEntity().GetTransferredEvent().Raise((ObjectRunSpace)request.GetEntity());
            newRequests.Remove(request);
            request.ReturnToPool();
            if (wasActive) {
                SetCurrentRequest(null);
                SelectNextTransfer(null);
            }
        }

        /// <summary>
        /// Records a new inbound constraint. Merge proportions are refreshed for
        /// LimitPerUpstreamLink, rates are recomputed only once an allocation exists, and
        /// AnyEntityType merging schedules an output-type check unless a switch is in progress.
        /// </summary>
        internal void RegisterOutflow(TransferRequest request, TransferConstraint constraint) {
            inflows.Add(new PendingTransfer(request, constraint));
            if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows && mergeAllocationRule == Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.LimitPerUpstreamLink) {
                UpdateMergeProportions();
            }
            if (allocations.Count > 0) {
                UpdateFlowRates(DispatchFlags.All);
            }
            if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows && mergeMatchingRule == Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule.AnyEntityType && !isSwitchingOutputEntity) {
                ScheduleOutputEntityCheck();
            }
        }

        /// <summary>
        /// Forgets an inbound constraint. If it belonged to the current request, that request stops
        /// being current. With no inflows left, and not inside the starvation release, all
        /// allocations are released and unbound.
        /// </summary>
        internal void UnregisterOutflow(TransferConstraint constraint) {
            inflows.RemoveAll(inflow => (object)inflow.Outflow == (object)constraint);
            if (currentRequest != null && (object)currentRequest.GetTransferConstraint() == (object)constraint) {
                currentRequest.SetTransferConstraint(null);
                SetCurrentRequest(null);
            }
            if (inflows.Count == 0 && !isReleasingOutflows) {
                ReleaseAllocations();
                UnbindAllocations();
            }
            // When rates did not change and proportions matter, proportions, inflow limits and
            // statistics are still refreshed, since a changed set of inflows can shift the split
            // without changing the totals.
            if (!UpdateFlowRates(DispatchFlags.All) && inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows && mergeAllocationRule == Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.LimitPerUpstreamLink) {
                UpdateMergeProportions();
                DistributeInflows();
                UpdateStatistics();
            }
        }

        /// <summary>
        /// After an outbound constraint completes, outflows are retried, waiting links advanced and
        /// both sides redistributed; under AnyEntityType merging an output-type check is scheduled
        /// too.
        /// </summary>
        internal void OnOutflowCompleted(TransferConstraint constraint) {
            ScheduleRetryOutflows();
            AdvanceWaitingLinks();
            UpdateFlowRates(DispatchFlags.Distribute);
            DistributeInflows();
            if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows && mergeMatchingRule == Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule.AnyEntityType && !isSwitchingOutputEntity) {
                ScheduleOutputEntityCheck();
            }
        }

        /// <summary>
        /// Any unit type outside the two cases yields 0.
        /// </summary>
        private double GetCurrentRate(TransferConstraint constraint) {
            double rate = 0d;
            switch (flowRateUnitType) {
            case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                rate = constraint.GetCurrentWeightRate();
                break;
            case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                rate = constraint.GetCurrentVolumeRate();
                break;
            }
            return rate;
        }

        /// <summary>
        /// Starts from the constraint's starving limit in the current unit, or 0 without a
        /// constraint. If the entity is stopped, has a primary inlet, is not idle and empty and is
        /// not tracked, its inlet volume or weight replaces that limit.
        /// </summary>
        private double GetRequestedFlow(TransferRequest request) {
            double rate = 0d;
            TransferConstraint constraint = request.GetTransferConstraint();
            if (constraint != null) {
                switch (flowRateUnitType) {
                case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                    rate = constraint.GetStarvingVolumeLimit();
                    break;
                case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                    rate = constraint.GetStarvingWeightLimit();
                    break;
                }
            }
            TravelingEntity entity = request.GetEntity();
            if (((PopulationAgent)entity).ShouldReportStatistics().Speed() == 0d && entity.HasPrimaryInlet() && !entity.IsIdleEmpty() && !entity.IsTracked()) {
                switch (flowRateUnitType) {
                case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                    rate = entity.GetVolumeOfInlets();
                    break;
                case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                    rate = entity.GetWeightOfInlets();
                    break;
                }
            }
            return rate;
        }

        /// <summary>
        /// Writes the limit in the unit matching flowRateUnitType; any other unit writes nothing.
        /// </summary>
        private void SetConstrainingFlow(TransferConstraint constraint, double rate) {
            switch (flowRateUnitType) {
            case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                ((FlowConstraintBase)constraint).SetConstrainingVolumeFlow(rate);
                return;
            case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                constraint.SetConstrainingWeightFlow(rate);
                return;
            }
        }

        /// <summary>
        /// Returns the entity of the only inbound flow, or null with zero or several inflows.
        /// </summary>
        public TravelingEntity SoleOutflowTarget() {
            if (inflows != null && inflows.Count == 1) {
                return inflows[0].Request.GetEntity();
            }
            return null;
        }

        /// <summary>
        /// Only outflow entities waiting to enter a link are nudged, and only while the maximum
        /// rate is above 0; each call asks the link to advance its queue.
        /// </summary>
        private void AdvanceWaitingLinks() {
            foreach (OutflowLink outflow in outflows) {
                if (outflow.Entity() != null && outflow.Entity().GetTransitionState() == Dorvetec.EntityLocationTransitionState.WaitingToTransferToLink && outflow.Link() != null && maximumFlowRate > 0d) {
                    outflow.Link().TryAdvanceQueue();
                }
            }
        }

        /// <summary>
        /// Pushes inflow limits in a loop that repeats while nested calls asked for another pass.
        /// Every 50 passes the model context is flushed before continuing. Under MergeInputFlows
        /// the merge cap restarts at infinity and the allocation rule picks the scheme; otherwise
        /// only the first inflow is limited to OutflowRate.
        /// </summary>
        private void DistributeInflows() {
            if (inflows.Count > 0) {
                if (isDistributingInflows) {
                    redistributeRequested = true;
                    return;
                }
                int iteration = 0;
                do {
                    // Passes 50, 100 and so on flush first; the first pass never does.
                    if (iteration > 0 && iteration % 50 == 0) {
                        GetModelContext().Flush();
                    }
                    isDistributingInflows = true;
                    redistributeRequested = false;
                    if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows) {
                        mergeConstraint = double.PositiveInfinity;
                        switch (mergeAllocationRule) {
                        case Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.FIFOFairShare:
                            DistributeInflowsFifo();
                            break;
                        case Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.EqualShare:
                            DistributeInflowsByDemand();
                            break;
                        case Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.LimitPerUpstreamLink:
                            DistributeInflowsByProportion();
                            break;
                        }
                    } else {
                        SetConstrainingFlow(inflows[0].Outflow, OutflowRate());
                        // Under the single-input path, tracked queued entities without a
                        // constraint get unit length 0 and a source-updated notice, since they are
                        // not feeding the regulator.
                        using (EntryQueue<TransferRequest>.EntryEnumerator entries = RegulatorQueue().GetItemQueue().CreateEnumerator()) {
                            while (entries.MoveNext()) {
                                QueueEntry<TransferRequest> entry = entries.Current;
                                if (entry.GetItem().GetTransferConstraint() == null && entry.GetItem().GetEntity() != null && entry.GetItem().GetEntity().IsTracked()) {
                                    entry.GetItem().GetEntity().SetUnitLength(0d);
                                    entry.GetItem().GetEntity().OnSourceUpdated(null);
                                }
                            }
                        }
                    }
                    isDistributingInflows = false;
                    iteration++;
                } while (redistributeRequested);
            }
        }

        /// <summary>
        /// Serves inflows in queue order from OutflowRate. A request that fits is limited only by
        /// the full OutflowRate; the first one that does not gets what remains. Example: outflow
        /// 10, requests 4 and 8: the first is limited to 10, leaving 6, and the second is limited
        /// to 6; any later request gets 0.
        /// </summary>
        private void DistributeInflowsFifo() {
            double remaining = OutflowRate();
            using (EntryQueue<TransferRequest>.EntryEnumerator entries = RegulatorQueue().GetItemQueue().CreateEnumerator()) {
                while (entries.MoveNext()) {
                    QueueEntry<TransferRequest> entry = entries.Current;
                    TransferConstraint constraint = entry.GetItem().GetTransferConstraint();
                    if (constraint != null) {
                        double requested = GetRequestedFlow(entry.GetItem());
                        double granted = Math.Min(requested, remaining);
                        if (granted < requested) {
                            SetConstrainingFlow(constraint, granted);
                        } else {
                            SetConstrainingFlow(constraint, OutflowRate());
                        }
                        remaining = Math.Max(0d, remaining - granted);
                    }
                }
            }
        }

        /// <summary>
        /// Splits OutflowRate in proportion to each inflow's request. Example: outflow 3, requests
        /// 1 and 2 give shares 1/3 and 2/3, so both are granted exactly their request and get the
        /// full-rate limit; with outflow 2 they are limited to 2/3 and 4/3. A zero total leaves
        /// every share at 0.
        /// </summary>
        private void DistributeInflowsByDemand() {
            double[] requested = new double[inflows.Count];
            double totalRequested = 0d;
            double[] shares = new double[inflows.Count];
            for (int i = 0; i < inflows.Count; i++) {
                requested[i] = GetRequestedFlow(inflows[i].Request);
                totalRequested += requested[i];
            }
            if (totalRequested > 0d) {
                // With any unlimited request the proportional shares would be undefined, so
                // unlimited requests split evenly and finite ones get 0. Example: requests inf, 5,
                // inf give shares 0.5, 0, 0.5, and the middle one is limited to 0.
                if (double.IsInfinity(totalRequested)) {
                    double unlimitedCount = 0d;
                    for (int i = 0; i < inflows.Count; i++) {
                        if (double.IsInfinity(requested[i])) {
                            unlimitedCount++;
                        }
                    }
                    for (int i = 0; i < inflows.Count; i++) {
                        if (double.IsInfinity(requested[i])) {
                            shares[i] = 1d / unlimitedCount;
                        }
                    }
                } else {
                    for (int i = 0; i < inflows.Count; i++) {
                        shares[i] = requested[i] / totalRequested;
                    }
                }
            }
            for (int i = 0; i < inflows.Count; i++) {
                double granted = shares[i] == 0d ? 0d : OutflowRate() * shares[i];
                if (granted < requested[i]) {
                    SetConstrainingFlow(inflows[i].Outflow, granted);
                } else {
                    SetConstrainingFlow(inflows[i].Outflow, OutflowRate());
                }
            }
        }

        /// <summary>
        /// Splits by each request's merge proportion from GetFlowAmount, lowering the total rate
        /// until no share exceeds its request. Example: outflow 10, proportions 1 and 1, requests 3
        /// and 10: 10 times 0.5 exceeds 3, so the total becomes 6; limits are 3 and 3. Then the
        /// merge cap becomes 6 and rates are refreshed.
        /// </summary>
        private void DistributeInflowsByProportion() {
            double totalProportion = 0d;
            double[] requested = new double[inflows.Count];
            double[] shares = new double[inflows.Count];
            double totalRate = 0d;
            for (int i = 0; i < inflows.Count; i++) {
                requested[i] = GetRequestedFlow(inflows[i].Request);
                totalProportion += inflows[i].Request.GetFlowAmount();
            }
            if (totalProportion > 0d) {
                totalRate = OutflowRate();
                for (int i = 0; i < inflows.Count; i++) {
                    shares[i] = inflows[i].Request.GetFlowAmount() / totalProportion;
                    // Each later inflow is checked against the already lowered total, so the
                    // result is the smallest total that fits every request.
                    if (totalRate * shares[i] > requested[i]) {
                        totalRate = requested[i] / shares[i];
                    }
                }
            }
            for (int i = 0; i < inflows.Count; i++) {
                double granted = shares[i] == 0d ? 0d : totalRate * shares[i];
                if (granted < requested[i]) {
                    SetConstrainingFlow(inflows[i].Outflow, granted);
                } else {
                    SetConstrainingFlow(inflows[i].Outflow, OutflowRate());
                }
            }
            // A lowered total becomes the merge cap, which ComputeRequestedFlow uses, and a
            // starvation check is armed in case the cap is 0.
            if (totalRate < OutflowRate()) {
                mergeConstraint = totalRate;
                UpdateFlowRates(DispatchFlags.Distribute);
                UpdateStarvationCheck();
            }
        }

        /// <summary>
        /// Evaluates the merge proportion expression for the request's entity in a pooled context.
        /// NaN or infinite results are reported as errors and give 0; negative results are clamped
        /// to 0.
        /// </summary>
        private double EvaluateMergeProportion(TransferRequest request) {
            using (DataTable2.PooledRunSpace context = GetRunContext().GetTokenRunSpacePool().Acquire((ObjectRunSpace)request.GetEntity(), (LogExpressions.ElementRunSpace)ParentRunSpace, ParentRunSpace, (RunSpaceTableCache)null)) {
                double proportion = (double)regulatorDefinition.GetFlowMergeProportionExpression().Evaluate(context, ParentRunSpace);
                if (double.IsNaN(proportion) || double.IsInfinity(proportion)) {
                    ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorRegulatorInvalidMergeProportionValue(), proportion, regulatorDefinition.GetFlowMergeProportionExpression().GetHierarchicalName()));
                    return 0d;
                }
                if (proportion < 0d) {
                    proportion = 0d;
                }
                return proportion;
            }
        }

        /// <summary>
        /// Re-evaluates every queued request's proportion and reports whether any changed; clearing
        /// the selection-weight cache first makes HasAllSelectionWeights recompute.
        /// </summary>
        private bool UpdateMergeProportions() {
            allSelectionWeightsCache = null;
            bool changed = false;
            using (EntryQueue<TransferRequest>.EntryEnumerator entries = RegulatorQueue().GetItemQueue().CreateEnumerator()) {
                while (entries.MoveNext()) {
                    TransferRequest request = entries.Current.GetItem();
                    double proportion = EvaluateMergeProportion(request);
                    if (proportion != request.GetFlowAmount()) {
                        request.SetFlowAmount(proportion);
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Cached; true only for a TransferNode with incoming links under MergeInputFlows with
        /// LimitPerUpstreamLink, when every incoming link not used by a queued entity, as tail or
        /// pending link, yields a known non-positive selection weight. One unused link with a
        /// positive or unknown weight makes it false.
        /// </summary>
        public bool HasAllSelectionWeights() {
            if (!allSelectionWeightsCache.HasValue) {
                TransferNode node = ParentRunSpace as TransferNode;
                if (node != null && node.GetGlobalNetworkPathNode() != null && node.GetGlobalNetworkPathNode().GetIncomingLinks().Count > 0 && inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows && mergeAllocationRule == Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.LimitPerUpstreamLink) {
                    allSelectionWeightsCache = true;
                    using (ReadOnlyListView<LinkElement2>.ListViewEnumerator links = node.GetGlobalNetworkPathNode().GetIncomingLinks().GetListEnumerator()) {
                        while (links.MoveNext()) {
                            LinkElement2 link = links.CurrentItem;
                            bool inUse = false;
                            double weight;
                            using (EntryQueue<TransferRequest>.EntryEnumerator entries = RegulatorQueue().GetItemQueue().CreateEnumerator()) {
                                while (entries.MoveNext()) {
                                    QueueEntry<TransferRequest> entry = entries.Current;
                                    if ((object)entry.GetItem().GetEntity().GetTailLink() == (object)link || (object)entry.GetItem().GetEntity().GetPendingLink() == (object)link) {
                                        inUse = true;
                                        break;
                                    }
                                }
                            }
                            weight = double.NaN;
                            try {
                                // A failing weight computation is logged and leaves the weight
                                // NaN, which counts as unknown; OperationCanceledException is not
                                // caught here.
                                weight = link.ComputeSelectionWeight((TravelingEntity)null, true);
                            } catch (Exception exception) when (!(exception is OperationCanceledException)) {
                                System.Diagnostics.Trace.TraceError(string.Concat("Exception getting link selection weight. Message: ", exception.Message));
                            }
                            if (!inUse && (double.IsNaN(weight) || weight > 0d)) {
                                allSelectionWeightsCache = false;
                                break;
                            }
                        }
                    }
                } else {
                    allSelectionWeightsCache = false;
                }
            }
            return allSelectionWeightsCache.Value;
        }

        /// <summary>
        /// Number of output branches of the current request.
        /// </summary>
        public int OutflowCount() {
            return outflows.Count;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0 to OutflowCount minus 1; the
        /// result is null for a branch without an entity.
        /// </summary>
        public TravelingEntity GetOutflowTarget(int index) {
            return outflows[index].Entity();
        }

        /// <summary>
        /// Skipped during the starvation release so that loop keeps its list; otherwise each
        /// outflow drops its entity and allocation before the list is emptied.
        /// </summary>
        private void ClearOutflows() {
            if (isReleasingOutflows) {
                return;
            }
            foreach (OutflowLink outflow in outflows) {
                outflow.Clear();
            }
            outflows.Clear();
        }

        /// <summary>
        /// With an unlimited maximum rate the new allocation gets outflow and inflow limits
        /// immediately instead of waiting for a rate change.
        /// </summary>
        internal void AddAllocation(FlowLinkConstraint allocation) {
            allocations.Add(allocation);
            if (double.IsInfinity(maximumFlowRate)) {
                DistributeOutflows();
                DistributeInflows();
            }
        }

        /// <summary>
        /// Outflows whose entity is gone or has no primary inlet are cleared, and kept for restart
        /// when the removed allocation is no longer active. Requests that can no longer be
        /// transferred are removed. Then either all outflows are cleared, or the cleared ones
        /// restart while inflow remains.
        /// </summary>
        internal void RemoveAllocation(FlowLinkConstraint allocation) {
            allocations.Remove(allocation);
            List<OutflowLink> restartable = new List<OutflowLink>(outflows.Count);
            foreach (OutflowLink outflow in outflows) {
                if (outflow.Entity() == null || outflow.Entity() != null && !outflow.Entity().HasPrimaryInlet()) {
                    outflow.Clear();
                    if (!allocation.IsActive()) {
                        restartable.Add(outflow);
                    }
                }
            }
            // Snapshot via ToArray, because RemoveRequest removes entries from the queue being
            // filtered.
            foreach (QueueEntry<TransferRequest> entry in ((IEnumerable<QueueEntry<TransferRequest>>)RegulatorQueue().GetItemQueue()).Where(candidate => !candidate.GetItem().CanBeTransferred()).ToArray()) {
                RemoveRequest(null, entry);
            }
            // With no allocations and either no inflows or no current request nothing is flowing,
            // so the outflow list is emptied.
            if (allocations.Count == 0 && (inflows.Count == 0 || currentRequest == null)) {
                ClearOutflows();
            } else if (inflows.Count > 0 && currentRequest != null && currentRequest.CanBeTransferred() && !isResettingFlows) {
                StartOutflows(restartable, null, false, currentRequest?.GetTokenRunSpace());
            }
            UpdateFlowRates(DispatchFlags.All);
        }

        /// <summary>
        /// Iterates a snapshot since unbinding may change the allocation list.
        /// </summary>
        private void UnbindAllocations() {
            foreach (FlowLinkConstraint allocation in allocations.ToArray()) {
                allocation.Unbind(false);
            }
        }

        /// <summary>
        /// True when there are at least two allocations and none has an entity with pending input.
        /// </summary>
        private bool HasMultipleIdleAllocations() {
            if (allocations.Count > 1) {
                foreach (FlowLinkConstraint allocation in allocations) {
                    if (allocation.GetEntity()?.HasPendingInput() ?? false) {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// For an allocation whose entity sits on a link, rates are updated, then outflows are
        /// either distributed now or deferred to one batched update when several allocations are
        /// idle or an update is pending at full yield. Other allocations trigger a rate update and
        /// a scheduled allocation update, except while StartOutflows is running.
        /// </summary>
        internal void OnAllocationChanged(FlowLinkConstraint allocation) {
            ScheduleRetryOutflows();
            if (allocation.GetEntity() != null && allocation.GetEntity().GetTailLink() != null) {
                UpdateFlowRates(DispatchFlags.Dispatch);
                bool pendingAtFullYield = (outflowUpdateEvent?.IsScheduled() ?? false) && outputYieldFactor == 1d;
                if (HasMultipleIdleAllocations() | pendingAtFullYield) {
                    ScheduleOutflowUpdate();
                    return;
                }
                DistributeOutflows();
                return;
            }
            if (!IsStartingOutflows()) {
                UpdateFlowRates(DispatchFlags.Dispatch);
                ScheduleAllocationUpdate();
            }
        }

        /// <summary>
        /// For a pipe-flow link the link's computed rate is used when the entity is on that link or
        /// the rate is finite. Otherwise the allocation's constraining limit in the current unit
        /// applies, and an outflow without allocation has capacity 0.
        /// </summary>
        private double GetOutflowCapacity(OutflowLink outflow) {
            if (outflow.Link()?.FlowConstraintMode() == Dorvetec.LinkFlowConstraintMode.PipeFlow) {
                double pipeRate = outflow.Link().ComputeFlowRate(outflow.Entity(), outflow.Owner.FlowRateUnits());
                if ((object)outflow.Entity().GetTailLink() == (object)outflow.Link() || !double.IsInfinity(pipeRate)) {
                    return pipeRate;
                }
            }
            if (outflow.Allocation() != null) {
                double limit = 0d;
                switch (outflow.Owner.FlowRateUnits()) {
                case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                    limit = ((FlowConstraintBase)outflow.Allocation()).GetConstrainingVolumeLimit();
                    break;
                case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                    limit = ((FlowConstraintBase)outflow.Allocation()).GetConstrainingWeightLimit();
                    break;
                }
                return limit;
            }
            return 0d;
        }

        /// <summary>
        /// Reads the allocation's starving limit in the current unit; the outflow must have an
        /// allocation.
        /// </summary>
        private double GetOutflowStarvingLimit(OutflowLink outflow) {
            double limit = 0d;
            switch (outflow.Owner.FlowRateUnits()) {
            case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                limit = outflow.Allocation().GetStarvingVolumeLimit();
                break;
            case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                limit = outflow.Allocation().GetStarvingWeightLimit();
                break;
            }
            return limit;
        }

        /// <summary>
        /// Pipe-flow links also get the rate set on the link itself; the allocation always receives
        /// it as its starving flow in the current unit.
        /// </summary>
        private void SetOutflowRate(OutflowLink outflow, double rate) {
            if (outflow.Link() != null && outflow.Link().FlowConstraintMode() == Dorvetec.LinkFlowConstraintMode.PipeFlow) {
                outflow.Link().SetFlowRate(outflow.Entity(), outflow.Owner.FlowRateUnits(), rate);
            }
            switch (outflow.Owner.FlowRateUnits()) {
            case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                outflow.Allocation().SetStarvingVolumeFlow(rate);
                return;
            case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                outflow.Allocation().SetStarvingWeightFlow(rate);
                return;
            }
        }

        /// <summary>
        /// Writes only when the rate is at least 1e-6 below capacity or at least 1e-6 above the
        /// current starving limit. Example: capacity 5, starving limit 5 and rate 5 fail both tests
        /// and nothing is written.
        /// </summary>
        private void UpdateOutflowRate(OutflowLink outflow, double rate) {
            double capacity = GetOutflowCapacity(outflow);
            double starvingLimit = GetOutflowStarvingLimit(outflow);
            if (capacity - rate >= 1e-06 || rate - starvingLimit >= 1e-06) {
                SetOutflowRate(outflow, rate);
            }
        }

        /// <summary>
        /// Rented from the run context's pool with its priority fixed at the hour of first use.
        /// </summary>
        private CalendarEvent OutflowUpdateEvent() {
            if (outflowUpdateEvent == null) {
                outflowUpdateEvent = GetRunContext().GetEventPool().Rent();
                outflowUpdateEvent.SetActive(false);
                outflowUpdateEvent.SetCallback(new TableRowHandler(OnOutflowUpdate));
                outflowUpdateEvent.SetPriority(GetModelContext().CurrentHours());
            }
            return outflowUpdateEvent;
        }

        private void OnOutflowUpdate(CalendarEvent calendarEvent) {
            DistributeOutflows();
        }

        /// <summary>
        /// At most one deferred update is pending; a scheduled event absorbs further requests.
        /// </summary>
        private void ScheduleOutflowUpdate() {
            if (outflowUpdateEvent?.IsScheduled() ?? false) {
                return;
            }
            GetModelContext().ScheduleShiftedKeep(OutflowUpdateEvent(), Calendar.ShiftMode.Before);
        }

        /// <summary>
        /// Runs only with allocations and a current request. Multiple outbound links split
        /// CurrentFlowRate times the yield factor by the request's split rule, with unknown rules
        /// doing nothing. Any other case with exactly one allocated outflow gets the whole amount.
        /// </summary>
        private void DistributeOutflows() {
            if (allocations.Count > 0 && currentRequest != null) {
                if (currentRequest.GetTransferToType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink && currentRequest.GetOutputFlowStrategy() == Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.MultipleOutboundFlows) {
                    switch (currentRequest.GetSplitAllocationRule()) {
                    default:
                        return;
                    case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.EqualSplit:
                        DistributeEqualSplit(CurrentFlowRate() * outputYieldFactor);
                        return;
                    case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.PriorityBasedOnLinkWeights:
                        DistributeByPriority(CurrentFlowRate() * outputYieldFactor);
                        return;
                    case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.LimitPerDownstreamLink:
                        DistributeWithLinkLimits(CurrentFlowRate() * outputYieldFactor);
                        return;
                    case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeights:
                        DistributeProportionally(CurrentFlowRate() * outputYieldFactor);
                        return;
                    }
                }
                if (outflows != null && outflows.Count == 1 && outflows[0].Allocation() != null) {
                    SetOutflowRate(outflows[0], CurrentFlowRate() * outputYieldFactor);
                }
            }
        }

        /// <summary>
        /// Water-fills the total evenly across outflows that have allocations. Each round gives
        /// every open outflow the same share; one whose capacity would be exceeded is capped and
        /// closed, and the remainder goes round again. Example: total 10, capacities 2, 5 and
        /// unlimited: round one caps the first at 2 and gives 3.33 to the others; round two adds
        /// 0.67 each, ending at 2, 4 and 4.
        /// </summary>
        private void DistributeEqualSplit(double totalRate) {
            if (outflows != null) {
                if (outflows.Count == 1 && outflows[0].Allocation() != null) {
                    SetOutflowRate(outflows[0], totalRate);
                    return;
                }
                OutflowLink[] active = outflows.Where(outflow => outflow.Allocation() != null).ToArray();
                double remaining = totalRate;
                int openCount = active.Length;
                double[] rates = new double[active.Length];
                bool[] saturated = new bool[active.Length];
                // The share is fixed for the whole round, so capped outflows free amount for the
                // next round only; a round with no cap ends the loop.
                while (remaining > 0d && openCount > 0) {
                    double share = remaining / openCount;
                    bool allFit = true;
                    for (int i = 0; i < active.Length; i++) {
                        if (!saturated[i]) {
                            double capacity = GetOutflowCapacity(active[i]);
                            if (rates[i] + share > capacity) {
                                remaining = Subtract(remaining, capacity - rates[i]);
                                rates[i] = capacity;
                                saturated[i] = true;
                                allFit = false;
                                openCount--;
                            } else {
                                remaining = Subtract(remaining, share);
                                rates[i] += share;
                            }
                        }
                    }
                    if (allFit) {
                        remaining = 0d;
                    }
                }
                using (BeginStarvationScopes(active)) {
                    for (int i = 0; i < active.Length; i++) {
                        UpdateOutflowRate(active[i], rates[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Serves outflows with allocations in descending weight order, each taking up to its
        /// capacity. Example: total 10, weights 3 and 2 with capacities 4 and 8 give 4 and 6.
        /// Tracked entities of outflows left with nothing get a destroy check; those that receive
        /// flow have it cancelled.
        /// </summary>
        private void DistributeByPriority(double totalRate) {
            if (outflows != null) {
                if (outflows.Count == 1 && outflows[0].Allocation() != null) {
                    SetOutflowRate(outflows[0], totalRate);
                    return;
                }
                OutflowLink[] ordered = outflows.Where(outflow => outflow.Allocation() != null).OrderByDescending(outflow => outflow.Weight()).ToArray();
                double remaining = totalRate;
                double[] rates = new double[ordered.Length];
                for (int i = 0; i < ordered.Length; i++) {
                    if (remaining > 0d) {
                        double capacity = GetOutflowCapacity(ordered[i]);
                        rates[i] = Math.Min(remaining, capacity);
                        remaining = Subtract(remaining, rates[i]);
                        if (ordered[i].Entity() != null && ordered[i].Entity().IsTracked()) {
                            ordered[i].SetDestroyCheckPending(false);
                        }
                    } else if (ordered[i].Entity() != null && ordered[i].Entity().IsTracked()) {
                        ordered[i].SetDestroyCheckPending(true);
                    }
                }
                for (int i = 0; i < ordered.Length; i++) {
                    UpdateOutflowRate(ordered[i], rates[i]);
                }
            }
        }

        /// <summary>
        /// Keeps rates in proportion to weight, scaling the whole total down when any outflow would
        /// exceed capacity. Example: weights 1 and 3, total 8, capacities 4 and 3: 6 exceeds 3, so
        /// the scaled total becomes 4, giving 1 and the fixed 3.
        /// </summary>
        private void DistributeWithLinkLimits(double totalRate) {
            if (outflows != null) {
                if (outflows.Count == 1 && outflows[0].Allocation() != null) {
                    // A lone outflow gets the total only if its weight is positive, otherwise 0.
                    SetOutflowRate(outflows[0], totalRate * (outflows[0].Weight() > 0d ? 1 : 0));
                    return;
                }
                OutflowLink[] active = outflows.Where(outflow => outflow.Allocation() != null).ToArray();
                double totalWeight = 0d;
                double[] shares;
                double scaledRate;
                double?[] fixedRates;
                for (int i = 0; i < active.Length; i++) {
                    totalWeight += active[i].Weight();
                }
                shares = new double[active.Length];
                scaledRate = 0d;
                fixedRates = new double?[active.Length];
                // With a zero total weight all shares stay 0, so every outflow is set to 0.
                if (totalWeight > 0d) {
                    for (int i = 0; i < active.Length; i++) {
                        shares[i] = active[i].Weight() / totalWeight;
                    }
                    scaledRate = totalRate;
                    for (int i = 0; i < active.Length; i++) {
                        double capacity = GetOutflowCapacity(active[i]);
                        if (scaledRate * shares[i] > capacity) {
                            scaledRate = capacity / shares[i];
                            // Only the latest bottleneck keeps a fixed rate, since each new one
                            // clears the previous; its fixed rate equals the scaled share.
                            Array.Clear(fixedRates, 0, fixedRates.Length);
                            fixedRates[i] = capacity;
                        }
                    }
                }
                using (BeginStarvationScopes(active)) {
                    for (int i = 0; i < active.Length; i++) {
                        if (shares[i] == 0d) {
                            SetOutflowRate(active[i], 0d);
                        } else {
                            double rate = scaledRate * shares[i];
                            if (fixedRates[i].HasValue) {
                                rate = fixedRates[i].Value;
                            }
                            UpdateOutflowRate(active[i], rate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Water-fills like DistributeEqualSplit, but each round splits the remainder by weight
        /// among open outflows, or evenly when their weights sum to 0. Capped outflows close and
        /// the rest share what is left. Example: total 10, weights 1 and 1, capacities 2 and
        /// unlimited: the first caps at 2 and the second ends at 8.
        /// </summary>
        private void DistributeProportionally(double totalRate) {
            if (outflows != null) {
                if (outflows.Count == 1 && outflows[0].Allocation() != null) {
                    SetOutflowRate(outflows[0], totalRate);
                    return;
                }
                OutflowLink[] active = outflows.Where(outflow => outflow.Allocation() != null).ToArray();
                double remaining = totalRate;
                int openCount = active.Length;
                double[] rates = new double[active.Length];
                bool[] saturated = new bool[active.Length];
                while (remaining > 0d && openCount > 0) {
                    double openWeight = 0d;
                    double[] shares;
                    bool allFit;
                    for (int i = 0; i < active.Length; i++) {
                        if (!saturated[i]) {
                            openWeight += active[i].Weight();
                        }
                    }
                    shares = new double[active.Length];
                    if (openWeight > 0d) {
                        for (int i = 0; i < active.Length; i++) {
                            if (!saturated[i]) {
                                shares[i] = remaining * (active[i].Weight() / openWeight);
                            }
                        }
                    } else {
                        for (int i = 0; i < active.Length; i++) {
                            if (!saturated[i]) {
                                shares[i] = remaining / openCount;
                            }
                        }
                    }
                    allFit = true;
                    for (int i = 0; i < active.Length; i++) {
                        if (!saturated[i]) {
                            double capacity = GetOutflowCapacity(active[i]);
                            if (rates[i] + shares[i] > capacity) {
                                remaining = Subtract(remaining, capacity - rates[i]);
                                rates[i] = capacity;
                                saturated[i] = true;
                                allFit = false;
                                openCount--;
                            } else {
                                remaining = Subtract(remaining, shares[i]);
                                rates[i] += shares[i];
                            }
                            // Tracked entities of outflows with a zero share this round get a
                            // destroy check; a positive share cancels it.
                            if (active[i].Entity() != null && active[i].Entity().IsTracked()) {
                                active[i].SetDestroyCheckPending(shares[i] == 0d);
                            }
                        }
                    }
                    if (allFit) {
                        remaining = 0d;
                    }
                }
                using (BeginStarvationScopes(active)) {
                    for (int i = 0; i < active.Length; i++) {
                        UpdateOutflowRate(active[i], rates[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a starvation scope on every given allocation and closes them together when the
        /// group is disposed, so all the rate updates inside the using block happen with every
        /// scope open.
        /// </summary>
        private IDisposable BeginStarvationScopes(IEnumerable<OutflowLink> active) {
            return new DisposableGroup(active.Select<OutflowLink, IDisposable>(outflow => ((FlowConstraintBase)outflow.Allocation()).BeginStarvationScope()).ToArray());
        }

        /// <summary>
        /// Returns false without doing anything when there is no current request, the merge cap is
        /// 0, the node is disabled, the maximum rate or yield is 0, or a suspension is active; the
        /// trace names the first failing reason. Otherwise each candidate gets a new allocation and
        /// output entity, then its target receives the entity.
        /// </summary>
        private bool StartOutflows(List<OutflowLink> candidates, TravelingEntity outputEntity, bool useStarvingRates = false, TokenRunSpace2 token = null) {
            OutflowLink[] targets;
            if (currentRequest == null || MergeConstraint() == 0d || !EnabledInput().GetValue() || MaxFlowRateInput().GetValue() == 0d || OutputYieldInput().GetValue() == 0d || suspensionCount > 0) {
                if (GetRunContext().TraceFlag) {
                    string format = ResourceStrings.RegulatorCannotCreateOutputFlowReceiverForAReason();
                    string message = string.Empty;
                    if (currentRequest == null) {
                        message = string.Format(format, HierarchicalName, "Current Flow Request", "Nothing");
                    } else if (MergeConstraint() == 0d) {
                        message = string.Format(format, HierarchicalName, "Current Merge Contraint", "0");
                    } else if (!EnabledInput().GetValue()) {
                        message = string.Format(format, HierarchicalName, "Enabled", "False");
                    } else if (MaxFlowRateInput().GetValue() == 0d) {
                        message = string.Format(format, HierarchicalName, "Current Maximum Flow Rate", "0");
                    } else if (OutputYieldInput().GetValue() == 0d) {
                        message = string.Format(format, HierarchicalName, "Current Output Yield Factor", "0");
                    } else if (suspensionCount > 0) {
                        message = string.Format(format, HierarchicalName, "Number of Flow Suspensions", suspensionCount);
                    }
                    GetRunContext().traceMethod(token, ScopeKind.Scope0, message);
                }
                return false;
            }
            // A container target is resolved from the node's source input. Transferring an entity
            // into its own current container is reported as an error, but processing continues.
            if (currentRequest.GetTransferToType() == Dorvetec.DorvetecEnums.TransferToType.Container) {
                if (currentRequest.GetTransferNode() != null) {
                    currentRequest.SetTransferObject(currentRequest.GetTransferNode().GetSourceInput());
                }
                if ((object)currentRequest.GetEntity().GetContainerRef() == currentRequest.GetTransferObject()) {
                    ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorRegulatorInvalidTransferOfEntityIntoItsCurrentContainer(), currentRequest.GetEntity().HierarchicalName, currentRequest.GetEntity().GetContainerRef().HierarchicalName, HierarchicalName));
                }
            }
            targets = candidates.ToArray();
            foreach (OutflowLink outflow in targets) {
                // Allocations are created before entities so SetEntity can bind the entity to its
                // allocation.
                outflow.SetAllocation(new FlowLinkConstraint(this, null));
                double? height = null;
                // Outbound links give the output entity the link's height; other targets get no
                // height.
                if (currentRequest.GetTransferToType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink) {
                    if (outflow.Link() != null) {
                        height = ((ObjectRunSpace)outflow.Link()).SizeHeight();
                    } else {
                        height = ((ObjectRunSpace)(currentRequest.GetTransferObject() as LinkElement2)).SizeHeight();
                    }
                }
                // An explicit output entity wins, then the weighted selection, then the current
                // request's own entity.
                TravelingEntity template = outputEntity ?? SelectOutputEntity(currentRequest, useStarvingRates) ?? currentRequest.GetEntity();
                outflow.SetEntity(CreateOutputEntity(currentRequest, template, height, outflow.Link() != null && outflow.Link().IsEnding()));
                // A reused container neighbor is already inside the container, so it must not
                // enter again below.
                if (currentRequest.GetTransferToType() == Dorvetec.DorvetecEnums.TransferToType.Container && outflow.Entity().GetContainerRef() != null) {
                    outflow.SetAlreadyInContainer(true);
                } else {
                    outflow.SetAlreadyInContainer(false);
                }
            }
            // Inside this scope OnAllocationChanged skips its own rate update while the entities
            // are handed over.
            using (outflowStartNesting.CreateScope()) {
                foreach (OutflowLink outflow in targets) {
                    LinkElement2 link;
                    Dorvetec.DorvetecEnums.TransferToType transferType = currentRequest.GetTransferToType();
                    if (transferType != Dorvetec.DorvetecEnums.TransferToType.OutboundLink) {
                        if (transferType == Dorvetec.DorvetecEnums.TransferToType.Container && !outflow.IsAlreadyInContainer()) {
                            (currentRequest.GetTransferObject() as ContainerRunSpace).EnterElement(outflow.Entity(), currentRequest.GetTokenRunSpace());
                        }
                    } else {
                        link = outflow.Link() != null ? outflow.Link() : currentRequest.GetTransferObject() as LinkElement2;
                        // On an ending link the entity moves straight to the link's far node
                        // relative to its current node, becomes tracked with unlimited volume, and
                        // is accepted by that node; other links start a normal transfer.
                        if (link.IsEnding()) {
                            TransferNode node = (object)outflow.Entity().CurrentNode == (object)outflow.Link().StartNode() ? outflow.Link().EndNode() : outflow.Link().StartNode();
                            outflow.Entity().AdvanceToNode(outflow.Link(), node);
                            outflow.Entity().SetTracked(true);
                            outflow.Entity().SetVolumeLimit(double.PositiveInfinity);
                            node.AcceptEntity(outflow.Entity(), currentRequest.GetTokenRunSpace());
                        } else {
                            link.BeginTransfer(outflow.Entity(), currentRequest.GetTokenRunSpace());
                            // Without positive tokens the allocation's volume constraint is set to
                            // unlimited.
                            if (!outflow.Allocation().HasPositiveTokens()) {
                                ((FlowConstraintBase)outflow.Allocation()).SetConstrainingVolumeUnlimited();
                            }
                        }
                    }
                    // Entities placed by this method are marked; a reused container neighbor is
                    // left unmarked.
                    if (!outflow.IsAlreadyInContainer() && outflow.Entity() != null) {
                        outflow.Entity().SetMarked(true);
                    }
                }
            }
            return true;
        }

        public Dorvetec.DorvetecEnums.FlowRateUnitType FlowRateUnits() {
            return flowRateUnitType;
        }

        /// <summary>
        /// Recomputes requested inflow and available outflow, and only on a change updates
        /// statistics and then redistributes: the Dispatch flag pushes inflow limits and Distribute
        /// pushes outflow rates. Returns whether anything changed, which callers use to run those
        /// steps themselves when it did not.
        /// </summary>
        private bool UpdateFlowRates(DispatchFlags flags = DispatchFlags.All) {
            double requested = ComputeRequestedFlow();
            double available = ComputeAvailableFlow();
            bool changed = currentFlowRate != requested || outflowRate != available;
            if (changed) {
                currentFlowRate = requested;
                outflowRate = available;
                UpdateStatistics();
                if ((flags & DispatchFlags.Dispatch) == DispatchFlags.Dispatch) {
                    DistributeInflows();
                }
                if ((flags & DispatchFlags.Distribute) == DispatchFlags.Distribute) {
                    DistributeOutflows();
                }
            }
            return changed;
        }

        /// <summary>
        /// Writes the start values: flow statistics get the effective rate, volume statistics the
        /// rate times the yield factor. Example: rate 4 at yield 0.5 gives 4 for flow and 2 for
        /// volume.
        /// </summary>
        private void UpdateStatistics() {
            double volumeRate = GetVolumeFlowRate();
            double weightRate = GetWeightFlowRate();
            FlowRateStatistic().StartValue = volumeRate;
            SecondaryFlowRateStatistic().StartValue = weightRate;
            VolumeStatistic().StartValue = volumeRate * outputYieldFactor;
            SecondaryVolumeStatistic().StartValue = weightRate * outputYieldFactor;
        }

        /// <summary>
        /// Returns the first outflow holding an entity, or null; its density is used for unit
        /// conversion.
        /// </summary>
        private TravelingEntity FirstOutflowEntity() {
            foreach (OutflowLink outflow in outflows) {
                if (outflow.Entity() != null) {
                    return outflow.Entity();
                }
            }
            return null;
        }

        /// <summary>
        /// Effective rate is the smaller of inflow and outflow. In weight mode it is divided by the
        /// first output entity's density, or by 1 if there is none. Example: 10 weight units at
        /// density 2 give a volume rate of 5.
        /// </summary>
        private double GetVolumeFlowRate() {
            double rate = Math.Min(CurrentFlowRate(), OutflowRate());
            if (flowRateUnitType == Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate) {
                TravelingEntity entity = FirstOutflowEntity();
                double density = entity != null ? entity.GetDensity() : 1d;
                rate /= density;
            }
            return rate;
        }

        /// <summary>
        /// Mirror of GetVolumeFlowRate: in volume mode the rate is multiplied by the density.
        /// </summary>
        private double GetWeightFlowRate() {
            double rate = Math.Min(CurrentFlowRate(), OutflowRate());
            if (flowRateUnitType == Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate) {
                TravelingEntity entity = FirstOutflowEntity();
                double density = entity != null ? entity.GetDensity() : 1d;
                rate *= density;
            }
            return rate;
        }

        /// <summary>
        /// Sums every inflow's requested flow, then caps it by the merge cap and the maximum rate.
        /// Example: requests 4 and 6, merge cap 8, maximum 5 give 5.
        /// </summary>
        internal double ComputeRequestedFlow() {
            double requested = 0d;
            foreach (PendingTransfer inflow in inflows) {
                requested += GetRequestedFlow(inflow.Request);
            }
            requested = Math.Min(requested, MergeConstraint());
            return Math.Min(requested, maximumFlowRate);
        }

        /// <summary>
        /// For LimitPerDownstreamLink splits, each allocated outflow allows its capacity divided by
        /// its weight share, and the smallest wins. Otherwise capacities of allocated outflows are
        /// summed, and unallocated ending links count as unlimited under proportional splits. The
        /// total is then converted to input units through the yield factor and capped by the
        /// maximum rate.
        /// </summary>
        internal double ComputeAvailableFlow() {
            double available = 0d;
            if (allocations.Count > 0 && currentRequest != null && currentRequest.GetTransferToType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink && currentRequest.GetOutputFlowStrategy() == Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.MultipleOutboundFlows && currentRequest.GetSplitAllocationRule() == Dorvetec.DorvetecEnums.NodeSplitAllocationRule.LimitPerDownstreamLink) {
                IEnumerable<OutflowLink> active = outflows.Where(outflow => outflow.Allocation() != null);
                if (active.Any()) {
                    double totalWeight = active.Sum(outflow => outflow.Weight());
                    // Example: weights 1 and 3 with capacities 4 and 3 give 4 times 4, which is
                    // 16, and 4/3 times 3, which is 4, so 4 is available.
                    available = active.Min(outflow => 1d / (outflow.Weight() / totalWeight) * GetOutflowCapacity(outflow));
                }
            } else {
                foreach (OutflowLink outflow in outflows) {
                    if (outflow.Allocation() != null) {
                        available += GetOutflowCapacity(outflow);
                    } else if (outflow.Allocation() == null && currentRequest != null && currentRequest.GetOutputFlowStrategy() == Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.MultipleOutboundFlows && currentRequest.GetSplitAllocationRule() == Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeights) {
                        if (outflow.Link()?.IsEnding() ?? false) {
                            available += double.PositiveInfinity;
                        }
                    }
                }
            }
            // Dividing by the yield turns output capacity into input rate; example capacity 4 at
            // yield 0.5 allows 8 of input. A yield of 0 or less makes it unlimited here.
            available = outputYieldFactor > 0d ? available / outputYieldFactor : double.PositiveInfinity;
            return Math.Min(available, maximumFlowRate);
        }

        /// <summary>
        /// A missing cap means no merge limit.
        /// </summary>
        private double MergeConstraint() {
            if (!mergeConstraint.HasValue) {
                return double.PositiveInfinity;
            }
            return mergeConstraint.Value;
        }

        public double CurrentFlowRate() {
            if (!currentFlowRate.HasValue) {
                return 0d;
            }
            return currentFlowRate.Value;
        }

        /// <summary>
        /// True only with at least one inflow and a computed inflow rate.
        /// </summary>
        public bool HasCurrentFlow() {
            return inflows.Count > 0 && currentFlowRate.HasValue;
        }

        public double OutflowRate() {
            if (!outflowRate.HasValue) {
                return 0d;
            }
            return outflowRate.Value;
        }

        /// <summary>
        /// True only with at least one allocation and a computed outflow rate.
        /// </summary>
        public bool HasOutflowRate() {
            return allocations.Count > 0 && outflowRate.HasValue;
        }

        /// <summary>
        /// Arms a check while any blocking condition holds, the same conditions that stop
        /// StartOutflows; otherwise disarms a pending one.
        /// </summary>
        private void UpdateStarvationCheck() {
            bool blocked = MergeConstraint() == 0d || !EnabledInput().GetValue() || MaxFlowRateInput().GetValue() == 0d || OutputYieldInput().GetValue() == 0d || suspensionCount > 0;
            SetStarvationCheckPending(blocked);
        }

        /// <summary>
        /// A new event is rented only on the transition to pending; clearing the flag leaves a
        /// scheduled event in place, and its callback then finds nothing to do.
        /// </summary>
        private void SetStarvationCheckPending(bool pending) {
            if (pending && !starvationCheckPending) {
                CalendarEvent checkEvent = GetModelContext().Pool().Rent();
                checkEvent.SetPayload(this);
                checkEvent.SetCallback(starvationCheckCallback);
                GetModelContext().ScheduleShiftedNormal(checkEvent, Calendar.ShiftMode.Before);
            }
            starvationCheckPending = pending;
        }

        /// <summary>
        /// If the blocking conditions still hold when the event runs, allocations on ending links
        /// are released and unbound, with both teardown flags raised so those releases neither
        /// restart nor clear outflows.
        /// </summary>
        private void OnStarvationCheck(CalendarEvent calendarEvent) {
            if (starvationCheckPending) {
                if (MergeConstraint() == 0d || !EnabledInput().GetValue() || MaxFlowRateInput().GetValue() == 0d || OutputYieldInput().GetValue() == 0d || suspensionCount > 0) {
                    isResettingFlows = true;
                    isReleasingOutflows = true;
                    foreach (OutflowLink outflow in outflows) {
                        if (outflow.Allocation() != null && outflow.Link() != null && outflow.Link().IsEnding()) {
                            outflow.Allocation().ReleaseEntityGuarded();
                            outflow.Allocation()?.Unbind(false);
                        }
                    }
                    isReleasingOutflows = false;
                    isResettingFlows = false;
                }
                starvationCheckPending = false;
            }
        }

        /// <summary>
        /// Only when flow is allowed: restarts outflows that have lost their entity, then
        /// recomputes rates.
        /// </summary>
        private void RetryOutflows() {
            if (MergeConstraint() > 0d && EnabledInput().GetValue() && MaxFlowRateInput().GetValue() > 0d && OutputYieldInput().GetValue() > 0d && suspensionCount == 0) {
                List<OutflowLink> pending = new List<OutflowLink>(outflows.Count);
                foreach (OutflowLink outflow in outflows) {
                    if (outflow.Entity() == null) {
                        pending.Add(outflow);
                    }
                }
                StartOutflows(pending, null, false, null);
                UpdateFlowRates(DispatchFlags.All);
            }
        }

        /// <summary>
        /// Invalid yields are reported but still applied. An unchanged value returns early; a
        /// change retries outflows and, if rates did not move, still refreshes statistics and
        /// outflows because the yield scales them directly.
        /// </summary>
        private void OnOutputYieldChanged(StateInstance state) {
            if (double.IsNaN(OutputYieldInput().GetValue()) || OutputYieldInput().GetValue() < 0d || double.IsInfinity(OutputYieldInput().GetValue())) {
                ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorInvalidStateAssignmentFiniteNonNegativeNumberRequired(), OutputYieldInput().GetValue(), string.Concat(HierarchicalName, ".CurrentOutputYieldFactor")));
            }
            if (OutputYieldInput().GetValue() == outputYieldFactor) {
                return;
            }
            outputYieldFactor = OutputYieldInput().GetValue();
            RetryOutflows();
            if (!UpdateFlowRates(DispatchFlags.All)) {
                UpdateStatistics();
                DistributeOutflows();
            }
            UpdateStarvationCheck();
        }

        /// <summary>
        /// Takes the owner of the chosen element's display path as the output type. A different
        /// result resets flows and reselects so outflows restart with that type; the same result
        /// does nothing.
        /// </summary>
        private void OnExpressionValueChanged(StateInstance state) {
            TravelingEntity selected = ExpressionValueInput().ExpressionValue.GetElement() as TravelingEntity;
            TravelingEntity outputEntity = selected != null ? ((PopulationAgent)selected).GetDisplayPath().Owner() as TravelingEntity : null;
            if ((object)outputEntity == (object)expressionOutputEntity) {
                return;
            }
            expressionOutputEntity = outputEntity;
            ResetFlows();
            SelectNextTransfer(null);
        }

        /// <summary>
        /// Invalid values are reported in display units and still applied. The comparison is
        /// against the effective rate, which is 0 while disabled or suspended, so an input of 0 in
        /// that state returns early.
        /// </summary>
        private void OnMaximumFlowRateChanged(StateInstance state) {
            if (double.IsNaN(MaxFlowRateInput().GetValue()) || MaxFlowRateInput().GetValue() < 0d) {
                ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorInvalidStateAssignmentNonNegativeNumberRequiredIncludeUnitType(), GetRunContext().ScaleToDisplayUnits(MaxFlowRateInput().GetValue(), (Dorvetec.DorvetecEnums.UnitType)flowRateUnitType).ToString(), GetRunContext().GetDisplayUnitName((Dorvetec.DorvetecEnums.UnitType)flowRateUnitType), string.Concat(HierarchicalName, ".CurrentMaximumFlowRate")));
            }
            if (MaxFlowRateInput().GetValue() == maximumFlowRate) {
                return;
            }
            maximumFlowRate = EnabledInput().GetValue() && suspensionCount == 0 ? MaxFlowRateInput().GetValue() : 0d;
            RetryOutflows();
            UpdateFlowRates(DispatchFlags.All);
            AdvanceWaitingLinks();
            UpdateStarvationCheck();
        }

        /// <summary>
        /// Disabling zeroes the effective rate. Enabling re-ranks the queue, refreshes merge
        /// proportions, re-picks links for outbound requests and targets for node-based requests,
        /// then restores the rate. Changes touching the current request, a reordered queue or new
        /// proportions force a full reselect; otherwise outflows are just retried.
        /// </summary>
        private void OnEnabledChanged(StateInstance state) {
            if (!EnabledInput().GetValue() && wasEnabled) {
                maximumFlowRate = 0d;
                UpdateFlowRates(DispatchFlags.All);
            } else if (EnabledInput().GetValue() && !wasEnabled) {
                bool requiresReselection = RegulatorQueue().UpdateRankings();
                if (inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeInputFlows && mergeAllocationRule == Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.LimitPerUpstreamLink && UpdateMergeProportions()) {
                    requiresReselection = true;
                }
                using (EntryQueue<TransferRequest>.EntryEnumerator entries = RegulatorQueue().GetItemQueue().CreateEnumerator()) {
                    while (entries.MoveNext()) {
                        TransferRequest request = entries.Current.GetItem();
                        if (request.GetTransferToType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink) {
                            WeightedLink[] links = request.GetTransferObject() as WeightedLink[];
                            if (links != null) {
                                WeightedLink[] newLinks = LinkSelector.GetSplitAllocations(request.GetEntity(), request.GetEntity().CurrentNode, request.GetEntity().DestinationNode, request.GetSplitAllocationRule());
                                // A null new allocation or any difference from the stored array
                                // replaces it; only the current request forces a reselect.
                                if (newLinks == null || !MemoryExtensions.SequenceEqual<WeightedLink>((ReadOnlySpan<WeightedLink>)newLinks, (ReadOnlySpan<WeightedLink>)links)) {
                                    request.SetTransferObject(newLinks);
                                    if ((object)request == (object)currentRequest) {
                                        requiresReselection = true;
                                    }
                                }
                            } else {
                                LinkElement2 link = request.GetTransferObject() as LinkElement2;
                                LinkElement2 newLink = LinkSelector.SelectLink(request.GetEntity(), request.GetEntity().CurrentNode, request.GetOutputRoute());
                                if ((object)newLink != (object)link) {
                                    request.SetTransferObject(newLink);
                                    if ((object)request == (object)currentRequest) {
                                        requiresReselection = true;
                                    }
                                }
                            }
                        }
                    }
                }
                using (EntryQueue<TransferRequest>.EntryEnumerator entries = RegulatorQueue().GetItemQueue().CreateEnumerator()) {
                    while (entries.MoveNext()) {
                        TransferRequest request = entries.Current.GetItem();
                        if (request.GetTransferNode() != null && request.GetTransferNode().IsSatisfied()) {
                            object previousTarget = request.GetTransferObject();
                            request.SetTransferObject(request.GetTransferNode().GetCurrentSource());
                            if ((object)request == (object)currentRequest && request.GetTransferObject() != previousTarget) {
                                requiresReselection = true;
                            }
                        }
                    }
                }
                maximumFlowRate = suspensionCount == 0 ? MaxFlowRateInput().GetValue() : 0d;
                if (requiresReselection) {
                    ResetFlows();
                    SelectNextTransfer(null);
                } else {
                    RetryOutflows();
                    UpdateFlowRates(DispatchFlags.All);
                    AdvanceWaitingLinks();
                }
            }
            UpdateStarvationCheck();
            wasEnabled = EnabledInput().GetValue();
        }

        /// <summary>
        /// Number of active suspensions.
        /// </summary>
        public int SuspensionCount() {
            return suspensionCount;
        }

        /// <summary>
        /// Only the first suspension zeroes the rate; nested ones just count.
        /// </summary>
        public void BeginFlowSuspension() {
            suspensionCount++;
            if (suspensionCount == 1) {
                maximumFlowRate = 0d;
                UpdateFlowRates(DispatchFlags.All);
                UpdateStarvationCheck();
            }
        }

        /// <summary>
        /// Never drops below 0, so an unmatched call at 0 stays at 0 and still runs the restore
        /// path. The last end restores the input rate if enabled, else 0.
        /// </summary>
        public void EndFlowSuspension() {
            suspensionCount = Math.Max(0, suspensionCount - 1);
            if (suspensionCount == 0) {
                maximumFlowRate = EnabledInput().GetValue() ? MaxFlowRateInput().GetValue() : 0d;
                RetryOutflows();
                UpdateFlowRates(DispatchFlags.All);
                AdvanceWaitingLinks();
            }
        }

        /// <summary>
        /// Share of an upstream total that belongs to one output entity. With several allocations
        /// on an outbound link: EqualSplit divides evenly among allocated outflows; priority gives
        /// everything to the highest-weight unlimited outflow, else 0; weighted rules use the
        /// weight share. Example: total 12, weights 1 and 2, target on weight 2 gets 8. Other cases
        /// return the whole total.
        /// </summary>
        private double GetShareFor(TravelingEntity target, double total) {
            if (currentRequest != null && currentRequest.GetTransferToType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink && allocations.Count > 1) {
                IEnumerable<OutflowLink> unlimited = outflows.Where(outflow => outflow.Allocation() != null && double.IsInfinity(GetOutflowCapacity(outflow)));
                OutflowLink match;
                switch (currentRequest.GetSplitAllocationRule()) {
                case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.EqualSplit:
                    match = outflows.FirstOrDefault(outflow => (object)outflow.Entity() == (object)target);
                    if (match != null) {
                        return total / outflows.Count(outflow => outflow.Allocation() != null);
                    }
                    break;
                case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.PriorityBasedOnLinkWeights:
                    match = unlimited.OrderByDescending(outflow => outflow.Weight()).FirstOrDefault();
                    if (match != null && (object)match.Entity() == (object)target) {
                        return total;
                    }
                    return 0d;
                case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.LimitPerDownstreamLink:
                case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeights:
                    double totalWeight = outflows.Where(outflow => outflow.Allocation() != null).Sum(outflow => outflow.Weight());
                    match = outflows.FirstOrDefault(outflow => (object)outflow.Entity() == (object)target);
                    if (match != null) {
                        return total * (match.Weight() / totalWeight);
                    }
                    break;
                }
            }
            return total;
        }

        /// <summary>
        /// Recomputes both inlet sums at most once per simulation hour; later calls in the same
        /// hour reuse them even if inflows changed.
        /// </summary>
        private void RefreshInletCache() {
            if (GetModelContext().CurrentHours() != inletCacheTime) {
                inletCacheTime = GetModelContext().CurrentHours();
                cachedInletVolume = 0d;
                foreach (PendingTransfer inflow in inflows) {
                    cachedInletVolume += inflow.Request.GetEntity().GetVolumeOfInlets();
                }
                cachedInletWeight = 0d;
                foreach (PendingTransfer inflow in inflows) {
                    cachedInletWeight += inflow.Request.GetEntity().GetWeightOfInlets();
                }
            }
        }

        /// <summary>
        /// Target's share of total inlet volume, scaled to output by the yield factor.
        /// </summary>
        internal double GetUpstreamCapacity(TravelingEntity target) {
            RefreshInletCache();
            return GetShareFor(target, cachedInletVolume) * outputYieldFactor;
        }

        /// <summary>
        /// Target's share of total inlet weight, scaled to output by the yield factor.
        /// </summary>
        internal double GetUpstreamAltCapacity(TravelingEntity target) {
            RefreshInletCache();
            return GetShareFor(target, cachedInletWeight) * outputYieldFactor;
        }

        /// <summary>
        /// Treats infinity minus infinity as 0 instead of NaN, so an unlimited budget fully
        /// consumed by an unlimited capacity ends the water-filling loops.
        /// </summary>
        private double Subtract(double value, double amount) {
            if (double.IsPositiveInfinity(value) && double.IsPositiveInfinity(amount)) {
                return 0d;
            }
            return value - amount;
        }

        /// <summary>
        /// Max-min fair split of the available amount over items capped by their constraint,
        /// processed in ascending constraint order. Example: constraints 2, 5, 8 with 9 available:
        /// the first step grants 6, two each; the next grants the remaining 3, 1.5 each. Items
        /// receive 2, 3.5 and 3.5.
        /// </summary>
        private void AllocateByConstraint<T>(IEnumerable<T> items, double available, Func<T, double> constraintSelector, Action<T, double> apply) {
            double remaining = items.Sum(constraintSelector);
            remaining = Math.Min(remaining, available);
            (T Item, double OriginalConstraint)[] entries = items.Select(item => (Item: item, OriginalConstraint: constraintSelector(item))).OrderBy(entry => entry.OriginalConstraint).ToArray();
            double[] unmet = entries.Select(entry => entry.OriginalConstraint).ToArray();
            for (int i = 0; i < entries.Length; i++) {
                // Each step grants the smallest still-unmet constraint to every open item, limited
                // by what remains, and subtracts the equal portion from all.
                int openCount = unmet.Count(value => value > 0d);
                if (openCount > 0) {
                    double granted = Math.Min(unmet[i] * openCount, remaining);
                    remaining = Subtract(remaining, granted);
                    double perItem = granted / openCount;
                    for (int j = 0; j < entries.Length; j++) {
                        unmet[j] = Math.Max(0d, Subtract(unmet[j], perItem));
                    }
                }
            }
            for (int i = 0; i < entries.Length; i++) {
                (T Item, double OriginalConstraint) entry = entries[i];
                double leftover = unmet[i];
                double amount = Subtract(entry.OriginalConstraint, leftover);
                apply(entry.Item, amount);
            }
        }

        /// <summary>
        /// Drains inflow entities by a max-min split of the given rate converted to input units,
        /// capped by each entity's inlet amount. Drained amounts are converted through the first
        /// output entity's density and added to all four statistics. Returns true only if something
        /// was drained.
        /// </summary>
        internal bool TryDistributeFlow(double volumeRate, double weightRate, out double volumeFlow, out double weightFlow) {
            volumeFlow = 0d;
            weightFlow = 0d;
            if (inflows.Count > 0) {
                double flowRateAccumulated = 0d;
                double volumeAccumulated = 0d;
                double totalFlowRate = 0d;
                double totalVolumeRate = 0d;
                double available = 0d;
                switch (flowRateUnitType) {
                case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                    available = volumeRate / outputYieldFactor;
                    break;
                case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                    available = weightRate / outputYieldFactor;
                    break;
                }
                AllocateByConstraint<PendingTransfer>(inflows, available, GetInflowInletAmount, (inflow, amount) => {
                    double volume = 0d;
                    double weight = 0d;
                    TravelingEntity first = FirstOutflowEntity();
                    double density = first != null ? first.GetDensity() : 1d;
                    switch (flowRateUnitType) {
                    case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                        inflow.Request.GetEntity().DrainVolume(amount, out volume);
                        totalFlowRate += volume;
                        weight = volume * density;
                        break;
                    case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                        inflow.Request.GetEntity().DrainWeight(amount, out weight);
                        totalVolumeRate += weight;
                        volume = weight / density;
                        break;
                    }
                    flowRateAccumulated += volume;
                    volumeAccumulated += weight;
                });
                volumeFlow = totalFlowRate * outputYieldFactor;
                weightFlow = totalVolumeRate * outputYieldFactor;
                if (flowRateAccumulated > 0d || volumeAccumulated > 0d) {
                    CostValues flowRateStatistic = FlowRateStatistic();
                    flowRateStatistic.SetValueAtNow(flowRateStatistic.Value + flowRateAccumulated);
                    CostValues secondaryFlowRateStatistic = SecondaryFlowRateStatistic();
                    secondaryFlowRateStatistic.SetValueAtNow(secondaryFlowRateStatistic.Value + volumeAccumulated);
                    CostValues volumeStatistic = VolumeStatistic();
                    volumeStatistic.SetValueAtNow(volumeStatistic.Value + flowRateAccumulated * outputYieldFactor);
                    CostValues secondaryVolumeStatistic = SecondaryVolumeStatistic();
                    secondaryVolumeStatistic.SetValueAtNow(secondaryVolumeStatistic.Value + volumeAccumulated * outputYieldFactor);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Growth of the statistic since the last statistics reset.
        /// </summary>
        public double FlowRateStatisticChange() {
            return FlowRateStatistic().Value - flowRateBaseline;
        }

        public double VolumeStatisticChange() {
            return VolumeStatistic().Value - volumeBaseline;
        }

        public double SecondaryFlowRateChange() {
            return SecondaryFlowRateStatistic().Value - secondaryFlowRateBaseline;
        }

        public double SecondaryVolumeChange() {
            return SecondaryVolumeStatistic().Value - secondaryVolumeBaseline;
        }

        /// <summary>
        /// Reports output and input totals in volume and weight since the last reset, only when
        /// statistics reporting is on. The output mode is 1 for a positive total, and the input
        /// mode is 1 whenever input differs from output.
        /// </summary>
        public override void GetReportedStatistics(IStatisticsArchive archive) {
            if (base.ShouldReportStatistics()) {
                archive.ReportStatistic(Schedules.ElementStatisticNames.VolumeFlowOut, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Throughput, (IStatisticsSourceProvider)this, VolumeStatisticChange(), (string)null, (StatisticsMode)(VolumeStatisticChange() > 0d ? 1 : 0), Dorvetec.DorvetecEnums.UnitType.Volume);
                archive.ReportStatistic(Schedules.ElementStatisticNames.WeightFlowOut, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Throughput, (IStatisticsSourceProvider)this, SecondaryVolumeChange(), (string)null, (StatisticsMode)(SecondaryVolumeChange() > 0d ? 1 : 0), Dorvetec.DorvetecEnums.UnitType.Weight);
                archive.ReportStatistic(Schedules.ElementStatisticNames.VolumeFlowIn, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Throughput, (IStatisticsSourceProvider)this, FlowRateStatisticChange(), (string)null, (StatisticsMode)(FlowRateStatisticChange() == VolumeStatisticChange() ? 0 : 1), Dorvetec.DorvetecEnums.UnitType.Volume);
                archive.ReportStatistic(Schedules.ElementStatisticNames.WeightFlowIn, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Throughput, (IStatisticsSourceProvider)this, SecondaryFlowRateChange(), (string)null, (StatisticsMode)(SecondaryFlowRateChange() == SecondaryVolumeChange() ? 0 : 1), Dorvetec.DorvetecEnums.UnitType.Weight);
                base.GetReportedStatistics(archive);
            }
        }

        /// <summary>
        /// Base initialization runs first. Then, when state is initialized, the queue ranking with
        /// RemoveRequest as its removal callback, the unit type, strategies and initial inputs are
        /// read from the definition. Setting the inputs goes through the subscribed handlers, so
        /// the effective rate and yield follow the enabled state. Resetting statistics records the
        /// current values as baselines.
        /// </summary>
        public override void Initialize(bool initializeState, bool resetStatistics) {
            base.Initialize(initializeState, resetStatistics);
            if (initializeState) {
                RegulatorQueue().SetRankingWithCallback((Dorvetec.DorvetecEnums.QueueRanking)regulatorDefinition.GetFlowRequestRankingRule().GetEnumValue((ExecutionContext)this, ParentRunSpace), regulatorDefinition.GetFlowRequestRankingExpression(), new Action<ExecutionContext, QueueEntry<TransferRequest>>(RemoveRequest));
                flowRateUnitType = (Dorvetec.DorvetecEnums.FlowRateUnitType)regulatorDefinition.GetFlowRateUnitType().GetEnumValue((ExecutionContext)this, ParentRunSpace);
                inputFlowStrategy = (Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy)regulatorDefinition.GetInputFlowControlMode().GetEnumValue((ExecutionContext)this, ParentRunSpace);
                mergeMatchingRule = (Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule)regulatorDefinition.GetFlowMergeMatchingRule().GetEnumValue((ExecutionContext)this, ParentRunSpace);
                mergeAllocationRule = (Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule)regulatorDefinition.GetFlowMergeAllocationRule().GetEnumValue((ExecutionContext)this, ParentRunSpace);
                MaxFlowRateInput().SetValue((double)regulatorDefinition.GetInitialMaximumFlowRate().Evaluate(this, ParentRunSpace));
                OutputYieldInput().SetValue((double)regulatorDefinition.GetInitialOutputYieldFactor().Evaluate(this, ParentRunSpace));
                ExpressionValueInput().ExpressionValue = (ExpressionValue)(LogExpressions.ElementRunSpace)ElementResolver.ResolveSpecificElement<TravelingEntity>((ExecutionContext)this, (PropertyInstance)regulatorDefinition.GetInitialDesiredOutputEntityType(), true, false);
                // Enabled when the definition's value is positive.
                EnabledInput().SetValue(regulatorDefinition.GetInitiallyEnabled().Evaluate(this, ParentRunSpace).GetNumber() > 0d);
            }
            if (resetStatistics) {
                flowRateBaseline = FlowRateStatistic().Value;
                volumeBaseline = VolumeStatistic().Value;
                secondaryFlowRateBaseline = SecondaryFlowRateStatistic().Value;
                secondaryVolumeBaseline = SecondaryVolumeStatistic().Value;
            }
        }

        /// <summary>
        /// Tears down flows for the two listed modes only, returns or unschedules every event, and
        /// resets all flags, caches, rates and lists, ending with the base class. The allocation,
        /// retry and outflow events stay rented for reuse.
        /// </summary>
        public override void Clear(DisplayMode mode) {
            if (mode == DisplayMode.Mode1 || mode == DisplayMode.Mode2) {
                ResetFlows();
            }
            if (outputEntityCheckEvent != null) {
                GetRunContext().GetEventPool().Return(outputEntityCheckEvent);
                outputEntityCheckEvent = null;
            }
            inletCacheTime = -1d;
            cachedInletVolume = 0d;
            cachedInletWeight = 0d;
            expressionOutputEntity = null;
            allSelectionWeightsCache = null;
            isSwitchingOutputEntity = false;
            redistributeRequested = false;
            isDistributingInflows = false;
            wasEnabled = false;
            starvationCheckPending = false;
            isResettingFlows = false;
            isReleasingOutflows = false;
            if (allocationUpdateEvent != null) {
                GetModelContext().Unschedule(allocationUpdateEvent);
            }
            if (retryOutflowsEvent != null) {
                GetModelContext().Unschedule(retryOutflowsEvent);
            }
            if (outflowUpdateEvent != null) {
                GetModelContext().Unschedule(outflowUpdateEvent);
            }
            if (finishTransferEvent != null) {
                GetModelContext().Unschedule(finishTransferEvent);
            }
            currentFlowRate = null;
            mergeConstraint = null;
            outflowRate = null;
            currentRequest = null;
            maximumFlowRate = 0d;
            suspensionCount = 0;
            switchOutputEntity = null;
            outputYieldFactor = 0d;
            outflows.Clear();
            inflows.Clear();
            allocations.Clear();
            newRequests.Clear();
            headAtBatchStart = null;
            hasBatchHead = false;
            base.Clear(mode);
        }

        /// <summary>
        /// Runs with the allocation nesting active, so a ScheduleAllocationUpdate triggered inside
        /// is shifted rather than made urgent.
        /// </summary>
        private void OnAllocationUpdate(CalendarEvent calendarEvent) {
            ProfilerHost.ProfilerScope? profilerScope = GetRunContext().ExpressionObserverAccessor()?.BeginScope(string.Concat(HierarchicalName, " (AllocatedOutboundStarvationsAndUpdateCurrentFlowRateItem Event)"), (object)ElementDefinition);
            try {
                using (allocationUpdateNesting.CreateScope()) {
                    UpdateFlowRates(DispatchFlags.Dispatch);
                    DistributeOutflows();
                }
            } finally {
                profilerScope?.Dispose();
            }
        }

        private void OnRetryOutflows(CalendarEvent calendarEvent) {
            RetryOutflows();
        }

        /// <summary>
        /// Inlet volume or weight of the inflow entity in the current unit; any other unit gives 0,
        /// which AllocateByConstraint treats as no demand.
        /// </summary>
        private double GetInflowInletAmount(PendingTransfer inflow) {
            switch (flowRateUnitType) {
            case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                return inflow.Request.GetEntity().GetVolumeOfInlets();
            case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                return inflow.Request.GetEntity().GetWeightOfInlets();
            default:
                return 0d;
            }
        }

        /// <summary>
        /// Per-type score in SelectOutputEntity: accumulated rate, first entity of that type, and
        /// its queue index for tie-breaking.
        /// </summary>
        private struct CandidateScore {
            public readonly double Weight;
            public readonly TravelingEntity Target;
            public readonly int Order;

            public CandidateScore(double weight, TravelingEntity target, int order) {
                Weight = weight;
                Target = target;
                Order = order;
            }
        }

        /// <summary>
        /// Pairs a request with the inbound constraint registered for it.
        /// </summary>
        private struct PendingTransfer {
            public readonly TransferRequest Request;
            public readonly TransferConstraint Outflow;

            public PendingTransfer(TransferRequest request, TransferConstraint outflow) {
                Request = request;
                Outflow = outflow;
            }
        }

        /// <summary>
        /// One output branch: an optional link and weight, the hidden output entity and its
        /// allocation. It keeps the entity bound to the allocation, clears itself when the entity
        /// is destroyed, and schedules volume limiting or destroy checks.
        /// </summary>
        private class OutflowLink {
            public readonly RegulatorNode Owner;
            private readonly LinkElement2 link;
            private readonly double weight;
            private TravelingEntity entity;
            private bool alreadyInContainer;
            private FlowLinkConstraint allocation;
            private readonly TableRowHandler limitVolumeCallback;
            private bool destroyCheckPending;
            private readonly TableRowHandler destroyCheckCallback;
            private static readonly Action<object, PopulationAgent> EntityDestroyedCallback = new Action<object, PopulationAgent>(OnEntityDestroyed);

            /// <summary>
            /// A branch without a link has NaN weight.
            /// </summary>
            public OutflowLink(RegulatorNode owner) : this((LinkElement2)null, double.NaN, owner) {
            }

            public OutflowLink(LinkElement2 link, double weight, RegulatorNode owner) {
                Owner = owner;
                this.link = link;
                this.weight = weight;
                limitVolumeCallback = new TableRowHandler(OnLimitVolume);
                destroyCheckCallback = new TableRowHandler(OnDestroyEntityCheck);
            }

            public LinkElement2 Link() {
                return link;
            }

            public double Weight() {
                return weight;
            }

            public TravelingEntity Entity() {
                return entity;
            }

            /// <summary>
            /// Unregisters the destroy callback from the old entity and binds the new one to the
            /// allocation, which must therefore be set first. Ending links schedule a volume-limit
            /// callback; other links arm a destroy check; branches without a link do neither.
            /// </summary>
            public void SetEntity(TravelingEntity value) {
                if (entity != null) {
                    ((PopulationAgent)entity).UnregisterCallback(this);
                }
                entity = value;
                if (entity != null) {
                    if (Allocation() != null) {
                        Allocation().BindEntity(entity);
                    }
                    if (link != null) {
                        if (link.IsEnding()) {
                            entity.GetModelContext().ScheduleCallback(entity, limitVolumeCallback, Calendar.ShiftMode.None);
                        } else {
                            SetDestroyCheckPending(true);
                        }
                    }
                    entity.RegisterCallback(this, EntityDestroyedCallback);
                }
            }

            /// <summary>
            /// Destroying the entity only clears the reference here; the allocation is kept.
            /// </summary>
            private static void OnEntityDestroyed(object state, PopulationAgent agent) {
                (state as OutflowLink).SetEntity(null);
            }

            public bool IsAlreadyInContainer() {
                return alreadyInContainer;
            }

            public void SetAlreadyInContainer(bool value) {
                alreadyInContainer = value;
            }

            public FlowLinkConstraint Allocation() {
                return allocation;
            }

            public void SetAllocation(FlowLinkConstraint value) {
                allocation = value;
            }

            /// <summary>
            /// Runs only if the payload is still this branch's entity, tracked and without a volume
            /// source; the volume limit then becomes the unit length.
            /// </summary>
            private void OnLimitVolume(CalendarEvent calendarEvent) {
                TravelingEntity target = calendarEvent.Payload() as TravelingEntity;
                if (target != null && (object)entity == (object)target && entity.IsTracked() && !entity.HasVolumeSource()) {
                    entity.SetVolumeLimit(entity.GetUnitLength());
                }
            }

            /// <summary>
            /// Schedules a check only on the transition to pending; clearing the flag makes a
            /// scheduled check do nothing.
            /// </summary>
            internal void SetDestroyCheckPending(bool pending) {
                if (pending && !destroyCheckPending) {
                    entity.GetModelContext().ScheduleCallback(entity, destroyCheckCallback, Calendar.ShiftMode.After);
                }
                destroyCheckPending = pending;
            }

            /// <summary>
            /// When the check is still pending and the payload is still this branch's entity,
            /// stopped, empty and tracked, that entity is destroyed; the pending flag is cleared
            /// either way.
            /// </summary>
            private void OnDestroyEntityCheck(CalendarEvent calendarEvent) {
                ProfilerHost.ProfilerScope? profilerScope = Owner.GetRunContext().ExpressionObserverAccessor()?.BeginScope(string.Concat(Owner.HierarchicalName, " (DoDestroyEntityCheck Event)"), (object)Owner.ElementDefinition);
                try {
                    if (destroyCheckPending) {
                        TravelingEntity target = calendarEvent.Payload() as TravelingEntity;
                        if (entity != null && (object)entity == (object)target && ((PopulationAgent)entity).ShouldReportStatistics().Speed() == 0d && entity.GetVolume() == 0d) {
                            if (entity.IsTracked() || link != null && !link.IsEnding() && (object)entity.GetTailLink() == (object)link && ((PopulationAgent)entity).ShouldReportStatistics().Speed() != 0d) {
                                ((PopulationAgent)entity).GetDisplayPath().DestroyObject((PopulationAgent)entity, (TokenRunSpace2)null, true);
                            }
                        }
                        destroyCheckPending = false;
                    }
                } finally {
                    profilerScope?.Dispose();
                }
            }

            /// <summary>
            /// Drops the entity first, unregistering its callback, then the allocation.
            /// </summary>
            public void Clear() {
                SetEntity(null);
                SetAllocation(null);
            }
        }

        /// <summary>
        /// Bit flags for UpdateFlowRates: Dispatch pushes inflow limits, Distribute pushes outflow
        /// rates, and All does both.
        /// </summary>
        [Flags]
        private enum DispatchFlags : int {
            Dispatch = 1,
            Distribute = 2,
            All = 3,
        }
    }
}
