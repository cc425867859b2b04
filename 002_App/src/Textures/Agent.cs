/*
 * Runs one simulated agent and, when the agent owns its EntityPool, also stands for the whole
 * population in that pool. An agent whose pool's Owner() is itself acts as the static parent. It
 * forwards initialization, lifecycle processes, clearing and statistics to each pooled agent; any
 * other agent is a member of a pool owned elsewhere. Movement lives in the state returned by
 * ShouldReportStatistics: the desired-speed state seeds it, nested SuspendMovement/ResumeMovement
 * calls zero and restore its speed, and a MovementListener is told of each change. Destruction
 * runs NotifyDestroying (releasing tokens, queue items, seizures and cost rate) and then
 * NotifyDestroyed (firing registered callbacks). AgentRuntimeData exposes the movement values
 * read-only.
 */
using System;
using System.Collections.Generic;
using App.Collections;
using App.Experiments;
using Bindings;
using Constraints;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using PeriodicStatistics;
using Properties;
using Schedules;
using Scheduling;
using Dorvetec.DorvetecEnums;
using GalteZa;
using DorvetecTypes;
using Steps2;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ElementRuntimeData = Properties2.ElementRuntimeData;
using ElementDefinition = Hosting.ElementDefinition;
using ErrorReporter = Properties.ErrorReporter;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Textures
{
    internal class PopulationAgent : ObjectRunSpace
    {
        /// <summary>
        /// Pool this agent belongs to, or owns when it is the static parent. The constructor
        /// guarantees it is never null, so the null checks below never take their null path after
        /// construction.
        /// </summary>
        private readonly EntityPool populationData;
        /// <summary>
        /// Handlers added by AddInitializedHandler. NotifyDestroying fires them once and then drops
        /// them, so a later destruction cannot fire them again.
        /// </summary>
        private EventHandler objectDestroyed = null;
        /// <summary>
        /// True while NotifyDestroyed is walking pendingCallbacks. A nested NotifyDestroyed call
        /// takes the snapshot branch instead of refilling that list.
        /// </summary>
        private bool isInvokingCallbacks = false;
        /// <summary>
        /// Handlers added by AddSizeChangedHandler. NotifyDestroyed fires them once and then clears
        /// the field.
        /// </summary>
        private EventHandler objectDetailsChanged = null;
        private Dorvetec.ObjectCreationReason creationReason;
        /// <summary>
        /// Set around each state copy in CopyFrom so that HandleCurrentSizeIndexChanged reports
        /// false while copying.
        /// </summary>
        private bool isCopyingState = false;
        private PopulationAgent parentAgent;
        /// <summary>
        /// Nesting depth of SuspendMovement calls. Only the 0→1 and 1→0 transitions stop or restore
        /// movement.
        /// </summary>
        private int movementSuspensionCount = 0;

        /// <summary>
        /// Optional observer. It is told of suspension, resumption, movement state changes and
        /// destruction, and every call site checks it for null first.
        /// </summary>
        public MovementListener movementListener;
        /// <summary>
        /// Position of this agent in its pool, set through Ordinal. -1, the starting value, marks a
        /// member that is on the free list.
        /// </summary>
        private int populationIndex = -1;
        /// <summary>
        /// Destruction callbacks in registration order. The initial capacity of 4 is only a sizing
        /// hint.
        /// </summary>
        private readonly List<CallbackEntry> callbacks = new(4);
        /// <summary>
        /// Working copy of callbacks used during a non-nested NotifyDestroyed, so that changes to
        /// callbacks made by a callback do not disturb the loop.
        /// </summary>
        private readonly List<CallbackEntry> pendingCallbacks = new(4);
        /// <summary>
        /// Speed to restore when the last suspension ends. NaN means nothing has been cached; Clear
        /// resets it to NaN.
        /// </summary>
        private double suspendedVelocity = double.NaN;

        public PopulationAgent(ObjectRunSpace parent, ModelRun modelRun, IExportContext2 exportContext, EntityPool agentPopulationData) : base(parent, modelRun, exportContext)
        {
            // Each change of the desired-speed state runs OnStateChanged, which pushes the new
            // desired speed into the movement state.
            GetDesiredSpeedState().AddSubscription(new RuleVisitor(OnStateChanged), null);

            // Each change of the movement state runs OnMovementStateChanged, which caches speed
            // while suspended, validates the rate and notifies the listener.
            ShouldReportStatistics().AddSubscription(new RuleVisitor(OnMovementStateChanged), null);

            // A null pool argument is replaced by a new pool built around this agent, so
            // populationData is never null.
            if (agentPopulationData == null)
            {
                agentPopulationData = new EntityPool(this);
            }

            populationData = agentPopulationData;
        }

        /// <summary>
        /// Returns event slot 1 of the base run space. Destroy raises it before clearing.
        /// </summary>
        public EventSource GetDestroyManager()
        {
            return (EventSource)base.EventRunSpaces[1];
        }

        /// <summary>
        /// Returns state slot 5 as the movement state, read through Speed, Position, Boundary and
        /// CurrentVector throughout this class. The cast fails if the definition places another
        /// state there.
        /// </summary>
        public App.Collections.StateRunSpace ShouldReportStatistics()
        {
            return (App.Collections.StateRunSpace)base.StateRunSpaces[5];
        }

        /// <summary>
        /// Returns state slot 6 as the desired-speed state. Initialize fills it from the
        /// travel-mode link, and AgentRuntimeData reads it as DesiredVelocity.
        /// </summary>
        public DoubleState GetDesiredSpeedState()
        {
            return (DoubleState)base.StateRunSpaces[6];
        }

        public override string Name
        {
            get
            {
                if (IsAgentPopulationMember)
                {
                    if (GetDisplayPath().FacilityViewEnabled())
                    {
                        // With the facility view enabled, a member is named after its ID and not
                        // after its position in the pool.
                        return $"{base.ElementDefinition.InstanceName}.{base.GetOrdinal()}";
                    }
                    // Pool members without the facility view are numbered from one. For example,
                    // instance name X with populationIndex 2 gives "X[3]". A member still on the
                    // free list (index -1) gives "X[0]".
                    return $"{base.ElementDefinition.InstanceName}[{GetNameWithDisplay() + 1}]";
                }
                return base.Name;
            }
        }

        public EntityPool GetDisplayPath()
        {
            return populationData;
        }

        /// <summary>
        /// Returns the pool index stored by Ordinal, not a display string. Name adds one to it for
        /// display.
        /// </summary>
        internal int GetNameWithDisplay()
        {
            return populationIndex;
        }

        /// <summary>
        /// Records the agent's slot in its pool. Passing -1 puts the agent back in the free-list
        /// state that IsAgentPopulationMemberOnFreeList tests.
        /// </summary>
        internal void Ordinal(int index)
        {
            populationIndex = index;
        }

        public override bool IsAgentPopulationMember
        {
            // A member is any agent whose pool is owned by a different agent. Because the pool is
            // never null, every agent is either a member or the static parent.
            get { return (null != GetDisplayPath() && GetDisplayPath().Owner() != this); }
        }

        public override bool IsAgentPopulationMemberOnFreeList
        {
            // True only for members whose index is still, or again, -1.
            get { return IsAgentPopulationMember && populationIndex == -1; }
        }

        public override bool IsAgentPopulationStaticParent
        {
            // The static parent is the one agent whose own pool names it as owner. Most overrides
            // below branch on this to forward work to the pooled agents.
            get { return null != GetDisplayPath() && GetDisplayPath().Owner() == this; }
        }

        public override bool IsAgentPopulationMemberOfStaticParent(ElementRunSpace staticParent)
        {
            if (null != staticParent)
            {
                // Compares the pool owner by reference. A null staticParent gives false without
                // touching the pool.
                return GetDisplayPath()?.Owner() == staticParent;
            }
            return false;
        }

        public override ElementRunSpace ParentPopulation
        {
            get { return GetDisplayPath()?.Owner(); }
        }

        /// <summary>
        /// Stores the creation reason, which later decides the InitiateAll filters, the initial
        /// placement in Initialize and capacity sampling. It also merges the creator's table-row
        /// references into this agent's.
        /// </summary>
        internal virtual void NotifyCreated(Dorvetec.ObjectCreationReason reason, ObjectRunSpace creator, RunSpaceTableCache tableReferences)
        {
            this.creationReason = reason;
            base.tableRowReferences.MergeFrom(tableReferences);
        }

        public override bool IsDestroyable
        {
            // Only a pool member with the facility view enabled, and not flagged by
            // IsReportingStatistics, may be destroyed.
            get { return IsAgentPopulationMember && !IsReportingStatistics() && GetDisplayPath().FacilityViewEnabled(); }
        }

        internal virtual void NotifyDestroying(TokenRunSpace2 token)
        {
            // The flag is set before any release work, so the rest of the teardown already runs
            // with it on.
            SetReportingStatistics(true);
            RunOnDestroyingProcess();
            // Each Release must remove the token from Tokens, or this loop never ends. Tokens[0]
            // is used because the list shrinks from the front.
            while (Tokens.Count > 0)
            {
                Tokens[0].Release(token);
            }
            // Every queue item is told first and the list is cleared afterwards, so nothing is
            // removed while the index loop runs.
            for (int i = 0; i < (QueueItemList.Count); i++)
            {
                QueueItemList[i].NotifyAssociatedObjectDestroying();
            }
            QueueItemList.Clear();

            // One warning is issued per destruction, no matter how many seizures remain, before
            // all of them are released automatically.
            if (ActiveSeizures != null && (ActiveSeizures.Count > 0))
            {
                runtimeWarningHandler(ParentRunSpace, new RuntimeWarning("OnDestroyingAgent_AutomaticallyReleasingResources"), null, ResourceStrings.Warning_OnDestroyingAgent_AutomaticallyReleasingResources_Heading, string.Format(ResourceStrings.Warning_OnDestroyingAgent_AutomaticallyReleasingResources_Content, HierarchicalName), null);
                // As with tokens, each ReleaseUnits call must remove ActiveSeizures[0], or the
                // loop does not end.
                while (ActiveSeizures.Count > 0)
                {
                    ReleaseUnits(ActiveSeizures[0].GetOrigin(), ActiveSeizures[0].GetSlotIndex(), ActiveSeizures[0].GetCostRule());
                }
            }

            if (null != movementListener)
            {
                // The listener is told after tokens, queue items and seizures are released, but
                // before cost rates and destroyed handlers are handled.
                movementListener.OnAgentDestroying();
            }

            var costRate = Cost.GetCostRate();
            // A positive cost rate is taken back out of every ancestor cost center. For example,
            // rate 5 passes 0 and -5 to UpdateCostStateAndRate on each parent reached by
            // MoveToParent. A zero or negative rate skips the walk.
            if (costRate > 0)
            {
                using (CostCenterEnumerator temp = CostCenterExtensions.EnumerateAncestors(this).CreateEnumerator())
                {
                    while (temp.MoveToParent())
                    {
                        temp.GetCurrentCostCenter().UpdateCostStateAndRate(0, -costRate);
                    }
                }
            }


            // The handlers run last, after all resources are freed. The field is then reset so
            // that they cannot fire twice.
            if (null != objectDestroyed)
            {
                objectDestroyed(this, EventArgs.Empty);
                objectDestroyed = null;
            }
        }

        /// <summary>
        /// Adds a handler to the set that NotifyDestroying fires. The compare-exchange loop retries
        /// until no other thread changed the field between the read and the write, so concurrent
        /// adds are not lost.
        /// </summary>
        public void AddInitializedHandler(EventHandler value)
        {
            EventHandler eventHandler = this.objectDestroyed;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.objectDestroyed, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Removes a handler with the same compare-exchange retry as the add. Removing a handler
        /// that was never added leaves the field unchanged.
        /// </summary>
        public void RemoveInitializedHandler(EventHandler value)
        {
            EventHandler eventHandler = this.objectDestroyed;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.objectDestroyed, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Raises the destroy event with this agent and then clears in Mode2, which also detaches
        /// the agent from its current facility.
        /// </summary>
        internal virtual void Destroy()
        {
            GetDestroyManager().Raise(this);
            Clear(DisplayMode.Mode2);
        }

        internal void NotifyDestroyed()
        {
            // The handlers from AddSizeChangedHandler fire once before the destruction callbacks
            // and are then dropped.
            if (null != objectDetailsChanged)
            {
                objectDetailsChanged(this, EventArgs.Empty);
                objectDetailsChanged = null;
            }

            try
            {
                // In the outer call, callbacks are copied into pendingCallbacks and walked by
                // index. A callback registered during the walk lands in callbacks and is cleared
                // below without running. One unregistered during the walk still runs, because its
                // copy is already pending.
                if (isInvokingCallbacks == false)
                {
                    isInvokingCallbacks = true;
                    foreach (CallbackEntry i in callbacks)
                    {
                        pendingCallbacks.Add(i);
                    }

                    for (int j = 0; j < pendingCallbacks.Count; j++)
                    {
                        CallbackEntry i = pendingCallbacks[j];
                        i.GetCallback().Invoke(i.GetTarget(), this);
                    }
                }
                else
                {
                    // A nested call runs a snapshot of callbacks and then clears both lists. An
                    // outer loop still in progress then sees a count of zero and stops.
                    foreach (CallbackEntry i in callbacks.ToArray())
                    {
                        i.GetCallback().Invoke(i.GetTarget(), this);
                    }
                }

                // Every callback fires at most once per registration. Both lists are emptied after
                // invocation.
                callbacks.Clear();
                pendingCallbacks.Clear();
            }
            finally
            {
                // Resets the nesting flag even when a callback throws, so the next NotifyDestroyed
                // starts a fresh outer pass.
                isInvokingCallbacks = false;
            }
        }

        /// <summary>
        /// Same lock-free retry pattern as AddInitializedHandler, applied to the handlers
        /// NotifyDestroyed fires first.
        /// </summary>
        public void AddSizeChangedHandler(EventHandler value)
        {
            EventHandler eventHandler = this.objectDetailsChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.objectDetailsChanged, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        public void RemoveSizeChangedHandler(EventHandler value)
        {
            EventHandler eventHandler = this.objectDetailsChanged;
            EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.objectDetailsChanged, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Duplicate targets are allowed. Each registration is a separate entry, and each runs once
        /// in NotifyDestroyed.
        /// </summary>
        public void RegisterCallback(object target, Action<object, PopulationAgent> callback)
        {
            var entry = new CallbackEntry(target, callback);
            this.callbacks.Add(entry);
        }

        /// <summary>
        /// Removes only the first entry whose target matches by reference, then returns at once, so
        /// the list is not enumerated again after the change. Other entries for the same target
        /// stay.
        /// </summary>
        public void UnregisterCallback(object target)
        {
            int index = 0;
            foreach (CallbackEntry i in callbacks)
            {
                if (i.GetTarget() == target)
                {
                    callbacks.RemoveAt(index);
                    return;
                }
                index++;
            }
        }

        public override Dorvetec.ObjectCreationReason CreationReason
        {
            get { return creationReason; }
        }

        public override void Clear(DisplayMode mode)
        {
            // Only Mode2 detaches the agent from the facility it currently occupies, and only if
            // it has one.
            if (mode == DisplayMode.Mode2 && null != CurrentFacilityRunSpace)
            {
                CurrentFacilityRunSpace.DetachToken(this);
            }

            // The static parent clears its pool with the same mode before clearing itself.
            if (IsAgentPopulationStaticParent)
            {
                GetDisplayPath().Clear(mode);
            }

            // Any mode other than Mode3 also drops table-row references and resets the suspension
            // count and movement flags. Mode3 keeps them.
            if (mode != DisplayMode.Mode3)
            {
                base.tableRowReferences.Release();
                this.movementSuspensionCount = 0;
                MovementState();
            }

            // The cached suspended speed is discarded in every mode.
            this.suspendedVelocity = double.NaN;

            base.Clear(mode);
        }

        protected override bool HandleCurrentSizeIndexChanged()
        {
            // Returns false only while CopyFrom is copying a state. At any other time the
            // size-index change is handled.
            if (isCopyingState)
            {
                return false;
            }
            return true;
        }

        public virtual void CopyFrom(PopulationAgent other)
        {
            // Table-row references are merged rather than replaced, so this agent keeps its own as
            // well.
            base.tableRowReferences.MergeFrom(other.tableRowReferences);
            int iStateCount = base.StateRunSpaces.Length;
            int pStateCount = 0;
            if ((null != Behaviors))
            {
                pStateCount = Behaviors.Length;
            }

            // When the two agents have different definitions, both counts are cut to the counts of
            // their common ancestor. States and behaviors beyond those counts are not copied.
            if (!ReferenceEquals(base.ElementDefinition.definition, other.ElementDefinition.definition))
            {
                ObjectDefinition mergedReference = (base.ElementDefinition.definition as ObjectDefinition).FindCommonAncestor(other.ElementDefinition.definition as ObjectDefinition);

                iStateCount = mergedReference.GetStates().Count;
                pStateCount = mergedReference.GetScheduleHelper().Count;
            }

            for (int i = 0; i < iStateCount; i++)
            {
                // The flag is set and reset around each index, including the ones skipped by
                // CanCopyStateAtIndex.
                isCopyingState = true;
                if (CanCopyStateAtIndex(i, other))
                {
                    base.StateRunSpaces[i].CopyFrom(other.StateRunSpaces[i]);
                }
                isCopyingState = false;
            }

            // Behaviors are copied only when both agents have them. Otherwise the behavior step is
            // skipped entirely.
            if ((null != Behaviors) && (null != other.Behaviors))
            {
                for (int i = 0; i < pStateCount; i++)
                {
                    Behaviors[i].CopyFrom(other.Behaviors[i]);
                }
            }
        }

        protected virtual bool CanCopyStateAtIndex(int index, PopulationAgent other)
        {
            // Index 1 is copied only when both agents share the same element definition. Indices 2
            // and 4 are never copied. Every other index is copied.
            switch (index)
            {
                case 1:
                    {
                        return (this.ElementDefinition == other.ElementDefinition);
                    }

                case 2:
                case 4:
                    {
                        return false;
                    }
            }

            return true;
        }

        public PopulationAgent ParentAgent
        {
            get { return parentAgent; }
            set { parentAgent = value; }
        }

        public override bool HasMovementCharacteristics
        {
            get { return true; }
        }

        /// <summary>
        /// Overriders can return false, which makes SuspendMovement a no-op that leaves the
        /// suspension count at zero.
        /// </summary>
        public virtual bool CanSuspendMovement
        {
            get { return true; }
        }

        public override int CurrentNumberMovementSuspensions
        {
            get { return movementSuspensionCount; }
        }

        public override void SuspendMovement()
        {
            if (true == CanSuspendMovement)
            {
                { movementSuspensionCount++; };

                // Only the first of nested suspensions stops the agent. For example, two
                // SuspendMovement calls followed by one ResumeMovement leave the count at 1 and
                // the agent still stopped.
                if (movementSuspensionCount == 1)
                {
                    // Before we set the velocity to 0, cache the current movement state so we can restore everything later.
                    var previousVelocity = ShouldReportStatistics().Speed();

                    ShouldReportStatistics().SetState(0, 0, 0);

                    // The speed is stored only after SetState. Any OnMovementStateChanged fired by
                    // SetState sees a zero speed and leaves the cache alone, so this assignment is
                    // the one that sticks.
                    suspendedVelocity = previousVelocity;

                    if (movementListener != null)
                    {
                        movementListener.OnMovementSuspended();
                    }
                }
            }
        }

        public override void ResumeMovement()
        {
            // Calls made without a matching suspension are ignored, so the count never goes below
            // zero.
            if (movementSuspensionCount > 0)
            {
                { movementSuspensionCount--; };

                // Only the last resume restores the cached speed and notifies the listener. The
                // cached speed may have been updated by OnMovementStateChanged while suspended.
                if (movementSuspensionCount == 0)
                {
                    //revert back to previous velocity
                    ShouldReportStatistics().SetEnd(suspendedVelocity);

                    {
                        if (null != movementListener)
                        {
                            movementListener.OnMovementResumed();
                        }
                    }
                }
            }
        }

        private void OnStateChanged(StateInstance state) 
        {
            // Whenever state changes, set the initial desired velocity based on the current base speed.
            // If we don't do this, possible that subjobs or other operations could start moving agent before initial move command specifying new base speed is invoked.
            // This would result in a possible logic issue where the entity is considered to be moving, but its desired velocity is 0 (so it never moves).
            // This would only be a 1 time occurrence for each new agent created, as destinations within model that modify desired speed occur after this point.
            // We use SetDesiredVelocityWithoutStateUpdate here to avoid sending extra movement state information into log when an agent is first created.
            ShouldReportStatistics().SetEnd(GetDesiredSpeedState().GetValue());
        }

        protected virtual void OnMovementStateChanged(StateInstance state)
        {
            // A nonzero speed set while suspended is recorded as the speed to restore.
            // ValidateMovementRate then forces the live speed back to 0. For example, if the speed
            // is set to 2 during a suspension, the cache becomes 2, the live speed becomes 0, and
            // resume restores 2. Zero writes are skipped so that they never wipe the cache.
            if (CurrentNumberMovementSuspensions > 0)
            {
                if (ShouldReportStatistics().Speed() != 0)
                {
                    suspendedVelocity = ShouldReportStatistics().Speed();
                }
            }

            ValidateMovementRate();

            if (null != movementListener)
            {
                movementListener.OnMovementStateChanged();
            }
        }

        protected virtual void ValidateMovementRate()
        {
            // A NaN speed is reported as an error, with the rate converted to display units, the
            // unit name, the agent's name and its location description.
            if (double.IsNaN(ShouldReportStatistics().Speed()))
            {
                ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorEntityInvalidMovementRateAssignment(),
                    ((ElementRunSpace)this).GetRunContext().ScaleToDisplayUnits(ShouldReportStatistics().Speed(),
                    UnitType.TravelRate).ToString(),
                    ((ElementRunSpace)this).GetRunContext().GetDisplayUnitName(UnitType.TravelRate),
                    HierarchicalName,
                    CurrentLocationDescriptionString));
            }

            // Whenever CanMove says no (by default, while suspended), any speed just written is
            // replaced by 0.
            if (CanMove() == false)
            {
                ShouldReportStatistics().SetSpeed(0);
            }
        }

        protected virtual bool CanMove()
        {
            // Movement is blocked only by outstanding suspensions. Overriders may add other
            // conditions.
            if (this.CurrentNumberMovementSuspensions > 0)
            {
                return false;
            }
            return true;
        }

        public DorvetecTypes.Quaternion GetElementData()
        {
            // Returns the orientation of the movement state at the model's current time in hours.
            return ShouldReportStatistics().OrientationAt(GetModelContext().CurrentHours());
        }

        public override void OnResourceInitialCapacityAssigned(double value)
        {
            // Initial capacity set during run initialization is added without a statistics sample.
            // Capacity set in any other case is also sampled.
            if (creationReason == Dorvetec.ObjectCreationReason.RunInitialization)
            {
                GetDisplayPath().AddValue(value);
            }
            else
            {
                GetDisplayPath().AddValueAndSample(value);
            }
        }

        public override void OnResourceCapacityChanged(double value)
        {
            GetDisplayPath().AddValueAndSample(value);
        }

        public override void OnResourceCapacityAllocatedChanged(double value)
        {
            // Each allocated-capacity change is passed to the pool's ReleaseValue.
            GetDisplayPath().ReleaseValue(value);
        }

        public override void OnResourceCapacityUtilizedChanged(double value)
        {
            // Each utilized-capacity change is passed to the pool's ReleaseTime.
            GetDisplayPath().ReleaseTime(value);
        }

        public override bool GetLogResourceUsageSetting()
        {
            // Members follow their pool owner's resource-usage logging setting instead of their
            // own.
            if (IsAgentPopulationMember)
            {
                return GetDisplayPath().Owner().IsLogResourceUsage();
            }

            return base.GetLogResourceUsageSetting();
        }

        public override void GetReportedStatistics(IStatisticsArchive archive)
        {
            // Reports nothing at all, including base statistics, unless the statistics check on
            // this element passes.
            if (((ElementRunSpace)this).ShouldReportStatistics())
            {
                if (IsAgentPopulationStaticParent)
                {
                    // A static parent with a resource state reports capacity figures from its
                    // pool: units utilized (average, minimum, maximum), scheduled utilization
                    // percent, total units allocated, and units scheduled (average, minimum,
                    // maximum). Each uses summary Mode1.
                    if (null != ResourceState())
                    {
                        {
                            var summaryType = StatisticsMode.Mode1;

                            string containerInContext = FlowStatisticNames.Capacity;

                            string nameInContext;
                            {
                                nameInContext = ObjectLabels.PopulationLabel;
                            }

                            string categoryInContext;
                            string valueNameInContext;
                            {
                                categoryInContext = ElementStatisticNames.UnitsUtilized;
                                valueNameInContext = SummaryStatisticNames.Average;

                            }
                            archive.ReportStatistic(categoryInContext, valueNameInContext,
                                containerInContext, this, GetDisplayPath().AverageOutput(), nameInContext, summaryType, UnitType.Unspecified);

                            {
                                valueNameInContext = SummaryStatisticNames.Minimum;

                            }
                            archive.ReportStatistic(categoryInContext, valueNameInContext,
                                containerInContext, this, GetDisplayPath().MinOutput(), nameInContext, summaryType, UnitType.Unspecified);


                            valueNameInContext = SummaryStatisticNames.Maximum;
                            archive.ReportStatistic(categoryInContext, valueNameInContext,
                                containerInContext, this, GetDisplayPath().MaxOutput(), nameInContext, summaryType, UnitType.Unspecified);

                            {
                                categoryInContext = ElementStatisticNames.ScheduledUtilization;
                            }
                            valueNameInContext = SummaryStatisticNames.Percent;
                            archive.ReportStatistic(categoryInContext, valueNameInContext,
                                containerInContext, this, GetDisplayPath().UtilizationPercent(), nameInContext, summaryType, UnitType.Unspecified);

                            {
                                categoryInContext = ElementStatisticNames.UnitsAllocated;
                                valueNameInContext = SummaryStatisticNames.Total;
                            }
                            archive.ReportStatistic(categoryInContext, valueNameInContext,
                                containerInContext, this, GetDisplayPath().SpanAccumulated(), nameInContext, summaryType, UnitType.Unspecified);


                            {
                                categoryInContext = ElementStatisticNames.UnitsScheduled;
                                valueNameInContext = SummaryStatisticNames.Average;
                            }
                            archive.ReportStatistic(categoryInContext, valueNameInContext,
                                containerInContext, this, GetDisplayPath().AverageValue(), nameInContext, summaryType, UnitType.Unspecified);

                            {
                                valueNameInContext = SummaryStatisticNames.Minimum;
                            }
                            archive.ReportStatistic(categoryInContext, valueNameInContext,
                                containerInContext, this, GetDisplayPath().MinValue(), nameInContext, summaryType, UnitType.Unspecified);


                            {
                                valueNameInContext = SummaryStatisticNames.Maximum;
                            }
                            archive.ReportStatistic(categoryInContext, valueNameInContext,
                                containerInContext, this, GetDisplayPath().MaxValue(), nameInContext, summaryType, UnitType.Unspecified);
                        }
                    }

                    // Without the facility view, each pooled agent reports its own statistics.
                    // With it, only population totals are reported, and only for a pool that is
                    // not regulated.
                    if (!GetDisplayPath().FacilityViewEnabled())
                    {
                        using (ReadOnlyListView<PopulationAgent>.ListViewEnumerator enumerator = GetDisplayPath().Agents.GetListEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                PopulationAgent agent = enumerator.CurrentItem;
                                agent.GetReportedStatistics(archive);
                            }
                        }
                    }
                    else
                    {
                        if (false == GetDisplayPath().IsRegulated())
                        {
                            {
                                var summaryType = StatisticsMode.Mode1;
                                {
                                    // Each block below switches to summary Mode2 only when one of
                                    // its figures is positive, so an unused population keeps
                                    // reporting in Mode1.
                                    if (GetDisplayPath().TotalEntered() > 0 || GetDisplayPath().TotalExited() > 0 || GetDisplayPath().AverageContent() > 0)
                                    {
                                        summaryType = StatisticsMode.Mode2;
                                    }
                                }

                                string containerInContext = FlowStatisticNames.Throughput;

                                string nameInContext;
                                {
                                    nameInContext = ObjectLabels.PopulationLabel;
                                }

                                string categoryInContext;
                                string valueNameInContext;
                                {
                                    categoryInContext = ElementStatisticNames.NumberCreated;
                                    valueNameInContext = SummaryStatisticNames.Total;

                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().TotalEntered(), nameInContext, summaryType, UnitType.Unspecified);

                                {
                                    categoryInContext = ElementStatisticNames.NumberDestroyed;
                                    valueNameInContext = SummaryStatisticNames.Total;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().TotalExited(), nameInContext, summaryType, UnitType.Unspecified);
                            }

                            {
                                var summaryType = StatisticsMode.Mode1;
                                {
                                    if (GetDisplayPath().AverageContent() > 0 || GetDisplayPath().MinContent() > 0 || GetDisplayPath().MaxContent() > 0)
                                    {
                                        summaryType = StatisticsMode.Mode2;
                                    }
                                }

                                string containerInContext = FlowStatisticNames.Content;

                                string nameInContext;
                                {
                                    nameInContext = ObjectLabels.PopulationLabel;
                                }

                                string categoryInContext;
                                string valueNameInContext;
                                {
                                    categoryInContext = ElementStatisticNames.NumberInSystem;
                                    valueNameInContext = SummaryStatisticNames.Average;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().AverageContent(), nameInContext, summaryType, UnitType.Unspecified);

                                {
                                    valueNameInContext = SummaryStatisticNames.Minimum;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().MinContent(), nameInContext, summaryType, UnitType.Unspecified);

                                {
                                    valueNameInContext = SummaryStatisticNames.Maximum;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().MaxContent(), nameInContext, summaryType, UnitType.Unspecified);
                            }

                            {
                                var summaryType = StatisticsMode.Mode1;
                                {
                                    // Time in system reports average, minimum and maximum in time
                                    // units. The observation count comes from TimedCount.
                                    if (GetDisplayPath().TimedCount() > 0)
                                    {
                                        summaryType = StatisticsMode.Mode2;
                                    }
                                }

                                string containerInContext = FlowStatisticNames.FlowTime;

                                string nameInContext;
                                {
                                    nameInContext = ObjectLabels.PopulationLabel;
                                }

                                string categoryInContext;
                                string valueNameInContext;
                                {
                                    categoryInContext = ElementStatisticNames.TimeInSystem;
                                    valueNameInContext = SummaryStatisticNames.Average;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().AverageTimeInSystem(), nameInContext, summaryType, UnitType.Time);

                                {
                                    valueNameInContext = SummaryStatisticNames.Minimum;

                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().MinTimeInSystem(), nameInContext, summaryType, UnitType.Time);

                                {
                                    valueNameInContext = SummaryStatisticNames.Maximum;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().MaxTimeInSystem(), nameInContext, summaryType, UnitType.Time);

                                {
                                    valueNameInContext = SummaryStatisticNames.Observations;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().TimedCount(), nameInContext, summaryType, UnitType.Unspecified);

                            }

                            {
                                var summaryType = StatisticsMode.Mode1;
                                {
                                    // The cost block is upgraded to Mode2 only when the average
                                    // cost is positive, whatever the minimum, maximum or count
                                    // are.
                                    if (GetDisplayPath().AverageCost() > 0)
                                    {
                                        summaryType = StatisticsMode.Mode2;
                                    }
                                }

                                string containerInContext = FlowStatisticNames.Costs;

                                string nameInContext;
                                {
                                    nameInContext = ObjectLabels.PopulationLabel;
                                }

                                string categoryInContext;
                                string valueNameInContext;
                                {
                                    categoryInContext = ElementStatisticNames.CostPerItem;
                                    valueNameInContext = SummaryStatisticNames.Average;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().AverageCost(), nameInContext, summaryType, UnitType.Currency);

                                {
                                    valueNameInContext = SummaryStatisticNames.Minimum;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().MinCost(), nameInContext, summaryType, UnitType.Currency);

                                {
                                    valueNameInContext = SummaryStatisticNames.Maximum;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().MaxCost(), nameInContext, summaryType, UnitType.Currency);

                                {
                                    valueNameInContext = SummaryStatisticNames.Observations;
                                }
                                archive.ReportStatistic(categoryInContext, valueNameInContext,
                                    containerInContext, this, GetDisplayPath().CostCount(), nameInContext, summaryType, UnitType.Unspecified);

                            }
                        }
                    }
                }
                else
                {

                    // A pool member reports only its total distance traveled, read from the
                    // movement state's Position, before the base statistics.
                    archive.ReportStatistic(ElementStatisticNames.DistanceTraveled,
                        SummaryStatisticNames.Total,
                        FlowStatisticNames.Travel, this, ShouldReportStatistics().Position(), ObjectLabels.ObjectLabel, StatisticsMode.Mode1, UnitType.Length);
                }

                // Base statistics follow the agent-specific ones in every branch that passes the
                // statistics check.
                base.GetReportedStatistics(archive);
            }
        }

        /// <summary>
        /// Pairs a registration target with its destruction callback. UnregisterCallback matches
        /// entries by the target's reference.
        /// </summary>
        private struct CallbackEntry
        {
            private readonly object target;
            private readonly Action<object, PopulationAgent> callback;

            public readonly object GetTarget()
            {
                return target;
            }

            public readonly Action<object, PopulationAgent> GetCallback()
            {
                return callback;
            }

            public CallbackEntry(object target, Action<object, PopulationAgent> callback)
            {
                this.target = target;
                this.callback = callback;
            }
        }

        /// <summary>
        /// Only the Active bit is defined. MovementState clears it, CreationTime reads it and
        /// SetLogResourceUsage writes it.
        /// </summary>
        [Flags()]
        private enum MovementFlags
        {
            None = 0,
            Active = 1
        }

        private MovementFlags movementFlags = MovementFlags.None;

        /// <summary>
        /// Resets every movement flag. Clear calls it in every mode except Mode3.
        /// </summary>
        protected void MovementState()
        {
            movementFlags = MovementFlags.None;
        }

        private bool IsFlagSet(MovementFlags flag)
        {
            // With a single-bit flag this is a plain bit test. A mask of None would always return
            // true.
            return ((movementFlags & flag) == flag);
        }

        private void SetFlag(MovementFlags flag, bool value)
        {
            if (value)
            {
                movementFlags |= flag;
            }
            else
            {
                movementFlags &= ~flag;
            }
        }

        public bool CreationTime()
        {
            return IsFlagSet(MovementFlags.Active);
        }

        public void SetLogResourceUsage(bool value)
        {
            SetFlag(MovementFlags.Active, value);
        }

        internal override void InitiateAllOnRunInitializedProcesses()
        {
            if (IsAgentPopulationStaticParent)
            {
                var agentCount = GetDisplayPath().Agents.Count;
                // The static parent forwards run-initialized processes only to pool members
                // created by a CreateStep and never runs its own.
                for (int agentIndex = 0; agentIndex < agentCount; agentIndex++)
                {
                    if (GetDisplayPath().Agents[agentIndex].CreationReason == Dorvetec.ObjectCreationReason.CreateStep)
                    {
                        GetDisplayPath().Agents[agentIndex].InitiateAllOnRunInitializedProcesses();
                    }
                }
            }
            else
            {
                base.InitiateAllOnRunInitializedProcesses();
            }
        }

        internal override void InitiateAllOnCreatedProcesses()
        {
            if (IsAgentPopulationStaticParent)
            {
                var agentCount = GetDisplayPath().Agents.Count;
                for (int agentIndex = 0; agentIndex < agentCount; agentIndex++)
                {
                    // The static parent forwards on-created processes only to CreateStep members
                    // and never runs its own.
                    if (GetDisplayPath().Agents[agentIndex].CreationReason == Dorvetec.ObjectCreationReason.CreateStep)
                    {
                        GetDisplayPath().Agents[agentIndex].InitiateAllOnCreatedProcesses();
                    }
                }
            }
            else
            {
                // A member does nothing once the run context says the run should not continue.
                // Otherwise it traces when its pool owner's TraceFlag is set, then runs its own
                // on-created process before the base processes.
                if (!((ElementRunSpace)this).GetRunContext().ShouldContinue())
                {
                    return;
                }

                if (GetDisplayPath().Owner().TraceFlag)
                {
                    string text = string.Format(ResourceStrings.TraceAgentCreatedObject(), HierarchicalName);
                    traceMethod(null, ScopeKind.Scope0, text);
                }

                RunOnCreatedProcess();
                base.InitiateAllOnCreatedProcesses();
            }
        }

        internal override void InitiateAllOnRunWarmUpEndingProcesses()
        {
            // Warm-up-ending processes go to every pool member, whatever its creation reason.
            if (IsAgentPopulationStaticParent)
            {
                var agentCount = GetDisplayPath().Agents.Count;
                for (int agentIndex = 0; agentIndex < agentCount; agentIndex++)
                {
                    GetDisplayPath().Agents[agentIndex].InitiateAllOnRunWarmUpEndingProcesses();
                }
            }
            else
            {
                base.InitiateAllOnRunWarmUpEndingProcesses();
            }
        }

        internal override void InitiateAllOnRunEndingProcesses()
        {
            // Run-ending processes go to every pool member, whatever its creation reason.
            if (IsAgentPopulationStaticParent)
            {
                var agentCount = GetDisplayPath().Agents.Count;
                for (int agentIndex = 0; agentIndex < agentCount; agentIndex++)
                {
                    GetDisplayPath().Agents[agentIndex].InitiateAllOnRunEndingProcesses();
                }
            }
            else
            {
                base.InitiateAllOnRunEndingProcesses();
            }
        }

        public override void Initialize(bool instanceLevelInitializationOnly, bool stateVariableLevelInitializationOnly)
        {
            // The static parent resolves its size index for instance-level initialization and
            // resets pool statistics for state-level initialization. It then initializes each
            // member with the same two flags.
            if (IsAgentPopulationStaticParent)
            {
                if (instanceLevelInitializationOnly)
                {
                    ResolveSizeIndex();
                }

                if (stateVariableLevelInitializationOnly)
                {
                    GetDisplayPath().ResetStatistics();
                }

                // The run context hears of the resource state only when a resource state exists,
                // usage logging is on and the facility view is off.
                if (null != ResourceState() && IsLogResourceUsage() && !GetDisplayPath().FacilityViewEnabled())
                {
                    ((ElementRunSpace)this).GetRunContext().OnResourceStateChanged(this);
                }

                using (ReadOnlyListView<PopulationAgent>.ListViewEnumerator enumerator = GetDisplayPath().Agents.GetListEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        PopulationAgent agent = enumerator.CurrentItem;
                        agent.Initialize(instanceLevelInitializationOnly, stateVariableLevelInitializationOnly);
                    }
                }
            }
            else
            {
                // A member runs base initialization first, so its desired speed is written only
                // after the base has set up its states.
                base.Initialize(instanceLevelInitializationOnly, stateVariableLevelInitializationOnly);

                if (instanceLevelInitializationOnly)
                {
                    ElementBase element = (ElementBase)ElementDefinition;
                    // The desired speed comes from evaluating the element's travel-mode link. The
                    // constructor subscribed OnStateChanged to this state.
                    GetDesiredSpeedState().SetValue(element.GetTravelModeLink().EvaluateAsDouble(this, ParentRunSpace));
                    // Only agents created at run initialization are placed at the element's X, Y
                    // and Z position in free space, inside the pool owner's parent run space.
                    if (creationReason == Dorvetec.ObjectCreationReason.RunInitialization)
                    {
                        SetNewLocation(GetDisplayPath().Owner().ParentRunSpace, Dorvetec.EntityLocationType.FreeSpace, new LocationData(element.Location.X, element.Location.Y, element.Location.Z));
                    }
                }
            }
        }

        public override void AfterInitialize()
        {
            // The static parent skips the base after-initialization step.
            if (IsAgentPopulationStaticParent)
            {
                return;
            }

            base.AfterInitialize();
        }

        public virtual Dorvetec.EntityLocationType CurrentLocationType
        {
            get { return Dorvetec.EntityLocationType.FreeSpace; }
        }

        public virtual void SetNewLocation(ObjectRunSpace runSpace, Dorvetec.EntityLocationType entityLocationType, LocationData location)
        {
            // The boundary of the movement state is set before the agent is attached to the new
            // run space. The location type argument is not used here.
            ShouldReportStatistics().SetBoundaryValue(location);
            runSpace.AttachToken(this);
        }


        public override LocationData Location
        {
            get
            {
                // When this agent is its own logical location, its position comes from the
                // movement state's boundary. Otherwise it is read from the object it uses as its
                // logical location.
                if (ReferenceEquals(ObjectUsedAsMyLogicalLocation, this))
                {
                    return ShouldReportStatistics().Boundary();
                }
                return ObjectUsedAsMyLogicalLocation.Location;
            }
        }

        public override void SetLocation(LocationData location, ObjectRunSpace.LocationMode updatePurpose)
        {
            // The purpose argument is ignored, and every call writes the movement state's
            // boundary.
            ShouldReportStatistics().SetBoundary(location);
        }

        public virtual LocationData FrontEdgeLocation
        {
            get { return ShouldReportStatistics().Boundary(); }
        }

        public virtual LocationData BackEdgeLocation
        {
            // Steps back from the front edge along the travel direction by the agent's length. For
            // example, front (10,0,0), direction (1,0,0) and length 2 give (8,0,0).
            get { return FrontEdgeLocation - FrontEdgeDirection.Normalized() * SizeLength(); }
        }

        public virtual Direction3D FrontEdgeDirection
        {
            get { return ShouldReportStatistics().CurrentVector().Normalized(); }
        }

        public virtual Direction3D BackEdgeDirection
        {
            // Points opposite the front edge direction, using the same normalized current vector.
            get { return -ShouldReportStatistics().CurrentVector().Normalized(); }
        }

        public virtual string CurrentLocationDescriptionString
        {
            // Always labels the location as free space, followed by the current facility's
            // hierarchical name. It reads CurrentFacilityRunSpace without a null check.
            get { return "[" + Dorvetec.EntityLocationType.FreeSpace.ToString() + "] " + CurrentFacilityRunSpace.HierarchicalName; }
        }

        public override double OrientationYaw
        {
            get { return ShouldReportStatistics().StartTime(); }
        }

        public override double OrientationRoll
        {
            get { return ShouldReportStatistics().EndTime(); }
        }

        public override Direction3D OrientationDirection
        {
            get { return ShouldReportStatistics().Origin(); }
        }

        protected override IElementData CreateElementData()
        {
            // The runtime view created here reads its values live from this agent's movement and
            // desired-speed states.
            return new AgentRuntimeData(this);
        }

        public IAgentRuntimeData ResetRecursively()
        {
            // Returns null when the element data is not an IAgentRuntimeData, because the cast
            // uses 'as'.
            return ((ElementRunSpace)this).GetElementData() as IAgentRuntimeData;
        }

    }

}

namespace LogExpressions
{
    /// <summary>
    /// Read-only runtime view over a PopulationAgent. Each property reads the agent's current state
    /// on every access and stores no values of its own.
    /// </summary>
    internal class AgentRuntimeData : ElementRuntimeData, IAgentRuntimeData, IIntelligentObjectRuntimeData, IElementData
    {
        private readonly Textures.PopulationAgent agent;

        public AgentRuntimeData(Textures.PopulationAgent agent) : base(agent)
        {
            this.agent = agent;
        }

        public double Velocity => agent.ShouldReportStatistics().Speed();

        public double Acceleration => agent.ShouldReportStatistics().Rate();

        /// <summary>
        /// Normalizes the movement state's current vector before casting it to a facility
        /// direction.
        /// </summary>
        public FacilityDirection UnitDirection => (FacilityDirection)agent.ShouldReportStatistics().CurrentVector().Normalized();

        /// <summary>
        /// Reads the desired-speed state, which can differ from Velocity while movement is
        /// suspended or not yet started.
        /// </summary>
        public double DesiredVelocity => agent.GetDesiredSpeedState().GetValue();
    }


}
