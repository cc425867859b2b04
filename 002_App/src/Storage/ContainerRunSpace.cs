/*
 * Simulates a container whose contents are queued entities, tracking total volume against a first
 * limit and total weight against a second, each classed as empty, partly full or full. Entities
 * arrive through EnterElement and leave through ExitElement, and each change re-runs
 * UpdateLevelStatus. UpdateLevelStatus feeds ApplyLevelStatus, which caps or releases inflow on
 * the queued entities, raises the full and empty events, starts the configured workflows, and
 * refreshes the stock states and the overall container state. Crossing schedulers armed on each
 * limit change call back when volume or weight crosses a limit, and a deferred check event merges
 * bursts of queue notifications into one recompute. CostCenterDefinition and CostCenterElement
 * declare the properties and the cost state of a cost-center element and bind them back by
 * position.
 */
using System;
using System.Linq;
using System.Reflection;
using Dorvetec.DorvetecEnums;

namespace Storage {
    internal class ContainerRunSpace : LogExpressions.ElementRunSpace, PropertyGrid.IStateSource {
        /// <summary>
        /// Typed view of ElementDefinition, set in the constructor by an `as` cast, so it is null
        /// if the definition is of another type.
        /// </summary>
        private ContainerDefinition containerDefinition;
        /// <summary>
        /// Cached copy of the first limit. UpdateLevelStatus compares queue volume against this
        /// field, and OnLevelOneLimitChanged uses it to detect a real change.
        /// </summary>
        private double levelOneCapacity;
        private double levelTwoCapacity;
        /// <summary>
        /// The two full crossings fire when a level rises through its limit. The two drop crossings
        /// fire when it falls back through it.
        /// </summary>
        private Descriptors.CrossingScheduler levelOneFullCrossing;
        private Descriptors.CrossingScheduler levelTwoFullCrossing;
        private Descriptors.CrossingScheduler levelOneDropCrossing;
        private Descriptors.CrossingScheduler levelTwoDropCrossing;
        private Definitions.StepSequence fullWorkflow;
        private Definitions.StepSequence emptyWorkflow;
        /// <summary>
        /// Per-level status. It is written by UpdateLevelStatus and by the full-crossing handlers,
        /// and read by ApplyLevelStatus.
        /// </summary>
        private ContainerLevelStatus levelOneStatus;
        private ContainerLevelStatus levelTwoStatus;
        /// <summary>
        /// Rented lazily by CheckEvent and reused for every deferred level check.
        /// </summary>
        private Constraints.CalendarEvent checkEvent;

        /// <summary>
        /// These accessors read the state run spaces by fixed position, 0 to 6, so the order of the
        /// states behind StateRunSpaces must not change.
        /// </summary>
        public App.Collections.VolumeWeightRunSpace EntityQueue() {
            return (App.Collections.VolumeWeightRunSpace)(object)StateRunSpaces[0];
        }

        public Properties.DoubleState LevelOneLimit() {
            return (Properties.DoubleState)(object)StateRunSpaces[1];
        }

        public Properties.DoubleState LevelTwoLimit() {
            return (Properties.DoubleState)(object)StateRunSpaces[2];
        }

        public App.Collections.CostValues StockLevelOne() {
            return (App.Collections.CostValues)(object)StateRunSpaces[3];
        }

        public App.Collections.CostValues RateLevelOne() {
            return (App.Collections.CostValues)(object)StateRunSpaces[4];
        }

        public App.Collections.CostValues StockLevelTwo() {
            return (App.Collections.CostValues)(object)StateRunSpaces[5];
        }

        public App.Collections.CostValues RateLevelTwo() {
            return (App.Collections.CostValues)(object)StateRunSpaces[6];
        }

        /// <summary>
        /// Event run spaces are also read by position, 0 to 3, in the same way as the state
        /// accessors above.
        /// </summary>
        public PeriodicStatistics.EventSource OnEntered() {
            return EventRunSpaces[0];
        }

        public PeriodicStatistics.EventSource OnExited() {
            return EventRunSpaces[1];
        }

        public PeriodicStatistics.EventSource OnLevelOneFull() {
            return EventRunSpaces[2];
        }

        public PeriodicStatistics.EventSource OnLevelOneEmpty() {
            return EventRunSpaces[3];
        }
        /// <summary>
        /// Starts as NaN so that the first comparison in OnQueueStateChanged is always unequal,
        /// because NaN equals nothing, and the first positive level always schedules a check.
        /// </summary>
        private double lastQueueLevel = double.NaN;

        /// <summary>
        /// Levels at or below this value are treated as empty by OnQueueStateChanged and do not
        /// schedule a check.
        /// </summary>
        private const double Tolerance = 0.00001;
        /// <summary>
        /// Set while the Limit/Clear flow helpers rewrite entity limits, so that RefreshIfIdle does
        /// not recompute status in the middle of that loop.
        /// </summary>
        private bool isAdjustingFlows;
        private ContainerLevelStatus previousState;
        private ContainerLevelStatus currentState;
        private int savedStateValue;

        /// <summary>
        /// -1 is never a current simulation time, so the first notification after a reset passes
        /// the time test.
        /// </summary>
        private double lastCheckTime = -1;
        /// <summary>
        /// Snapshots taken when statistics are cleared. The Change methods report current value
        /// minus these, and they stay 0 until the first clear.
        /// </summary>
        private double stockLevelOneBaseline;
        private double rateLevelOneBaseline;
        private double stockLevelTwoBaseline;
        private double rateLevelTwoBaseline;

        public event System.EventHandler StateChanged;

        /// <summary>
        /// The four crossing schedulers are built on the queue state. Both level-one schedulers
        /// pass the same index argument, and both level-two schedulers pass another. The
        /// constructor then subscribes to both limit states and to the queue so that later changes
        /// re-arm crossings and schedule checks.
        /// </summary>
        public ContainerRunSpace(ObjectRunSpace owner, App.Experiments.ModelRun run, ContainerDefinition definition)
            : base(owner, run, definition)
        {
            this.containerDefinition = ((object) this.ElementDefinition) as ContainerDefinition;
            this.levelOneFullCrossing = new Descriptors.CrossingScheduler((Bindings.StateInstance)this.EntityQueue(), 0, true);
            this.levelOneDropCrossing = new Descriptors.CrossingScheduler((Bindings.StateInstance)this.EntityQueue(), 0, true);
            this.levelTwoFullCrossing = new Descriptors.CrossingScheduler((Bindings.StateInstance)this.EntityQueue(), 2, true);
            this.levelTwoDropCrossing = new Descriptors.CrossingScheduler((Bindings.StateInstance)this.EntityQueue(), 2, true);
            this.LevelOneLimit().AddSubscription(new Properties.RuleVisitor(this.OnLevelOneLimitChanged), new System.Nullable<Bindings.StateInstance.NotificationScope>());
            this.LevelTwoLimit().AddSubscription(new Properties.RuleVisitor(this.OnLevelTwoLimitChanged), new System.Nullable<Bindings.StateInstance.NotificationScope>());
            ((Bindings.StateInstance)this.EntityQueue()).AddSubscription(new Properties.RuleVisitor(this.OnQueueStateChanged), new System.Nullable<Bindings.StateInstance.NotificationScope>());
        }

        /// <summary>
        /// Runs base initialization first and then, when state is reset, applies queue ranking,
        /// resolves the optional full and empty workflows (either may be null), and evaluates both
        /// capacities.
        /// </summary>
        public override void Initialize(bool initializeState, bool clearStatistics) {
            base.Initialize(initializeState, clearStatistics);
            if (initializeState) {
                ((Definitions.QueueState<Nodes.TravelingEntity>)this.EntityQueue()).SetRanking((QueueRanking)this.containerDefinition.QueueRankingExpression().GetEnumValue((Calendars.ExecutionContext)this, this.ParentRunSpace), this.containerDefinition.QueueRankingMode());
                this.fullWorkflow = Properties.ElementResolver.ResolveSpecificElement<Definitions.StepSequence>((Calendars.ExecutionContext)this, (Properties2.PropertyInstance)this.containerDefinition.LevelOneFullWorkflow(), false, false);
                this.emptyWorkflow = Properties.ElementResolver.ResolveSpecificElement<Definitions.StepSequence>((Calendars.ExecutionContext)this, (Properties2.PropertyInstance)this.containerDefinition.LevelOneEmptyWorkflow(), false, false);
                // The capacity field is assigned before the limit state is written. If SetValue
                // notifies the limit subscriber, OnLevelOneLimitChanged then finds the value equal
                // to the field and returns after re-arming the crossings, without a status update.
                this.levelOneCapacity = (double)this.containerDefinition.LevelOneCapacity().Evaluate(this, this.ParentRunSpace);
                this.LevelOneLimit().SetValue(this.levelOneCapacity);
                this.levelTwoCapacity = (double)this.containerDefinition.LevelTwoCapacity().Evaluate(this, this.ParentRunSpace);
                this.LevelTwoLimit().SetValue(this.levelTwoCapacity);
            }
            // Takes the baselines for the four Change methods, so reported totals count only from
            // this clear onward.
            if (clearStatistics) {
                this.stockLevelOneBaseline = this.StockLevelOne().Value;
                this.rateLevelOneBaseline = this.RateLevelOne().Value;
                this.stockLevelTwoBaseline = this.StockLevelTwo().Value;
                this.rateLevelTwoBaseline = this.RateLevelTwo().Value;
            }
        }

        /// <summary>
        /// Entities are destroyed only in the two listed display modes. For every mode, scheduled
        /// crossings, cached checks and status fields are then reset before the base clear.
        /// </summary>
        public override void Clear(Localization.DisplayMode mode) {
            if (mode == Localization.DisplayMode.Mode1 || mode == Localization.DisplayMode.Mode2) {
                // The loop always takes the current head, so it ends only if DestroyObject removes
                // that entity from the queue. Otherwise NumberInQueue never falls.
                while (this.EntityQueue().NumberInQueue > 0) {
                    Nodes.TravelingEntity entity = this.EntityQueue().GetItemQueue().Head().GetItem();
                    ((Textures.PopulationAgent)entity).GetDisplayPath().DestroyObject((Textures.PopulationAgent)entity, (Definitions.TokenRunSpace2)null, true);
                }
            }
            this.levelOneFullCrossing.Cancel();
            this.levelTwoFullCrossing.Cancel();
            this.levelOneDropCrossing.Cancel();
            this.levelTwoDropCrossing.Cancel();
            // Resetting these to NaN and -1 makes the next queue notification schedule a check
            // again.
            this.lastQueueLevel = double.NaN;
            this.lastCheckTime = -1;
            // previousState and savedStateValue are left as they were. Only the current and
            // per-level statuses return to Empty.
            this.currentState = ContainerLevelStatus.Empty;
            this.levelOneStatus = ContainerLevelStatus.Empty;
            this.levelTwoStatus = ContainerLevelStatus.Empty;
            this.isAdjustingFlows = false;
            // The pooled event is kept but unscheduled, so CheckEvent will reuse the same instance
            // after the clear.
            if (this.checkEvent != null) {
                this.GetModelContext().Unschedule(this.checkEvent);
            }
            base.Clear(mode);
        }

        /// <summary>
        /// An entity already held by this container is only moved in place. Any other entity goes
        /// through a full transfer, which detaches it from its old container and station first.
        /// </summary>
        public void EnterElement(Nodes.TravelingEntity entity, Definitions.TokenRunSpace2 token) {
            if (entity.GetContainerRef() == this) {
                this.RepositionInContainer(entity, token);
                return;
            }
            this.TransferIntoContainer(entity, token);
        }

        /// <summary>
        /// Raises the transferring and transferred events around a move to the container location,
        /// but does not touch the queue, so volume, weight and status are unchanged.
        /// </summary>
        private void RepositionInContainer(Nodes.TravelingEntity entity, Definitions.TokenRunSpace2 token) {
            if (token.TraceFlag) {
                string message = string.Format(Localization.ResourceStrings.TraceTransferStepEntityTransferringIntoContainer(), (object)entity.HierarchicalName, (object)entity.CurrentLocationDescriptionString, (object)this.HierarchicalName);
                token.traceMethod(token, Localization.ScopeKind.Scope0, message);
            }
            entity.GetTransferringEvent().Raise((ObjectRunSpace)entity);
            entity.ClearPendingNodes();
            entity.MoveToLocation(this.ParentRunSpace, Dorvetec.EntityLocationType.Container, entity.Location, 0d, 0d);
            entity.GetTransferredEvent().Raise((ObjectRunSpace)entity);
        }

        /// <summary>
        /// Leaves any previous container through ExitElement, which updates that container's
        /// levels, and any station, before clearing pending nodes and joining this queue.
        /// </summary>
        private void TransferIntoContainer(Nodes.TravelingEntity entity, Definitions.TokenRunSpace2 token) {
            if (token.TraceFlag) {
                string message = string.Format(Localization.ResourceStrings.TraceTransferStepEntityTransferringIntoContainer(), (object)entity.HierarchicalName, (object)entity.CurrentLocationDescriptionString, (object)this.HierarchicalName);
                token.traceMethod(token, Localization.ScopeKind.Scope0, message);
            }
            entity.GetTransferringEvent().Raise((ObjectRunSpace)entity);
            if (entity.GetContainerRef() != null) {
                entity.GetContainerRef().ExitElement(entity);
            }
            if (entity.GetStationRef() != null) {
                entity.GetStationRef().ExitStation(entity);
            }
            entity.ClearPendingNodes();
            this.AddToContainer(entity, (Calendars.ExecutionContext)token);
        }

        /// <summary>
        /// Status is computed twice: once before insertion for entities with positive volume, so
        /// transitions caused by the current contents are handled first, and again after the entity
        /// is queued.
        /// </summary>
        private void AddToContainer(Nodes.TravelingEntity entity, Calendars.ExecutionContext context) {
            if (entity.GetVolume() > 0) {
                this.UpdateLevelStatus();
            }
            entity.SetContainerRef(this);
            // Insertion uses the queue's ranking with the current hour. The entity is acquired
            // from the run's population as it is inserted.
            this.EntityQueue().InsertItemWithRank(base.GetRunContext().entityPopulation.Acquire(entity), this.GetModelContext().CurrentHours());
            entity.MoveToLocation(this.ParentRunSpace, Dorvetec.EntityLocationType.Container, entity.Location, 0d, 0d);
            // The `as` cast leaves CurrentNode null when the parent run space is not a
            // TransferNode.
            entity.CurrentNode = this.ParentRunSpace as Nodes.TransferNode;
            this.UpdateLevelStatus();
            this.OnEntered().Raise((ObjectRunSpace)entity);
        }

        /// <summary>
        /// The container reference is cleared only if it points here, so calling this for an entity
        /// that has already been re-assigned keeps its newer container. Removal, status update and
        /// the exited event still run.
        /// </summary>
        public void ExitElement(Nodes.TravelingEntity entity) {
            if (entity.GetContainerRef() == this) {
                entity.SetContainerRef((ContainerRunSpace)null);
            }
            this.EntityQueue().RemoveQueueItem((ObjectRunSpace)entity);
            this.UpdateLevelStatus();
            this.OnExited().Raise((ObjectRunSpace)entity);
        }

        /// <summary>
        /// A NaN or negative limit raises a runtime warning and is replaced by 0. Setting the value
        /// from inside this handler may notify it again, and that second call sees a valid 0.
        /// </summary>
        private void OnLevelOneLimitChanged(Bindings.StateInstance state) {
            if (double.IsNaN(this.LevelOneLimit().GetValue()) || this.LevelOneLimit().GetValue() < 0) {
                this.runtimeWarningHandler(this.ParentRunSpace, new Localization.RuntimeWarning("ContainerElement_InvalidCapacityAssignment"), (Definitions.TokenRunSpace2)null, string.Format(Localization.ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedHeading, (object)this.LevelOneLimit().GetHierarchicalName(), (object)this.LevelOneLimit().GetValue()), Localization.ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedContent, (string)null);
                this.LevelOneLimit().SetValue(0d);
            }
            // Both crossings are re-armed on every call, even when the value is unchanged, so they
            // always track the current limit.
            this.levelOneFullCrossing.Schedule(this.LevelOneLimit().GetValue(), CrossDirection.Positive, new Constraints.TableRowHandler(this.OnLevelOneReachedFull), (object)this, false);
            this.levelOneDropCrossing.Schedule(this.LevelOneLimit().GetValue(), CrossDirection.Negative, new Constraints.TableRowHandler(this.OnLevelOneDropped), (object)this, false);
            // Example: with capacity 100 and the limit set again to 100, the method stops here. A
            // change to 80 updates the cached capacity and recomputes status against 80.
            if (this.LevelOneLimit().GetValue() == this.levelOneCapacity) {
                return;
            }
            this.levelOneCapacity = this.LevelOneLimit().GetValue();
            this.UpdateLevelStatus();
        }

        /// <summary>
        /// Same flow as the level-one handler, applied to the weight limit and its two crossings.
        /// </summary>
        private void OnLevelTwoLimitChanged(Bindings.StateInstance state) {
            if (double.IsNaN(this.LevelTwoLimit().GetValue()) || this.LevelTwoLimit().GetValue() < 0) {
                this.runtimeWarningHandler(this.ParentRunSpace, new Localization.RuntimeWarning("ContainerElement_InvalidCapacityAssignment"), (Definitions.TokenRunSpace2)null, string.Format(Localization.ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedHeading, (object)this.LevelTwoLimit().GetHierarchicalName(), (object)this.LevelTwoLimit().GetValue()), Localization.ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedContent, (string)null);
                this.LevelTwoLimit().SetValue(0d);
            }
            this.levelTwoFullCrossing.Schedule(this.LevelTwoLimit().GetValue(), CrossDirection.Positive, new Constraints.TableRowHandler(this.OnLevelTwoReachedFull), (object)this, false);
            this.levelTwoDropCrossing.Schedule(this.LevelTwoLimit().GetValue(), CrossDirection.Negative, new Constraints.TableRowHandler(this.OnLevelTwoDropped), (object)this, false);
            if (this.LevelTwoLimit().GetValue() == this.levelTwoCapacity) {
                return;
            }
            this.levelTwoCapacity = this.LevelTwoLimit().GetValue();
            this.UpdateLevelStatus();
        }

        /// <summary>
        /// Lazily rents one calendar event from the run's pool, marks it inactive and points it at
        /// OnCheckEvent. Later calls return the same instance.
        /// </summary>
        private Constraints.CalendarEvent CheckEvent() {
            if (this.checkEvent == null) {
                this.checkEvent = base.GetRunContext().GetEventPool().Rent();
                this.checkEvent.SetActive(false);
                this.checkEvent.SetCallback(new Constraints.TableRowHandler(this.OnCheckEvent));
            }
            return this.checkEvent;
        }

        /// <summary>
        /// Schedules the check deferred at the current time, but only when it is not already
        /// pending. Several queue changes in one instant therefore lead to one UpdateLevelStatus
        /// call.
        /// </summary>
        private void ScheduleCheck() {
            if (!this.CheckEvent().IsScheduled()) {
                this.GetModelContext().ScheduleDeferredNow(this.CheckEvent());
            }
        }

        /// <summary>
        /// Reacts only when the queue's max level exceeds Tolerance, and only if the time or the
        /// level differs from the last notification. Example: two notifications at hour 5 with
        /// level 3.0 schedule one check; a third at hour 5 with level 3.5 passes the test again,
        /// but is merged if the check is still pending.
        /// </summary>
        private void OnQueueStateChanged(Bindings.StateInstance state) {
            double level = this.EntityQueue().TotalMaxLevel;
            if (level > ContainerRunSpace.Tolerance) {
                if (lastCheckTime != this.GetModelContext().CurrentHours() || lastQueueLevel != level) {
                    lastQueueLevel = this.EntityQueue().TotalMaxLevel;
                    lastCheckTime = this.GetModelContext().CurrentHours();
                    this.ScheduleCheck();
                }
            }
        }

        /// <summary>
        /// An entity already inside, or one with zero or negative volume, is accepted without any
        /// capacity test. Any other entity must fit both remaining weight and remaining volume, and
        /// equality counts as fitting.
        /// </summary>
        public bool CanAccept(Nodes.TravelingEntity entity) {
            if (entity.GetContainerRef() == this) {
                return true;
            }
            if (entity.GetVolume() <= 0) {
                return true;
            }
            // Example: capacities 100 volume and 50 weight, with 90 volume and 20 weight queued;
            // an entity of 10 volume and 30 weight gives 30 <= 30 and 10 <= 10, so it is accepted.
            if (entity.GetWeight() <= this.GetRemainingWeightCapacity()) {
                if (entity.GetVolume() <= this.GetRemainingVolumeCapacity()) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ignored while the queue's volume rate is positive infinity. Otherwise the level is
        /// forced to Full before ApplyLevelStatus, and the old value is passed so the full
        /// transition is detected there.
        /// </summary>
        private void OnLevelOneReachedFull(Constraints.CalendarEvent calendarEvent) {
            if (double.IsPositiveInfinity(this.EntityQueue().VolumeRate)) {
                return;
            }
            ContainerLevelStatus previous = this.levelOneStatus;
            this.levelOneStatus = ContainerLevelStatus.Full;
            this.ApplyLevelStatus(previous, this.levelTwoStatus, StatusTrigger.LevelOneFull);
        }

        /// <summary>
        /// Weight counterpart of OnLevelOneReachedFull. The level-one status is passed as both
        /// current and previous, so only a weight transition can fire.
        /// </summary>
        private void OnLevelTwoReachedFull(Constraints.CalendarEvent calendarEvent) {
            if (double.IsPositiveInfinity(this.EntityQueue().VolumeRate)) {
                return;
            }
            ContainerLevelStatus previous = this.levelTwoStatus;
            this.levelTwoStatus = ContainerLevelStatus.Full;
            this.ApplyLevelStatus(this.levelOneStatus, previous, StatusTrigger.LevelTwoFull);
        }

        /// <summary>
        /// The drop handlers leave the stored status unchanged and only pass their trigger, which
        /// lets ApplyLevelStatus correct the level or release limits with the current status.
        /// </summary>
        private void OnLevelOneDropped(Constraints.CalendarEvent calendarEvent) {
            if (double.IsPositiveInfinity(this.EntityQueue().VolumeRate)) {
                return;
            }
            this.ApplyLevelStatus(this.levelOneStatus, this.levelTwoStatus, StatusTrigger.LevelOneEmpty);
        }

        private void OnLevelTwoDropped(Constraints.CalendarEvent calendarEvent) {
            if (double.IsPositiveInfinity(this.EntityQueue().VolumeRate)) {
                return;
            }
            this.ApplyLevelStatus(this.levelOneStatus, this.levelTwoStatus, StatusTrigger.LevelTwoEmpty);
        }

        /// <summary>
        /// Classifies each level against its cached capacity, testing Full first. So with capacity
        /// 0 and volume 0, the level is Full, not Empty. With capacity 100: volume 100 gives Full,
        /// 0 gives Empty, 40 gives PartiallyFull.
        /// </summary>
        private void UpdateLevelStatus() {
            ContainerLevelStatus previousLevelOne = this.levelOneStatus;
            ContainerLevelStatus previousLevelTwo = this.levelTwoStatus;
            if (this.EntityQueue().Volume >= this.levelOneCapacity) {
                this.levelOneStatus = ContainerLevelStatus.Full;
            } else if (this.EntityQueue().Volume <= 0) {
                this.levelOneStatus = ContainerLevelStatus.Empty;
            } else {
                this.levelOneStatus = ContainerLevelStatus.PartiallyFull;
            }
            if (this.EntityQueue().Weight >= this.levelTwoCapacity) {
                this.levelTwoStatus = ContainerLevelStatus.Full;
            } else if (this.EntityQueue().Weight <= 0) {
                this.levelTwoStatus = ContainerLevelStatus.Empty;
            } else {
                this.levelTwoStatus = ContainerLevelStatus.PartiallyFull;
            }
            this.ApplyLevelStatus(previousLevelOne, previousLevelTwo, StatusTrigger.Update);
        }

        /// <summary>
        /// Handles the volume level first and then the weight level, each either capping inflow or
        /// clearing limits. It then raises full or empty events for transitions against the passed
        /// previous statuses, and finally refreshes stock states and the overall state. Callers
        /// must set the new per-level statuses before calling.
        /// </summary>
        private void ApplyLevelStatus(ContainerLevelStatus previousLevelOne, ContainerLevelStatus previousLevelTwo, StatusTrigger trigger = StatusTrigger.Update) {
            bool clearLevelOne = false;
            bool clearLevelTwo;
            if (this.levelOneStatus == ContainerLevelStatus.Full) {
                // On a level-one crossing trigger, a lone entity's volume is set exactly to the
                // limit, which removes drift between the crossing time and the stored level.
                if (trigger == StatusTrigger.LevelOneFull || trigger == StatusTrigger.LevelOneEmpty) {
                    if (this.EntityQueue().Volume != this.LevelOneLimit().GetValue() && this.EntityQueue().NumberInQueue == 1) {
                        this.EntityQueue().GetItemQueue().Head().GetItem().GetVolumeState().SetValueAtNow(this.LevelOneLimit().GetValue());
                    } else if (trigger == StatusTrigger.LevelOneFull && this.EntityQueue().Volume < this.LevelOneLimit().GetValue() && this.EntityQueue().NumberInQueue > 1) {
                        Nodes.TravelingEntity largest = null;
                        foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue())
                        {
                            if (null == largest || entry.GetItem().GetVolume() > largest.GetVolume())
                            {
                                largest = entry.GetItem();
                            }
                        }
                        if (null != largest)
                        {
                            // At most 10 attempts, each adding the remaining gap. Example: limit
                            // 100 and volumes 60 and 39.9999; the first pass adds 0.0001 to the 60
                            // entity and the loop ends once volume reaches 100.
                            for (int attempt = 0; attempt < 10 && this.EntityQueue().Volume < this.LevelOneLimit().GetValue(); attempt++)
                            {
                                double shortfall = this.LevelOneLimit().GetValue() - this.EntityQueue().Volume;
                                largest.GetVolumeState().SetValueAtNow(largest.GetVolume() + shortfall);
                            }
                        }
                    }
                }
                // When volume is falling, the time to drop through capacity is computed. If adding
                // it to the current hour leaves the hour unchanged (zero, or too small to
                // register), the level is treated as leaving full now: limits are cleared and the
                // full crossing is re-armed.
                if (this.EntityQueue().VolumeRate < 0)
                {
                    double timeToCross = this.EntityQueue().GetVolumeTimeToCross(this.levelOneCapacity, CrossDirection.Negative);
                    if (this.GetModelContext().CurrentHours() + timeToCross == this.GetModelContext().CurrentHours()) {
                        clearLevelOne = true;
                        this.levelOneFullCrossing.Schedule(this.LevelOneLimit().GetValue(), CrossDirection.Positive, new Constraints.TableRowHandler(this.OnLevelOneReachedFull), (object)this, false);
                    }
                }
                if (!clearLevelOne)
                {
                    // Volume above capacity on any trigger other than the level-one full crossing
                    // closes all inflow by giving every entity a limit of 0.
                    if (this.EntityQueue().Volume > this.levelOneCapacity && trigger != StatusTrigger.LevelOneFull)
                    {
                        this.LimitVolumeFlow(0d);
                    }
                    else
                    {
                        // When total inlet volume is at least the source volume, inlets are capped
                        // to the source volume. Capping can lower the source sum, so the cap is
                        // re-applied until the sum stops falling, which keeps inflow from
                        // exceeding outflow while full.
                        double flowRate = this.SumTotalFlowRate();
                        double sourceLoad = this.SumSourceLoad();
                        if (flowRate >= sourceLoad)
                        {
                            while (true)
                            {
                                this.LimitVolumeFlow(sourceLoad);
                                double nextLoad = this.SumSourceLoad();
                                if (nextLoad >= sourceLoad) {
                                    break;
                                }

                                sourceLoad = nextLoad;
                            }
                        }
                        else if (System.Math.Abs(flowRate - sourceLoad) >= 0.000001)
                        {
                            clearLevelOne = true;
                        }
                    }
                }
            } else {
                // A level that is not Full never keeps flow limits.
                clearLevelOne = true;
            }
            if (clearLevelOne) {
                this.ClearVolumeLimits();
            }
            clearLevelTwo = false;
            // Same handling as the volume level, with two differences: a lone entity is snapped to
            // the weight limit, and there is no shortfall spread over several entities.
            if (this.levelTwoStatus == ContainerLevelStatus.Full) {
                if (trigger == StatusTrigger.LevelTwoFull || trigger == StatusTrigger.LevelTwoEmpty) {
                    if (this.EntityQueue().Weight != this.LevelTwoLimit().GetValue() && this.EntityQueue().NumberInQueue == 1) {
                        this.EntityQueue().GetItemQueue().Head().GetItem().GetWeightState().SetValueAtNow(this.LevelTwoLimit().GetValue());
                    }
                }
                if (this.EntityQueue().WeightRate < 0)
                {
                    double timeToCross = this.EntityQueue().GetWeightTimeToCross(this.levelTwoCapacity, CrossDirection.Negative);
                    if (this.GetModelContext().CurrentHours() + timeToCross == this.GetModelContext().CurrentHours()) {
                        clearLevelTwo = true;
                        this.levelTwoFullCrossing.Schedule(this.LevelTwoLimit().GetValue(), CrossDirection.Positive, new Constraints.TableRowHandler(this.OnLevelTwoReachedFull), (object)this, false);
                    }
                }
                if (!clearLevelTwo)
                {
                    if (this.EntityQueue().Weight > this.levelTwoCapacity && trigger != StatusTrigger.LevelTwoFull)
                    {
                        this.LimitWeightFlow(0d);
                    }
                    else
                    {
                        double totalWeight = this.SumTotalWeight();
                        double sourceCost = this.SumSourceCost();
                        if (totalWeight >= sourceCost)
                        {
                            // Unbounded fixed-point loop like the volume one. It calls Yield on
                            // the model context on passes 50, 100 and so on, and ends only when
                            // the source cost stops falling.
                            for (int pass = 0; ; pass++)
                            {
                                if (pass > 0 && pass % 50 == 0)
                                {
                                    this.GetModelContext().Yield();
                                }
                                this.LimitWeightFlow(sourceCost);
                                double nextCost = this.SumSourceCost();
                                if (nextCost >= sourceCost) {
                                    break;
                                }

                                sourceCost = nextCost;
                            }
                        }
                        else if (System.Math.Abs(totalWeight - sourceCost) >= 0.000001)
                        {
                            clearLevelTwo = true;
                        }
                    }
                }
            } else {
                clearLevelTwo = true;
            }
            if (clearLevelTwo) {
                this.ClearWeightLimits();
            }
            // The && pairs bind before ||, so this fires when either level has just become Full.
            // The extra positive-contents test stops a zero-capacity, zero-content container from
            // raising the full event or starting its workflow.
            if (this.levelOneStatus != previousLevelOne && this.levelOneStatus == ContainerLevelStatus.Full || this.levelTwoStatus != previousLevelTwo && this.levelTwoStatus == ContainerLevelStatus.Full) {
                if (this.EntityQueue().Volume > 0 || this.EntityQueue().Weight > 0)
                {
                    this.OnLevelOneFull().Raise(this.ParentRunSpace);
                    if (this.fullWorkflow != null)
                    {
                        // A fresh token is spawned on the optional full workflow with this
                        // element's parent as context, then handed to ProcessToken.
                        Definitions.TokenRunSpace2 token = this.fullWorkflow.SpawnToken(null, null, this.ParentRunSpace, this.fullWorkflow.ParentRunSpace, null, null, null);
                        this.fullWorkflow.ProcessToken(token);
                    }
                }
            }
            // Fires when either level has just become Empty. It has no content test, so it raises
            // the empty event and the optional empty workflow.
            if (this.levelOneStatus != previousLevelOne && this.levelOneStatus == ContainerLevelStatus.Empty || this.levelTwoStatus != previousLevelTwo && this.levelTwoStatus == ContainerLevelStatus.Empty) {
                this.OnLevelOneEmpty().Raise(this.ParentRunSpace);
                if (this.emptyWorkflow != null)
                {
                    Definitions.TokenRunSpace2 token = this.emptyWorkflow.SpawnToken(null, null, this.ParentRunSpace, this.emptyWorkflow.ParentRunSpace, null, null, null);
                    this.emptyWorkflow.ProcessToken(token);
                }
            }
            // Stock states and the overall container state are refreshed after every pass, even
            // when no level changed.
            this.UpdateStockLevels();
            this.UpdateContainerState();
        }

        /// <summary>
        /// Writes current sums into the four states: total volume, total volume rate, total weight
        /// and total weight rate, in that order.
        /// </summary>
        private void UpdateStockLevels() {
            double totalCapacity = this.SumTotalCapacity();
            double sourceCapacity = this.SumSourceCapacity();
            double totalVolume = this.SumTotalVolume();
            double sourceRate = this.SumSourceRate();
            this.StockLevelOne().SetValueAtNow(totalCapacity);
            this.RateLevelOne().SetValueAtNow(sourceCapacity);
            this.StockLevelTwo().SetValueAtNow(totalVolume);
            this.RateLevelTwo().SetValueAtNow(sourceRate);
        }

        /// <summary>
        /// Adds the two amounts to the first and second stock states, not the rate states, then
        /// re-runs UpdateLevelStatus.
        /// </summary>
        internal void AddLevelOneStock(double levelOneAmount, double levelTwoAmount) {
            App.Collections.CostValues levelOne = this.StockLevelOne();
            levelOne.Value = levelOne.Value + levelOneAmount;
            App.Collections.CostValues levelTwo = this.StockLevelTwo();
            levelTwo.Value = levelTwo.Value + levelTwoAmount;
            this.UpdateLevelStatus();
        }

        /// <summary>
        /// Adds the two amounts to the two rate states, then re-runs UpdateLevelStatus.
        /// </summary>
        internal void AddLevelTwoStock(double levelOneAmount, double levelTwoAmount) {
            App.Collections.CostValues levelOne = this.RateLevelOne();
            levelOne.Value = levelOne.Value + levelOneAmount;
            App.Collections.CostValues levelTwo = this.RateLevelTwo();
            levelTwo.Value = levelTwo.Value + levelTwoAmount;
            this.UpdateLevelStatus();
        }

        /// <summary>
        /// Shares the available volume greedily in queue order. Each entity gets the smaller of its
        /// inlet volume and what is left. Example: available 10 and inlets 6, 8, 3 give limits 6,
        /// 4, 0. The queue is copied with ToList so limit changes cannot disturb the enumeration.
        /// </summary>
        private void LimitVolumeFlow(double available) {
            this.isAdjustingFlows = true;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue().ToList())
            {
                Nodes.TravelingEntity entity = entry.GetItem();
                double allowed = System.Math.Min(entity.GetVolumeOfInlets(), available);
                entity.SetVolumeLimit(allowed);
                available = System.Math.Max(0, available - allowed);
            }
            this.isAdjustingFlows = false;
        }

        /// <summary>
        /// Releases every queued entity's volume limit. The flag stays set during the loop so
        /// RefreshIfIdle calls made meanwhile are skipped.
        /// </summary>
        private void ClearVolumeLimits() {
            this.isAdjustingFlows = true;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue().ToList())
                entry.GetItem().ClearVolumeLimit();
            this.isAdjustingFlows = false;
        }

        /// <summary>
        /// Weight version of LimitVolumeFlow, sharing the available weight in queue order with the
        /// same greedy rule.
        /// </summary>
        private void LimitWeightFlow(double available) {
            this.isAdjustingFlows = true;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue().ToList())
            {
                Nodes.TravelingEntity entity = entry.GetItem();
                double allowed = System.Math.Min(entity.GetWeightOfInlets(), available);
                entity.SetWeightLimit(allowed);
                available = System.Math.Max(0, available - allowed);
            }
            this.isAdjustingFlows = false;
        }

        /// <summary>
        /// Releases every queued entity's weight limit, with the same re-entry guard.
        /// </summary>
        private void ClearWeightLimits() {
            this.isAdjustingFlows = true;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue().ToList())
                entry.GetItem().ClearWeightLimit();
            this.isAdjustingFlows = false;
        }

        /// <summary>
        /// Each Sum helper walks the live queue and adds one per-entity quantity. This one sums
        /// current volumes, and the result becomes StockLevelOne.
        /// </summary>
        private double SumTotalCapacity() {
            double sum = 0;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue())
            {
                sum += entry.GetItem().GetVolume();
            }
            return sum;
        }

        /// <summary>
        /// Sums entity volume rates into the value written to RateLevelOne.
        /// </summary>
        private double SumSourceCapacity() {
            double sum = 0;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue())
            {
                sum += entry.GetItem().GetVolumeRate();
            }
            return sum;
        }

        /// <summary>
        /// Sums entity weights into the value written to StockLevelTwo.
        /// </summary>
        private double SumTotalVolume() {
            double sum = 0;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue())
            {
                sum += entry.GetItem().GetWeight();
            }
            return sum;
        }

        /// <summary>
        /// Sums entity weight rates into the value written to RateLevelTwo.
        /// </summary>
        private double SumSourceRate() {
            double sum = 0;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue())
            {
                sum += entry.GetItem().GetWeightRate();
            }
            return sum;
        }

        /// <summary>
        /// Sum of inlet volumes. ApplyLevelStatus compares it against SumSourceLoad to decide
        /// whether inflow must be capped.
        /// </summary>
        private double SumTotalFlowRate() {
            double sum = 0;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue())
            {
                sum += entry.GetItem().GetVolumeOfInlets();
            }
            return sum;
        }

        /// <summary>
        /// Sum of source volumes. It is re-read after each cap until it stops falling.
        /// </summary>
        private double SumSourceLoad() {
            double sum = 0;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue())
            {
                sum += entry.GetItem().GetVolumeOfSources();
            }
            return sum;
        }

        /// <summary>
        /// Sum of inlet weights, compared against SumSourceCost in the weight branch.
        /// </summary>
        private double SumTotalWeight() {
            double sum = 0;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue())
            {
                sum += entry.GetItem().GetWeightOfInlets();
            }
            return sum;
        }

        /// <summary>
        /// Sum of source weights. It is re-read after each weight cap until it stops falling.
        /// </summary>
        private double SumSourceCost() {
            double sum = 0;
            foreach (App.Experiments.QueueEntry<Nodes.TravelingEntity> entry in this.EntityQueue().GetItemQueue())
            {
                sum += entry.GetItem().GetWeightOfSources();
            }
            return sum;
        }

        /// <summary>
        /// Recomputes status and stocks unless a flow-limit loop is running. UpdateLevelStatus
        /// already refreshes stocks, so the second call writes the same sums again.
        /// </summary>
        internal void RefreshIfIdle() {
            if (!this.isAdjustingFlows) {
                this.UpdateLevelStatus();
                this.UpdateStockLevels();
            }
        }

        /// <summary>
        /// Earliest time at which either level is scheduled to reach its limit.
        /// </summary>
        public double GetNextFullTime() {
            return System.Math.Min(this.levelOneFullCrossing.EventTime, this.levelTwoFullCrossing.EventTime);
        }

        /// <summary>
        /// Shortest remaining time on the two full crossings, taken directly from the schedulers.
        /// </summary>
        public double GetTimeUntilFull() {
            return System.Math.Min(this.levelOneFullCrossing.RemainingTime, this.levelTwoFullCrossing.RemainingTime);
        }

        /// <summary>
        /// Computes the overall state. Empty requires volume, weight and both rates all at or below
        /// 0. Full requires either level at or above capacity while not falling, or while its drop
        /// crossing is still in the future. StateChanged is raised only on a real change.
        /// </summary>
        private void UpdateContainerState() {
            ContainerLevelStatus previous = this.currentState;
            if (this.EntityQueue().Volume <= 0 && this.EntityQueue().VolumeRate <= 0 && this.EntityQueue().Weight <= 0 && this.EntityQueue().WeightRate <= 0)
            {
                this.currentState = ContainerLevelStatus.Empty;
            }
            else if (this.EntityQueue().Volume >= this.levelOneCapacity && (this.EntityQueue().VolumeRate >= 0 || this.levelOneDropCrossing.EventTime > base.GetRunContext().Clock().CurrentHours()) || this.EntityQueue().Weight >= this.levelTwoCapacity && (this.EntityQueue().WeightRate >= 0 || this.levelTwoDropCrossing.EventTime > base.GetRunContext().Clock().CurrentHours()))
            {
                this.currentState = ContainerLevelStatus.Full;
            }
            else
            {
                this.currentState = ContainerLevelStatus.PartiallyFull;
            }
            if (this.currentState != previous)
            {
                // previousState is updated only on a change, so it always holds the state before
                // the latest transition.
                this.previousState = previous;
                this.StateChanged?.Invoke((object)this, System.EventArgs.Empty);
            }
        }

        public int GetSavedStateValue() {
            return this.savedStateValue;
        }

        private void SetSavedStateValue(int value) {
            this.savedStateValue = value;
        }

        [Obfuscation(Exclude=true)]
        public enum ContainerLevelStatus {
            Empty,
            PartiallyFull,
            Full
        }

        /// <summary>
        /// Tells ApplyLevelStatus which crossing, if any, caused the call. Update means a plain
        /// recompute.
        /// </summary>
        private enum StatusTrigger {
            Update,
            LevelOneFull,
            LevelTwoFull,
            LevelOneEmpty,
            LevelTwoEmpty
        }

        public int GetPreviousStateValue() {
            return (int)this.previousState;
        }

        public int GetCurrentStateValue() {
            return (int)this.currentState;
        }

        public string GetPreviousStateName() {
            return this.previousState.ToString();
        }

        public string GetCurrentStateName() {
            return this.currentState.ToString();
        }

        /// <summary>
        /// Current value minus the baseline from the last statistics clear. Example: stock 250
        /// after a baseline of 200 gives 50.
        /// </summary>
        public double StockOneChange() {
            return this.StockLevelOne().Value - this.stockLevelOneBaseline;
        }

        public double RateOneChange() {
            return this.RateLevelOne().Value - this.rateLevelOneBaseline;
        }

        public double StockTwoChange() {
            return this.StockLevelTwo().Value - this.stockLevelTwoBaseline;
        }

        public double RateTwoChange() {
            return this.RateLevelTwo().Value - this.rateLevelTwoBaseline;
        }

        /// <summary>
        /// Remaining volume room.
        /// </summary>
        public double GetRemainingVolumeCapacity() {
            return this.levelOneCapacity - this.EntityQueue().Volume;
        }

        /// <summary>
        /// Remaining weight room.
        /// </summary>
        public double GetRemainingWeightCapacity() {
            return this.levelTwoCapacity - this.EntityQueue().Weight;
        }

        /// <summary>
        /// Reports four throughput totals from the Change methods. The flow-out rows use the rate
        /// deltas and the flow-in rows use the stock deltas. Base statistics are reported only when
        /// this element reports too, because the base call sits inside the same test.
        /// </summary>
        public override void GetReportedStatistics(Descriptors.IStatisticsArchive archive)
        {
            if (base.ShouldReportStatistics())
            {
                var statisticsMode = Descriptors.StatisticsMode.Mode1;
                archive.ReportStatistic(Schedules.ElementStatisticNames.VolumeFlowOut, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Throughput, (Descriptors.IStatisticsSourceProvider)this, this.RateOneChange(), null, statisticsMode, UnitType.Volume);
                archive.ReportStatistic(Schedules.ElementStatisticNames.WeightFlowOut, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Throughput, (Descriptors.IStatisticsSourceProvider)this, this.RateTwoChange(), null, statisticsMode, UnitType.Weight);
                archive.ReportStatistic(Schedules.ElementStatisticNames.VolumeFlowIn, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Throughput, (Descriptors.IStatisticsSourceProvider)this, this.StockOneChange(), null, statisticsMode, UnitType.Volume);
                archive.ReportStatistic(Schedules.ElementStatisticNames.WeightFlowIn, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Throughput, (Descriptors.IStatisticsSourceProvider)this, this.StockTwoChange(), null, statisticsMode, UnitType.Weight);
                base.GetReportedStatistics(archive);
            }
        }

        /// <summary>
        /// Deferred callback from the pooled check event. It runs one full status recompute for all
        /// queue changes merged by ScheduleCheck.
        /// </summary>
        private void OnCheckEvent(Constraints.CalendarEvent calendarEvent) {
            this.UpdateLevelStatus();
        }
    }

    /// <summary>
    /// Element definition that builds the property sheet, the property list and the state list for
    /// a cost-center element. CreateInstance makes elements from it.
    /// </summary>
    internal class CostCenterDefinition : Hosting.ElementDefinition {
        public CostCenterDefinition(Constraints.ServiceContainer services)
            : base("CostCenter", services) {
                this.SetDescription(Localization.ResourceStrings.ElementDescriptionCostCenter);
                // Existing categories are removed so only the two groups added below appear.
                this.GetRootPropertyGroup().GetCategories().Clear();
                Properties2.PropertyGroup mainGroup = new Properties2.PropertyGroup();
                mainGroup.Name = Localization.ResourceStrings.CategoryName_Financials;
                mainGroup.Description = Localization.ResourceStrings.CategoryName_Financials;
                mainGroup.InitiallyExpanded = true;
                Properties2.PropertyGroup advancedGroup = new Properties2.PropertyGroup();
                advancedGroup.Name = Localization.ResourceStrings.CategoryName_ReportingAndLogging;
                advancedGroup.Description = Localization.ResourceStrings.CategoryName_ReportingAndLogging;
                advancedGroup.InitiallyExpanded = false;
                this.GetRootPropertyGroup().GetCategories().Add(mainGroup);
                this.GetRootPropertyGroup().GetCategories().Add(advancedGroup);
                // The reference property accepts only CostCenterElement targets and may be left
                // empty.
                LogExpressions.ElementReferenceProperty parentCostCenter = new LogExpressions.ElementReferenceProperty("ParentCostCenter", typeof(CostCenterElement));
                parentCostCenter.DisplayName = Localization.ResourceStrings.CostCenterParentCostCenterDisplayName();
                parentCostCenter.Description = Localization.ResourceStrings.CostCenterParentCostCenterDescription();
                parentCostCenter.DefaultString = string.Empty;
                parentCostCenter.CategoryName = Localization.ResourceStrings.CategoryName_Financials;
                parentCostCenter.RequiredValue = false;
                // Both cost expressions default to "0.0". The first is typed as currency and the
                // second as currency per time unit.
                ExpressionProperty initialCost = new ExpressionProperty("InitialCost");
                initialCost.DisplayName = Localization.ResourceStrings.CostCenterInitialCostDisplayName();
                initialCost.Description = Localization.ResourceStrings.CostCenterInitialCostDescription();
                initialCost.DefaultString = "0.0";
                initialCost.CategoryName = Localization.ResourceStrings.CategoryName_Financials;
                initialCost.SetUnitType(ModelElements.NumericProperty.NumericPropertyUnitType.Currency);
                ExpressionProperty initialCostRate = new ExpressionProperty("InitialCostRate");
                initialCostRate.DisplayName = Localization.ResourceStrings.CostCenterInitialCostRateDisplayName();
                initialCostRate.Description = Localization.ResourceStrings.CostCenterInitialCostRateDescription();
                initialCostRate.DefaultString = "0.0";
                initialCostRate.CategoryName = Localization.ResourceStrings.CategoryName_Financials;
                initialCostRate.SetUnitType(ModelElements.NumericProperty.NumericPropertyUnitType.CurrencyPerTimeUnit);
                Properties2.PropertyDefinition dataSource = new Properties2.PropertyDefinition("DataSource");
                dataSource.DisplayName = Localization.ResourceStrings.CostCenterDataSourceDisplayName();
                dataSource.Description = Localization.ResourceStrings.CostCenterDataSourceDescription();
                dataSource.CategoryName = Localization.ResourceStrings.CategoryName_ReportingAndLogging;
                dataSource.RequiredValue = false;
                dataSource.DefaultString = string.Empty;
                Properties2.PropertyDefinition category = new Properties2.PropertyDefinition("Category");
                category.DisplayName = Localization.ResourceStrings.CostCenterCategoryDisplayName();
                category.Description = Localization.ResourceStrings.CostCenterCategoryDescription();
                category.CategoryName = Localization.ResourceStrings.CategoryName_ReportingAndLogging;
                category.RequiredValue = false;
                category.DefaultString = string.Empty;
                Properties2.PropertyDefinition dataItem = new Properties2.PropertyDefinition("DataItem");
                dataItem.DisplayName = Localization.ResourceStrings.CostCenterDataItemDisplayName();
                dataItem.Description = Localization.ResourceStrings.CostCenterDataItemDescription();
                dataItem.CategoryName = Localization.ResourceStrings.CategoryName_ReportingAndLogging;
                dataItem.RequiredValue = false;
                dataItem.DefaultString = string.Empty;
                // The add order fixes each property's position.
                // CostCenterElement.BindPropertyInstanceReferences reads them back by the same
                // order, so any change here must be mirrored there.
                this.GetRootPropertyGroup().Add(parentCostCenter);
                this.GetRootPropertyGroup().Add(initialCost);
                this.GetRootPropertyGroup().Add(initialCostRate);
                this.GetRootPropertyGroup().Add(dataSource);
                this.GetRootPropertyGroup().Add(category);
                this.GetRootPropertyGroup().Add(dataItem);
                // The single state of this element. It is flagged to reset when statistics are
                // cleared, and its first parameter is renamed for display.
                RateObject cost = new RateObject("Cost", false, false);
                cost.Description = Localization.ResourceStrings.CostCenterCostStateDescription();
                cost.SetUnitType(UnitType.Currency);
                cost.RenameParameter(0, Localization.ResourceStrings.CostCenterCostRateParameterDescription());
                cost.AutoResetWhenStatisticsCleared = true;
                this.GetStates().AppendState(cost);
        }

        /// <summary>
        /// New elements from this definition are created with private scope.
        /// </summary>
        public override Bindings.ObjectInstance CreateInstance(string name) {
            return new CostCenterElement(this, name, ElementScope.Private);
        }

        /// <summary>
        /// Fetches the cached definition for the given services and creates a new element instance
        /// with the given name from it.
        /// </summary>
        public static CostCenterElement FindDefinition(string name, Constraints.ServiceContainer services) {
            return (CostCenterElement)Hosting.ElementDefinition.GetCachedDefinition(typeof(CostCenterDefinition), services).CreateInstance(name);
        }

        /// <summary>
        /// ElementType names the design-time element class, and RunSpaceType names the CostCenter
        /// run space.
        /// </summary>
        public override System.Type ElementType {
            get {
                return typeof(CostCenterElement);
            }
        }
        public override System.Type RunSpaceType {
            get {
                return typeof(CostCenter);
            }
        }

        /// <summary>
        /// Returns the shared definition instance for the given services through the generic
        /// lookup.
        /// </summary>
        public static CostCenterDefinition GetDefinition(Constraints.ServiceContainer services) {
            return Hosting.ElementDefinition.GetDefinition<CostCenterDefinition>(services);
        }
    }

    /// <summary>
    /// Design-time element holding typed references to the six cost-center properties. These
    /// references are filled by position after base binding.
    /// </summary>
    internal class CostCenterElement : LogExpressions.ModelElement {
        private LogExpressions.ElementPropertyInstance parentCostCenter;
        private NumericExpression initialCost;
        private NumericExpression initialCostRate;
        private Properties2.PropertyInstance dataSource;
        private Properties2.PropertyInstance category;
        private Properties2.PropertyInstance dataItem;

        public LogExpressions.ElementPropertyInstance GetParentCostCenterProperty() {
            return this.parentCostCenter;
        }

        public NumericExpression GetInitialCostProperty() {
            return this.initialCost;
        }

        public NumericExpression GetInitialCostRateProperty() {
            return this.initialCostRate;
        }

        public Properties2.PropertyInstance GetDataSourceProperty() {
            return this.dataSource;
        }

        public Properties2.PropertyInstance GetCategoryProperty() {
            return this.category;
        }

        public Properties2.PropertyInstance GetDataItemProperty() {
            return this.dataItem;
        }

        public CostCenterElement(CostCenterDefinition definition, string name, ElementScope scope)
            : base(definition, name, scope) {
        }

        /// <summary>
        /// The base class binds its properties first and returns the next free index. The six casts
        /// assume the order used in CostCenterDefinition's constructor, and the returned index lets
        /// any subclass continue after them.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index) {
            index = base.BindPropertyInstanceReferences(index);
            this.parentCostCenter = (LogExpressions.ElementPropertyInstance)propertyGroup[index++];
            this.initialCost = (NumericExpression)propertyGroup[index++];
            this.initialCostRate = (NumericExpression)propertyGroup[index++];
            this.dataSource = propertyGroup[index++];
            this.category = propertyGroup[index++];
            this.dataItem = propertyGroup[index++];
            return index;
        }

        /// <summary>
        /// Each model run gets a CostCenter run space built from this element and its owner.
        /// </summary>
        public override LogExpressions.ElementRunSpace CreateElementRunSpace(ObjectRunSpace owner, App.Experiments.ModelRun run) {
            return new CostCenter(owner, run, ((LogExpressions.ModelElement)this));
        }

        public override int IconIndex {
            get {
                return 17;
            }
        }
    }
}
