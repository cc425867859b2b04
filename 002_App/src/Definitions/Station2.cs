/*
 * Models a capacity-limited station inside a simulation element. Entities ask to enter and are
 * admitted while capacity minus current contents is positive; otherwise they wait in a ranked
 * waiting queue until capacity rises or an occupant leaves. Admission has two phases: TryAdmit
 * sets a single pending entity and calls EnterStation, and the public GetRunContext method
 * finishes that entity's transfer, frees the pending slot and admits the next, so admissions chain
 * one at a time. Balking is decided by ShouldBalk, and reneging by per-row RenegeHandler objects
 * that mark entities stale and hand them to one deferred ProcessReneging pass. Configuration is
 * read by Initialize when isStart is true and undone by Clear, while counters, capacity extremes
 * and a capacity time integral feed GetReportedStatistics and TimeAverageCapacity.
 */
using System;
using System.Collections.Generic;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa.Extensions;
using GalteZa;

namespace Definitions
{
    /// <summary>
    /// Station runtime that is also a cost center: its own Cost state takes cost and rate updates,
    /// and ParentCostCenter resolves the cost center above it. State and event slots are read from
    /// the base run space by fixed index, so the order of StateRunSpaces and EventRunSpaces must
    /// match the accessors below.
    /// </summary>
    internal class Station2 : LogExpressions.ElementRunSpace, Expressions2.ICostCenter
    {
        /// <summary>
        /// InputQueue is slot 0 of StateRunSpaces. TryAdmit writes 1 to it when it moves an entity
        /// in and 0 when an attempt admits nobody. It leaves the value as it is when a pending
        /// entity already blocks the attempt.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Properties.IntegerCell InputQueue()
        {
        return (Properties.IntegerCell) StateRunSpaces[0];
        }
        /// <summary>
        /// EntryQueue, slot 1, holds the entities currently inside. AvailableCapacity subtracts its
        /// NumberInQueue from capacity, EnterStation inserts into it and ExitStation removes from
        /// it.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public App.Collections.VolumeWeightRunSpace EntryQueue()
        {
        return (App.Collections.VolumeWeightRunSpace) StateRunSpaces[1];
        }
        /// <summary>
        /// WaitingQueue, slot 2, holds trackers for entities that TryAdmit refused. Its entries are
        /// ranked by the entry ranking rule set in Initialize. They are consumed by TryAdmit, and
        /// by the ranking callback and Clear through ReleaseWaitingEntry.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public QueueState<App.Experiments.StationAvailabilityTracker> WaitingQueue()
        {
        return (QueueState<App.Experiments.StationAvailabilityTracker>) StateRunSpaces[2];
        }
        /// <summary>
        /// CapacityResource, slot 3, is the capacity state. The constructor subscribes
        /// OnCapacityChanged to it, so every assignment passes through the negative check and the
        /// statistics update there.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Properties.IntegerCell CapacityResource()
        {
        return (Properties.IntegerCell) StateRunSpaces[3];
        }
        /// <summary>
        /// Cost, slot 4, accumulates cost and cost rate through UpdateCostStateAndRate and is
        /// reported as TotalCost.
        /// </summary>
        public App.Collections.CostValues Cost
        {
        get
        {
        return (App.Collections.CostValues) StateRunSpaces[4]; 
        }
        }
        /// <summary>
        /// Event slots 0, 1 and 2 are raised by EnterStation, ExitStation and OnCapacityChanged
        /// respectively.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public PeriodicStatistics.EventSource EntryEvents()
        {
        return EventRunSpaces[0];
        }
        [System.Runtime.CompilerServices.SpecialName]
        public PeriodicStatistics.EventSource ExitEvents()
        {
        return EventRunSpaces[1];
        }
        [System.Runtime.CompilerServices.SpecialName]
        public PeriodicStatistics.EventSource CapacityEvents()
        {
        return EventRunSpaces[2];
        }
        /// <summary>
        /// An entity whose renege has been decided and that waits for ProcessReneging. It carries
        /// the process to run for the entity afterwards and the renege trigger row index that links
        /// that process's token to the table row.
        /// </summary>
        private struct WaitingEntity
        {
            public readonly Nodes.TravelingEntity Entity;
            public readonly StepSequence Process;
            public readonly int Index;
            public WaitingEntity(Nodes.TravelingEntity entity, StepSequence process, int index)
            {
                Entity = entity;
                Process = process;
                Index = index;
            }
        }
        private StationElement stationElement;
        /// <summary>
        /// currentCapacity is the capacity value OnCapacityChanged last accepted. Comparing against
        /// it filters out notifications with no real change, and GetCapacityIntegral multiplies it
        /// by the time since lastCapacityChangeTime.
        /// </summary>
        private double currentCapacity;
        private double initialCapacity;
        private double previousCapacity;
        /// <summary>
        /// pendingEntity is the one entity that TryAdmit has moved in but whose admission
        /// GetRunContext has not yet finished. While it is set, TryAdmit admits nobody.
        /// </summary>
        private Nodes.TravelingEntity pendingEntity;
        private AddInLoading.ContextSelector entrySelector;
        private int entityCount;
        private Dorvetec.DorvetecEnums.BalkEnteringDecisionType balkDecisionType;
        /// <summary>
        /// balkCheckHandler is built once in the constructor and reused as the callback of every
        /// blocked-balk check that ShouldBalk schedules.
        /// </summary>
        private readonly Constraints.TableRowHandler balkCheckHandler;
        private StepSequence balkedProcess;
        /// <summary>
        /// renegeTriggersReference is resolved after the renege handlers are built and supplies the
        /// table row references for tokens spawned in ProcessReneging.
        /// </summary>
        private Descriptors.ItemReference renegeTriggersReference;
        /// <summary>
        /// renegeEvent is rented once in the constructor and stays inactive until scheduled; it
        /// calls ProcessReneging. AddWaitingEntity schedules it and Clear unschedules it.
        /// </summary>
        private Constraints.CalendarEvent renegeEvent;
        private Expressions2.ICostCenter parentCostCenter;
        /// <summary>
        /// Both flags are set in Initialize from whether the renege wait duration and the renege
        /// condition or probability properties are non-empty. EnterStation evaluates those
        /// properties only when at least one flag is set.
        /// </summary>
        private bool hasRenegeWaitDuration;
        private bool hasRenegeConditionOrProbability;
        /// <summary>
        /// These counters are doubles, reset to zero in Initialize when isReplication is true and
        /// reported in GetReportedStatistics.
        /// </summary>
        private double transferredIn;
        private double reneged;
        private double entered;
        private double exited;
        private double lowestCapacity;
        private double highestCapacity;
        /// <summary>
        /// statisticsStartTime, capacityIntegral and lastCapacityChangeTime form a running time
        /// integral of capacity. The integral is brought up to date at each capacity change and
        /// extended to the current time when read.
        /// </summary>
        private double statisticsStartTime;
        private double capacityIntegral;
        private double lastCapacityChangeTime;
        /// <summary>
        /// Subscribes to the capacity state before any value is set and prepares the renege
        /// calendar event as inactive. Everything that depends on the element's settings (capacity,
        /// rankings, redirect, renege rows) waits for Initialize.
        /// </summary>
        public Station2(Storage.ObjectRunSpace parent, App.Experiments.ModelRun run, LogExpressions.ModelElement element)
        : base(parent, run, element)
        {
            stationElement = ElementDefinition as StationElement;
            CapacityResource().AddSubscription(new Properties.RuleVisitor(this.OnCapacityChanged), default(System.Nullable<Bindings.StateInstance.NotificationScope>));
            balkCheckHandler = new Constraints.TableRowHandler(this.CheckForBalk);
            renegeEvent = base.GetRunContext().GetEventPool().Rent();
            renegeEvent.SetActive(false);
            renegeEvent.SetCallback(new Constraints.TableRowHandler(this.ProcessReneging));
        }

        /// <summary>
        /// renegeHandlers holds one handler per renege trigger row; CreateRenegeHandlers fills it
        /// and Clear empties it. waitingEntities collects entities marked to renege until the next
        /// ProcessReneging pass clears it.
        /// </summary>
        private List<RenegeHandler> renegeHandlers = new List<Station2.RenegeHandler>();
        private List<WaitingEntity> waitingEntities = new List<Station2.WaitingEntity>();
        /// <summary>
        /// Empty until Initialize resolves a station or node redirect; Clear sets it back to Empty.
        /// </summary>
        private global::Localization.StationRedirect redirect = global::Localization.StationRedirect.Empty;

        /// <summary>
        /// Reacts to every capacity assignment. A negative value raises a runtime warning and is
        /// replaced with 0. A value equal to currentCapacity changes nothing. Otherwise the
        /// integral is closed off at the old capacity, the extremes and change time are updated,
        /// CapacityEvents is raised, and an increase triggers one TryAdmitNext. Example: raising
        /// capacity from 1 to 3 admits one waiting entity now; the next is admitted when
        /// GetRunContext finishes the first.
        /// </summary>
        private void OnCapacityChanged(Bindings.StateInstance state)
        {
            if (CapacityResource().Operations() < 0)
            {
                runtimeWarningHandler(ParentRunSpace, new global::Localization.RuntimeWarning("StationElement_InvalidCapacityAssignment"), (TokenRunSpace2) null, String.Format(global::Localization.ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedHeading, CapacityResource().GetHierarchicalName(), CapacityResource().Operations()), global::Localization.ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedContent, null);
                CapacityResource().SetDoubleIfChanged(0);
            }
            if (CapacityResource().Operations() == currentCapacity)
            {
                return;
            }
            // Must run before currentCapacity is overwritten, because GetCapacityIntegral
            // multiplies the old capacity by the time since the last change. For capacity 2 held
            // from hour 0 to hour 3, the integral becomes 6 here.
            capacityIntegral = GetCapacityIntegral();
            this.SetPreviousCapacity(currentCapacity);
            currentCapacity = CapacityResource().Operations();
            if (currentCapacity > HighestCapacity())
            {
                this.SetHighestCapacity(currentCapacity);
            }
            if (currentCapacity < LowestCapacity())
            {
                this.SetLowestCapacity(currentCapacity);
            }
            lastCapacityChangeTime = this.GetModelContext().CurrentHours();
            CapacityEvents().Raise(ParentRunSpace);
            // Only an increase can free room, so a decrease does not try to admit anyone. This
            // method does not remove entities already inside when capacity falls below their
            // count.
            if (currentCapacity > PreviousCapacity())
            {
                TryAdmitNext();
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double InitialCapacity()
        {
        return initialCapacity;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetInitialCapacity(double value)
        {
            initialCapacity = value;
        }
        /// <summary>
        /// Capacity before the latest accepted change; it is compared with currentCapacity to
        /// detect an increase.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public double PreviousCapacity()
        {
        return previousCapacity;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetPreviousCapacity(double value)
        {
            previousCapacity = value;
        }
        /// <summary>
        /// Capacity minus the number of entities inside. It goes negative when capacity is lowered
        /// below the current contents. Example: capacity 3 with 2 inside gives 1, and TryAdmit
        /// needs a result above 0.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public double AvailableCapacity()
        {
        return CapacityResource().Operations() - EntryQueue().NumberInQueue;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Nodes.TravelingEntity PendingEntity()
        {
        return pendingEntity;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetPendingEntity(Nodes.TravelingEntity value)
        {
            pendingEntity = value;
        }
        /// <summary>
        /// Entry point for an entity asking to come in. An entity already assigned to this station
        /// is transferred back in without using capacity. Otherwise TryAdmit is tried with the
        /// caller's token. If that is refused, the entity is marked as waiting to transfer, and a
        /// tracker holding the token, entity and station is inserted into WaitingQueue, ranked at
        /// the current time, for TryAdmit to pick up later.
        /// </summary>
        public void RequestEntry(Nodes.TravelingEntity entity, TokenRunSpace2 token)
        {
            if (entity.GetStationRef() == this)
            {
                this.TransferBackIn(entity, token);
                return;
            }
            if (this.TryAdmit(entity, token))
            {
                WaitingQueue().ClearStatistics();
            }
            else
            {
            App.Experiments.StationAvailabilityTracker tracker;
            if (token.TraceFlag)
            {
                string message = string.Format(global::Localization.ResourceStrings.TraceTransferStepEntityWaitingToTransferIntoStation(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
                token.traceMethod(token, global::Localization.ScopeKind.Scope0, message);
            }
            entity.SetTransitionState(EntityLocationTransitionState.WaitingToTransferToStation);
            tracker = base.GetRunContext().GetTrackerPool().Acquire(token, entity, this);
            WaitingQueue().InsertItemWithRank(base.GetRunContext().stationTrackerPopulation.Acquire(tracker), this.GetModelContext().CurrentHours());
            }
        }
        /// <summary>
        /// Handles an entity that re-enters the station it is already in. Transferring and
        /// transferred events are raised around a move to the station's origin, and OnEntityLeft
        /// lowers entityCount by one. A pending renege is cancelled, and every wait-duration
        /// trigger restarts through HandleAnyTrigger. Capacity, EntryQueue and the Entered counter
        /// are not touched.
        /// </summary>
        private void TransferBackIn(Nodes.TravelingEntity entity, TokenRunSpace2 token)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(global::Localization.ResourceStrings.TraceTransferStepEntityTransferringIntoStation(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
                token.traceMethod(token, global::Localization.ScopeKind.Scope0, message);
            }
            entity.GetTransferringEvent().Raise((Storage.ObjectRunSpace) entity);
            OnEntityLeft(entity);
            entity.ClearPendingNodes();
            entity.MoveToLocation(ParentRunSpace, EntityLocationType.Station, global::Schedules.LocationData.Origin, 0, entity.GetHoldingCostRate());
            entity.GetTransferredEvent().Raise((Storage.ObjectRunSpace) entity);
            // A stale entity has been chosen to renege but not yet processed. Removing it from
            // waitingEntities and clearing the flag keeps ProcessReneging from acting on it, so
            // coming back in cancels that renege.
            if (entity.IsStale())
            {
                this.RemoveWaitingEntity(entity);
                entity.SetStale(false);
            }
            foreach (Station2.RenegeHandler handler in renegeHandlers)
            {
                handler.HandleAnyTrigger(entity);
            }
            ParentRunSpace.NotifyEntityTransferredBackIntoCurrentStation(entity, this);
        }
        /// <summary>
        /// Passing no entity makes TryAdmit draw the next candidate from WaitingQueue, using the
        /// token stored in its tracker.
        /// </summary>
        private bool TryAdmitNext()
        {
        return this.TryAdmit((Nodes.TravelingEntity) null, (TokenRunSpace2) null);
        }
        /// <summary>
        /// Admits at most one entity per call, and only while no entity is pending and capacity
        /// remains. The caller's entity takes precedence; without one, the waiting queue is
        /// consulted through the dynamic selection rule if set, else its head is used. A chosen
        /// waiting entry is removed and its tracker released after the entity and token are taken
        /// from it. Returns true only when an entity from outside this station was moved in through
        /// EnterStation.
        /// </summary>
        private bool TryAdmit(Nodes.TravelingEntity entity, TokenRunSpace2 token)
        {
            if (PendingEntity() == null)
            {
                if (AvailableCapacity() > 0)
                {
                    if (entity != null)
                    {
                        this.SetPendingEntity(entity);
                    }
                    else if (WaitingQueue().NumberInQueue > 0)
                    {
                        App.Experiments.QueueEntry<App.Experiments.StationAvailabilityTracker> entry = null;
                        // With a dynamic selection rule, every waiting entry is offered as an
                        // execution context through ExecutionContextSequence and the rule picks
                        // one. If it returns nothing of the expected type, nobody is admitted this
                        // time, even though entries are waiting.
                        if (entrySelector.Rule() != null)
                        {
                            entrySelector.BeginSelection(this, this, (ModelElements.EntityKind) WaitingQueue());
                            App.Experiments.TypedExecutionContext<App.Experiments.StationAvailabilityTracker> selected = entrySelector.Select(((System.Collections.Generic.IEnumerable<GalteZa.IExecutionContext>) new Station2.ExecutionContextSequence(this, entrySelector.ContextObject(), WaitingQueue().GetItemQueue()))) as App.Experiments.TypedExecutionContext<App.Experiments.StationAvailabilityTracker>;
                            if (selected != null)
                            {
                                entry = selected.ItemSource;
                            }
                        }
                        else
                        {
                            entry = WaitingQueue().GetItemQueue().Head();
                        }
                        if (entry != null)
                        {
                            App.Experiments.StationAvailabilityTracker tracker = entry.GetItem();
                            this.SetPendingEntity(tracker.GetAssociatedObject());
                            // The tracker's token replaces the null token passed by TryAdmitNext,
                            // so the trace check and EnterStation below run with the token of the
                            // step that asked for entry.
                            token = tracker.GetTokenRunSpace();
                            WaitingQueue().RemoveItem(entry);
                            tracker.Release();
                        }
                    }
                }
                // An entity that already references this station is not moved again. That case
                // falls to the else branch and the method returns false.
                if (PendingEntity() != null && PendingEntity().GetStationRef() != this)
                {
                    entrySelector.Notify(this, this, (Storage.ObjectRunSpace) PendingEntity(), SelectionRuleNotificationReason.CandidateSelected);
                    if (token.TraceFlag)
                    {
                        string message = string.Format(global::Localization.ResourceStrings.TraceTransferStepEntityTransferringIntoStation(), PendingEntity().HierarchicalName, PendingEntity().CurrentLocationDescriptionString, HierarchicalName);
                        token.traceMethod(token, global::Localization.ScopeKind.Scope0, message);
                    }
                    PendingEntity().GetTransferringEvent().Raise((Storage.ObjectRunSpace)PendingEntity());
                    // The input flag is set first, and the entity then leaves its old station and
                    // container before EnterStation. So the old station has already removed it
                    // from its entry queue and counted the exit when this station inserts it.
                    InputQueue().SetIntegerValue(1);
                    if (PendingEntity().GetStationRef() != null)
                    {
                        PendingEntity().GetStationRef().ExitStation(PendingEntity());
                    }
                    if (PendingEntity().GetContainerRef() != null)
                    {
                        PendingEntity().GetContainerRef().ExitElement(PendingEntity());
                    }
                    this.EnterStation(PendingEntity(), token);
                    return true;
                }
                else
                {
                // Reached when no entity could be admitted or the candidate is already in this
                // station; the flag drops to 0.
                InputQueue().SetIntegerValue(0);
                }
            }
        return false;
        }
        /// <summary>
        /// Finishes the admission of the pending entity that TryAdmit set. It clears the entity's
        /// pending nodes, sets its statistics boundary to the origin, raises its transferred event
        /// and starts renege timers bound to the beginning of waiting for resource. It then frees
        /// the pending slot and calls TryAdmitNext, so the waiting queue drains by one entity per
        /// completed admission. Does nothing when no entity is pending.
        /// </summary>
        public void GetRunContext()
        {
            if (PendingEntity() != null)
            {
                PendingEntity().ClearPendingNodes();
                // The pending entity is read again after ClearPendingNodes; if it has become null
                // by then, the rest is skipped.
                if (PendingEntity() == null)
                {
                    return;
                }
                ((Textures.PopulationAgent) PendingEntity()).ShouldReportStatistics().SetBoundary(global::Schedules.LocationData.Origin);
                PendingEntity().GetTransferredEvent().Raise((Storage.ObjectRunSpace)PendingEntity());
                foreach (Station2.RenegeHandler handler in renegeHandlers)
                {
                    handler.HandleStartTrigger(PendingEntity());
                }
                this.SetPendingEntity(null);
                TryAdmitNext();
            }
        }
        /// <summary>
        /// Places an entity inside: assigns it to this station, inserts it into EntryQueue ranked
        /// at the current time, counts it as entered, and moves it to the station location and
        /// node. It then raises EntryEvents, cancels any pending renege and starts renege timers
        /// bound to the beginning of waiting. It does not check capacity; TryAdmit does that before
        /// calling it.
        /// </summary>
        public void EnterStation(Nodes.TravelingEntity entity, TokenRunSpace2 token)
        {
            double firstCost = 0d;
            double secondCost = 0d;
            // The two renege expressions are evaluated only when at least one is configured and
            // the entity has a parent cost center; otherwise both values stay 0. Negative results
            // are reported as errors but still passed on to MoveToLocation.
            if (hasRenegeWaitDuration || hasRenegeConditionOrProbability)
            {
                if (entity.ParentCostCenter != null)
                {
                    using (DataTable2.PooledRunSpace runSpace = base.GetRunContext().GetTokenRunSpacePool().Acquire((Storage.ObjectRunSpace) entity, (LogExpressions.ElementRunSpace) ParentRunSpace, ParentRunSpace, (Descriptors.RunSpaceTableCache) null))
                    {
                        firstCost = (double) stationElement.RenegeWaitDuration().Evaluate(runSpace, ParentRunSpace);
                        if (firstCost < 0)
                        {
                            Properties.ErrorReporter.ReportErrorInContext(this, String.Format(global::Localization.ResourceStrings.ErrorNegativeCostParameterException(), firstCost, stationElement.RenegeWaitDuration().GetDisplayName()));
                        }
                        secondCost = (double) stationElement.RenegeConditionOrProbability().Evaluate(runSpace, ParentRunSpace);
                        if (secondCost < 0)
                        {
                            Properties.ErrorReporter.ReportErrorInContext(this, String.Format(global::Localization.ResourceStrings.ErrorNegativeCostParameterException(), secondCost, stationElement.RenegeConditionOrProbability().GetDisplayName()));
                        }
                    }
                }
            }
            entity.SetStationRef(this);
            EntryQueue().InsertItemWithRank(base.GetRunContext().entityPopulation.Acquire(entity), this.GetModelContext().CurrentHours());
            {
                // The counter is incremented before MoveToLocation and the events, so EntryEvents
                // handlers already see the new Entered value.
                double enteredCount = Entered();
                this.SetEntered(enteredCount + 1);
                entity.MoveToLocation(ParentRunSpace, EntityLocationType.Station, entity.Location, firstCost, secondCost);
                entity.CurrentNode = ParentRunSpace as Nodes.TransferNode;
                entity.FlushPendingTransfers();
                EntryEvents().Raise((Storage.ObjectRunSpace)entity);
                // Same renege cancellation as in TransferBackIn: re-entering before
                // ProcessReneging runs drops the decided renege.
                if (entity.IsStale())
                {
                    this.RemoveWaitingEntity(entity);
                    entity.SetStale(false);
                }
                foreach (Station2.RenegeHandler handler in renegeHandlers)
                {
                    handler.HandleEntryTrigger(entity);
                }
                ParentRunSpace.NotifyEntityEnteredStation(entity, this);
            }
        }
        /// <summary>
        /// Removes an entity from the station in this order: OnEntityLeft, the station reference
        /// (only if it points here), the pending slot (if it holds this entity), EntryQueue, the
        /// Exited counter, and ExitEvents. It ends with TryAdmitNext because the freed place may
        /// let a waiting entity in. When TryAdmit calls it on an entity's old station, that station
        /// may admit its next entity while this station's admission is still in progress.
        /// </summary>
        public void ExitStation(Nodes.TravelingEntity entity)
        {
            OnEntityLeft(entity);
            if (((Station2) entity.GetStationRef()) == this)
            {
                entity.SetStationRef((Station2) null);
            }
            if (PendingEntity() == entity)
            {
                this.SetPendingEntity(null);
            }
            EntryQueue().RemoveQueueItem((Storage.ObjectRunSpace) entity);
            double exitedCount = Exited();
            this.SetExited(exitedCount + 1);
            ExitEvents().Raise((Storage.ObjectRunSpace) entity);
            ParentRunSpace.NotifyEntityExitedStation(entity, this);
            TryAdmitNext();
        }
        /// <summary>
        /// Answers whether an entity may be accepted now, without changing anything. An entity
        /// already assigned here is always accepted. Otherwise room must exceed the number already
        /// waiting, so waiting entities keep their place. Example: capacity 3 with 1 inside leaves
        /// 2; with 2 waiting the answer is false, and with 1 waiting it is true.
        /// </summary>
        public bool CanAcceptEntity(Nodes.TravelingEntity entity)
        {
            if (((Station2) entity.GetStationRef()) == this)
            {
                return true;
            }
            if (WaitingQueue().NumberInQueue >= AvailableCapacity())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns entityCount, which OnEntityEntered raises by one, OnEntityLeft lowers by one and
        /// Clear resets to 0. It is kept separately from EntryQueue's count.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int GetDisplayPath()
        {
        return entityCount;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetEntityCount(int value)
        {
            entityCount = value;
        }
        /// <summary>
        /// Counts an entity as present and turns on its resource usage logging. When it holds
        /// active seizures, the parent's resource state, if there is one, recalculates utilization.
        /// </summary>
        public void OnEntityEntered(Nodes.TravelingEntity entity)
        {
            entity.SetLogResourceUsage(true);
            int count = GetDisplayPath();
            this.SetEntityCount(count + 1);
            if (entity.ActiveSeizures.Count > 0)
            {
                ParentRunSpace.ResourceState()?.RecalculateUtilization(false);
            }
        }
        /// <summary>
        /// Mirror of OnEntityEntered. It is also called from TransferBackIn and
        /// ReleaseWaitingEntry, not only on exit, so entityCount can differ from EntryQueue's
        /// count.
        /// </summary>
        public void OnEntityLeft(Nodes.TravelingEntity entity)
        {
            entity.SetLogResourceUsage(false);
            int count = GetDisplayPath();
            this.SetEntityCount(count - 1);
            if (entity.ActiveSeizures.Count > 0)
            {
                ParentRunSpace.ResourceState()?.RecalculateUtilization(false);
            }
        }
        /// <summary>
        /// Decides whether an entity refuses to enter, using the balk decision type read in
        /// Initialize. Conditional balks when the expression evaluates above 0. Probabilistic draws
        /// from random stream 0 and balks when the probability is above 0 and the draw is at most
        /// that probability: with 0.3, a draw of 0.25 balks and 0.4 does not. Out-of-range
        /// probabilities are reported but still used. Blocked never returns true here; it schedules
        /// CheckForBalk instead.
        /// </summary>
        public bool ShouldBalk(TokenRunSpace2 token, Nodes.TravelingEntity entity)
        {
            bool balk = false;
            Dorvetec.DorvetecEnums.BalkEnteringDecisionType decisionType = balkDecisionType;
            switch (decisionType)
            {
                case Dorvetec.DorvetecEnums.BalkEnteringDecisionType.Blocked:
                    // The subscription to the entity's transferring event becomes the payload of
                    // the check, so CheckForBalk can tell from its fired count whether the entity
                    // began transferring before the check ran.
                    PeriodicStatistics.ScheduledEvent scheduledEvent = entity.GetTransferringEvent().Subscribe((Calendars.ExecutionContext) token, (EventHandler<PeriodicStatistics.ScheduledEventArgs>) null, false);
                    Constraints.CalendarEvent calendarEvent = ((LogExpressions.ElementRunSpace) this).GetRunContext().GetEventPool().Rent();
                    calendarEvent.SetPayload((object) scheduledEvent);
                    calendarEvent.SetCallback(balkCheckHandler);
                    this.GetModelContext().ScheduleNormalNow(calendarEvent);
                    break;
                case Dorvetec.DorvetecEnums.BalkEnteringDecisionType.Conditional:
                    if (token.TraceFlag)
                    {
                        string message = String.Format(global::Localization.ResourceStrings.StationEntityEvaluatingConditionalBalkEnteringDecision(), entity.HierarchicalName, HierarchicalName);
                        token.traceMethod(token, global::Localization.ScopeKind.Scope0, message);
                    }
                    using (DataTable2.PooledRunSpace conditionRunSpace = ((LogExpressions.ElementRunSpace) this).GetRunContext().GetTokenRunSpacePool().Acquire((Storage.ObjectRunSpace) entity, (LogExpressions.ElementRunSpace) null, ParentRunSpace, (Descriptors.RunSpaceTableCache) null))
                    {
                        balk = (double) stationElement.BalkConditionOrProbability().Evaluate((Calendars.ExecutionContext) conditionRunSpace, ParentRunSpace, this, (LogExpressions.ElementRunSpace) null) > 0;
                    }
                    break;
                case Dorvetec.DorvetecEnums.BalkEnteringDecisionType.Probabilistic:
                    if (token.TraceFlag)
                    {
                        string message = String.Format(global::Localization.ResourceStrings.StationEntityEvaluatingProbabilisticBalkEnteringDecision(), entity.HierarchicalName, HierarchicalName);
                        token.traceMethod(token, global::Localization.ScopeKind.Scope0, message);
                    }
                    using (DataTable2.PooledRunSpace probabilityRunSpace = ((LogExpressions.ElementRunSpace) this).GetRunContext().GetTokenRunSpacePool().Acquire((Storage.ObjectRunSpace) entity, (LogExpressions.ElementRunSpace) null, ParentRunSpace, (Descriptors.RunSpaceTableCache) null))
                    {
                        double probability = (double) stationElement.BalkConditionOrProbability().Evaluate((Calendars.ExecutionContext) probabilityRunSpace, ParentRunSpace, this, (LogExpressions.ElementRunSpace) null);
                        if (probability < 0 || probability > 1)
                        {
                            Properties.ErrorReporter.ReportPropertyError(this, (Properties2.PropertyInstance) stationElement.BalkConditionOrProbability(), string.Format(global::Localization.ResourceStrings.ErrorProbabilityValueOutOfRangeException(), probability.ToString()));
                        }
                        double sample = ((LogExpressions.ElementRunSpace) this).GetRunContext().EventRegistry().GetStream(0).Uniform(0d, 1d, base.GetRunContext().RandomnessDisabled());
                        balk = probability > 0 && sample <= probability;
                    }
                    break;
            }
            if (balk)
            {
                if (token.TraceFlag)
                {
                    string message = String.Format(global::Localization.ResourceStrings.StationEntityBalkingAtEntering(), entity.HierarchicalName, HierarchicalName);
                    token.traceMethod(token, global::Localization.ScopeKind.Scope0, message);
                }
                return true;
            }
        return false;
        }
        /// <summary>
        /// Runs at the same simulated time as the ShouldBalk call that scheduled it, and returns at
        /// once if the subscription has no run space. If the entity has not started transferring
        /// and sits in a station, link or node entry queue or a routing group route request queue,
        /// it counts as blocked. That queue item is then removed and CompleteTransferIn runs the
        /// balked logic. Past the early return, the subscription is dropped whether or not the
        /// entity was blocked.
        /// </summary>
        private void CheckForBalk(Constraints.CalendarEvent calendarEvent)
        {
            using (base.GetRunContext().ExpressionObserverAccessor()?.BeginScope("Check for entity balk"))
            using (base.GetRunContext().ExpressionObserverAccessor()?.BeginScope($"Check for entity balk ({HierarchicalName})", ElementDefinition))
            {
                PeriodicStatistics.ScheduledEvent scheduledEvent = calendarEvent.Payload() as PeriodicStatistics.ScheduledEvent;
                if (scheduledEvent.GetRunSpace() == null)
                {
                    return;
                }
                bool blocked = false;
                Routing.QueueItemLink blockingItem = null;
                TokenRunSpace2 token = scheduledEvent.GetRunSpace() as TokenRunSpace2;
                Nodes.TravelingEntity entity = scheduledEvent.GetElement().GetRunSpace() as Nodes.TravelingEntity;
                // Only the first blocking queue item found is removed.
                if (scheduledEvent.GetFiredCount() == 0)
                {
                    using (Scheduling.ReadOnlyListView<Routing.QueueItemLink>.ListViewEnumerator items = entity.QueueItems.GetListEnumerator())
                    {
                        while (items.MoveNext())
                        {
                            Routing.QueueItemLink item = items.CurrentItem;
                            QueueStateType queueType = item.ParentQueueStateType;
                            if (queueType == QueueStateType.StationEntryQueue || queueType == QueueStateType.LinkEntryQueue || queueType == QueueStateType.NodeEntryQueue || queueType == QueueStateType.RoutingGroupRouteRequestQueue)
                            {
                                blockingItem = item;
                                blocked = true;
                                break;
                            }
                        }
                    }
                }
                entity.GetTransferringEvent().Unsubscribe(scheduledEvent);
                if (blocked)
                {
                    if (token.TraceFlag)
                    {
                        string message = String.Format(global::Localization.ResourceStrings.StationEntityBalkingAtEnteringDueToBeingBlocked(), entity.HierarchicalName, HierarchicalName);
                        traceMethod(token, global::Localization.ScopeKind.Scope0, message);
                    }
                    blockingItem.RemoveFromParentQueueState(true);
                    this.CompleteTransferIn(entity);
                }
            }
        }
        /// <summary>
        /// Handles an entity that balked while blocked. It adds 1 to transferredIn, which
        /// GetReportedStatistics reports as NumberBalked, and sets the entity's queue reference to
        /// this station. When Initialize resolved an on-balked process, that process starts with a
        /// new token for the entity.
        /// </summary>
        public void CompleteTransferIn(Nodes.TravelingEntity entity)
        {
            double count = TransferredIn();
            this.SetTransferredIn(count + 1);
            entity.SetQueueRef(this);
            if (balkedProcess != null)
            {
                TokenRunSpace2 token = balkedProcess.SpawnToken(null, (Tables.ModelStep) null, (Storage.ObjectRunSpace) entity, ParentRunSpace, (AddInLoading.TaskNode) null, (Allocation.LotAllocation) null, (Descriptors.RunSpaceTableCache) null);
                balkedProcess.ProcessToken(token);
            }
        }
        /// <summary>
        /// Takes one entry out of the waiting queue for good. It removes the entry from its queue
        /// state, drops the entity's transferring and transferred subscriptions for the waiting
        /// token, releases that token to its owner and resets the transition state. It then lets
        /// the entity's current station, if any, count it as left, and finally releases the
        /// tracker. It serves as the waiting queue's ranking callback and is used by Clear.
        /// </summary>
        private static void ReleaseWaitingEntry(Calendars.ExecutionContext context, App.Experiments.QueueEntry<App.Experiments.StationAvailabilityTracker> entry)
        {
            App.Experiments.StationAvailabilityTracker tracker = entry.GetItem();
            entry.RemoveFromParentQueueState(false);
            tracker.GetAssociatedObject().GetTransferringEvent().UnsubscribeAllFor((Calendars.ExecutionContext)tracker.GetTokenRunSpace());
            tracker.GetAssociatedObject().GetTransferredEvent().UnsubscribeAllFor((Calendars.ExecutionContext)tracker.GetTokenRunSpace());
            tracker.GetTokenRunSpace().GetOwner().ReleaseToken(tracker.GetTokenRunSpace());
            tracker.GetAssociatedObject().SetTransitionState(EntityLocationTransitionState.None);
            if (tracker.GetAssociatedObject().GetStationRef() != null)
            {
                (tracker.GetAssociatedObject().GetStationRef()).OnEntityLeft(tracker.GetAssociatedObject());
            }
            tracker.Release();
        }
        /// <summary>
        /// Builds one RenegeHandler for each row of the renege triggers table. Columns are read by
        /// position: 0 trigger type, 1 wait duration, 2 trigger event, 3 decision type, 4 condition
        /// or probability, 5 reneged process, 6 start boundary. Each handler keeps its row index so
        /// its expressions are resolved against that row, and each row scope is disposed after its
        /// row.
        /// </summary>
        private void CreateRenegeHandlers()
        {
            StationElement element = stationElement;
            for (int count = element.RenegeTriggers().GetRowCount(this, ParentRunSpace, this), index = 0; index < count; index++)
            {
                using (AllocationModel.ResolutionScope row = element.RenegeTriggers().CreateRowScope(index, this, ParentRunSpace, this, Descriptors.StatisticsOption.Option0))
                {
                    AllocationModel.ElementHandle<Storage.EnumGridProperty> triggerTypeHandle = row.CreateHandle<Storage.EnumGridProperty>(0);
                    RenegeTriggerType triggerType = (RenegeTriggerType) triggerTypeHandle.ResolveEnum(this, ParentRunSpace, index);
                    AllocationModel.ElementHandle<Storage.NumericExpression> waitDuration = row.CreateHandle<Storage.NumericExpression>(1);
                    AllocationModel.ElementHandle<LogExpressions.EventDefinition> eventHandle = row.CreateHandle<LogExpressions.EventDefinition>(2);
                    PeriodicStatistics.EventSource triggerEvent = Properties.ElementResolver.ResolveEventByProperty(this, eventHandle, index);
                    AllocationModel.ElementHandle<Storage.EnumGridProperty> decisionTypeHandle = row.CreateHandle<Storage.EnumGridProperty>(3);
                    RenegeDecisionType decisionType = (RenegeDecisionType) decisionTypeHandle.ResolveEnum(this, ParentRunSpace, index);
                    AllocationModel.ElementHandle<Storage.NumericExpression> conditionOrProbability = row.CreateHandle<Storage.NumericExpression>(4);
                    AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance> processHandle = row.CreateHandle<LogExpressions.ElementPropertyInstance>(5);
                    StepSequence renegedProcess = Properties.ElementResolver.ResolveSpecificElementByProperty<StepSequence, LogExpressions.ElementPropertyInstance>(this, processHandle, index, false, false);
                    AllocationModel.ElementHandle<Storage.EnumGridProperty> boundaryHandle = row.CreateHandle<Storage.EnumGridProperty>(6);
                    RenegeTriggerStartBoundary startBoundary = (RenegeTriggerStartBoundary) boundaryHandle.ResolveEnum(this, ParentRunSpace, index);
                    renegeHandlers.Add(new RenegeHandler(this, triggerType, waitDuration, triggerEvent, decisionType, conditionOrProbability, renegedProcess, startBoundary, index));
                }
            }
            // Resolved after all rows exist; ProcessReneging uses it to link spawned tokens to the
            // renege trigger row that decided the renege.
            renegeTriggersReference = Properties.ElementResolver.ResolveAssignmentInElement(this, element.RenegeTriggers(), this);
        }
        /// <summary>
        /// Queues a renege for ProcessReneging. The renege event is scheduled only when it is not
        /// already scheduled, so several entities added before it runs are handled in one pass.
        /// </summary>
        public void AddWaitingEntity(Nodes.TravelingEntity entity, StepSequence process, int index)
        {
            waitingEntities.Add(new WaitingEntity(entity, process, index));
            if (!renegeEvent.IsScheduled())
            {
                this.GetModelContext().ScheduleDeferredNow(renegeEvent);
            }
        }
        /// <summary>
        /// Removes only the first entry for the entity, found by a linear scan; nothing changes
        /// when the entity is absent.
        /// </summary>
        public void RemoveWaitingEntity(Nodes.TravelingEntity entity)
        {
            for (int index = 0; index < waitingEntities.Count; index++)
            {
                if (((Nodes.TravelingEntity) waitingEntities[index].Entity) == entity)
                {
                    waitingEntities.RemoveAt(index);
                    return;
                }
            }
        }
        /// <summary>
        /// Carries out every renege queued since the last pass. An entry acts only if its entity is
        /// still stale, still assigned here, located at a station or node, and RefreshesCostCenter
        /// returns null. Such an entity leaves all allocation, entry, route, visit and batch queues
        /// and releases seizures whose origin is this station's parent. It then loses its stale
        /// flag, increments Reneged, gets this station as exit reference and, if the row names a
        /// process, starts it with a token linked to the trigger row. The list is then emptied,
        /// including entries that did not act.
        /// </summary>
        private void ProcessReneging(Constraints.CalendarEvent calendarEvent)
        {
            foreach (WaitingEntity waiting in waitingEntities)
            {
                if (waiting.Entity.IsStale())
                {
                    if (waiting.Entity.GetStationRef() == this)
                    {
                        if (waiting.Entity.CurrentLocationType == EntityLocationType.Station || waiting.Entity.CurrentLocationType == EntityLocationType.Node)
                        {
                            if (waiting.Entity.RefreshesCostCenter() == null)
                            {
                                if (TraceFlag)
                                {
                                    string message = string.Format(global::Localization.ResourceStrings.StationEntityReneging(), waiting.Entity.HierarchicalName, HierarchicalName);
                                    traceMethod(null, global::Localization.ScopeKind.Scope0, message);
                                }
                                int itemIndex = 0;
                                // The index advances only past items that are kept; after a
                                // removal the same index is read again, which reaches the next
                                // item if the removal took the item out of QueueItems.
                                while (itemIndex < waiting.Entity.QueueItems.Count)
                                {
                                    Routing.QueueItemLink item = waiting.Entity.QueueItems[itemIndex];
                                    QueueStateType queueType = item.ParentQueueStateType;
                                    if (queueType == QueueStateType.ResourceAllocationQueue || queueType == QueueStateType.MaterialAllocationQueue || queueType == QueueStateType.StationEntryQueue || queueType == QueueStateType.LinkEntryQueue || queueType == QueueStateType.NodeEntryQueue || queueType == QueueStateType.NetworkVisitRequestQueue || queueType == QueueStateType.RoutingGroupRouteRequestQueue || queueType == QueueStateType.BatchLogicParentQueue || queueType == QueueStateType.BatchLogicMemberQueue)
                                    {
                                        if (TraceFlag)
                                        {
                                            string message = string.Format(global::Localization.ResourceStrings.StationRemovingEntityFromQueueState(), waiting.Entity.HierarchicalName, item.ParentQueueStateRunSpace.GetHierarchicalName());
                                            traceMethod(null, global::Localization.ScopeKind.Scope0, message);
                                        }
                                        item.RemoveFromParentQueueState(true);
                                    }
                                    else
                                    {
                                        itemIndex++;
                                    }
                                }
                                Scheduling.ReadOnlyListView<Routing.SeizeRecord> seizures = waiting.Entity.ActiveSeizures;
                                if (seizures != null)
                                {
                                    int seizureIndex = 0;
                                    // Same pattern for seizures: only seizures originating at this
                                    // station's parent are released, and the others are stepped
                                    // over.
                                    while (seizureIndex < seizures.Count)
                                    {
                                        if (seizures[seizureIndex].GetOrigin() == ParentRunSpace)
                                        {
                                            ((Storage.ObjectRunSpace) waiting.Entity).ReleaseUnits(seizures[seizureIndex].GetOrigin(), seizures[seizureIndex].GetSequence(), seizures[seizureIndex].GetCostRule());
                                        }
                                        else
                                        {
                                            seizureIndex++;
                                        }
                                    }
                                }
                                waiting.Entity.SetStale(false);
                                double renegedCount = Reneged();
                                this.SetReneged(renegedCount + 1);
                                waiting.Entity.SetExitRef(this);
                                if (waiting.Process != null)
                                {
                                    TokenRunSpace2 token = waiting.Process.SpawnToken(null, (Tables.ModelStep) null, (Storage.ObjectRunSpace) waiting.Entity, ParentRunSpace, (AddInLoading.TaskNode) null, (Allocation.LotAllocation) null, renegeTriggersReference.Context.tableRowReferences);
                                    // The waiting entry's row index is passed so that the new
                                    // token's table row references point at the trigger row that
                                    // decided the renege.
                                    token.tableRowReferences.FormatLink(renegeTriggersReference, renegeTriggersReference.Parent, (Descriptors.FenceToken) waiting.Index, token);
                                    waiting.Process.ProcessToken(token);
                                }
                            }
                        }
                    }
                }
            }
            waitingEntities.Clear();
        }
        /// <summary>
        /// Resolves where entities should be redirected. A station with capacity above 0 needs no
        /// redirect and returns Empty. If the redirect is another zero-capacity station that itself
        /// redirects somewhere, the call follows on to that station; otherwise this station's own
        /// redirect is returned. Example: A (capacity 0) redirects to B (capacity 0), which
        /// redirects to node N, so A returns B's redirect to N. If B had capacity 1, A would return
        /// its redirect to B.
        /// </summary>
        public global::Localization.StationRedirect GetQualifiedName()
        {
            if (CapacityResource().Operations() > 0)
            {
                return global::Localization.StationRedirect.Empty;
            }
            if (IsRoot().locationType == Dorvetec.DorvetecEnums.StationRedirectLocationType.Station && IsRoot().station.CapacityResource().Operations() == 0 && IsRoot().station.IsRoot().locationType != Dorvetec.DorvetecEnums.StationRedirectLocationType.None)
            {
                return IsRoot().station.GetQualifiedName();
            }
        return IsRoot();
        }
        /// <summary>
        /// Returns the redirect set in Initialize; it is Empty when none was resolved and after
        /// Clear.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public global::Localization.StationRedirect IsRoot()
        {
        return redirect;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetRedirect(global::Localization.StationRedirect value)
        {
            redirect = value;
        }
        /// <summary>
        /// Lists the stations reached by following redirect links one after another, starting with
        /// this station's target and excluding this station itself. It stops at the first redirect
        /// with no station, so the list is empty when there is no station redirect. Unlike
        /// GetQualifiedName, it ignores capacity.
        /// </summary>
        public List<Station2> GetElementData()
        {
            List<Station2> stations = new List<Station2>();
            for (Station2 station = IsRoot().station; station != null; station = station.IsRoot().station)
            {
                stations.Add(station);
            }
        return stations;
        }
        /// <summary>
        /// Resolved on first read from the on-reneged process property and cached. When that gives
        /// nothing, the parent run space is cached instead.
        /// </summary>
        public Expressions2.ICostCenter ParentCostCenter
        {
        get
        {
            if (parentCostCenter == null)
            {
                parentCostCenter = Properties.ElementResolver.ResolveCostCenter(this, stationElement.OnRenegedProcess());
                if (parentCostCenter == null)
                {
                    parentCostCenter = ParentRunSpace;
                }
            }
        return parentCostCenter; 
        }
        }
        /// <summary>
        /// Adds a cost amount and a rate change to the Cost state. The summed rate passes through
        /// SnapToZero with a 1E-08 tolerance before being stored, while the cost total is stored
        /// exactly as summed.
        /// </summary>
        public void UpdateCostStateAndRate(double cost, double costRate)
        {
            Cost.SetCostAndRate(Cost.GetCost() + cost, Buffers.DoubleExtensions.SnapToZero(Cost.GetCostRate() + costRate, 1E-08));
        }
        public double GetEffectiveCostRate()
        {
        return Cost.GetCostRate();
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double TransferredIn()
        {
        return transferredIn;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetTransferredIn(double value)
        {
            transferredIn = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double Reneged()
        {
        return reneged;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetReneged(double value)
        {
            reneged = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double Entered()
        {
        return entered;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetEntered(double value)
        {
            entered = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double Exited()
        {
        return exited;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetExited(double value)
        {
            exited = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double LowestCapacity()
        {
        return lowestCapacity;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetLowestCapacity(double value)
        {
            lowestCapacity = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double HighestCapacity()
        {
        return highestCapacity;
        }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetHighestCapacity(double value)
        {
            highestCapacity = value;
        }
        /// <summary>
        /// Averages capacity over the time since statisticsStartTime. At the start time itself,
        /// where the division would be by zero, the current capacity is returned. Example: capacity
        /// 2 from hour 0 to 3 and then 5 until hour 5 gives an integral of 6 + 5 × 2 = 16 and an
        /// average of 16 / 5 = 3.2.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public double TimeAverageCapacity()
        {
            double now = this.GetModelContext().CurrentHours();
            if (now == statisticsStartTime)
            {
                return CapacityResource().Operations();
            }
            return GetCapacityIntegral() / (now - statisticsStartTime);
        }
        /// <summary>
        /// Returns the stored integral extended by currentCapacity times the time since the last
        /// change, without storing the result. The exception is an infinite capacity, which stores
        /// an infinite integral that then stays infinite until Initialize resets it for a
        /// replication. With no elapsed time the stored value is returned unchanged.
        /// </summary>
        private double GetCapacityIntegral()
        {
            double elapsed = this.GetModelContext().CurrentHours() - lastCapacityChangeTime;
            if (elapsed <= 0 || double.IsInfinity(capacityIntegral))
            {
                return capacityIntegral;
            }
            if (double.IsInfinity(currentCapacity))
            {
                return capacityIntegral = double.PositiveInfinity;
            }
            return capacityIntegral + currentCapacity * elapsed;
        }
        /// <summary>
        /// Reports station statistics only when the base says statistics are wanted. Each value is
        /// paired with Mode2 when it is above 0 and Mode1 otherwise. Entered and exited share one
        /// mode, chosen when either count or the entry queue's average number waiting is above 0.
        /// The three cost-per-item values share the mode of the average cost. Base statistics are
        /// reported last.
        /// </summary>
        public override void GetReportedStatistics(Descriptors.IStatisticsArchive archive)
        {
            if (base.ShouldReportStatistics())
            {
                Descriptors.StatisticsMode mode = TransferredIn() > 0 ? Descriptors.StatisticsMode.Mode2 : Descriptors.StatisticsMode.Mode1;
                archive.ReportStatistic(global::Schedules.ElementStatisticNames.NumberBalked, global::Schedules.SummaryStatisticNames.Total, global::Schedules.FlowStatisticNames.Throughput, this, TransferredIn(), null, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                mode = Reneged() > 0 ? Descriptors.StatisticsMode.Mode2 : Descriptors.StatisticsMode.Mode1;
                archive.ReportStatistic(global::Schedules.ElementStatisticNames.NumberReneged, global::Schedules.SummaryStatisticNames.Total, global::Schedules.FlowStatisticNames.Throughput, this, Reneged(), null, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                mode = Entered() > 0 || Exited() > 0 || EntryQueue().AverageNumberWaitingStatistic() > 0 ? Descriptors.StatisticsMode.Mode2 : Descriptors.StatisticsMode.Mode1;
                archive.ReportStatistic(global::Schedules.ElementStatisticNames.NumberEntered, global::Schedules.SummaryStatisticNames.Total, global::Schedules.FlowStatisticNames.Throughput, this, Entered(), null, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                archive.ReportStatistic(global::Schedules.ElementStatisticNames.NumberExited, global::Schedules.SummaryStatisticNames.Total, global::Schedules.FlowStatisticNames.Throughput, this, Exited(), null, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                mode = EntryQueue().AverageCostWaitingStatistic() > 0 ? Descriptors.StatisticsMode.Mode2 : Descriptors.StatisticsMode.Mode1;
                archive.ReportStatistic(global::Schedules.ElementStatisticNames.CostPerItem, global::Schedules.SummaryStatisticNames.Average, global::Schedules.FlowStatisticNames.Costs, this, EntryQueue().AverageCostWaitingStatistic(), null, mode, Dorvetec.DorvetecEnums.UnitType.Currency);
                archive.ReportStatistic(global::Schedules.ElementStatisticNames.CostPerItem, global::Schedules.SummaryStatisticNames.Minimum, global::Schedules.FlowStatisticNames.Costs, this, EntryQueue().MinimumCostWaitingStatistic(), null, mode, Dorvetec.DorvetecEnums.UnitType.Currency);
                archive.ReportStatistic(global::Schedules.ElementStatisticNames.CostPerItem, global::Schedules.SummaryStatisticNames.Maximum, global::Schedules.FlowStatisticNames.Costs, this, EntryQueue().MaximumCostWaitingStatistic(), null, mode, Dorvetec.DorvetecEnums.UnitType.Currency);
                mode = Cost.GetCost() > 0 ? Descriptors.StatisticsMode.Mode2 : Descriptors.StatisticsMode.Mode1;
                archive.ReportStatistic(global::Schedules.ElementStatisticNames.TotalCost, global::Schedules.SummaryStatisticNames.Total, global::Schedules.FlowStatisticNames.Costs, this, Cost.GetCost(), null, mode, Dorvetec.DorvetecEnums.UnitType.Currency);
                base.GetReportedStatistics(archive);
            }
        }
        /// <summary>
        /// isStart reads the element's configuration and isReplication resets counters and
        /// statistics. Both may be true in one call, and the start part runs first, so lowest and
        /// highest capacity then begin at the initial capacity just assigned.
        /// </summary>
        public override void Initialize(bool isStart, bool isReplication)
        {
            StationElement element = stationElement;
            base.Initialize(isStart, isReplication);

            if (isStart)
            {
                ((QueueState<Nodes.TravelingEntity>) EntryQueue()).SetRanking((Dorvetec.DorvetecEnums.QueueRanking) element.ContentsRankingRule().GetEnumValue(this, ParentRunSpace), element.ContentsRankingExpression());
                WaitingQueue().SetRankingWithCallback((Dorvetec.DorvetecEnums.QueueRanking) element.EntryRankingRule().GetEnumValue(this, ParentRunSpace), element.EntryRankingExpression(), (context, entry) => ReleaseWaitingEntry(context, entry));
                // The initial capacity is floored to a whole number, so 2.7 gives 2.
                // currentCapacity is set before the capacity state, so if that assignment notifies
                // OnCapacityChanged, the handler finds no change and returns.
                this.SetInitialCapacity(Math.Floor((double) element.InitialCapacity().Evaluate(this, ParentRunSpace)));
                this.SetPreviousCapacity(InitialCapacity());
                currentCapacity = InitialCapacity();
                CapacityResource().SetDoubleValue(InitialCapacity());
                entrySelector = AddInLoading.ContextSelector.Create(this, element.EntryDynamicSelectionRule());
                balkDecisionType = (Dorvetec.DorvetecEnums.BalkEnteringDecisionType) element.BalkEnteringDecisionType().GetEnumValue(this, ParentRunSpace);
                balkedProcess = Properties.ElementResolver.ResolveSpecificElement<StepSequence>(this, (Properties2.PropertyInstance) element.OnBalkedEnteringProcess(), false, false);
                Dorvetec.DorvetecEnums.StationRedirectLocationType locationType = (Dorvetec.DorvetecEnums.StationRedirectLocationType) element.RedirectLocationType().GetEnumValue(this, ParentRunSpace);
                // Only one redirect kind is stored. A station redirect is kept when the named
                // station resolves. A node redirect is considered only when the parent run space's
                // IsRoot returns false, and is kept when the node resolves. Otherwise the redirect
                // keeps its current value.
                switch (locationType)
                {
                    case Dorvetec.DorvetecEnums.StationRedirectLocationType.None:
                        break;
                    case Dorvetec.DorvetecEnums.StationRedirectLocationType.Station:
                        Station2 station = Properties.ElementResolver.ResolveSpecificElement<Station2>(this, (Properties2.PropertyInstance) element.RedirectStationName(), false, false);
                        if (station != null)
                        {
                            this.SetRedirect(new global::Localization.StationRedirect(station));
                        }
                        break;
                    case Dorvetec.DorvetecEnums.StationRedirectLocationType.Node:
                        if (!((LogExpressions.ElementRunSpace) ParentRunSpace).IsRoot())
                        {
                            Nodes.TransferNode node = Properties.ElementResolver.ResolveSpecificElement<Nodes.TransferNode>(this, (Properties2.PropertyInstance) element.RedirectExternalNodeName(), false, false);
                            if (node != null)
                            {
                                this.SetRedirect(new global::Localization.StationRedirect(node));
                            }
                        }
                        break;
                }
                // Handlers are built before the flags are set. Each Initialize call with isStart
                // adds handlers to the list, which only Clear empties.
                CreateRenegeHandlers();
                hasRenegeWaitDuration = !element.RenegeWaitDuration().IsEmpty(this, ParentRunSpace);
                hasRenegeConditionOrProbability = !element.RenegeConditionOrProbability().IsEmpty(this, ParentRunSpace);
            }

            // Statistics restart at the current time: counters go to 0, the capacity extremes to
            // the present capacity, and the integral to 0 with its clock set to now, so
            // TimeAverageCapacity measures from this point.
            if (isReplication)
            {
                EntryQueue().EnsureStatistics();
                WaitingQueue().EnsureStatistics();
                this.SetTransferredIn(0d);
                this.SetReneged(0d);
                this.SetEntered(0);
                this.SetExited(0);
                this.SetLowestCapacity(CapacityResource().Operations());
                this.SetHighestCapacity(CapacityResource().Operations());
                capacityIntegral = 0;
                lastCapacityChangeTime = this.GetModelContext().CurrentHours();
                statisticsStartTime = this.GetModelContext().CurrentHours();
            }
        }
        /// <summary>
        /// In Mode1 and Mode2 the station is emptied: waiting entries are released through
        /// ReleaseWaitingEntry and entities inside are destroyed, each loop taking the head until
        /// its queue reports empty. In every mode the pending entity, entityCount, selection rule,
        /// balk settings, redirect and renege state are reset. Each handler is reset before the
        /// list is cleared, and the renege event is unscheduled before the base clear.
        /// </summary>
        public override void Clear(global::Localization.DisplayMode mode)
        {
            if (mode == global::Localization.DisplayMode.Mode1 || mode == global::Localization.DisplayMode.Mode2)
            {
                while (WaitingQueue().NumberInQueue > 0)
                {
                    App.Experiments.QueueEntry<App.Experiments.StationAvailabilityTracker> entry = WaitingQueue().GetItemQueue().Head();
                    ReleaseWaitingEntry(null, entry);
                }
                while (EntryQueue().NumberInQueue > 0)
                {
                    Nodes.TravelingEntity entity = EntryQueue().GetItemQueue().Head().GetItem();
                    ((Textures.PopulationAgent) entity).GetDisplayPath().DestroyObject((Textures.PopulationAgent) entity, (TokenRunSpace2) null, true);
                }
            }
            this.SetPendingEntity(null);
            this.SetEntityCount(0);
            entrySelector = AddInLoading.ContextSelector.Empty;
            balkDecisionType = Dorvetec.DorvetecEnums.BalkEnteringDecisionType.None;
            balkedProcess = null;
            this.SetRedirect(global::Localization.StationRedirect.Empty);
            foreach (Station2.RenegeHandler handler in renegeHandlers)
            {
                handler.Reset();
            }
            renegeHandlers.Clear();
            waitingEntities.Clear();
            renegeTriggersReference = Descriptors.ItemReference.Empty;
            base.GetRunContext().Clock().Unschedule(renegeEvent);
            base.Clear(mode);
        }

        /// <summary>
        /// Handles one renege trigger row. A wait-duration trigger schedules a timed check per
        /// entity when the entity reaches the configured boundary. When the row names an event, the
        /// handler subscribes to it and checks every entity inside when it fires. Either way,
        /// EvaluateRenege only marks the entity stale and queues it on the station, and
        /// ProcessReneging carries out the actual renege.
        /// </summary>
        private class RenegeHandler
        {
            private Station2 station;
            private Dorvetec.DorvetecEnums.RenegeTriggerType triggerType;
            private AllocationModel.ElementHandle<Storage.NumericExpression> waitDuration;
            private PeriodicStatistics.EventSource triggerEvent;
            private Dorvetec.DorvetecEnums.RenegeDecisionType decisionType;
            private AllocationModel.ElementHandle<Storage.NumericExpression> conditionOrProbability;
            private StepSequence renegedProcess;
            private Dorvetec.DorvetecEnums.RenegeTriggerStartBoundary startBoundary;
            private int index;
            private Constraints.CalendarEvent triggerCalendarEvent;
            private readonly Constraints.TableRowHandler timerHandler;
            /// <summary>
            /// Subscribes to the trigger event when one is given and rents an inactive calendar
            /// event for OnTriggerEvent to schedule. The timer callback is created once and shared
            /// by every check that ScheduleRenegeCheck rents.
            /// </summary>
            public RenegeHandler(Station2 station, Dorvetec.DorvetecEnums.RenegeTriggerType triggerType, AllocationModel.ElementHandle<Storage.NumericExpression> waitDurationPropertyInstance, PeriodicStatistics.EventSource triggerEvent, Dorvetec.DorvetecEnums.RenegeDecisionType decisionType, AllocationModel.ElementHandle<Storage.NumericExpression> renegeConditionOrProbabilityPropertyInstance, StepSequence renegedProcess, Dorvetec.DorvetecEnums.RenegeTriggerStartBoundary startBoundary, int index)
            {
                this.station = station;
                this.triggerType = triggerType;
                waitDuration = waitDurationPropertyInstance;
                this.triggerEvent = triggerEvent;
                this.decisionType = decisionType;
                conditionOrProbability = renegeConditionOrProbabilityPropertyInstance;
                this.renegedProcess = renegedProcess;
                this.startBoundary = startBoundary;
                this.index = index;
                if (this.triggerEvent != null)
                {
                    this.triggerEvent.Subscribe(station, new EventHandler<PeriodicStatistics.ScheduledEventArgs>(this.OnTriggerEvent), false);
                }
                triggerCalendarEvent = ((LogExpressions.ElementRunSpace) this.station).GetRunContext().GetEventPool().Rent();
                triggerCalendarEvent.SetActive(false);
                triggerCalendarEvent.SetCallback(new Constraints.TableRowHandler(this.OnTriggerFired));
                timerHandler = new Constraints.TableRowHandler(this.OnRenegeTimerElapsed);
            }

            /// <summary>
            /// Called from EnterStation; it starts a timer only for wait-duration rows bound to the
            /// beginning of waiting.
            /// </summary>
            public void HandleEntryTrigger(Nodes.TravelingEntity entity)
            {
                if (triggerType == Dorvetec.DorvetecEnums.RenegeTriggerType.WaitDuration && startBoundary == Dorvetec.DorvetecEnums.RenegeTriggerStartBoundary.BeginningOfWaiting)
                {
                    this.ScheduleRenegeCheck(entity);
                }
            }
            /// <summary>
            /// Called from the station's GetRunContext when an admission completes; it starts a
            /// timer only for wait-duration rows bound to the beginning of waiting for resource.
            /// </summary>
            public void HandleStartTrigger(Nodes.TravelingEntity entity)
            {
                if (triggerType == Dorvetec.DorvetecEnums.RenegeTriggerType.WaitDuration && startBoundary == Dorvetec.DorvetecEnums.RenegeTriggerStartBoundary.BeginningOfWaitingForResource)
                {
                    this.ScheduleRenegeCheck(entity);
                }
            }
            /// <summary>
            /// Called from TransferBackIn; it starts a timer for every wait-duration row, whatever
            /// its boundary.
            /// </summary>
            public void HandleAnyTrigger(Nodes.TravelingEntity entity)
            {
                if (triggerType == Dorvetec.DorvetecEnums.RenegeTriggerType.WaitDuration)
                {
                    this.ScheduleRenegeCheck(entity);
                }
            }
            /// <summary>
            /// Evaluates the row's wait duration for this entity and schedules
            /// OnRenegeTimerElapsed. The payload is a fresh subscription to the entity's
            /// transferring event, so the timer can tell whether the entity moved on in the
            /// meantime. Durations above double.Epsilon fire at now plus the duration: 0.5 at hour
            /// 10 fires at 10.5. Zero and negative durations fire at the current time, and negative
            /// ones are also reported as errors.
            /// </summary>
            private void ScheduleRenegeCheck(Nodes.TravelingEntity entity)
            {
                using (DataTable2.PooledRunSpace runSpace = ((LogExpressions.ElementRunSpace) station).GetRunContext().GetTokenRunSpacePool().Acquire((Storage.ObjectRunSpace) entity, (LogExpressions.ElementRunSpace) null, station.ParentRunSpace, (Descriptors.RunSpaceTableCache) null))
                {
                    double duration = (double) waitDuration.Resolve((Calendars.ExecutionContext)runSpace, station.ParentRunSpace, index);
                    if (duration < 0)
                    {
                        Properties.ErrorReporter.ReportPropertyError(station, waitDuration.GetTarget(), string.Format(global::Localization.ResourceStrings.ErrorNegativeValueException(), ((LogExpressions.ElementRunSpace) station).GetRunContext().ScaleToDisplayUnits(duration, Dorvetec.DorvetecEnums.UnitType.Time).ToString(), ((LogExpressions.ElementRunSpace) station).GetRunContext().GetDisplayUnitName(Dorvetec.DorvetecEnums.UnitType.Time) + " ", waitDuration.GetTarget().GetDisplayName()));
                    }
                    Constraints.CalendarEvent calendarEvent = ((LogExpressions.ElementRunSpace) station).GetRunContext().GetEventPool().Rent();
                    calendarEvent.SetPayload((object) entity.GetTransferringEvent().Subscribe(station, (EventHandler<PeriodicStatistics.ScheduledEventArgs>) null, false));
                    calendarEvent.SetCallback(timerHandler);
                    if (duration > double.Epsilon)
                    {
                        calendarEvent.SetPriority(station.GetModelContext().CurrentHours() + duration);
                        station.GetModelContext().Schedule(calendarEvent);
                        return;
                    }
                    station.GetModelContext().ScheduleNormalNow(calendarEvent);
                }
            }
            /// <summary>
            /// Several raises of the trigger event before the check runs lead to a single
            /// OnTriggerFired, because the shared calendar event is scheduled only when it is not
            /// already scheduled.
            /// </summary>
            private void OnTriggerEvent(object sender, PeriodicStatistics.ScheduledEventArgs args)
            {
                if (!triggerCalendarEvent.IsScheduled())
                {
                    station.GetModelContext().ScheduleNormalNow(triggerCalendarEvent);
                }
            }
            /// <summary>
            /// Checks every entity inside for a renege. Stale entities are skipped since their
            /// renege is already decided. The pending entity is skipped unless the row's boundary
            /// is the beginning of waiting. Only entities at a station or node for which
            /// RefreshesCostCenter returns null are evaluated.
            /// </summary>
            private void OnTriggerFired(Constraints.CalendarEvent calendarEvent)
            {
                using (Routing.EntryQueue<Nodes.TravelingEntity>.EntryEnumerator entries = station.EntryQueue().GetItemQueue().CreateEnumerator())
                {
                    while (entries.MoveNext())
                    {
                        Nodes.TravelingEntity entity = entries.Current.GetItem();
                        if (!entity.IsStale())
                        {
                            if (startBoundary == Dorvetec.DorvetecEnums.RenegeTriggerStartBoundary.BeginningOfWaiting || station.PendingEntity() != entity)
                            {
                                if (entity.CurrentLocationType == EntityLocationType.Station || entity.CurrentLocationType == EntityLocationType.Node)
                                {
                                    if (entity.RefreshesCostCenter() == null)
                                    {
                                        this.EvaluateRenege(entity);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Evaluates the renege only when the entity is not stale, has not started transferring
            /// since the timer was set (fired count 0), and RefreshesCostCenter returns null. The
            /// subscription made in ScheduleRenegeCheck is dropped in every case.
            /// </summary>
            private void OnRenegeTimerElapsed(Constraints.CalendarEvent calendarEvent)
            {
                PeriodicStatistics.ScheduledEvent scheduledEvent = calendarEvent.Payload() as PeriodicStatistics.ScheduledEvent;
                Nodes.TravelingEntity entity = scheduledEvent.GetElement().GetRunSpace() as Nodes.TravelingEntity;
                if (!entity.IsStale())
                {
                    if (scheduledEvent.GetFiredCount() == 0)
                    {
                        if (entity.RefreshesCostCenter() == null)
                        {
                            this.EvaluateRenege(entity);
                        }
                    }
                }
                entity.GetTransferringEvent().Unsubscribe(scheduledEvent);
            }
            /// <summary>
            /// Always reneges unconditionally. Condition reneges when the row's expression is above
            /// 0. Probability draws from stream 0 and reneges when the probability is above 0 and
            /// the draw is at most it, reporting but still using out-of-range values. A renege
            /// marks the entity stale and hands it, with the row's process and index, to
            /// AddWaitingEntity. If the entity enters or transfers back before ProcessReneging
            /// runs, the mark is cleared and the renege dropped.
            /// </summary>
            private void EvaluateRenege(Nodes.TravelingEntity entity)
            {
                bool renege = false;
                Dorvetec.DorvetecEnums.RenegeDecisionType type = decisionType;
                switch (type)
                {
                    case Dorvetec.DorvetecEnums.RenegeDecisionType.Always:
                        renege = true;
                        break;
                    case Dorvetec.DorvetecEnums.RenegeDecisionType.Condition:
                        using (DataTable2.PooledRunSpace conditionRunSpace = ((LogExpressions.ElementRunSpace) station).GetRunContext().GetTokenRunSpacePool().Acquire((Storage.ObjectRunSpace) entity, (LogExpressions.ElementRunSpace) null, station.ParentRunSpace, (Descriptors.RunSpaceTableCache) null))
                        {
                            renege = (double) conditionOrProbability.Resolve((Calendars.ExecutionContext)conditionRunSpace, station.ParentRunSpace, index) > 0;
                        }
                        break;
                    case Dorvetec.DorvetecEnums.RenegeDecisionType.Probability:
                        using (DataTable2.PooledRunSpace probabilityRunSpace = ((LogExpressions.ElementRunSpace) station).GetRunContext().GetTokenRunSpacePool().Acquire((Storage.ObjectRunSpace) entity, (LogExpressions.ElementRunSpace) null, station.ParentRunSpace, (Descriptors.RunSpaceTableCache) null))
                        {
                            double probability = (double) conditionOrProbability.Resolve((Calendars.ExecutionContext)probabilityRunSpace, station.ParentRunSpace, index);
                            if (probability < 0 || probability > 1)
                            {
                                Properties.ErrorReporter.ReportPropertyError(station, conditionOrProbability.GetTarget(), string.Format(global::Localization.ResourceStrings.ErrorProbabilityValueOutOfRangeException(), probability.ToString()));
                            }
                            double sample = ((LogExpressions.ElementRunSpace) station).GetRunContext().EventRegistry().GetStream(0).Uniform(0d, 1d, ((LogExpressions.ElementRunSpace) station).GetRunContext().RandomnessDisabled());
                            renege = probability > 0 && sample <= probability;
                        }
                        break;
                }
                if (renege)
                {
                    entity.SetStale(true);
                    station.AddWaitingEntity(entity, renegedProcess, index);
                }
            }
            /// <summary>
            /// Drops the references the handler holds to the station, its expressions, its event
            /// and its process.
            /// </summary>
            public void Reset()
            {
                station = null;
                waitDuration = AllocationModel.ElementHandle<Storage.NumericExpression>.Empty;
                triggerEvent = null;
                conditionOrProbability = AllocationModel.ElementHandle<Storage.NumericExpression>.Empty;
                renegedProcess = null;
            }
        }
        /// <summary>
        /// Presents the waiting queue to the dynamic selection rule as execution contexts, one per
        /// entry, built lazily as enumeration proceeds. Each context carries the station, the
        /// waiting entity, the selector's context object and the queue entry, which TryAdmit reads
        /// back as ItemSource.
        /// </summary>
        private class ExecutionContextSequence : System.Collections.Generic.IEnumerable<GalteZa.IExecutionContext>, System.Collections.IEnumerable
        {
            private readonly Station2 station;
            private readonly Storage.ObjectRunSpace entity;
            private readonly Routing.EntryQueue<App.Experiments.StationAvailabilityTracker> entryItems;
            public ExecutionContextSequence(Station2 station, Storage.ObjectRunSpace entity, Routing.EntryQueue<App.Experiments.StationAvailabilityTracker> entryItems)
            {
                this.station = station;
                this.entity = entity;
                this.entryItems = entryItems;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public Station2 Station()
            {
                return station;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public Storage.ObjectRunSpace Entity()
            {
                return entity;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public Routing.EntryQueue<App.Experiments.StationAvailabilityTracker> EntryItems()
            {
                return entryItems;
            }
            
            public System.Collections.Generic.IEnumerator<IExecutionContext> GetEnumerator()
            {
                return new ExecutionContextEnumerator(this);
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return new ExecutionContextEnumerator(this);
            }
            /// <summary>
            /// Wraps an enumerator over the waiting queue. Dispose has nothing to release, and
            /// Reset clears Current and resets the inner enumerator.
            /// </summary>
            private class ExecutionContextEnumerator : System.Collections.Generic.IEnumerator<IExecutionContext>, System.Collections.IEnumerator, IDisposable
            {
                private ExecutionContextSequence sequence;
                private System.Collections.Generic.IEnumerator<App.Experiments.QueueEntry<App.Experiments.StationAvailabilityTracker>> inner;
                private GalteZa.IExecutionContext current;
                public ExecutionContextEnumerator(ExecutionContextSequence sequence)
                {
                    this.sequence = sequence;
                    inner = this.sequence.EntryItems().CreateEnumerator();
                }
                
                public GalteZa.IExecutionContext Current
                {
                get
                {
                    return current;
                }
                }
                [System.Runtime.CompilerServices.SpecialName]
                private void SetCurrent(GalteZa.IExecutionContext value)
                {
                    current = value;
                }
                public void Dispose()
                {
                }
                object System.Collections.IEnumerator.Current
                {
                get
                {
                    return this.Current; 
                }
                }
                /// <summary>
                /// Returns false once the queue is exhausted and leaves Current at the last context
                /// produced.
                /// </summary>
                public bool MoveNext()
                {
                    if (inner.MoveNext())
                    {
                        App.Experiments.QueueEntry<App.Experiments.StationAvailabilityTracker> entry = inner.Current;
                        App.Experiments.StationAvailabilityTracker tracker = entry.GetItem();
                        // The evaluation context is the station when the run context's option to
                        // associate dynamic selection evaluations with the selecting object is on,
                        // and the waiting step's token otherwise.
                        Calendars.ExecutionContext context = ((LogExpressions.ElementRunSpace) sequence.Station()).GetRunContext().AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections() ? (Calendars.ExecutionContext) sequence.Station() : tracker.GetTokenRunSpace();
                        this.SetCurrent((GalteZa.IExecutionContext) new App.Experiments.TypedExecutionContext<App.Experiments.StationAvailabilityTracker>(context, sequence.Station(), tracker.GetAssociatedObject(), sequence.Entity(), entry));
                        return true;
                    }
                    return false;
                }
                public void Reset()
                {
                    this.SetCurrent(null);
                    inner.Reset();
                }
            }
        }
    }
}
