/*
 * Runs one route link during a simulation. It tracks the travelers on the link and those waiting
 * to enter, admits them by capacity, direction and traffic rule, and moves them through a flow
 * queue of traveler edges. A transfer goes BeginTransfer, then ContinueTransfer, then either a
 * wait in the entry queue or ExitLinkTransfer. TryAdvanceQueue later releases waiting travelers
 * when the blocking entity clears, capacity rises, the desired direction changes or a traveler
 * leaves. Motion runs through ScheduleMovement, a crossing scheduler on a distance state,
 * HandleMovementEvent, HandleReachedEnd, ContinueOnLink and ScheduleNextExit. The link speed comes
 * from the desired speed, a speed limit, suspensions and holds, and is written into the movement
 * state, whose change handler pushes it to the entities.
 */
using AddInLoading;
using Allocation;
using App.Collections;
using App.Experiments;
using App.Inventory;
using Bindings;
using Calendars;
using Constraints;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using PropertyGrid;
using Routing;
using Schedules;
using Storage;
using Support;
using Tables;
using Textures;
using DataTable2;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ErrorReporter = Properties.ErrorReporter;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Nodes
{
    /// <summary>
    /// Shared mutable state includes blockingEntity, headEntry, queuedCount and the cached
    /// remainingCapacity. Most methods read or rewrite these, so the order of calls inside each
    /// handler matters.
    /// </summary>
    internal class LinkElement2 : FixedObjectRunSpace
    {
        private readonly RouteLink routeLink;
        private readonly LinkElement linkElement;
        /// <summary>
        /// Cached result of ComputeRemainingCapacity. It is refreshed after every change to
        /// capacity, contents or queued count, and CanEnter reads this cache rather than
        /// recomputing it.
        /// </summary>
        private int remainingCapacity;
        private System.Action<LinkElement2> occupancyChanged;
        private int travelerCount;
        private int enteredCount;
        private int exitedCount;
        private int minTravelerCount;
        private int maxTravelerCount;
        /// <summary>
        /// Sum of traveler count times hours, closed off at each count change.
        /// GetWeightedTravelerTime adds the still-open interval since lastTravelerCountChangeTime.
        /// </summary>
        private double weightedTravelerTime;
        private double lastTravelerCountChangeTime;
        private double statisticsStartTime;
        /// <summary>
        /// The four baselines hold the flow states' values at the last run reset, so the reported
        /// flow totals count only what happened since then.
        /// </summary>
        private double volumeFlowInBaseline;
        private double volumeFlowOutBaseline;
        private double weightFlowInBaseline;
        private double weightFlowOutBaseline;
        private int queuedCount;
        private Dorvetec.DorvetecEnums.TrafficDirection trafficDirection;
        private System.Action<LinkElement2> trafficDirectionChanged;
        private bool movementActive;
        private MovementFlags flags;
        private Dorvetec.DorvetecEnums.TrafficDirectionRule trafficRule;
        /// <summary>
        /// The entity whose transfer onto the link is in progress. While it is set, CanEnter
        /// rejects every other entity, and TryAdvanceQueue releases nobody.
        /// </summary>
        private TravelingEntity blockingEntity;
        /// <summary>
        /// Holds a value when the selection weight property stores a finite number. Null means
        /// ComputeSelectionWeight must evaluate the expression for each entity.
        /// </summary>
        private readonly double? constantSelectionWeight;
        private double previousCapacity;
        private EntryQueue<TravelerEdgeNode> flowQueue;
        /// <summary>
        /// Marks where ScheduleNextExit resumes its scan of the flow queue. Null means it starts at
        /// the queue head. Several handlers reset or move it when entries are removed.
        /// </summary>
        internal QueueEntry<TravelerEdgeNode> headEntry;
        private CrossingScheduler movementEvent;
        private readonly System.Func<object, int> compareReleaseNode;
        private readonly TableRowHandler releaseHandler;
        /// <summary>
        /// Entities whose continuation at the end of the link is waiting on a scheduled redirect
        /// event. The set is created only on first use.
        /// </summary>
        private System.Collections.Generic.HashSet<TravelingEntity> redirectedEntities;
        private int movementSuspensions;
        private double cellSize;
        private int cellCount;
        private CrossingScheduler cellAlignmentScheduler;
        private bool cellsAligned;
        private int movementHoldCount;
        private readonly CalendarEvent movementHoldEvent;
        private StepSequence onEnteredProcess;
        private StepSequence onExitedProcess;
        private StepSequence onReachedEndProcess;
        private StepSequence onCollidedProcess;
        private StepSequence onCollisionClearedProcess;
        private StepSequence onTrailingEdgeEnteredProcess;
        private StepSequence onTurnedAroundProcess;
        private bool isEnding;
        private Dorvetec.DorvetecEnums.LinkType linkType;
        private double[] segmentLengths;
        private TransferNode startNode;
        private TransferNode endNode;
        private IShapeProfile crossSection;
        /// <summary>
        /// Networks that this link reports direction, queue and desired-direction changes to. Add
        /// and Remove keep it free of null and duplicate entries.
        /// </summary>
        private readonly System.Collections.Generic.List<NetworkRunSpace> networkRunSpaces = new System.Collections.Generic.List<NetworkRunSpace>();
        /// <summary>
        /// While a scope from this counter is active inside OnMovementChanged, UpdateMovement
        /// writes only a zero speed or a speed that lowers one above the limit.
        /// </summary>
        private readonly NestingCounter movementUpdateCounter = new NestingCounter(null);
        /// <summary>
        /// Positive infinity means no limit. Min(speedLimit, desired) in UpdateMovement then always
        /// yields the desired speed.
        /// </summary>
        private double speedLimit = double.PositiveInfinity;

        #region Constructors

        public LinkElement2(ObjectRunSpace owner, ModelRun run, RouteLink link)
            : base(owner, run, link)
        {
            // The element definition is expected to be a RouteLink. Any other type makes routeLink
            // null, and the next line then throws a NullReferenceException.
            routeLink = ElementDefinition as RouteLink;
            linkElement = routeLink.definition as LinkElement;

            // The movement scheduler watches the distance state (index 9). ScheduleMovement later
            // drives that state toward zero to time the next edge crossing.
            this.SetMovementEvent(new CrossingScheduler((StateInstance)GetDistanceFromFirstEdgeToEndState()));

            // A calendar event is rented once per link and reused for every movement hold. It
            // starts inactive, and AcquireMovementHold schedules it.
            movementHoldEvent = ((ElementRunSpace)this).GetRunContext().GetEventPool().Rent();
            movementHoldEvent.SetActive(false);
            movementHoldEvent.SetCallback(new TableRowHandler(this.OnMovementHoldEvent));

            // The flow queue orders traveler edge nodes and draws its entries from the run
            // context's shared node population.
            this.SetFlowQueue(new EntryQueue<TravelerEdgeNode>(((ElementRunSpace)this).GetRunContext().travelerEdgeNodePopulation));
            // Both delegates are created once, so ScheduleMovement passes the same instances each
            // time instead of allocating new ones per schedule.
            compareReleaseNode = new System.Func<object, int>(this.CompareReleaseNode);
            releaseHandler = new TableRowHandler(this.HandleMovementEvent);

            // Register state change notification callbacks.
            GetDesiredSpeedState().AddSubscription(new RuleVisitor(this.OnSpeedChanged), default(StateInstance.NotificationScope?));
            // Each subscription ties a state change to its handler. Speed changes recompute
            // movement, movement changes push speed to the entities, direction changes re-check
            // the queue, and capacity changes recompute room.
            GetMovementState().AddSubscription(new RuleVisitor(this.OnMovementChanged), default(StateInstance.NotificationScope?));
            GetDesiredDirectionState().AddSubscription(new RuleVisitor(this.OnDirectionChanged), default(StateInstance.NotificationScope?));
            GetCurrentTravelerCapacityState().AddSubscription(new RuleVisitor(this.OnCapacityChanged), default(StateInstance.NotificationScope?));

            // Read once at construction, so a constant weight is fixed for the life of this run
            // space.
            constantSelectionWeight = GetConstantSelectionWeight(routeLink);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The state accessors cast fixed slots of StateRunSpaces (5 to 18). If a slot holds
        /// another type, the cast throws InvalidCastException.
        /// </summary>
        public IntegerCell GetTransferInState()
        {
            return (IntegerCell)StateRunSpaces[5];
        }

        public DoubleState GetDesiredSpeedState()
        {
            return (DoubleState)StateRunSpaces[6];
        }

        public CostValues GetMovementState()
        {
            return (CostValues)StateRunSpaces[7];
        }

        public QueueState<LinkAvailability> GetEntryQueue()
        {
            return (QueueState<LinkAvailability>)StateRunSpaces[8];
        }

        public TimeCrossRunSpace GetDistanceFromFirstEdgeToEndState()
        {
            return (TimeCrossRunSpace)StateRunSpaces[9];
        }

        public IntegerCell GetDesiredDirectionState()
        {
            return (IntegerCell)StateRunSpaces[10];
        }

        public IntegerCell GetCurrentTravelerCapacityState()
        {
            return (IntegerCell)StateRunSpaces[11];
        }

        public CostValues GetCurrentVolumeFlowInState()
        {
            return (CostValues)StateRunSpaces[12];
        }

        public CostValues GetCurrentVolumeFlowOutState()
        {
            return (CostValues)StateRunSpaces[13];
        }

        public CostValues GetCurrentWeightFlowInState()
        {
            return (CostValues)StateRunSpaces[14];
        }

        public CostValues GetCurrentWeightFlowOutState()
        {
            return (CostValues)StateRunSpaces[15];
        }

        public VolumeWeightRunSpace GetContentsQueue()
        {
            return (VolumeWeightRunSpace)StateRunSpaces[16];
        }

        public DoubleState GetAvailableVolumeFlowInRateState()
        {
            return (DoubleState)StateRunSpaces[17];
        }

        public DoubleState GetAvailableWeightFlowInRateState()
        {
            return (DoubleState)StateRunSpaces[18];
        }

        internal System.Collections.Generic.List<NetworkRunSpace> GetNetworkRunSpaces()
        {
            return networkRunSpaces;
        }

        internal void AddNetworkRunSpace(NetworkRunSpace network)
        {
            // Both null and an already listed network are ignored, so each network is notified at
            // most once per change.
            if (network != null && !networkRunSpaces.Contains(network)) {
                networkRunSpaces.Add(network);
            }
        }

        internal void RemoveNetworkRunSpace(NetworkRunSpace network)
        {
            if (network != null && networkRunSpaces.Contains(network)) {
                networkRunSpaces.Remove(network);
            }
        }

        /// <summary>
        /// Gets the number of travelers on the link.
        /// </summary>
        public int GetNumberOnLink()
        {
            // The contents queue gains an item in NotifyEntered and loses it in NotifyExited, so
            // this count covers travelers that have entered and not yet exited.
            return GetContentsQueue().NumberInQueue;
        }

        /// <summary>
        /// Gets the capacity that is left after the travelers on the link and the reserved entries.
        /// </summary>
        private int ComputeRemainingCapacity()
        {
            // With an infinite capacity, int.MaxValue is the sentinel that CanEnter checks before
            // doing any arithmetic.
            if (GetCurrentTravelerCapacityState().Operations() == double.PositiveInfinity) {
                return int.MaxValue;
            }

            // Capacity is truncated to an int before subtracting. For example, capacity 5 with 2
            // on the link and 1 queued gives 2. The result can go negative when capacity drops
            // below the current use.
            return (int)GetCurrentTravelerCapacityState().Operations() - GetNumberOnLink() - QueuedCount();
        }

        public int GetRemainingCapacity()
        {
            return remainingCapacity;
        }

        private void SetRemainingCapacity(int value)
        {
            // Handlers run only when the value really changes, so recomputing an unchanged
            // capacity raises no event.
            if (remainingCapacity != value) {
                remainingCapacity = value;
                occupancyChanged?.Invoke(this);
            }
        }

        public void AddOccupancyChanged(System.Action<LinkElement2> handler)
        {
            // Lock-free add. It reads the delegate, combines it with the handler and swaps it in
            // only if no other thread replaced it in between; otherwise it retries with the newer
            // value.
            System.Action<LinkElement2> current = occupancyChanged;
            System.Action<LinkElement2> previous;
            do {
                previous = current;
                System.Action<LinkElement2> combined = (System.Action<LinkElement2>)System.Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref occupancyChanged, combined, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// Same compare-and-swap retry as AddOccupancyChanged, but it removes the handler. Removing
        /// a handler that was never added leaves the delegate unchanged.
        /// </summary>
        public void RemoveOccupancyChanged(System.Action<LinkElement2> handler)
        {
            System.Action<LinkElement2> current = occupancyChanged;
            System.Action<LinkElement2> previous;
            do {
                previous = current;
                System.Action<LinkElement2> remaining = (System.Action<LinkElement2>)System.Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref occupancyChanged, remaining, previous);
            } while ((object)current != (object)previous);
        }

        /// <summary>
        /// The accumulated count is separate from the contents queue. It moves only through
        /// IncrementNumberAccumulated and DecrementNumberAccumulated.
        /// </summary>
        public int GetNumberAccumulated()
        {
            return travelerCount;
        }

        private void SetTravelerCount(int value)
        {
            travelerCount = value;
        }

        /// <summary>
        /// Gets the minimum number of travelers that were on the link.
        /// </summary>
        public double GetMinimumNumberOnLink()
        {
            return GetContentsQueue().MinimumNumberWaitingStatistic();
        }

        /// <summary>
        /// Gets the maximum number of travelers that were on the link.
        /// </summary>
        public double GetMaximumNumberOnLink()
        {
            return GetContentsQueue().MaximumNumberWaitingStatistic();
        }

        /// <summary>
        /// Gets the average number of travelers that were on the link.
        /// </summary>
        public double GetAverageNumberOnLink()
        {
            return GetContentsQueue().AverageNumberWaitingStatistic();
        }

        /// <summary>
        /// Gets the number of travelers that entered the link.
        /// </summary>
        public int GetNumberEntered()
        {
            return enteredCount;
        }

        private void SetEnteredCount(int value)
        {
            enteredCount = value;
        }

        /// <summary>
        /// Gets the number of travelers that exited the link.
        /// </summary>
        public int GetNumberExited()
        {
            return exitedCount;
        }

        private void SetExitedCount(int value)
        {
            exitedCount = value;
        }

        public int GetMinimumNumberAccumulated()
        {
            return minTravelerCount;
        }

        public int GetMaximumNumberAccumulated()
        {
            return maxTravelerCount;
        }

        /// <summary>
        /// Gets the time weighted average number of travelers.
        /// </summary>
        public double GetAverageNumberAccumulated()
        {
            double timeNow = this.GetModelContext().CurrentHours();
            // Before any time passes in the run, the average would divide by zero, so the current
            // count is returned instead.
            if (timeNow == statisticsStartTime) {
                return GetNumberAccumulated();
            }

            // Time-weighted mean. For example, 2 travelers from hour 0 to 3 and then 4 until hour
            // 5 give (2·3 + 4·2)/5 = 2.8.
            return GetWeightedTravelerTime() / (timeNow - statisticsStartTime);
        }

        private double GetWeightedTravelerTime()
        {
            // Adds the interval since the last change at the current count, without storing it.
            // The increment and decrement methods store this value before they change the count.
            return weightedTravelerTime + GetNumberAccumulated() * (this.GetModelContext().CurrentHours() - lastTravelerCountChangeTime);
        }

        /// <summary>
        /// Gets the minimum time that a traveler was on this link.
        /// </summary>
        public double GetMinimumTimeOnLink()
        {
            return GetContentsQueue().MinimumTimeWaitingStatistic();
        }

        /// <summary>
        /// Gets the maximum time that a traveler was on this link.
        /// </summary>
        public double GetMaximumTimeOnLink()
        {
            return GetContentsQueue().MaximumTimeWaitingStatistic();
        }

        /// <summary>
        /// Gets the average time that a traveler was on this link.
        /// </summary>
        public double GetAverageTimeOnLink()
        {
            return GetContentsQueue().AverageTimeWaitingStatistic();
        }

        public double GetVolumeFlowIn()
        {
            // All four flow getters subtract the baseline captured at run reset from the running
            // state value, so they report totals for the current run only.
            return GetCurrentVolumeFlowInState().Value - volumeFlowInBaseline;
        }

        /// <summary>
        /// Despite its name, this returns the volume flow out total since the last run reset.
        /// GetReportedStatistics reports it as VolumeFlowOut.
        /// </summary>
        public double SizeLength()
        {
            return GetCurrentVolumeFlowOutState().Value - volumeFlowOutBaseline;
        }

        /// <summary>
        /// Returns the weight flow in total since the last run reset. GetReportedStatistics reports
        /// it as WeightFlowIn.
        /// </summary>
        public double SizeHeight()
        {
            return GetCurrentWeightFlowInState().Value - weightFlowInBaseline;
        }

        /// <summary>
        /// Returns the weight flow out total since the last run reset. GetReportedStatistics
        /// reports it as WeightFlowOut.
        /// </summary>
        public double SizeWidth()
        {
            return GetCurrentWeightFlowOutState().Value - weightFlowOutBaseline;
        }

        /// <summary>
        /// Gets the number of travelers reserved to enter the link.
        /// </summary>
        public int QueuedCount()
        {
            return queuedCount;
        }

        private void SetQueuedCount(int value)
        {
            queuedCount = value;
        }

        /// <summary>
        /// The direction that travelers are moving on the link.
        /// </summary>
        public Dorvetec.DorvetecEnums.TrafficDirection TrafficDirection()
        {
            return trafficDirection;
        }

        private void SetTrafficDirection(Dorvetec.DorvetecEnums.TrafficDirection value)
        {
            // Networks and subscribers are told only about a real change. Setting the same
            // direction again notifies nobody.
            if (value != trafficDirection) {
                trafficDirection = value;
                NotifyTrafficDirectionChanged();
                trafficDirectionChanged?.Invoke(this);
            }
        }

        public void AddTrafficDirectionChanged(System.Action<LinkElement2> handler)
        {
            System.Action<LinkElement2> current = trafficDirectionChanged;
            System.Action<LinkElement2> previous;
            do {
                previous = current;
                System.Action<LinkElement2> combined = (System.Action<LinkElement2>)System.Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref trafficDirectionChanged, combined, previous);
            } while ((object)current != (object)previous);
        }

        public void RemoveTrafficDirectionChanged(System.Action<LinkElement2> handler)
        {
            System.Action<LinkElement2> current = trafficDirectionChanged;
            System.Action<LinkElement2> previous;
            do {
                previous = current;
                System.Action<LinkElement2> remaining = (System.Action<LinkElement2>)System.Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref trafficDirectionChanged, remaining, previous);
            } while ((object)current != (object)previous);
        }

        private void NotifyTrafficDirectionChanged()
        {
            // The list field is readonly and always set, so this null check never fails. Null
            // entries are skipped by the ?. call.
            if (GetNetworkRunSpaces() != null) {
                foreach (NetworkRunSpace entry in GetNetworkRunSpaces()) {
                    entry?.HandleLinkTypeChanged(this);
                }
            }
        }

        #endregion

        #region Traffic Management

        public void NotifyEntered(TravelingEntity entity)
        {
            // Counts the entry, then adds the entity to the contents queue with the current hour
            // as its rank, which starts its time-on-link statistic.
            int count = GetNumberEntered();
            this.SetEnteredCount(count + 1);
            GetContentsQueue().InsertItemWithRank(((ElementRunSpace)this).GetRunContext().entityPopulation.Acquire(entity), this.GetModelContext().CurrentHours());

            // An entity with a FacilityRef is treated as one already counted in QueuedCount, so
            // entering the link takes it off that count.
            if (entity.FacilityRef != null) {
                count = QueuedCount();
                this.SetQueuedCount(count - 1);
            }

            // The capacity is recomputed only after both the contents queue and the queued count
            // have changed, so the value reflects the entity's new place.
            this.SetRemainingCapacity(ComputeRemainingCapacity());

            // Entering from the start node makes the traffic Forward, and from any other node
            // Reverse, even if the direction was Both before.
            this.SetTrafficDirection((object)entity.CurrentNode == (object)StartNode() ? Dorvetec.DorvetecEnums.TrafficDirection.Forward : Dorvetec.DorvetecEnums.TrafficDirection.Reverse);

            // Once any entity stands on the link, movement is marked active. Nothing in this class
            // sets it back to false except Initialize.
            if (entity.IsStandingOnLink()) {
                this.SetMovementActive(true);
            }
        }

        public void NotifyExited(TravelingEntity entity)
        {
            int count = GetNumberExited();
            this.SetExitedCount(count + 1);
            // Removing the entity from the contents queue ends its time-on-link sample.
            GetContentsQueue().RemoveQueueItem((ObjectRunSpace)entity);

            this.SetRemainingCapacity(ComputeRemainingCapacity());

            // When the link holds nobody and nobody is queued, the direction returns to Both, so
            // CanEnter accepts either direction again.
            if (QueuedCount() + GetContentsQueue().NumberInQueue == 0) {
                this.SetTrafficDirection(Dorvetec.DorvetecEnums.TrafficDirection.Both);
            }
        }

        public void ReverseTraveler(TravelingEntity entity)
        {
            // A FacilityRef entity only gives back its queued place here and leaves the traffic
            // direction unchanged.
            if (entity.FacilityRef != null) {
                int count = QueuedCount();
                this.SetQueuedCount(count - 1);
                this.SetRemainingCapacity(ComputeRemainingCapacity());
                return;
            }

            // Any direction other than Forward flips to Forward, so a link in Both becomes
            // Forward.
            this.SetTrafficDirection(TrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Forward ? Dorvetec.DorvetecEnums.TrafficDirection.Reverse : Dorvetec.DorvetecEnums.TrafficDirection.Forward);
        }

        public void IncrementNumberAccumulated()
        {
            // The open interval is folded in at the old count before the count changes. Otherwise
            // the new count would be credited for time already spent.
            weightedTravelerTime = GetWeightedTravelerTime();
            int count = GetNumberAccumulated();
            this.SetTravelerCount(count + 1);
            // The maximum only rises. It starts at the count current at run reset.
            if (maxTravelerCount < GetNumberAccumulated()) {
                maxTravelerCount = GetNumberAccumulated();
            }
            lastTravelerCountChangeTime = this.GetModelContext().CurrentHours();
        }

        public void DecrementNumberAccumulated()
        {
            weightedTravelerTime = GetWeightedTravelerTime();
            int count = GetNumberAccumulated();
            this.SetTravelerCount(count - 1);
            // The minimum only falls, mirroring the maximum check in IncrementNumberAccumulated.
            if (minTravelerCount > GetNumberAccumulated()) {
                minTravelerCount = GetNumberAccumulated();
            }
            lastTravelerCountChangeTime = this.GetModelContext().CurrentHours();
        }

        /// <summary>
        /// Reserves a place for a traveler that is about to come. The reservation lowers remaining
        /// capacity and fixes the traffic direction to the one the traveler will use.
        /// </summary>
        public void QueueTraveler(Dorvetec.DorvetecEnums.TrafficDirection direction)
        {
            // On a zero-length link that is not drawn to scale (IsEnding), reservations are not
            // tracked at all. DequeueTraveler skips them the same way, so the count stays
            // balanced.
            if (IsEnding()) {
                return;
            }
            int count = QueuedCount();
            this.SetQueuedCount(count + 1);
            this.SetRemainingCapacity(ComputeRemainingCapacity());
            this.SetTrafficDirection(direction);
        }

        public void DequeueTraveler()
        {
            if (IsEnding()) {
                return;
            }
            int count = QueuedCount();
            this.SetQueuedCount(count - 1);
            this.SetRemainingCapacity(ComputeRemainingCapacity());

            // Same reset to Both as in NotifyExited, for a cancelled reservation that leaves the
            // link empty.
            if (QueuedCount() + GetContentsQueue().NumberInQueue == 0) {
                this.SetTrafficDirection(Dorvetec.DorvetecEnums.TrafficDirection.Both);
            }
        }

        public bool IsMovementActive()
        {
            return movementActive;
        }

        private void SetMovementActive(bool value)
        {
            movementActive = value;
        }

        protected void InitializeMovementFlags()
        {
            flags = MovementFlags.None;
        }

        private bool IsFlagSet(MovementFlags flag)
        {
            // Needs every bit of the given flag set. For None this always returns true.
            return (flags & flag) == flag;
        }

        private void SetFlag(MovementFlags flag, bool value)
        {
            if (value) {
                flags |= flag;
                return;
            }
            // Clears only the given bits and keeps any other flag as it is.
            flags = (MovementFlags)((int)flags & ~(int)flag);
        }

        /// <summary>
        /// BlockingEnabled is raised while IsBlockedBy scans this link's queue. Recursive scans
        /// check it to avoid looping through the same link.
        /// </summary>
        public bool IsInBlockingCheck()
        {
            return this.IsFlagSet(MovementFlags.BlockingEnabled);
        }

        public void SetInBlockingCheck(bool value)
        {
            this.SetFlag(MovementFlags.BlockingEnabled, value);
        }

        /// <summary>
        /// The OverflowEnabled bit is set by VerifyMovementState when the movement start value is
        /// under the speed limit.
        /// </summary>
        public bool IsBelowSpeedLimit()
        {
            return this.IsFlagSet(MovementFlags.OverflowEnabled);
        }

        public void SetBelowSpeedLimit(bool value)
        {
            this.SetFlag(MovementFlags.OverflowEnabled, value);
        }

        /// <summary>
        /// The traffic direction rule of the link.
        /// </summary>
        public Dorvetec.DorvetecEnums.TrafficDirectionRule TrafficRule()
        {
            return trafficRule;
        }

        private void SetTrafficRule(Dorvetec.DorvetecEnums.TrafficDirectionRule value)
        {
            trafficRule = value;
        }

        public TravelingEntity BlockingEntity()
        {
            return blockingEntity;
        }

        private void SetBlockingEntity(TravelingEntity entity)
        {
            blockingEntity = entity;
        }

        public double ComputeSelectionWeight(TravelingEntity entity, bool allowInfinite = true)
        {
            // A finite stored weight skips expression evaluation entirely.
            if (constantSelectionWeight.HasValue) {
                return constantSelectionWeight.Value;
            }

            // A pooled run space gives the expression the entity, this link and the parent as
            // context. The using block returns it to the pool even when an error report throws.
            using (PooledRunSpace transientObject = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire((ObjectRunSpace)entity, (ElementRunSpace)this, ParentRunSpace, (RunSpaceTableCache)null)) {
                double linkCapacity = (double)routeLink.GetSelectionWeightProperty().Evaluate(transientObject, ParentRunSpace);
                if (double.IsNaN(linkCapacity)) {
                    // A NaN weight is reported but not replaced, so if the error reporter returns,
                    // NaN reaches the negative check. NaN < 0 is false, so NaN is returned.
                    ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorLinkInvalidSelectionWeightValue(), linkCapacity, routeLink.GetSelectionWeightProperty().GetHierarchicalName()));
                }
                // An infinite weight is an error only when the caller forbids infinity and the run
                // context does not allow it globally.
                if (double.IsInfinity(linkCapacity) && !allowInfinite && !((ElementRunSpace)this).GetRunContext().AlwaysAllowInfinityAsLinkSelectionWeightValue()) {
                    ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorLinkInvalidSelectionWeightValue(), linkCapacity, routeLink.GetSelectionWeightProperty().GetHierarchicalName()));
                }
                // Negative weights become zero. For example, -3 gives 0, while positive infinity
                // passes through unchanged.
                if (linkCapacity < 0d) {
                    linkCapacity = 0d;
                }

                return linkCapacity;
            }
        }

        private static double? GetConstantSelectionWeight(RouteLink link)
        {
            // NaN and infinite stored values give null, so those links evaluate their weight per
            // entity. Negative values are clamped to 0 like the evaluated ones.
            double linkCapacity = link.GetSelectionWeightProperty().GetStoredDouble();
            if (double.IsNaN(linkCapacity)) {
                return default(double?);
            }
            if (double.IsInfinity(linkCapacity)) {
                return default(double?);
            }
            if (linkCapacity < 0d) {
                linkCapacity = 0d;
            }
            return new double?(linkCapacity);
        }

        /// <summary>
        /// Releases the next waiting traveler onto the link, if one can enter.
        /// </summary>
        public void TryAdvanceQueue()
        {
            // Entry is tried only when no entity blocks the link, someone waits, the desired
            // direction value is not 3 and capacity is positive.
            if (BlockingEntity() == null
                && GetEntryQueue().NumberInQueue != 0
                && GetDesiredDirectionState().ReadIntegerValue() != 3d
                && GetCurrentTravelerCapacityState().ReadIntegerValue() > 0) {
                QueueEntry<LinkAvailability> node = null;
                // On a bidirectional link, the first ridden waiting entity is looked at before all
                // others. It is taken if it can enter, and the search stops either way.
                if (LinkType() == Dorvetec.DorvetecEnums.LinkType.Bidirectional) {
                    using (EntryQueue<LinkAvailability>.EntryEnumerator enumerator = GetEntryQueue().GetItemQueue().CreateEnumerator()) {
                        while (enumerator.MoveNext()) {
                            QueueEntry<LinkAvailability> queueNode = enumerator.Current;
                            if (queueNode.GetItem().GetAssociatedObject().IsRidden()) {
                                if (this.CanEnterFromQueue(queueNode.GetItem())) {
                                    node = queueNode;
                                }
                                break;
                            }
                        }
                    }
                }

                // The general pass takes the first waiting entity that can enter. Unidirectional
                // links and the FirstInFirstOut rule stop after the head, so only the head can be
                // released.
                if (node == null) {
                    using (EntryQueue<LinkAvailability>.EntryEnumerator enumerator = GetEntryQueue().GetItemQueue().CreateEnumerator()) {
                        while (enumerator.MoveNext()) {
                            QueueEntry<LinkAvailability> candidate = enumerator.Current;
                            if (this.CanEnterFromQueue(candidate.GetItem())) {
                                node = candidate;
                                break;
                            }
                            if (LinkType() == Dorvetec.DorvetecEnums.LinkType.Unidirectional) {
                                break;
                            }
                            if (TrafficRule() == Dorvetec.DorvetecEnums.TrafficDirectionRule.FirstInFirstOut) {
                                break;
                            }
                        }
                    }
                }

                // The node leaves the entry queue before ExitLinkTransfer runs, so CanEnter calls
                // made during the transfer no longer count it. The LinkAvailability is released
                // afterwards.
                if (node != null) {
                    LinkAvailability traveler = node.GetItem();
                    GetEntryQueue().RemoveItem(node);
                    this.ExitLinkTransfer(traveler.GetAssociatedObject(), traveler.GetToken());
                    traveler.Release();
                }
            }

            // The blocking-state cell is cleared only when no entity blocks the link.
            // ExitLinkTransfer and TurnAround set it back to 1.
            if (BlockingEntity() == null) {
                GetTransferInState().SetIntegerValue(0);
            }
        }

        /// <summary>
        /// Determines whether the traveler would be able to enter the link.
        /// </summary>
        public bool CanEnter(TravelingEntity entity)
        {
            // Both means the entity's node is neither end of the link. The private CanEnter always
            // refuses that direction.
            Dorvetec.DorvetecEnums.TrafficDirection requestedDirection = Dorvetec.DorvetecEnums.TrafficDirection.Both;
            if ((object)entity.CurrentNode == (object)StartNode()) {
                requestedDirection = Dorvetec.DorvetecEnums.TrafficDirection.Forward;
            } else if ((object)entity.CurrentNode == (object)EndNode()) {
                requestedDirection = Dorvetec.DorvetecEnums.TrafficDirection.Reverse;
            }

            // A blocker is an entity already on this link as its tail that wants the direction the
            // traffic is not going, which is the case when it turns around. The private CanEnter
            // relaxes capacity and direction checks for it.
            bool isBlocker = LinkType() == Dorvetec.DorvetecEnums.LinkType.Bidirectional
                             && (object)entity.GetTailLink() == (object)this
                             && requestedDirection != Dorvetec.DorvetecEnums.TrafficDirection.Both
                             && !(requestedDirection == TrafficDirection());

            return this.CanEnter(entity, requestedDirection, isBlocker);
        }

        /// <summary>
        /// Determines whether the waiting traveler would be able to enter the link.
        /// </summary>
        public bool CanEnterFromQueue(LinkAvailability traveler)
        {
            // Waiting entities carry the direction stored when they were queued, and they are
            // never treated as blockers.
            return this.CanEnter(traveler.GetAssociatedObject(), traveler.GetDirection(), false);
        }

        private bool CanEnter(TravelingEntity entity, Dorvetec.DorvetecEnums.TrafficDirection direction, bool isBlocker)
        {
            // Only the blocking entity may pass while the link is blocked, and only when it is
            // re-entering as a blocker.
            if (BlockingEntity() != null) {
                if ((object)BlockingEntity() != (object)entity || !isBlocker) {
                    return false;
                }
            }

            // Entities with a FacilityRef already hold a reserved place, and a blocker is already
            // counted on the link, so each adds one back. For example, remaining 0 plus a
            // FacilityRef gives 1, which passes.
            if (GetRemainingCapacity() != int.MaxValue && GetRemainingCapacity() + (entity.FacilityRef != null ? 1 : 0) + (isBlocker ? 1 : 0) < 1) {
                return false;
            }

            // Rejects when the entity has no FacilityRef and the desired direction value is 3, or
            // whenever the requested direction is Both.
            if (entity.FacilityRef == null && GetDesiredDirectionState().ReadIntegerValue() == 3 || direction == Dorvetec.DorvetecEnums.TrafficDirection.Both) {
                return false;
            }
            // An entity whose speed is zero, that has a primary inlet and has no pending input,
            // cannot enter.
            if (((PopulationAgent)entity).ShouldReportStatistics().Speed() == 0d && entity.HasPrimaryInlet() && !entity.HasPendingInput()) {
                return false;
            }

            // Unidirectional links admit only Forward traffic and skip the traffic rules below.
            if (LinkType() == Dorvetec.DorvetecEnums.LinkType.Unidirectional) {
                return direction == Dorvetec.DorvetecEnums.TrafficDirection.Forward;
            }
            // Traffic already on or entering the link must move in the same direction.
            if (GetNumberOnLink() + QueuedCount() - (isBlocker ? 1 : 0) > 0
                && direction != TrafficDirection()) {
                return false;
            }

            // Traffic rules apply only to entities without a FacilityRef. Entities with a
            // reservation fall through to true.
            if (entity.FacilityRef == null) {
                switch (TrafficRule())
                {
                case Dorvetec.DorvetecEnums.TrafficDirectionRule.FirstInFirstOut:
                    if (GetEntryQueue().NumberInQueue == 0) {
                        return true;
                    }

                    // An entity not yet in the entry queue is judged against the queue's ranking.
                    // An entity already waiting may enter only when it is at the head of the
                    // queue.
                    if (entity.GetTransitionState() != Dorvetec.EntityLocationTransitionState.WaitingToTransferToLink) {
                        // A turning blocker may go ahead of the queue when the head is not a
                        // ridden entity.
                        if (isBlocker && !GetEntryQueue().GetItemQueue().Head().GetItem().GetAssociatedObject().IsRidden()) {
                            return true;
                        }
                        // Under FirstInFirstOut a newcomer must queue behind the others. Under
                        // LastInFirstOut it may go first.
                        Dorvetec.DorvetecEnums.QueueRanking enteringRanking = GetEntryQueue().GetItemQueue().Ranking();
                        switch (enteringRanking) {
                        case Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut:
                            return false;

                        case Dorvetec.DorvetecEnums.QueueRanking.LastInFirstOut:
                            return true;

                        case Dorvetec.DorvetecEnums.QueueRanking.SmallestValueFirst:
                        case Dorvetec.DorvetecEnums.QueueRanking.LargestValueFirst:
                            using (PooledRunSpace transientObject = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire((ObjectRunSpace)entity, (ElementRunSpace)this, ParentRunSpace, (RunSpaceTableCache)null)) {
                                // Ranking compares the newcomer's evaluated ranking expression
                                // with the head's stored rank, strictly. Under SmallestValueFirst
                                // a value of 3 beats a head rank of 5, but 5 does not.
                                double fValue = (double)routeLink.GetEntryRankingExpressionProperty().Evaluate(transientObject, ParentRunSpace);
                                double pValue = GetEntryQueue().GetItemQueue().Head().GetRank();
                                return GetEntryQueue().GetItemQueue().Ranking() == Dorvetec.DorvetecEnums.QueueRanking.SmallestValueFirst ? fValue < pValue : fValue > pValue;
                            }

                        default:
                            return true;
                        }
                    }

                    return (object)entity == (object)GetEntryQueue().GetItemQueue().Head().GetItem().GetAssociatedObject();

                // SameDirectionBypass lets an entity pass the queue when its direction is allowed.
                // Otherwise it passes only if every waiting traveler wants the same direction as
                // it does.
                case Dorvetec.DorvetecEnums.TrafficDirectionRule.SameDirectionBypass:
                    if (GetEntryQueue().NumberInQueue == 0) {
                        return true;
                    }

                    if (this.CanUseDirection(direction)) {
                        return true;
                    }

                    using (EntryQueue<LinkAvailability>.EntryEnumerator node = GetEntryQueue().GetItemQueue().CreateEnumerator()) {
                        while (node.MoveNext()) {
                            QueueEntry<LinkAvailability> loopNode = node.Current;
                            if (direction != loopNode.GetItem().GetDirection()) {
                                return false;
                            }
                        }
                    }
                    // Breaking out of the switch reaches the final return true, so an entity whose
                    // direction matches every waiting traveler may enter.
                    break;

                case Dorvetec.DorvetecEnums.TrafficDirectionRule.SameDirection:
                    return this.CanUseDirection(direction);
                }
            }

            return true;
        }

        /// <summary>
        /// Informs the link that the entity is finished with its transfer process and it can exit.
        /// </summary>
        /// <param name="entity"> The entity indicating it is ready to exit the link. </param>
        /// <param name="runSpace"> The run space of the transfer. </param>
        public void BeginTransfer(TravelingEntity entity, TokenRunSpace2 runSpace)
        {
            // A ridden entity that does not turn around by method 1 stays blocked while it cannot
            // reverse on its tail link. Every other entity is blocked when the link rejects it.
            bool stillBlocked = entity.IsRidden() && entity.GetDisplayPath().TurnaroundMethod() != Dorvetec.DorvetecEnums.NetworkTurnaroundMethod.ExitAndReenter
                                ? !entity.CanReverseOnTailLink()
                                : !this.CanEnter(entity);

            // Only ridden entities go through turnaround handling. Others go straight to
            // ContinueTransfer.
            if (entity.IsRidden()) {
                if (runSpace.TraceFlag) {
                    string text = string.Format(
                        ResourceStrings.TraceTransferStepEntitySelectedNetworkTurnaround(),
                        entity.HierarchicalName, entity.CurrentLocationDescriptionString, entity.GetDisplayPath().TurnaroundMethod());
                    runSpace.traceMethod(runSpace, ScopeKind.Scope0, text);
                }

                // For turnaround methods other than ExitAndReenter, the entity reverses in place
                // and never reaches ContinueTransfer.
                if (entity.GetDisplayPath().TurnaroundMethod() != Dorvetec.DorvetecEnums.NetworkTurnaroundMethod.ExitAndReenter) {
                    // A blocked reverse only raises a deadlock warning and returns, and the entity
                    // is left where it is.
                    if (stillBlocked) {
                        runSpace.runtimeWarningHandler(
                            runSpace.ParentRunSpace,
                            new RuntimeWarning("TransferStep_PotentialTransferDeadlockDetectedAtNode"),
                            runSpace,
                            ResourceStrings.Warning_TransferStep_NetworkTurnaroundAtNode_PotentialTransferDeadlockDetected_Heading,
                            string.Format(ResourceStrings.Warning_TransferStep_NetworkTurnaroundAtNode_PotentialTransferDeadlockDetected_Content,
                                          entity.CurrentNode.HierarchicalName, entity.HierarchicalName, entity.GetDisplayPath().TurnaroundMethod()),
                            (string)null);
                        return;
                    }

                    entity.ReverseTraversal();
                    return;
                }

                // Turn around at the current location
                entity.RotateInPlace();
                // In deferred dispatch mode, the rest of the transfer runs as a ready event at the
                // current time, after the in-place rotation. OnTransferEvent unpacks the tuple.
                if (this.GetModelContext().GetDispatchMode() == Constraints.Calendar.DispatchMode.Deferred) {
                    CalendarEvent transferEvent = this.GetModelContext().Pool().Rent();
                    transferEvent.SetPriority(this.GetModelContext().CurrentHours());
                    transferEvent.SetPayload(System.Tuple.Create(entity, runSpace, stillBlocked));
                    transferEvent.SetCallback(new TableRowHandler(this.OnTransferEvent));
                    this.GetModelContext().EnqueueReady(transferEvent);
                    return;
                }
            }

            // stillBlocked was computed before any rotation, and the deferred path reuses that
            // same value.
            this.ContinueTransfer(entity, runSpace, stillBlocked);
        }

        /// <summary>
        /// Either queues the entity to wait for the link or lets it continue onto the link.
        /// </summary>
        /// <param name="entity"> The entity indicating it is ready to exit the link. </param>
        /// <param name="runSpace"> The run space of the transfer. </param>
        /// <param name="stillBlocked"> Whether the entity is still blocked from entering the link. </param>
        private void ContinueTransfer(TravelingEntity entity, TokenRunSpace2 runSpace, bool stillBlocked)
        {
            // A blocked entity is marked WaitingToTransferToLink before it joins the queue. The
            // check after the queue attempt relies on that mark.
            if (stillBlocked) {
                entity.SetTransitionState(Dorvetec.EntityLocationTransitionState.WaitingToTransferToLink);

                if (runSpace.TraceFlag) {
                    string text = string.Format(
                        ResourceStrings.TraceTransferStepEntityWaitingToEnterLink(),
                        entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
                    runSpace.traceMethod(runSpace, ScopeKind.Scope0, text);
                }

                // The LinkAvailability ties the transfer run space, the entity and this link
                // together. It is ranked in the entry queue by the current time.
                LinkAvailability traveler = ((ElementRunSpace)runSpace).GetRunContext().GetLinkAvailabilityPool().Acquire(runSpace, entity, this);
                GetEntryQueue().InsertItemWithRank(((ElementRunSpace)runSpace).GetRunContext().linkAvailabilityPopulation.Acquire(traveler), runSpace.GetModelContext().CurrentHours());
                // A ridden entity triggers an immediate queue attempt, which may release it at
                // once through ExitLinkTransfer.
                if (entity.IsRidden()) {
                    TryAdvanceQueue();
                }

                // If the entity is still waiting after that, the node it stands on is asked to
                // warn about a possible transfer deadlock.
                if (entity.GetTransitionState() == Dorvetec.EntityLocationTransitionState.WaitingToTransferToLink) {
                    entity.CurrentNode?.WarnOnTransferDeadlock(runSpace, entity, this);
                }
            }
            else {
                // A direct entry resets the entry queue statistics before the transfer.
                GetEntryQueue().ClearStatistics();
                this.ExitLinkTransfer(entity, runSpace);
            }
        }

        private void RemoveFromFlowQueue(TravelingEntity entity)
        {
            // The neighbor is read before the removal, because after it the leading entry's
            // GetNext link may no longer lead to it.
            TravelingEntity entityBeforeEntityRemoved = entity.GetLeadingEdgeEntry().GetNext()?.GetItem().Entity;
            GetFlowQueue().Remove(entity.GetLeadingEdgeEntry());

            // If the removed entry was the resume point for ScheduleNextExit, the resume point
            // moves to the entry before it.
            if ((object)headEntry == (object)entity.GetLeadingEdgeEntry()) {
                headEntry = entity.GetLeadingEdgeEntry().GetPrevious();
            }

            // The neighbor that was next to the removed entry re-checks collisions, since the gap
            // in front of it has changed.
            if (entityBeforeEntityRemoved != null && (object)entityBeforeEntityRemoved != (object)entity) {
                entityBeforeEntityRemoved.DetectCollisions();
            }

            // Flow totals are recomputed on the old link after the removal.
            this.UpdateFlowTotals(entity);
        }

        /// <summary>
        /// Handles the completion of the transfer of an entity onto this link.
        /// </summary>
        /// <param name="entity"> The entity being transferred. </param>
        /// <param name="runSpace"> The run space the entity was in while transferring. </param>
        public void ExitLinkTransfer(TravelingEntity entity, TokenRunSpace2 runSpace)
        {
            if (runSpace.TraceFlag) {
                string text = string.Format(
                    ResourceStrings.TraceTransferStepEntityTransferringOntoLink(),
                    entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
                runSpace.traceMethod(runSpace, ScopeKind.Scope0, text);
            }

            // The tail link is read before EnterLink, so it still names the link the entity is
            // leaving.
            LinkElement2 previousLink = entity.GetTailLink();
            bool wasSuspended = false;
            bool hadReservedLink = false;
            // An entity coming from another link loses its leading edge there first. Its suspended
            // and reserved-link flags are kept so they can be restored afterwards.
            if (previousLink != null && entity.IsEntering()) {
                wasSuspended = entity.IsSuspended();
                hadReservedLink = entity.GetReservedLink() != null;
                previousLink.RemoveFromFlowQueue(entity);
            }
            else {
                entity.ResourceState();
            }

            // The leading edge joins this link's flow queue ranked by the current hour.
            GetFlowQueue().Insert(entity.GetLeadingEdgeEntry(), this.GetModelContext().CurrentHours());

            // The entering flag is cleared before the flow totals run.
            entity.SetEntering(false);
            entity.SetRefreshesCostCenter(false);
            this.UpdateFlowTotals(entity);

            // From the start node, travel begins on segment 0 in the segment's own direction, and
            // the default destination is the end node.
            if ((object)entity.CurrentNode == (object)StartNode()) {
                entity.linkIndex = 0;
                // The guard avoids indexing unitDirections on a link with no segments.
                if (routeLink.segmentCount > 0) {
                    ((PopulationAgent)entity).ShouldReportStatistics().SetPoint(routeLink.unitDirections[0]);
                }
                if (entity.DestinationNode == null || entity.HasDestinationFlag()) {
                    entity.DestinationNode = EndNode();
                }
            }
            else {
                // From the end node, travel begins on the last segment with its unit direction
                // negated, and the default destination is the start node.
                entity.linkIndex = routeLink.segmentCount - 1;
                if (routeLink.segmentCount > 0) {
                    Direction3D direction = routeLink.unitDirections[entity.linkIndex];
                    Direction3D reversed = new Direction3D(-direction.X, -direction.Y, -direction.Z);
                    ((PopulationAgent)entity).ShouldReportStatistics().SetPoint(reversed);
                }
                if (entity.DestinationNode == null || entity.HasDestinationFlag()) {
                    entity.DestinationNode = StartNode();
                }
            }

            // The entity becomes the blocker for the length of the transfer. CanEnter then refuses
            // others, and TryAdvanceQueue releases nobody until ReleaseBlockingEntity or an exit
            // clears it.
            this.SetBlockingEntity(entity);

            // Subscribers of the transferring event run before the transfer-in state is raised to
            // 1.
            BlockingEntity().GetTransferringEvent().Raise((ObjectRunSpace)BlockingEntity());
            GetTransferInState().SetIntegerValue(1);

            // EnterLink may leave another link as the tail. In that case the scheduling below is
            // skipped.
            entity.EnterLink(this);

            if ((object)entity.GetTailLink() != (object)this) {
                return;
            }

            // When no leading edge is active, the release is timed for the full link length,
            // counting down at the entity's speed.
            if (entity.AllLeadingEdgesIdle()) {
                this.ScheduleMovement(base.SizeLength(), -((PopulationAgent)entity).ShouldReportStatistics().Speed(), entity.GetLeadingEdgeEntry());
            }

            // Exit schedules are refreshed on the tail link and, when it differs, on the head
            // link, because both flow queues have changed.
            entity.GetTailLink().ScheduleNextExit();
            if ((object)entity.GetHeadLink() != (object)entity.GetTailLink()) {
                entity.GetHeadLink().ScheduleNextExit();
            }

            // Collisions are checked and neighbors told only after the entry is in the flow queue.
            entity.DetectCollisions();
            entity.NotifyNeighbors();

            // A suspended entity that has come to a stop keeps its rate tied to the link it came
            // from.
            if (wasSuspended && ((PopulationAgent)entity).ShouldReportStatistics().Speed() == 0d) {
                entity.SetRateLink(previousLink);
            }

            // A reservation held on the previous link moves to this link when the entity is
            // scheduled.
            if (hadReservedLink && entity.IsScheduled()) {
                entity.SetReservedLink(this);
            }
        }

        /// <summary>
        /// Releases the entity that is blocking the link.
        /// </summary>
        public void ReleaseBlockingEntity()
        {
            if (BlockingEntity() != null) {
                bool onThisLink = false;
                // Station and container exits apply only when this link is among the links of the
                // blocker's current segment.
                foreach (LinkElement2 link in BlockingEntity().linksOnSegment) {
                    if ((object)link == (object)this) {
                        onThisLink = true;
                        break;
                    }
                }
                if (onThisLink) {
                    // The entity leaves its station unless it is the station's pending entity, and
                    // then its cost is updated against the site objects run space.
                    if (BlockingEntity().GetStationRef() != null && (object)BlockingEntity().GetStationRef().PendingEntity() != (object)BlockingEntity()) {
                        BlockingEntity().GetStationRef().ExitStation(BlockingEntity());
                        BlockingEntity().UpdateCost(0d, 0d, (ObjectRunSpace)((ElementRunSpace)this).GetRunContext().SiteObjectsRunSpace());
                    }
                    BlockingEntity().GetContainerRef()?.ExitElement(BlockingEntity());
                }
                // Subscribers of the transferred event run before the blocker is cleared, so
                // during the event BlockingEntity still returns the entity.
                BlockingEntity().GetTransferredEvent().Raise((ObjectRunSpace)BlockingEntity());
                this.SetBlockingEntity(null);
                // Clearing the blocker opens the link, so the next waiting traveler is tried right
                // away.
                TryAdvanceQueue();
            }
        }

        /// <summary>
        /// Cancel handler for the entry queue. It detaches the waiting traveler from the queue,
        /// unsubscribes its token from both transfer events, releases the token, resets the
        /// entity's transition state, tells its station and returns the LinkAvailability to its
        /// pool.
        /// </summary>
        private static void CancelEnteringTraveler(ExecutionContext context, QueueEntry<LinkAvailability> entry)
        {
            LinkAvailability traveler = entry.GetItem();

            // Removal comes first, so the entry is gone from the queue before any of the callbacks
            // below could look at it.
            entry.RemoveFromParentQueueState(false);
            traveler.GetAssociatedObject().GetTransferringEvent().UnsubscribeFor((ExecutionContext)traveler.GetToken());
            traveler.GetAssociatedObject().GetTransferredEvent().UnsubscribeFor((ExecutionContext)traveler.GetToken());

            traveler.GetToken().GetOwner().ReleaseToken(traveler.GetToken());

            traveler.GetAssociatedObject().SetTransitionState(Dorvetec.EntityLocationTransitionState.None);
            traveler.GetAssociatedObject().GetStationRef()?.OnEntityLeft(traveler.GetAssociatedObject());
            traveler.Release();
        }

        /// <summary>
        /// Determines whether a traveler waiting for this link comes from the given link.
        /// </summary>
        /// <param name="link"> The link that is asking to traverse. </param>
        /// <returns> True if the given link is blocked by this link. </returns>
        public bool IsBlockedBy(LinkElement2 link)
        {
            // The flag marks this link as being scanned. A recursive call that reaches it again is
            // skipped, which stops cycles between bidirectional links.
            this.SetInBlockingCheck(true);
            using (EntryQueue<LinkAvailability>.EntryEnumerator node = GetEntryQueue().GetItemQueue().CreateEnumerator()) {
                while (node.MoveNext()) {
                    TravelingEntity entity = node.Current.GetItem().GetAssociatedObject();
                    // Returns true when a waiting traveler came directly from the given link. For
                    // example, if B's queue holds an entity from C and C's queue holds one from D,
                    // then B.IsBlockedBy(D) is true.
                    if ((object)entity.GetTailLink() == (object)link) {
                        this.SetInBlockingCheck(false);
                        return true;
                    }

                    // Recursion follows only bidirectional tail links not already being scanned.
                    if (entity.GetTailLink() != null
                        && entity.GetTailLink().LinkType() == Dorvetec.DorvetecEnums.LinkType.Bidirectional
                        && !entity.GetTailLink().IsInBlockingCheck()
                        && entity.GetTailLink().IsBlockedBy(link)) {
                        this.SetInBlockingCheck(false);
                        return true;
                    }
                }
            }
            // The flag is cleared on every exit path so that later scans can visit this link
            // again.
            this.SetInBlockingCheck(false);
            return false;
        }

        /// <summary>
        /// Turns the entity around on the link and places it back on the link.
        /// </summary>
        /// <param name="entity"> The entity that turns around. </param>
        public void TurnAround(TravelingEntity entity)
        {
            // The pending release is cancelled and the resume point cleared, because the entity's
            // edge order and direction are about to change.
            ClearMovementSchedule();

            headEntry = null;
            // Flips the traffic direction, or, for a FacilityRef entity, only gives back its
            // queued place.
            this.ReverseTraveler(entity);

            // The rest runs only when this link is the entity's tail. Otherwise only the cancel
            // and flip above take effect.
            if ((object)entity.GetTailLink() == (object)this) {
                // With one link on the segment the entity's position is its own length. Otherwise
                // the lengths of its other links are subtracted.
                if (entity.linksOnSegment.Count == 1) {
                    ((PopulationAgent)entity).ShouldReportStatistics().Assign(((ObjectRunSpace)entity).SizeLength());
                }
                else {
                    ((PopulationAgent)entity).ShouldReportStatistics().Assign(((ObjectRunSpace)entity).SizeLength() - entity.GetLinkLengthSum());
                }

                int lastSegmentIndex = routeLink.segmentCount - 1;
                LocationData coordinate;
                // Going forward, the segment is found by walking cumulative segment ends. For ends
                // [4, 10, 15] and position 7, it stops on segment 1 with 3 left, measured from
                // vertex 0.
                if (TrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Forward) {
                    entity.linkIndex = 0;

                    double sectionLength = SegmentLengths()[0];
                    double remainingDistance = ((PopulationAgent)entity).ShouldReportStatistics().Position();
                    // The loop stops at the last segment, so a position beyond the final end still
                    // maps onto it.
                    while (entity.linkIndex < lastSegmentIndex && ((PopulationAgent)entity).ShouldReportStatistics().Position() > SegmentLengths()[entity.linkIndex]) {
                        remainingDistance -= sectionLength;
                        entity.linkIndex++;
                        sectionLength = SegmentLengths()[entity.linkIndex] - SegmentLengths()[entity.linkIndex - 1];
                    }
                    ((PopulationAgent)entity).ShouldReportStatistics().SetPoint(routeLink.unitDirections[entity.linkIndex]);

                    // Segment 0 starts at the start node. A later segment starts at the vertex
                    // before it.
                    if (entity.linkIndex == 0) {
                        coordinate = StartNode().Location + ((PopulationAgent)entity).ShouldReportStatistics().RateVector() * remainingDistance;
                    }
                    else {
                        coordinate = routeLink.vertices[entity.linkIndex - 1] + ((PopulationAgent)entity).ShouldReportStatistics().RateVector() * remainingDistance;
                    }

                    if (entity.DestinationNode == null || entity.HasDestinationFlag()) {
                        entity.DestinationNode = EndNode();
                    }
                }
                else {
                    // In reverse the position is measured from the end. For ends [4, 10, 15] and
                    // position 7, it stops on segment 1 with 2 left, measured back from vertex 1,
                    // which is 8 from the start.
                    entity.linkIndex = lastSegmentIndex;

                    double sectionLength = entity.linkIndex == 0 ? SegmentLengths()[0] : SegmentLengths()[entity.linkIndex] - SegmentLengths()[entity.linkIndex - 1];
                    double remainingDistance = ((PopulationAgent)entity).ShouldReportStatistics().Position();
                    // The loop walks back while the position lies beyond the end of the segment
                    // before, and never goes below segment 0.
                    while (entity.linkIndex > 0
                           && ((PopulationAgent)entity).ShouldReportStatistics().Position() > base.SizeLength() - SegmentLengths()[entity.linkIndex - 1]) {
                        remainingDistance -= sectionLength;
                        entity.linkIndex--;
                        sectionLength = entity.linkIndex == 0 ? SegmentLengths()[0] : SegmentLengths()[entity.linkIndex] - SegmentLengths()[entity.linkIndex - 1];
                    }
                    // Reverse travel uses the negated unit direction of the segment.
                    Direction3D unitVector = routeLink.unitDirections[entity.linkIndex];
                    ((PopulationAgent)entity).ShouldReportStatistics().SetPoint(-unitVector);

                    // The last segment is measured from the end node. Others are measured from the
                    // vertex at their own end.
                    if (entity.linkIndex == lastSegmentIndex) {
                        coordinate = EndNode().Location + ((PopulationAgent)entity).ShouldReportStatistics().RateVector() * remainingDistance;
                    }
                    else {
                        coordinate = routeLink.vertices[entity.linkIndex] + ((PopulationAgent)entity).ShouldReportStatistics().RateVector() * remainingDistance;
                    }

                    if (entity.DestinationNode == null || entity.HasDestinationFlag()) {
                        entity.DestinationNode = StartNode();
                    }
                }

                // The entity is placed at the computed point as a link location, with zero elapsed
                // movement.
                entity.MoveToLocationChecked(ParentRunSpace,
                    Dorvetec.EntityLocationType.Link,
                    coordinate,
                    0d,
                    entity.GetHoldingCostRate(),
                    false);

                // The release is timed for the distance still ahead, counting down at the entity's
                // speed.
                this.ScheduleMovement(base.SizeLength() - ((PopulationAgent)entity).ShouldReportStatistics().Position(), -((PopulationAgent)entity).ShouldReportStatistics().Speed(), entity.GetLeadingEdgeEntry());

                entity.DetectCollisions();

                // As in ExitLinkTransfer, the turning entity blocks the link and raises the
                // transfer-in state.
                this.SetBlockingEntity(entity);

                GetTransferInState().SetIntegerValue(1);

                // The OnTurnedAround process runs before the entity is activated.
                this.FireOnTurnedAround(entity);

                entity.Activate();
            }
        }

        /// <summary>
        /// Callback for changes of the traveler capacity.
        /// </summary>
        private void OnCapacityChanged(StateInstance state)
        {
            // A negative capacity is warned about and reset to 0. That reset may notify this
            // handler again with the corrected value.
            if (GetCurrentTravelerCapacityState().Operations() < 0d) {
                runtimeWarningHandler(
                    ParentRunSpace,
                    new RuntimeWarning("Link_InvalidTravelerCapacityAssignment"),
                    (TokenRunSpace2)null,
                    string.Format(
                        ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedHeading,
                        GetCurrentTravelerCapacityState().GetHierarchicalName(), GetCurrentTravelerCapacityState().Operations()),
                    ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedContent,
                    (string)null);
                // Only a changed value is written, so setting 0 when it is already 0 causes no
                // further notification.
                GetCurrentTravelerCapacityState().SetDoubleIfChanged(0d);
            }

            // The remaining capacity is recomputed on every change, whether the capacity went up
            // or down.
            this.SetRemainingCapacity(ComputeRemainingCapacity());

            // Only a rise tries the queue. For example, going from 2 to 4 advances the queue,
            // while 4 to 2 only updates the count.
            bool capacityIncreased = GetCurrentTravelerCapacityState().Operations() > previousCapacity;
            previousCapacity = GetCurrentTravelerCapacityState().Operations();
            if (capacityIncreased) {
                TryAdvanceQueue();
            }
        }

        public EntryQueue<TravelerEdgeNode> GetFlowQueue()
        {
            return flowQueue;
        }

        private void SetFlowQueue(EntryQueue<TravelerEdgeNode> queue)
        {
            flowQueue = queue;
        }

        public CrossingScheduler MovementEvent()
        {
            return movementEvent;
        }

        private void SetMovementEvent(CrossingScheduler scheduler)
        {
            movementEvent = scheduler;
        }

        /// <summary>
        /// Schedules the release of the given flow queue entry.
        /// </summary>
        public void ScheduleMovement(double releaseDistance, double rate, object payload)
        {
            // The distance state starts at releaseDistance and moves at the given rate. Callers
            // pass the negated speed, so the distance shrinks toward zero.
            GetDistanceFromFirstEdgeToEndState().SetPositionAndVelocity(releaseDistance, rate);

            // HandleMovementEvent fires when the distance crosses 0 going down. For a position of
            // 10 and a rate of -2, that happens after 5 time units if the rate stays constant.
            MovementEvent().Schedule(0d, Dorvetec.DorvetecEnums.CrossDirection.Negative, releaseHandler, payload, compareReleaseNode, (System.Func<object, int>)null, false);
        }

        public void ClearMovementSchedule()
        {
            // NaN position and velocity keep the distance state from crossing zero. The pending
            // crossing is also cancelled.
            GetDistanceFromFirstEdgeToEndState().SetPositionAndVelocity(double.NaN, double.NaN);

            MovementEvent().Cancel();
        }

        /// <summary>
        /// Comparer passed to the scheduler for the payload. It returns 2 for an edge of type 0
        /// whose entity speed is infinite, and 3 for every other edge.
        /// </summary>
        private int CompareReleaseNode(object payload)
        {
            TravelerEdgeNode edge = (payload as QueueEntry<TravelerEdgeNode>).GetItem();
            if ((int)edge.EdgeType == 0 && double.IsInfinity(((PopulationAgent)edge.Entity).ShouldReportStatistics().Speed())) {
                return 2;
            }
            return 3;
        }

        public void HandleMovementEvent(CalendarEvent calendarEvent)
        {
            // The payload is always the flow queue entry given to ScheduleMovement.
            QueueEntry<TravelerEdgeNode> entry = calendarEvent.Payload() as QueueEntry<TravelerEdgeNode>;
            TravelerEdgeNode edge = entry.GetItem();
            // An entity that no longer has a tail link has already left, and the crossing is
            // ignored.
            if (edge.Entity.GetTailLink() == null) {
                return;
            }
            // An edge of type 0 reaching the end goes to HandleReachedEnd, and the resume point
            // moves to that entry.
            if ((int)edge.EdgeType == 0) {
                headEntry = entry;
                this.HandleReachedEnd(edge.Entity);
                return;
            }
            // A volume-source entity whose profile runs past the current time is stopped at speed
            // 0 while it is still on this link.
            if (edge.Entity.HasVolumeSource()
                && (object)edge.Entity.GetTailLink() == (object)this
                && edge.Entity.GetProfileDuration() > this.GetModelContext().CurrentHours()) {
                ((PopulationAgent)edge.Entity).ShouldReportStatistics().SetSpeed(0d);
            }
            // A volume-source entity still entering also loses its leading entry here, through
            // RemoveFromFlowQueue.
            if (edge.Entity.HasVolumeSource()
                && (object)edge.Entity.GetTailLink() == (object)this
                && edge.Entity.IsEntering()) {
                this.RemoveFromFlowQueue(edge.Entity);
            }
            // The entity behind the trailing edge is read before the edge is removed from the
            // queue.
            TravelingEntity trailingEntity = null;
            if (edge.Entity.GetTrailingEdgeEntry().GetNext() != null) {
                trailingEntity = edge.Entity.GetTrailingEdgeEntry().GetNext().GetItem().Entity;
            }

            GetFlowQueue().Remove(edge.Entity.GetTrailingEdgeEntry());

            // If that follower is now on the link the exiting entity heads into, it is moved ahead
            // by this link's length and released from this link when it was standing on it.
            if (trailingEntity != null
                && (object)trailingEntity.GetTailLink() == (object)edge.Entity.GetHeadLink()) {
                if (trailingEntity.IsScheduled()) {
                    ((PopulationAgent)trailingEntity).ShouldReportStatistics().Advance(base.SizeLength());
                    if (trailingEntity.IsStandingOnLink()) {
                        trailingEntity.ReleaseFromLink(this);
                    }
                }

                trailingEntity.DetectCollisions();
            }

            // After the exit, the schedule is cleared when the link is empty, or rescheduled for
            // the next edge.
            edge.Entity.ExitLink(this);
            if (GetNumberOnLink() == 0) {
                this.ClearMovementSchedule();
            }
            else {
                this.ScheduleNextExit();
            }

            // An entity that still has links on its segment moves on to the next one. Otherwise
            // GetObjectLevel is called.
            if (edge.Entity.linksOnSegment.Count > 0) {
                edge.Entity.EnterNewLink();
            }
            else {
                edge.Entity.GetObjectLevel();
            }

            // The blocker is cleared only when the exiting entity was the blocker, and then the
            // queue is tried.
            if ((object)BlockingEntity() == (object)edge.Entity) {
                this.SetBlockingEntity(null);
            }

            TryAdvanceQueue();
        }

        public void HandleReachedEnd(TravelingEntity entity)
        {
            // An entity waiting on a redirect event ignores end crossings until ContinueOnLink
            // clears its record.
            if (this.IsRedirected(entity)) {
                return;
            }

            // The entity's node becomes the end it was heading to, taken from the traffic
            // direction.
            if (TrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Forward) {
                entity.CurrentNode = EndNode();
            }
            else {
                entity.CurrentNode = StartNode();
            }

            entity.SetEntering(true);

            // The speed on arrival is saved. ContinueOnLink compares against it to decide whether
            // collisions need a new check.
            double travelSpeed = ((PopulationAgent)entity).ShouldReportStatistics().Speed();
            entity.SetSizeHeight(travelSpeed);

            // The entity is placed at the node's location as an end-of-link location.
            entity.MoveToLocationChecked(ParentRunSpace,
                Dorvetec.EntityLocationType.EndOfLink,
                entity.CurrentNode.Location,
                0d,
                entity.GetHoldingCostRate(),
                false);

            // Networks are told the link's queue changed before the OnReachedEnd process runs.
            if (GetNetworkRunSpaces() != null) {
                foreach (NetworkRunSpace entry in GetNetworkRunSpaces()) {
                    entry?.HandleLinkQueueChanged(this);
                }
            }

            this.FireOnReachedEnd(entity);

            entity.Activate();

            entity.EnsureVolumeTimer();

            // In deferred dispatch mode, the redirect or continue step runs as a ready event at
            // the current time, with the saved speed in the payload.
            if (this.GetModelContext().GetDispatchMode() == Constraints.Calendar.DispatchMode.Deferred) {
                CalendarEvent continueEvent = this.GetModelContext().Pool().Rent();
                continueEvent.SetPriority(this.GetModelContext().CurrentHours());
                continueEvent.SetPayload(System.Tuple.Create(entity, travelSpeed));
                continueEvent.SetCallback(new TableRowHandler(this.OnContinueEvent));
                this.GetModelContext().EnqueueReady(continueEvent);
                return;
            }

            // Only a suspended entity that is standing on the link can be redirected. All others
            // continue at once.
            bool redirected = false;
            if (entity.IsSuspended() && entity.IsStandingOnLink()) {
                redirected = this.TryRedirect(entity, travelSpeed);
            }
            if (!redirected) {
                this.ContinueOnLink(entity, travelSpeed);
            }
        }

        /// <summary>
        /// The set is created on first use. Adding an entity already present changes nothing.
        /// </summary>
        private void AddRedirectedEntity(TravelingEntity entity)
        {
            if (redirectedEntities == null) {
                redirectedEntities = new System.Collections.Generic.HashSet<TravelingEntity>();
            }
            redirectedEntities.Add(entity);
        }

        private void RemoveRedirectedEntity(TravelingEntity entity)
        {
            redirectedEntities?.Remove(entity);
        }

        /// <summary>
        /// With no set yet, no entity is redirected.
        /// </summary>
        private bool IsRedirected(TravelingEntity entity)
        {
            return redirectedEntities?.Contains(entity) ?? false;
        }

        /// <summary>
        /// Delays the entity until the leading entity on the link releases it.
        /// </summary>
        /// <param name="entity"> The entity that may have to wait. </param>
        /// <param name="travelSpeed">
        /// The current travel speed of the entity.
        /// It is restored when the entity continues on this link.
        /// </param>
        /// <returns> False if the entity does not have to wait. </returns>
        private bool TryRedirect(TravelingEntity entity, double travelSpeed)
        {
            // Only the head of the flow queue is looked at. It must have a volume source, be
            // suspended and be a different entity.
            TravelingEntity leadingEntity = GetFlowQueue().Head()?.GetItem().Entity;
            if (leadingEntity != null
                && leadingEntity.HasVolumeSource()
                && (object)leadingEntity != (object)entity
                && leadingEntity.IsSuspended()) {
                // The leading entity's profile duration is used as the release time. It must be
                // positive and not before the current time.
                double releaseTime = leadingEntity.GetProfileDuration();
                if (releaseTime > 0d
                    && releaseTime >= this.GetModelContext().CurrentHours()) {
                    CalendarEvent redirectEvent = this.GetModelContext().Pool().Rent();
                    // Unlike the deferred events, this one is scheduled at the release time
                    // itself, and OnRedirectEvent continues the entity then.
                    redirectEvent.SetPriority(releaseTime);
                    redirectEvent.SetPayload(System.Tuple.Create(entity, travelSpeed));
                    redirectEvent.SetCallback(new TableRowHandler(this.OnRedirectEvent));
                    this.GetModelContext().Schedule(redirectEvent);
                    // The entity is recorded after its event is scheduled, and ContinueOnLink
                    // clears the record, so HandleReachedEnd ignores it in between.
                    this.AddRedirectedEntity(entity);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lets the entity continue at the end of the link.
        /// </summary>
        /// <param name="entity"> The entity at the end of the link. </param>
        /// <param name="travelSpeed">
        /// The travel speed of the entity when it reached the end of the link.
        /// </param>
        private void ContinueOnLink(TravelingEntity entity, double travelSpeed)
        {
            // An entity still entering with this link as its tail gets its rate or reservation
            // settled. Entities already past that point only get a new exit schedule.
            if ((object)entity.GetTailLink() == (object)this
                && entity.IsEntering()) {
                // A suspended entity without a volume source takes its rate from this link, and
                // one with a volume source updates its link movement. A non-suspended entity
                // reserves the link.
                if (entity.IsSuspended()) {
                    if (!entity.HasVolumeSource()) {
                        entity.SetRateLink(this);
                    }
                    else {
                        entity.UpdateLinkMovement(this);
                    }
                }
                else {
                    entity.SetReservedLink(this);
                }
            }

            ScheduleNextExit();

            // A speed change while at the end triggers new collision and neighbor checks. An
            // unchanged speed skips them.
            if (((PopulationAgent)entity).ShouldReportStatistics().Speed() != travelSpeed) {
                entity.DetectCollisions();
                entity.NotifyNeighbors();
            }
            // The redirect record is cleared last, so HandleReachedEnd keeps ignoring the entity
            // until this point.
            this.RemoveRedirectedEntity(entity);
        }

        public void ScheduleNextExit()
        {
            // The scan starts at the saved resume point, or at the flow queue head when none is
            // saved.
            QueueEntry<TravelerEdgeNode> entry = headEntry ?? GetFlowQueue().Head();
            while (entry != null) {
                TravelerEdgeNode edge = entry.GetItem();
                if (edge?.Entity == null) {
                    ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorFailedToUpdateLinkLeadingEdge(), ((ElementRunSpace)this).GetDisplayPath()));
                }
                // Type-0 edges of entities still entering are skipped. The first other edge gets
                // the release.
                if (edge.Entity.IsEntering() && (int)edge.EdgeType == 0) {
                    entry = entry.GetNext();
                }
                else {
                    // That edge's distance and its entity's negated speed set the next crossing.
                    this.ScheduleMovement(edge.Entity.GetEdgeDistance(edge.EdgeType), -((PopulationAgent)edge.Entity).ShouldReportStatistics().Speed(), entry);
                    // The resume point becomes the entry before the scheduled one (GetPrevious).
                    headEntry = entry.GetPrevious();
                    break;
                }
            }
            // If no edge qualifies, the crossing is cleared so that no stale release fires.
            if (entry == null) {
                ClearMovementSchedule();
            }
        }

        /// <summary>
        /// Removes an entity from the link.
        /// </summary>
        /// <param name="entity"> The entity that leaves the link. </param>
        public void RemoveTraveler(TravelingEntity entity)
        {
            TravelerEdgeNode leadingEdge = null;
            TravelerEdgeNode trailingEdge = null;
            // The leading entry is removed only when this link is the tail and the entity spans no
            // other link. The entry after it is noted first.
            if ((object)entity.GetTailLink() == (object)this
                && entity.linksOnSegment.Count == 1) {
                QueueEntry<TravelerEdgeNode> next = entity.GetLeadingEdgeEntry().GetNext();
                if (next != null) {
                    leadingEdge = next.GetItem();
                }

                // If the removed entry was the resume point, ScheduleNextExit starts from the head
                // again.
                if ((object)headEntry == (object)entity.GetLeadingEdgeEntry()) {
                    headEntry = null;
                }

                GetFlowQueue().Remove(entity.GetLeadingEdgeEntry());
                entity.UpdateLogResourceUsage();
            }

            // The trailing entry is removed when this link is the head, and the entry after it is
            // noted first.
            if ((object)entity.GetHeadLink() == (object)this
                && entity.GetTrailingEdgeEntry() != null) {
                QueueEntry<TravelerEdgeNode> next = entity.GetTrailingEdgeEntry().GetNext();
                if (next != null) {
                    trailingEdge = next.GetItem();
                }

                GetFlowQueue().Remove(entity.GetTrailingEdgeEntry());
                entity.GetObjectLevel();
            }

            // The node the entity leaves is the start node under Forward traffic, and the end node
            // otherwise.
            TransferNode exitNode = TrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Forward ? StartNode() : EndNode();
            entity.LeaveNode(exitNode);
            entity.ExitLink(this);

            // A following type-0 edge is released from this link, since the edge in front of it is
            // gone.
            if (trailingEdge != null && (int)trailingEdge.EdgeType == 0) {
                trailingEdge.Entity.ReleaseFromLink(this);
            }

            // The exit is rescheduled before the neighbors re-check collisions.
            ScheduleNextExit();

            // Each neighbor re-checks collisions at most once. The trailing neighbor is skipped
            // when it is the same node as the leading one.
            if (leadingEdge != null && leadingEdge.Entity != null
                && (object)leadingEdge.Entity != (object)entity) {
                leadingEdge.Entity.DetectCollisions();
            }

            if (trailingEdge != null && (object)trailingEdge.Entity != (object)entity
                && (object)trailingEdge != (object)leadingEdge) {
                trailingEdge.Entity.DetectCollisions();
            }

            if ((object)BlockingEntity() == (object)entity) {
                this.SetBlockingEntity(null);
            }

            this.UpdateFlowTotals(entity);

            // Ridden entities do not advance the queue here. Their queue handling runs through
            // ContinueTransfer and TryAdvanceQueue.
            if (!entity.IsRidden()) {
                TryAdvanceQueue();
            }
        }

        private void OnDirectionChanged(StateInstance state)
        {
            // A value outside the TrafficDirection enum is reported, but processing continues with
            // networks notified and the queue tried.
            if (!System.Enum.IsDefined(typeof(Dorvetec.DorvetecEnums.TrafficDirection), GetDesiredDirectionState().ReadIntegerValue())) {
                ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorLinkInvalidDesiredDirectionAssignment(),
                                           GetDesiredDirectionState().ReadIntegerValue(), GetDesiredDirectionState().GetHierarchicalName()));
            }

            if (GetNetworkRunSpaces() != null) {
                foreach (NetworkRunSpace entry in GetNetworkRunSpaces()) {
                    // Networks get HandleLinkAdded for a desired-direction change.
                    entry?.HandleLinkAdded(this);
                }
            }

            TryAdvanceQueue();
        }

        public bool CanUseDirection(Dorvetec.DorvetecEnums.TrafficDirection direction)
        {
            // Desired direction value 3 admits only Both. Value 2 forbids Forward, value 1 forbids
            // Reverse, and Either needs any value but 3. Any other requested direction is refused.
            switch (direction)
            {
                case Dorvetec.DorvetecEnums.TrafficDirection.Both:
                    if (GetDesiredDirectionState().ReadIntegerValue() != 3)
                        return false;
                    break;
                case Dorvetec.DorvetecEnums.TrafficDirection.Either:
                    if (GetDesiredDirectionState().ReadIntegerValue() == 3)
                        return false;
                    break;
                case Dorvetec.DorvetecEnums.TrafficDirection.Forward:
                    if (GetDesiredDirectionState().ReadIntegerValue() == 2 || GetDesiredDirectionState().ReadIntegerValue() == 3)
                        return false;
                    break;
                case Dorvetec.DorvetecEnums.TrafficDirection.Reverse:
                    if (GetDesiredDirectionState().ReadIntegerValue() == 1 || GetDesiredDirectionState().ReadIntegerValue() == 3)
                        return false;
                    break;
                default:
                    return false;
            }

            return true;
        }

        #endregion

        #region Movement Handling

        public override bool HasMovementCharacteristics
        {
            get { return true; }
        }

        public override int CurrentNumberMovementSuspensions
        {
            get { return this.movementSuspensions; }
        }

        /// <summary>
        /// Adds one to the number of movement suspensions.
        /// </summary>
        public override void SuspendMovement()
        {
            // Only the first suspension recomputes movement, because later ones cannot lower the
            // speed below 0.
            this.movementSuspensions++;
            if (this.movementSuspensions == 1)
            {
                this.UpdateMovement();
            }
        }

        /// <summary>
        /// Reduces the number of movement suspensions by one.
        /// </summary>
        public override void ResumeMovement()
        {
            // A resume without a matching suspension is ignored, so the count never goes below
            // zero.
            if (this.movementSuspensions > 0)
            {
                this.movementSuspensions--;
                if (this.movementSuspensions == 0)
                {
                    this.UpdateMovement();
                }
            }
        }

        private void OnMovementHoldEvent(CalendarEvent calendarEvent)
        {
            // Runs when a hold is first taken and stops the link by setting the movement start
            // value to 0.
            GetMovementState().StartValue = 0d;
        }

        private void VerifyMovementState()
        {
            // The below-limit flag is cleared first and set again at the end only if the final
            // value is under the limit.
            this.SetBelowSpeedLimit(false);

            // A NaN or negative rate is reported, and checking goes on with the same value.
            if (double.IsNaN(GetMovementState().StartValue) || GetMovementState().StartValue < 0d)
            {
                ErrorReporter.ReportErrorInContext(
                    (ExecutionContext)this,
                    string.Format(
                        ResourceStrings.ErrorLinkInvalidMovementRateAssignment(),
                        ((ElementRunSpace)this).GetRunContext().ScaleToDisplayUnits(GetMovementState().StartValue, Dorvetec.DorvetecEnums.UnitType.TravelRate).ToString(),
                        ((ElementRunSpace)this).GetRunContext().GetDisplayUnitName(Dorvetec.DorvetecEnums.UnitType.TravelRate),
                        HierarchicalName));
            }

            // A suspended or held link is forced to 0 whatever value was assigned.
            if (!CanMove())
            {
                GetMovementState().StartValue = 0d;
                if (((ElementRunSpace)this).GetRunContext().TraceFlag)
                {
                    ((ElementRunSpace)this).GetRunContext().traceMethod(
                        (TokenRunSpace2)null, ScopeKind.Scope0, string.Format(
                        ResourceStrings.LinkCannotMoveMovementSetToZero(),
                        ((ElementRunSpace)this).GetDisplayPath()));
                }
            }
            else if (speedLimit < GetMovementState().StartValue)
            {
                // A value above the limit is lowered to the limit. For example, 5 with a limit of
                // 3 becomes 3, which is not below the limit, so the flag stays cleared.
                GetMovementState().StartValue = speedLimit;
                if (((ElementRunSpace)this).GetRunContext().TraceFlag)
                {
                    ((ElementRunSpace)this).GetRunContext().traceMethod(
                        (TokenRunSpace2)null, ScopeKind.Scope0, string.Format(
                        ResourceStrings.LinkMovementConstrained(),
                        ((ElementRunSpace)this).GetDisplayPath(), speedLimit));
                }
            }

            if (GetMovementState().StartValue < speedLimit)
            {
                this.SetBelowSpeedLimit(true);
            }
        }

        private bool CanMove()
        {
            // Movement needs both no suspensions and no holds.
            return this.CurrentNumberMovementSuspensions <= 0 && !(MovementHoldCount() > 0);
        }

        private void OnSpeedChanged(StateInstance state)
        {
            UpdateMovement();
        }

        private void OnMovementChanged(StateInstance state)
        {
            // Verification may rewrite the start value, so the speed is read only after it.
            this.VerifyMovementState();
            double distance = GetMovementState().StartValue;

            // The scope makes UpdateMovement, if it is called during this loop, write only a zero
            // speed or a speed that lowers one above the limit.
            using (NestingCounter.CounterScope scope = movementUpdateCounter.CreateScope())
            {
                // The flag tracks whether the last visited type-0 entity just had its speed set.
                // The next entity then re-checks collisions against it.
                bool previousMoved = false;
                using (EntryQueue<TravelerEdgeNode>.EntryEnumerator enumerator = GetFlowQueue().CreateEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        TravelerEdgeNode edge = enumerator.Current.GetItem();
                        if ((int)edge.EdgeType == 0)
                        {
                            // Paused entities align at the link speed. A negative alignment
                            // distance is clamped to 0.
                            if (edge.Entity.IsPaused())
                            {
                                edge.Entity.SetAlignmentRate(-distance);
                                if (edge.Entity.GetAlignmentDistance() < 0d)
                                {
                                    edge.Entity.SetAlignmentDistance(0d);
                                }
                            }
                            // Suspended entities with this link as tail take the link speed
                            // directly. A zero speed only touches their state, while a moving
                            // speed re-checks collisions.
                            if (edge.Entity.IsSuspended() && (object)edge.Entity.GetTailLink() == (object)this)
                            {
                                ((PopulationAgent)edge.Entity).ShouldReportStatistics().SetSpeed(distance);
                                if (distance != 0d)
                                {
                                    edge.Entity.DetectCollisions();
                                }
                                else
                                {
                                    ((PopulationAgent)edge.Entity).ShouldReportStatistics().Touch();
                                }
                                previousMoved = true;
                            }
                            else
                            {
                                if (previousMoved)
                                {
                                    edge.Entity.DetectCollisions();
                                }
                                previousMoved = false;
                            }
                            // Every type-0 entity, suspended or not, gets its volume timer
                            // checked.
                            edge.Entity.EnsureVolumeTimer();
                        }
                    }
                }
            }
        }

        public double CellSize()
        {
            return cellSize;
        }

        private void SetCellSize(double value)
        {
            cellSize = value;
        }

        public int CellCount()
        {
            return cellCount;
        }

        private void SetCellCount(int value)
        {
            cellCount = value;
        }

        private void InitializeCellSpacing()
        {
            // Cells are used only with CellLocation alignment. Otherwise size and count are both
            // reset to 0.
            if ((Dorvetec.DorvetecEnums.EntityAlignment)routeLink.GetEntityAlignmentProperty().GetEnumValue((ExecutionContext)this, ParentRunSpace) == Dorvetec.DorvetecEnums.EntityAlignment.CellLocation) {
                if ((Dorvetec.DorvetecEnums.LinkCellSpacingType)routeLink.GetCellSpacingTypeProperty().GetEnumValue((ExecutionContext)this, ParentRunSpace) == Dorvetec.DorvetecEnums.LinkCellSpacingType.NumberOfCells) {
                    // For a number of cells, the size is the length divided by the count. For
                    // example, length 10 with 4 cells gives 2.5. A count below 1 is reported as an
                    // error.
                    this.SetCellCount((int)(double)routeLink.GetNumberOfCellsProperty().Evaluate(this, ParentRunSpace));
                    if (CellCount() < 1) {
                        ErrorReporter.ReportPropertyError((ExecutionContext)this, (PropertyInstance)routeLink.GetNumberOfCellsProperty(), string.Format(ResourceStrings.ErrorLinkInvalidNumberOfCellsValue(), CellCount().ToString(), HierarchicalName));
                    }
                    this.SetCellSize(base.SizeLength() / CellCount());
                }
                else {
                    // For a cell size, the count is floor(length / size). For example, length 10
                    // with size 3 gives 3 cells. A size of 0 or less is reported as an error.
                    this.SetCellSize((double)routeLink.GetCellSizeProperty().Evaluate(this, ParentRunSpace));
                    if (CellSize() <= 0d) {
                        ErrorReporter.ReportPropertyError((ExecutionContext)this, (PropertyInstance)routeLink.GetCellSizeProperty(), string.Format(ResourceStrings.ErrorLinkInvalidCellSizeValue(), ((ElementRunSpace)this).GetRunContext().ScaleToDisplayUnits(CellSize(), Dorvetec.DorvetecEnums.UnitType.Length).ToString(), ((ElementRunSpace)this).GetRunContext().GetDisplayUnitName(Dorvetec.DorvetecEnums.UnitType.Length), HierarchicalName));
                    }
                    this.SetCellCount((int)System.Math.Floor(base.SizeLength() / CellSize()));
                }
                // A crossing on the movement state fires OnCellAlignmentEvent when its value rises
                // to the first whole-cell multiple at or past the length. For example, size 3 and
                // length 10 give ceil(3.33)·3 = 12.
                cellAlignmentScheduler = new CrossingScheduler((StateInstance)GetMovementState(), false);
                cellAlignmentScheduler.Schedule(System.Math.Ceiling(base.SizeLength() / CellSize()) * CellSize(), Dorvetec.DorvetecEnums.CrossDirection.Positive, new TableRowHandler(this.OnCellAlignmentEvent), this, false);
                return;
            }
            this.SetCellSize(0d);
            this.SetCellCount(0);
        }

        public void AutoAlignCells(TravelingEntity entity)
        {
            // Alignment happens only once per run space. Later calls do nothing.
            if (!cellsAligned) {
                cellsAligned = true;
                // With AutoAlign, the movement state's value starts at the first entity's
                // position.
                if ((Dorvetec.DorvetecEnums.LinkAutoAlignCellsOption)routeLink.GetAutoAlignCellsProperty().GetEnumValue((ExecutionContext)this, ParentRunSpace) == Dorvetec.DorvetecEnums.LinkAutoAlignCellsOption.AutoAlign) {
                    GetMovementState().Value = ((PopulationAgent)entity).ShouldReportStatistics().Position();
                }
            }
        }

        private void OnCellAlignmentEvent(CalendarEvent calendarEvent)
        {
            using (((ElementRunSpace)this).GetRunContext().ExpressionObserverAccessor()?.BeginScope("Reset Movement State"))
            using (((ElementRunSpace)this).GetRunContext().ExpressionObserverAccessor()?.BeginScope(string.Concat("Reset Movement State (", HierarchicalName, ")"), ElementDefinition))
            {
                // Resetting the value to 0 restarts the cell count. The observer scopes only label
                // this assignment for expression observers.
                GetMovementState().Value = 0d;
            }
        }

        public int MovementHoldCount()
        {
            return movementHoldCount;
        }

        private void SetMovementHoldCount(int value)
        {
            movementHoldCount = value;
        }

        public void AcquireMovementHold()
        {
            int previousCount = MovementHoldCount();
            this.SetMovementHoldCount(previousCount + 1);
            // Only the first hold schedules the hold event, and only if it is not already pending.
            if (previousCount == 0 && !movementHoldEvent.IsScheduled()) {
                this.GetModelContext().ScheduleNormalNow(movementHoldEvent);
            }
        }

        public void ReleaseMovementHold()
        {
            int remainingCount = MovementHoldCount() - 1;
            this.SetMovementHoldCount(remainingCount);
            // Releasing the last hold cancels a pending hold event and restores the desired speed
            // directly, without applying the speed limit.
            if (remainingCount == 0) {
                if (movementHoldEvent.IsScheduled()) {
                    this.GetModelContext().Unschedule(movementHoldEvent);
                }
                GetMovementState().StartValue = GetDesiredSpeedState().GetValue();
            }
        }

        public double GetSpeedLimit()
        {
            return speedLimit;
        }

        /// <summary>
        /// Changing the limit recomputes movement at once. ClearSpeedLimit does the same with
        /// infinity.
        /// </summary>
        public void SetSpeedLimit(double value)
        {
            speedLimit = value;
            UpdateMovement();
        }

        public void ClearSpeedLimit()
        {
            speedLimit = double.PositiveInfinity;
            UpdateMovement();
        }

        public bool IsSpeedLimited()
        {
            // A suspended link is never reported as speed limited.
            if (movementSuspensions > 0) {
                return false;
            }
            // A link moving below its limit with no holds is not limited.
            if (GetMovementState().StartValue < speedLimit && MovementHoldCount() == 0) {
                return false;
            }
            // Otherwise the link counts as limited only when the desired speed reaches the limit.
            // For example, desired 4 with a limit of 3 is limited.
            return GetDesiredSpeedState().GetValue() >= speedLimit;
        }

        private void UpdateMovement()
        {
            // The target speed is the lower of the limit and the desired speed, or 0 while
            // suspended.
            double speed = System.Math.Min(speedLimit, GetDesiredSpeedState().GetValue());
            if (this.CurrentNumberMovementSuspensions > 0) {
                speed = 0d;
            }
            // When the speed is unchanged, the entities' maximum rates and inlet allocations are
            // refreshed instead.
            if (GetMovementState().StartValue == speed) {
                RefreshEntityMovement();
                return;
            }
            // Inside an OnMovementChanged scope, a raise is not written. Only a drop to 0 or a
            // correction of a value above the limit gets through.
            if (speed == 0d || !movementUpdateCounter.IsActive || GetMovementState().StartValue > speedLimit) {
                GetMovementState().StartValue = speed;
            }
        }

        private void RefreshEntityMovement()
        {
            using (EntryQueue<TravelerEdgeNode>.EntryEnumerator enumerator = GetFlowQueue().CreateEnumerator()) {
                while (enumerator.MoveNext()) {
                    TravelerEdgeNode edge = enumerator.Current.GetItem();
                    // Only suspended type-0 entities on this tail link are refreshed, matching
                    // those that OnMovementChanged drives.
                    if ((int)edge.EdgeType == 0 && edge.Entity.IsSuspended() && (object)edge.Entity.GetTailLink() == (object)this) {
                        edge.Entity.UpdateMaxRate();
                        // An entity with a primary inlet has its regulator told that the
                        // allocation changed.
                        if (edge.Entity.HasPrimaryInlet()) {
                            edge.Entity.GetPrimaryInlet().GetRegulator().OnAllocationChanged(edge.Entity.GetPrimaryInlet());
                        }
                    }
                }
            }
        }

        #endregion

        #region Statistics Reporting

        public override void GetReportedStatistics(IStatisticsArchive archive)
        {
            if (((ElementRunSpace)this).ShouldReportStatistics())
            {
                // Content and throughput statistics use Mode0 when nothing entered or movement is
                // active, and Mode1 otherwise.
                StatisticsMode mode = GetNumberEntered() <= 0 || IsMovementActive() ? StatisticsMode.Mode0 : StatisticsMode.Mode1;
                string label = ObjectLabels.TravelersLabel;
                string category = FlowStatisticNames.Content;
                archive.ReportStatistic(ElementStatisticNames.NumberOnLink, SummaryStatisticNames.Average, category, (IStatisticsSourceProvider)this, GetAverageNumberOnLink(), label, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                archive.ReportStatistic(ElementStatisticNames.NumberOnLink, SummaryStatisticNames.Minimum, category, (IStatisticsSourceProvider)this, GetMinimumNumberOnLink(), label, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                archive.ReportStatistic(ElementStatisticNames.NumberOnLink, SummaryStatisticNames.Maximum, category, (IStatisticsSourceProvider)this, GetMaximumNumberOnLink(), label, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);

                category = FlowStatisticNames.Throughput;
                archive.ReportStatistic(ElementStatisticNames.NumberEntered, SummaryStatisticNames.Total, category, (IStatisticsSourceProvider)this, (double)GetNumberEntered(), label, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                archive.ReportStatistic(ElementStatisticNames.NumberExited, SummaryStatisticNames.Total, category, (IStatisticsSourceProvider)this, (double)GetNumberExited(), label, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);

                // Accumulation statistics use Mode1 only when the time-weighted average is
                // positive and movement is inactive.
                mode = !(GetAverageNumberAccumulated() > 0d) || IsMovementActive() ? StatisticsMode.Mode0 : StatisticsMode.Mode1;
                category = FlowStatisticNames.Content;
                archive.ReportStatistic(ElementStatisticNames.NumberAccumulated, SummaryStatisticNames.Average, category, (IStatisticsSourceProvider)this, GetAverageNumberAccumulated(), label, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                archive.ReportStatistic(ElementStatisticNames.NumberAccumulated, SummaryStatisticNames.Minimum, category, (IStatisticsSourceProvider)this, (double)GetMinimumNumberAccumulated(), label, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                archive.ReportStatistic(ElementStatisticNames.NumberAccumulated, SummaryStatisticNames.Maximum, category, (IStatisticsSourceProvider)this, (double)GetMaximumNumberAccumulated(), label, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);

                // Time-on-link statistics need at least one exit to use Mode1.
                mode = GetNumberExited() <= 0 || IsMovementActive() ? StatisticsMode.Mode0 : StatisticsMode.Mode1;
                category = FlowStatisticNames.FlowTime;
                archive.ReportStatistic(ElementStatisticNames.TimeOnLink, SummaryStatisticNames.Average, category, (IStatisticsSourceProvider)this, GetAverageTimeOnLink(), label, mode, Dorvetec.DorvetecEnums.UnitType.Time);
                archive.ReportStatistic(ElementStatisticNames.TimeOnLink, SummaryStatisticNames.Minimum, category, (IStatisticsSourceProvider)this, GetMinimumTimeOnLink(), label, mode, Dorvetec.DorvetecEnums.UnitType.Time);
                archive.ReportStatistic(ElementStatisticNames.TimeOnLink, SummaryStatisticNames.Maximum, category, (IStatisticsSourceProvider)this, GetMaximumTimeOnLink(), label, mode, Dorvetec.DorvetecEnums.UnitType.Time);

                // Flow totals use the opposite mapping, with mode value 1 when movement is active
                // and 0 otherwise.
                mode = (StatisticsMode)(IsMovementActive() ? 1 : 0);
                label = ObjectLabels.FlowLabel;
                category = FlowStatisticNames.Throughput;
                // Each flow row reports the value since run reset. The getter names do not match
                // the statistic names, so the pairing is set here.
                archive.ReportStatistic(ElementStatisticNames.VolumeFlowIn, SummaryStatisticNames.Total, category, (IStatisticsSourceProvider)this, GetVolumeFlowIn(), label, mode, Dorvetec.DorvetecEnums.UnitType.Volume);
                archive.ReportStatistic(ElementStatisticNames.WeightFlowIn, SummaryStatisticNames.Total, category, (IStatisticsSourceProvider)this, SizeHeight(), label, mode, Dorvetec.DorvetecEnums.UnitType.Weight);
                archive.ReportStatistic(ElementStatisticNames.VolumeFlowOut, SummaryStatisticNames.Total, category, (IStatisticsSourceProvider)this, SizeLength(), label, mode, Dorvetec.DorvetecEnums.UnitType.Volume);
                archive.ReportStatistic(ElementStatisticNames.WeightFlowOut, SummaryStatisticNames.Total, category, (IStatisticsSourceProvider)this, SizeWidth(), label, mode, Dorvetec.DorvetecEnums.UnitType.Weight);

                // Base statistics are reported after the link rows and only when statistics are
                // enabled.
                base.GetReportedStatistics(archive);
            }
        }

        public override bool ReportStateStatistics(StateInstance state)
        {
            // The contents queue is left out of state statistics, because its numbers are reported
            // above as link statistics.
            return (object)state != (object)GetContentsQueue();
        }

        #endregion

        #region Interface Process Support

        /// <summary>
        /// Caches the run spaces of the link interface processes for faster execution.
        /// </summary>
        protected override void CacheInterfaceProcessRunSpaces()
        {
            base.CacheInterfaceProcessRunSpaces();

            // Each interface process is looked up by kind and resolved to its run space for this
            // link. A missing process or a non-StepSequence run space leaves the field null.
            ObjectDefinition definition = ElementDefinition.definition as ObjectDefinition;

            ProcessElement process = definition.GetInterfaceProcess(Dorvetec.Containers.LinkInterfaceProcess.OnEntered);
            onEnteredProcess = (object)((ModelElement)process)?.FindRunSpace(this) as StepSequence;

            process = definition.GetInterfaceProcess(Dorvetec.Containers.LinkInterfaceProcess.OnExited);
            onExitedProcess = (object)((ModelElement)process)?.FindRunSpace(this) as StepSequence;

            process = definition.GetInterfaceProcess(Dorvetec.Containers.LinkInterfaceProcess.OnReachedEnd);
            onReachedEndProcess = (object)((ModelElement)process)?.FindRunSpace(this) as StepSequence;

            process = definition.GetInterfaceProcess(Dorvetec.Containers.LinkInterfaceProcess.OnCollided);
            onCollidedProcess = (object)((ModelElement)process)?.FindRunSpace(this) as StepSequence;

            process = definition.GetInterfaceProcess(Dorvetec.Containers.LinkInterfaceProcess.OnCollisionCleared);
            onCollisionClearedProcess = (object)((ModelElement)process)?.FindRunSpace(this) as StepSequence;

            process = definition.GetInterfaceProcess(Dorvetec.Containers.LinkInterfaceProcess.OnTrailingEdgeEntered);
            onTrailingEdgeEnteredProcess = (object)((ModelElement)process)?.FindRunSpace(this) as StepSequence;

            process = definition.GetInterfaceProcess(Dorvetec.Containers.LinkInterfaceProcess.OnTurnedAround);
            onTurnedAroundProcess = (object)((ModelElement)process)?.FindRunSpace(this) as StepSequence;
        }

        /// <summary>
        /// Triggers the execution of the link's OnEntered process with the specified entity.
        /// </summary>
        /// <param name="entity">The entity that triggered the interface process.</param>
        internal void FireOnEntered(TravelingEntity entity)
        {
            // A cached process runs only when it resolves to an alternate. Every Fire method
            // follows this same pattern.
            if (onEnteredProcess != null && onEnteredProcess.ResolvesToAlternate())
            {
                onEnteredProcess.ExecuteEntity(entity, (ObjectRunSpace)null, (TaskNode)null, (LotAllocation)null, (RunSpaceTableCache)null, default(ColumnValue), false, false);
            }
        }

        /// <summary>
        /// Triggers the execution of the link's OnExited process with the specified entity.
        /// </summary>
        /// <param name="entity">The entity that triggered the interface process.</param>
        internal void FireOnExited(TravelingEntity entity)
        {
            if (onExitedProcess != null && onExitedProcess.ResolvesToAlternate())
            {
                onExitedProcess.ExecuteEntity(entity, (ObjectRunSpace)null, (TaskNode)null, (LotAllocation)null, (RunSpaceTableCache)null, default(ColumnValue), false, false);
            }
        }

        /// <summary>
        /// Triggers the execution of the link's OnReachedEnd process with the specified entity.
        /// </summary>
        /// <param name="entity">The entity that triggered the interface process.</param>
        internal void FireOnReachedEnd(TravelingEntity entity)
        {
            if (onReachedEndProcess != null && onReachedEndProcess.ResolvesToAlternate())
            {
                onReachedEndProcess.ExecuteEntity(entity, (ObjectRunSpace)null, (TaskNode)null, (LotAllocation)null, (RunSpaceTableCache)null, default(ColumnValue), false, false);
            }
        }

        /// <summary>
        /// Triggers the execution of the link's OnCollided process with the specified entity.
        /// </summary>
        /// <param name="entity">The entity that triggered the interface process.</param>
        internal void FireOnCollided(TravelingEntity entity)
        {
            if (onCollidedProcess != null && onCollidedProcess.ResolvesToAlternate())
            {
                onCollidedProcess.ExecuteEntity(entity, (ObjectRunSpace)null, (TaskNode)null, (LotAllocation)null, (RunSpaceTableCache)null, default(ColumnValue), false, false);
            }
        }

        /// <summary>
        /// Triggers the execution of the link's OnCollisionCleared process with the specified entity.
        /// </summary>
        /// <param name="entity">The entity that triggered the interface process.</param>
        internal void FireOnCollisionCleared(TravelingEntity entity)
        {
            if (onCollisionClearedProcess != null && onCollisionClearedProcess.ResolvesToAlternate())
            {
                onCollisionClearedProcess.ExecuteEntity(entity, (ObjectRunSpace)null, (TaskNode)null, (LotAllocation)null, (RunSpaceTableCache)null, default(ColumnValue), false, false);
            }
        }

        /// <summary>
        /// Triggers the execution of the link's OnTrailingEdgeEntered process with the specified entity.
        /// </summary>
        /// <param name="entity">The entity that triggered the interface process.</param>
        internal void FireOnTrailingEdgeEntered(TravelingEntity entity)
        {
            if (onTrailingEdgeEnteredProcess != null && onTrailingEdgeEnteredProcess.ResolvesToAlternate())
            {
                onTrailingEdgeEnteredProcess.ExecuteEntity(entity, (ObjectRunSpace)null, (TaskNode)null, (LotAllocation)null, (RunSpaceTableCache)null, default(ColumnValue), false, false);
            }
        }

        /// <summary>
        /// Triggers the execution of the link's OnTurnedAround process with the specified entity.
        /// </summary>
        /// <param name="entity">The entity that triggered the interface process.</param>
        internal void FireOnTurnedAround(TravelingEntity entity)
        {
            if (onTurnedAroundProcess != null && onTurnedAroundProcess.ResolvesToAlternate())
            {
                onTurnedAroundProcess.ExecuteEntity(entity, (ObjectRunSpace)null, (TaskNode)null, (LotAllocation)null, (RunSpaceTableCache)null, default(ColumnValue), false, false);
            }
        }

        #endregion

        #region Implementation

        /// <inheritdoc />
        public override void Initialize(bool masterResetFlag, bool runResetFlag)
        {
            // Base state is reset first, so the states read below already hold their reset values.
            base.Initialize(masterResetFlag, runResetFlag);
            // A master reset rebuilds geometry, queue rankings, capacity, rules, cells, speed,
            // direction and the ending flag. A run reset restarts statistics only.
            if (masterResetFlag)
            {
                this.routeLink.UpdateGeometry(this, false);
                ((QueueState<TravelingEntity>)GetContentsQueue()).SetRanking(Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut, (NumericExpression)null);
                // The cancel handler is created once and cached in a static field. Every link then
                // passes the same delegate instance.
                GetEntryQueue().SetRankingWithCallback(
                    (Dorvetec.DorvetecEnums.QueueRanking)this.routeLink.GetEntryRankingRuleProperty().GetEnumValue((ExecutionContext)this, ParentRunSpace),
                    this.routeLink.GetEntryRankingExpressionProperty(),
                    HandlerCache.CancelHandler ?? (HandlerCache.CancelHandler = new System.Action<ExecutionContext, QueueEntry<LinkAvailability>>(CancelEnteringTraveler)));
                // The flow queue is emptied and set to first-in-first-out.
                GetFlowQueue().Drain(Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut);
                // The initial capacity is floored. For example, 3.7 becomes 3.
                double travelerCapacity = System.Math.Floor((double)this.routeLink.GetInitialTravelerCapacityProperty().Evaluate(this, ParentRunSpace));
                // previousCapacity is set before the state changes. If the assignment notifies
                // OnCapacityChanged, it then sees no increase and does not advance the queue.
                this.previousCapacity = travelerCapacity;
                GetCurrentTravelerCapacityState().SetDoubleValue(travelerCapacity);
                this.SetRemainingCapacity(ComputeRemainingCapacity());
                this.SetTrafficRule((Dorvetec.DorvetecEnums.TrafficDirectionRule)this.routeLink.GetTrafficDirectionRuleProperty().GetEnumValue((ExecutionContext)this, ParentRunSpace));
                // Cell spacing runs after the capacity and rule setup and before the desired speed
                // is set.
                InitializeCellSpacing();
                GetDesiredSpeedState().SetValue((double)this.routeLink.GetInitialDesiredSpeedProperty().Evaluate(this, ParentRunSpace));
                GetDesiredDirectionState().SetIntegerValue((int)(double)this.routeLink.GetInitialDesiredDirectionProperty().Evaluate(this, ParentRunSpace));
                // A link not drawn to scale with a logical length of 0 is an ending link. It skips
                // reservations, and its flow totals use only the given entity.
                if (!this.routeLink.GetDrawnToScaleProperty().ResolveBooleanValue(this, ParentRunSpace) && (double)this.routeLink.GetLogicalLengthProperty().Evaluate(this, ParentRunSpace) == 0d) {
                    this.SetIsEnding(true);
                }
                else {
                    this.SetIsEnding(false);
                }

                // The accumulated count, direction and movement flag are reset only on a master
                // reset. A run reset keeps the current count as its new minimum and maximum.
                this.SetTravelerCount(0);
                this.SetTrafficDirection(Dorvetec.DorvetecEnums.TrafficDirection.Both);
                this.SetMovementActive(false);
            }
            if (runResetFlag)
            {
                // The run reset restarts counters, the time-weighted sum and the flow baselines at
                // the current hour.
                GetContentsQueue().EnsureStatistics();
                GetEntryQueue().EnsureStatistics();
                this.SetEnteredCount(0);
                this.SetExitedCount(0);
                // Min and max start at the count carried over, not at 0.
                minTravelerCount = GetNumberAccumulated();
                maxTravelerCount = GetNumberAccumulated();
                weightedTravelerTime = 0d;
                lastTravelerCountChangeTime = this.GetModelContext().CurrentHours();
                // Baselines capture the running flow states, so the reported flow starts from zero
                // each run.
                volumeFlowInBaseline = GetCurrentVolumeFlowInState().Value;
                volumeFlowOutBaseline = GetCurrentVolumeFlowOutState().Value;
                weightFlowInBaseline = GetCurrentWeightFlowInState().Value;
                weightFlowOutBaseline = GetCurrentWeightFlowOutState().Value;
                statisticsStartTime = this.GetModelContext().CurrentHours();
            }
        }

        public bool IsEnding()
        {
            return this.isEnding;
        }

        private void SetIsEnding(bool value)
        {
            this.isEnding = value;
        }

        /// <summary>
        /// Gets the type of the link.
        /// </summary>
        public Dorvetec.DorvetecEnums.LinkType LinkType()
        {
            return this.linkType;
        }

        internal void SetLinkType(Dorvetec.DorvetecEnums.LinkType value)
        {
            this.linkType = value;
        }

        /// <summary>
        /// Count taken from the route link definition's segment data.
        /// </summary>
        public int NumberOfSegments()
        {
            return this.routeLink.segmentCount;
        }

        /// <summary>
        /// Gets the positions of the segment ends along the link.
        /// </summary>
        public double[] SegmentLengths()
        {
            return this.segmentLengths;
        }

        internal void SetSegmentLengths(double[] value)
        {
            this.segmentLengths = value;
        }

        /// <summary>
        /// Gets the unit vectors of the link segments.
        /// </summary>
        public Direction3D[] GetSegmentDirections()
        {
            return this.routeLink.unitDirections;
        }

        /// <summary>
        /// Gets the node at the start of the link.
        /// </summary>
        public TransferNode StartNode()
        {
            // Looked up on first use and cached. A failed lookup leaves null, so the next call
            // tries again.
            if (this.startNode == null) {
                this.startNode = (object)((ModelElement)this.routeLink.startNode).FindRunSpace(ParentRunSpace) as TransferNode;
            }
            return this.startNode;
        }

        /// <summary>
        /// Gets the node at the end of the link.
        /// </summary>
        public TransferNode EndNode()
        {
            if (this.endNode == null) {
                this.endNode = (object)((ModelElement)this.routeLink.endNode).FindRunSpace(ParentRunSpace) as TransferNode;
            }
            return this.endNode;
        }

        public override ObjectRunSpace ObjectUsedAsMyLogicalLocation
        {
            get
            {
                // The start node stands as the link's logical location.
                return this.StartNode();
            }
        }

        public override bool SupportsRuntimeLocationAssignment
        {
            get
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public override void SetLocation(LocationData location, ObjectRunSpace.LocationMode mode)
        {
            // Links refuse runtime location assignment, which matches
            // SupportsRuntimeLocationAssignment returning false.
            throw new System.NotSupportedException("Setting a location is not supported for Link objects.");
        }

        /// <inheritdoc />
        public LocationData GetLocationAtDistance(double distanceFromOrigin)
        {
            // Geometry queries are delegated to the route link, with this run space as context.
            return this.routeLink.GetPosition(distanceFromOrigin, this);
        }

        /// <inheritdoc />
        public Direction3D GetDirectionAtDistance(double distanceFromOrigin)
        {
            return this.routeLink.GetDirection(distanceFromOrigin, this);
        }

        /// <inheritdoc />
        public System.Collections.Generic.IEnumerable<LocationData> LocationsInRange(double distanceFromOrigin, double deltaDistance, Direction3D startingUnitVector)
        {
            return this.routeLink.GetVerticesInRange(distanceFromOrigin, deltaDistance, startingUnitVector, this);
        }

        /// <inheritdoc />
        public Dorvetec.LinkFlowConstraintMode FlowConstraintMode()
        {
            return this.linkElement.FlowConstraintMode;
        }

        #endregion

        /// <summary>
        /// Updates the flow totals of the link from the travelers on it.
        /// </summary>
        public void UpdateFlowTotals(TravelingEntity entity)
        {
            // Entities without any inlet leave the totals untouched.
            if (!entity.HasAnyInlet()) {
                return;
            }
            double volumeTotal = 0d;
            double unitTotal = 0d;
            double weightedVolumeTotal = 0d;
            double weightedUnitTotal = 0d;
            // On an ending link only the given entity is counted. Otherwise every type-0 edge in
            // the flow queue is summed, so each traveler counts once.
            if (this.IsEnding()) {
                double ownerVolume = entity.GetVolume();
                double ownerUnits = entity.GetUnitLength();
                volumeTotal = ownerVolume;
                weightedVolumeTotal = ownerVolume * entity.GetDensity();
                unitTotal = ownerUnits;
                weightedUnitTotal = ownerUnits * entity.GetDensity();
            }
            else {
                using (EntryQueue<TravelerEdgeNode>.EntryEnumerator node = this.GetFlowQueue().CreateEnumerator())
                {
                    while (node.MoveNext()) {
                        QueueEntry<TravelerEdgeNode> listNode = node.Current;
                        // Volume and unit-length totals are each also weighted by density. For
                        // example, volume 2 at density 3 adds 2 and 6.
                        if ((int)listNode.GetItem().EdgeType == 0) {
                            TravelingEntity traveler = listNode.GetItem().Entity;
                            double ownerVolume = traveler.GetVolume();
                            double ownerUnits = traveler.GetUnitLength();
                            volumeTotal += ownerVolume;
                            weightedVolumeTotal += ownerVolume * traveler.GetDensity();
                            unitTotal += ownerUnits;
                            weightedUnitTotal += ownerUnits * traveler.GetDensity();
                        }
                    }
                }
            }

            // The totals replace the states' start values rather than adding to them.
            this.GetCurrentVolumeFlowInState().StartValue = volumeTotal;
            this.GetCurrentWeightFlowInState().StartValue = weightedVolumeTotal;
            this.GetCurrentVolumeFlowOutState().StartValue = unitTotal;
            this.GetCurrentWeightFlowOutState().StartValue = weightedUnitTotal;
        }

        /// <summary>
        /// Gets the flow rate this link can support for the given entity and flow rate unit.
        /// </summary>
        public double ComputeFlowRate(TravelingEntity entity, Dorvetec.DorvetecEnums.FlowRateUnitType unitType)
        {
            // A suspended or held link supports no flow.
            if (!CanMove()) {
                return 0d;
            }

            if (IsSpeedLimited()) {
                // A limited rate is speed limit × area at the current height × the entity's
                // capacity factor. For example, 2 × 0.5 × 1 = 1.
                double rate = speedLimit * this.AreaForHeight2(((ObjectRunSpace)this).GetSizeState().Height()) * entity.GetLinkCapacityFactor();

                switch (unitType) {
                case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                    return rate;

                // Weight rate is the volume rate times density. For example, 1 at density 3 gives
                // 3.
                case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                    return rate * entity.GetDensity();
                }
            }

            // An unlimited link, or an unit type not handled above, yields positive infinity.
            return double.PositiveInfinity;
        }

        /// <summary>
        /// Records the flow rate of the link for the given entity and flow rate unit.
        /// </summary>
        public void SetFlowRate(TravelingEntity entity, Dorvetec.DorvetecEnums.FlowRateUnitType unitType, double value)
        {
            // Both available-rate states are kept consistent through density. For example, volume
            // 6 at density 2 sets weight 12.
            switch (unitType) {
            case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                this.GetAvailableVolumeFlowInRateState().SetValue(value);
                GetAvailableWeightFlowInRateState().SetValue(value * entity.GetDensity());
                return;
            case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                // The weight is divided by density. A density of 0 gives an infinite or NaN double
                // here rather than an exception.
                this.GetAvailableVolumeFlowInRateState().SetValue(value / entity.GetDensity());
                GetAvailableWeightFlowInRateState().SetValue(value);
                return;
            }
        }

        /// <summary>
        /// Gets the shape of the cross section of this link, scaled to the current length and width of this link.
        /// </summary>
        /// <returns> The cross-sectional shape of this link. </returns>
        public IShapeProfile CrossSection()
        {
            // The shape is built on the first call from the width, height and trapezoid ratio at
            // that time, and reused after that.
            if (crossSection == null)
            {
                Dorvetec.DorvetecEnums.LinkCrossSectionShape crossSectionShape = (Dorvetec.DorvetecEnums.LinkCrossSectionShape)routeLink.GetCrossSectionShapeProperty().GetEnumValue((ExecutionContext)this, ParentRunSpace);
                // A negative, infinite or NaN ratio is reported, but the shape is still built from
                // that value.
                double maximumHeight = (double)routeLink.GetCrossSectionTrapezoidRatioProperty().Evaluate(this, ParentRunSpace);
                if (maximumHeight < 0d || double.IsInfinity(maximumHeight) || double.IsNaN(maximumHeight))
                    ErrorReporter.ReportPropertyError((ExecutionContext)this, (PropertyInstance)routeLink.GetCrossSectionTrapezoidRatioProperty(), string.Format(ResourceStrings.ErrorLinkInvalidCrossSectionTrapezoidRatio(), maximumHeight, HierarchicalName));
                crossSection = LinkElement.CrossSectionFactory.CreateShape(crossSectionShape, ((ObjectRunSpace)this).GetSizeState().Width(), ((ObjectRunSpace)this).GetSizeState().Height(), maximumHeight);
            }
            return crossSection;
        }

        /// <summary>
        /// Converts the specified area to a height.
        /// </summary>
        /// <param name="area"> The area. </param>
        /// <returns> The height. </returns>
        internal double HeightForArea2(double area)
        {
            // The height never exceeds the link's own height. For example, a shape height of 5 on
            // a link 4 high gives 4.
            return System.Math.Min(((ObjectRunSpace)this).GetSizeState().Height(), CrossSection().HeightForArea(area));
        }

        internal double AreaForHeight2(double height)
        {
            return CrossSection().AreaForHeight(height);
        }

        /// <summary>
        /// Gets the shape approximation for the specified height along this link.
        /// </summary>
        public System.Drawing.PointF[] ShapeApproximation(double height)
        {
            return CrossSection().ShapeApproximationForHeight(height);
        }

        /// <summary>
        /// Creates element data for this link.
        /// </summary>
        protected override GalteZa.IElementData CreateElementData()
        {
            // Element data for this link is a new LinkData built from this run space.
            return new LinkData(this);
        }

        /// <summary>
        /// Returns the runtime data currently set for this link.
        /// </summary>
        internal GalteZa.ILinkRuntimeData RuntimeData2()
        {
            // Null when the element data does not implement the link runtime interface.
            return ((ElementRunSpace)this).GetElementData() as GalteZa.ILinkRuntimeData;
        }

        #region handlers

        private void OnTransferEvent(CalendarEvent calendarEvent)
        {
            // Deferred continuation of BeginTransfer, with the blocked state fixed when the event
            // was created.
            System.Tuple<TravelingEntity, TokenRunSpace2, bool> args = calendarEvent.Payload() as System.Tuple<TravelingEntity, TokenRunSpace2, bool>;
            this.ContinueTransfer(args.Item1, args.Item2, args.Item3);
        }

        /// <summary>
        /// Deferred continuation of HandleReachedEnd. The redirect check uses the entity's state at
        /// event time.
        /// </summary>
        private void OnContinueEvent(CalendarEvent calendarEvent)
        {
            System.Tuple<TravelingEntity, double> args = calendarEvent.Payload() as System.Tuple<TravelingEntity, double>;
            bool redirected = false;
            if (args.Item1.IsSuspended() && args.Item1.IsStandingOnLink()) {
                redirected = this.TryRedirect(args.Item1, args.Item2);
            }
            if (!redirected) {
                this.ContinueOnLink(args.Item1, args.Item2);
            }
        }

        /// <summary>
        /// Runs at the leading entity's release time and lets the redirected entity continue.
        /// </summary>
        private void OnRedirectEvent(CalendarEvent calendarEvent)
        {
            System.Tuple<TravelingEntity, double> args = calendarEvent.Payload() as System.Tuple<TravelingEntity, double>;
            this.ContinueOnLink(args.Item1, args.Item2);
        }

        /// <summary>
        /// Bits stored in the flags field. SetFlag and IsFlagSet work on them.
        /// </summary>
        [System.Flags]
        private enum MovementFlags : int
        {
            None = 0,

            BlockingEnabled = 1,

            OverflowEnabled = 2,
        }

        /// <summary>
        /// Holds the shared cancel handler that Initialize creates on first use.
        /// </summary>
        private static class HandlerCache
        {
            public static System.Action<ExecutionContext, QueueEntry<LinkAvailability>> CancelHandler;
        }

        #endregion
    }
}
