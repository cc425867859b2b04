/*
 * Holds the run-time state of one token as it moves through a step sequence: its owner, parent
 * token, associated and context objects, task, allocation, calendar events, waited-for tokens and
 * a set of bit flags. Activate prepares a token for a run, and ResetForReuse strips it back so the
 * same object can be activated again, keeping only the value in state slot 0. Tokens coordinate
 * through the completed event: a token subscribes to its parent and to each token it waits for.
 * Once every waited-for token has completed, a finished token runs its step's primary exit. The
 * wait count separately suspends and resumes the token's calendar events and task.
 */
using AddInLoading;
using Allocation;
using App.Experiments;
using Bindings;
using Constraints;
using DataTable2;
using Descriptors;
using Hosting;
using Localization;
using PeriodicStatistics;
using Properties;
using ReplicationRunner;
using Routing;
using Scheduling;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Storage;
using Textures;
using System;
using System.Collections.Generic;
using System.Linq;
using ErrorReporter = Properties.ErrorReporter;

namespace Definitions
{
    /// <summary>
    /// Represents a token.
    /// </summary>
    internal class TokenRunSpace2 : LogExpressions.ElementRunSpace, ITokenRunContext
    {
        /// <summary>
        /// Drawn from the run's second id sequence in the constructor and used in Name: a token of
        /// definition Part with number 7 is named "Part.7".
        /// </summary>
        private readonly int tokenNumber;
        private double currentTime;
        private TokenRunSpace2 parentToken;
        /// <summary>
        /// Stored once so that ResetForReuse can unsubscribe the same delegate that Activate
        /// subscribed.
        /// </summary>
        private readonly EventHandler<RunSpaceEventArgs> parentCompletedHandler;
        private StepSequence owner;
        /// <summary>The step with which this token is associated.</summary>
        public Tables.ModelStep traceInfo;
        private TaskNode pendingTask;
        private LotAllocation allocation;
        public readonly ReadOnlyListView<CalendarEvent> TokenView;
        /// <summary>
        /// Counts outstanding waits. Only the steps from 0 to 1 and from 1 to 0 have side effects.
        /// </summary>
        private int waitCount;
        public readonly ReadOnlyListView<RunSpaceSlot> Waiters;
        /// <summary>
        /// Plays the same role as parentCompletedHandler for the tokens added through AddWaiter.
        /// </summary>
        private readonly EventHandler<RunSpaceEventArgs> waiterCompletedHandler;
        /// <summary>
        /// Cached so each call to GetSeizures does not allocate a new filter delegate.
        /// </summary>
        private readonly Func<SeizeRecord, bool> seizedByThisFilter;
        public int Priority;
        private EventHandler<RunSpaceEventArgs> completed;
        private TokenRunSpace2 predecessor;
        private TokenRunSpace2 successor;
        private ElementFlags flags;
        private ObjectRunSpace associatedObject;
        private ObjectRunSpace contextObject;
        /// <summary>
        /// Holds -1 while the token is not placed on a step; ResetForReuse restores -1.
        /// </summary>
        public int StepIndex = -1;
        /// <summary>
        /// The task's InstanceId captured at activation, which GetPendingTransfer compares against.
        /// </summary>
        private int taskInstanceId = -1;
        /// <summary>
        /// Events owned by this token and exposed through TokenView; ResetForReuse unschedules them
        /// and returns them to the run's event pool.
        /// </summary>
        private readonly List<CalendarEvent> calendarEvents = new List<CalendarEvent>(1);
        private List<RunSpaceSlot> waiterSlots = new List<RunSpaceSlot>(1);
        /// <summary>
        /// The context object's ordinal captured at activation. ContextObjectRunSpace compares
        /// against it to detect an agent that has been reused.
        /// </summary>
        private int contextOrdinal = -1;

        public TokenRunSpace2(ObjectRunSpace modelInstance, ModelRun run, TokenInstance instance) : base(modelInstance, run, instance)
        {
            tokenNumber = base.GetRunContext().SecondIdSequence().Next();
            parentCompletedHandler = OnParentCompleted;
            waiterCompletedHandler = OnWaiterCompleted;
            seizedByThisFilter = IsSeizedByThis;
            TokenView = ReadOnlyListExtensions.AsReadOnly(calendarEvents);
            Waiters = ReadOnlyListExtensions.AsReadOnly(waiterSlots);
        }

        public DoubleState RowReferences()
        {
            // State slot 0 holds the row-reference value, and CopyFrom and ResetForReuse treat it
            // apart from the other slots. The cast throws if slot 0 is not a DoubleState.
            return (DoubleState)StateRunSpaces[0];
        }

        public int TokenNumber()
        {
            return tokenNumber;
        }

        public override String Name
        {
            get { return ElementDefinition.definition.Name + "." + TokenNumber().ToString(); }
        }

        /// <summary>Prepares the token for processing in the specified step sequence.</summary>
        /// <param name="parentTokenRunSpace">The token that created this token, or null.</param>
        /// <param name="sequence">The step sequence that runs this token.</param>
        /// <param name="associatedObjectRunSpace">The run space in which this token is acting.</param>
        /// <param name="contextObjectRunSpace">The context object of this token.</param>
        /// <param name="task">The task for this token, or null.</param>
        /// <param name="lotAllocation">The allocation held by this token, or null.</param>
        /// <param name="rowReferences">The table row references to take over.</param>
        internal void Activate(TokenRunSpace2 parentTokenRunSpace, StepSequence sequence, ObjectRunSpace associatedObjectRunSpace,
            ObjectRunSpace contextObjectRunSpace, TaskNode task, LotAllocation lotAllocation, RunSpaceTableCache rowReferences)
        {
            // The time comes from the parent run space's model context at the moment of
            // activation.
            SetCurrentTime(ParentRunSpace.GetModelContext().CurrentHours());
            ParentTokenRunSpace = parentTokenRunSpace;
            if (ParentTokenRunSpace != null)
            {
                // When the parent completes, OnParentCompleted drops the reference, so
                // ParentTokenRunSpace can become null later in the token's life.
                ParentTokenRunSpace.SubscribeCompleted(parentCompletedHandler);
            }
            SetOwner(sequence);
            // Goes through the AssociatedObjectRunSpace setter, which also moves this token from
            // the old object's token list to the new object's list.
            ParentOverride = associatedObjectRunSpace;
            contextObject = contextObjectRunSpace;
            // Set to -1 when there is no context object.
            contextOrdinal = contextObject?.GetOrdinal() ?? -1;
            pendingTask = task;
            taskInstanceId = task?.InstanceId ?? -1;
            // The setter releases any previous allocation and takes a reference on the new one.
            Allocation = lotAllocation;
            foreach (StateInstance state in StateRunSpaces)
            {
                state.ResetToInitial();
            }
            // Slot 0 first gets the owner's total counter. If there is a parent, CopyFrom below
            // overwrites it with the parent's slot 0, so a child inherits its parent's value
            // instead.
            RowReferences().SetValue(GetOwner().TotalCounter().GetValue());
            if (ParentTokenRunSpace != null)
            {
                // Runs after the states are reset, so the copied values are not wiped out.
                CopyFrom(ParentTokenRunSpace);
            }
            // Emptied before merging so that no entry from the token's previous use survives.
            tableRowReferences.Release();
            tableRowReferences.MergeFrom(rowReferences);
        }

        public Double GetCurrentTime()
        {
            return currentTime;
        }

        private void SetCurrentTime(Double value)
        {
            currentTime = value;
        }

        /// <summary>Gets the token that created this token.</summary>
        public TokenRunSpace2 ParentTokenRunSpace
        {
            get { return parentToken; }
            private set { parentToken = value; }
        }

        private void OnParentCompleted(Object sender, RunSpaceEventArgs args)
        {
            ParentTokenRunSpace = null;
        }

        /// <summary>Gets the step sequence that runs this token.</summary>
        public StepSequence GetOwner()
        {
            return owner;
        }

        private void SetOwner(StepSequence value)
        {
            owner = value;
        }

        /// <summary>Gets the task of this token if it is still the same task instance.</summary>
        public TaskNode GetPendingTransfer()
        {
            // Guards against a task object that now serves another instance. A task captured with
            // InstanceId 5 that now reports 6 gives null.
            if ((pendingTask != null) && (pendingTask.InstanceId == taskInstanceId)) { return pendingTask; }
            return null;
        }

        /// <summary>Gets the allocation held by this token.</summary>
        public LotAllocation Allocation
        {
            get { return allocation; }
            private set
            {
                // Assigning the same value skips the release and add-ref pair, so the allocation's
                // count is unchanged. Assigning null only releases.
                if (value != allocation)
                {
                    allocation?.Release();
                    allocation = value;
                    allocation?.AddRef();
                }
            }
        }

        public void AddEvent(CalendarEvent calendarEvent)
        {
            calendarEvents.Add(calendarEvent);
        }

        public void RemoveEvent(CalendarEvent calendarEvent)
        {
            calendarEvents.Remove(calendarEvent);
        }

        /// <summary>
        /// Only the transition from 0 to 1 suspends this token's calendar events; a token whose owner
        /// sequence is suspended never suspends them.
        /// </summary>
        public void IncrementWaitCount()
        {
            int count = GetWaitCount();
            SetWaitCount(count + 1);
            if ((GetWaitCount() == 1) && !GetOwner().IsSuspended())
            {
                foreach (CalendarEvent calendarEvent in calendarEvents)
                {
                    calendarEvent.Suspend();
                }
                pendingTask?.TryResume();
            }
        }

        public void DecrementWaitCount()
        {
            // A call at a count of 0 does nothing, so the count never goes negative.
            if (GetWaitCount() > 0)
            {
                int count = GetWaitCount();
                SetWaitCount(count - 1);
                // Only the step from 1 to 0 resumes the events and the task, mirroring
                // IncrementWaitCount.
                if ((GetWaitCount() == 0) && !GetOwner().IsSuspended())
                {
                    foreach (CalendarEvent calendarEvent in calendarEvents)
                    {
                        calendarEvent.Resume();
                    }
                    pendingTask?.ResumeIfSuspended();
                }
            }
        }

        public int GetWaitCount()
        {
            return waitCount;
        }

        private void SetWaitCount(int value)
        {
            waitCount = value;
        }

        public Boolean HasWaiters()
        {
            // Reflects the wait count, not the list of waiter slots.
            return GetWaitCount() > 0;
        }

        /// <summary>Adds a token that this token waits for.</summary>
        public void AddWaiter(TokenRunSpace2 token, EventHandler<RunSpaceEventArgs> handler = null)
        {
            // The optional handler is kept in the slot and is called from OnWaiterCompleted when
            // that token completes.
            waiterSlots.Add(new RunSpaceSlot(token, handler));
            token.SubscribeCompleted(waiterCompletedHandler);
        }

        private void OnWaiterCompleted(Object sender, RunSpaceEventArgs args)
        {
            // The completed token's slot is removed first, so the count check below no longer sees
            // it. A token added twice has two slots and two subscriptions, and each call removes
            // one slot.
            TakeWaiter(args.RunSpace).Handler?.Invoke(sender, args);
            // A token that was marked finished while still waiting on others runs its step's
            // primary exit when the last waited-for token completes. Its finished flag is cleared
            // first, and traceInfo must be set by then.
            if (IsFinished() && (waiterSlots.Count == 0))
            {
                SetFinished(false);
                // In batching mode the exit is executed with false, and the owner sequence then
                // runs the step itself before the method returns.
                if (base.GetRunContext().IsBatching())
                {
                    traceInfo.PrimaryExit.Execute(this, false);
                    GetOwner()?.RunStep(this, false);
                    return;
                }
                traceInfo.PrimaryExit.Execute(this);
            }
        }

        private RunSpaceSlot TakeWaiter(TokenRunSpace2 token)
        {
            // Linear scan that removes only the first matching slot. RunSpaceSlot.Empty is
            // returned when nothing matches.
            for (int i = 0; i < waiterSlots.Count; i++)
            {
                RunSpaceSlot slot = waiterSlots[i];
                if (slot.RunSpace == token)
                {
                    waiterSlots.RemoveAt(i);
                    return slot;
                }
            }
            return RunSpaceSlot.Empty;
        }

        /// <summary>
        /// True if any waited-for token has waiters of its own, has a suspended owner sequence, or
        /// reports true itself; the check recurses through the waiter chain.
        /// </summary>
        public Boolean IsWaitingForSuspendedToken()
        {
            foreach (RunSpaceSlot slot in waiterSlots)
            {
                TokenRunSpace2 waiter = slot.RunSpace;
                if (waiter.HasWaiters() || waiter.GetOwner().IsSuspended() || waiter.IsWaitingForSuspendedToken())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Gets the seizures of the associated object that were made by this token.</summary>
        public List<SeizeRecord> GetSeizures()
        {
            if (associatedObject == null)
            {
                // Returns a new empty list, so callers may change the result.
                return Enumerable.Empty<SeizeRecord>().ToList();
            }
            // Reads the field directly, so an object on the agent free list is still searched.
            // Only seizures whose process is this token are kept.
            return associatedObject.ActiveSeizures.Where(seizedByThisFilter).ToList();
        }

        /// <summary>
        /// Gets a value that indicates whether there is no need to wait any longer for the specified event.
        /// </summary>
        /// <param name="eventSource">The event to check.</param>
        public Boolean CanSkipWait(EventSource eventSource)
        {
            // The decision is left to the run space of the event source.
            return eventSource.GetRunSpace().CanSkipWaitingForEvent(this, eventSource);
        }

        internal void Release(TokenRunSpace2 releasingToken)
        {
            // Waiting while the associated object goes away is reported as an error that names the
            // owner sequence and the object. The report comes before ParentOverride is cleared
            // because it needs the object's name.
            if (IsWaiting())
            {
                ErrorReporter.ReportErrorInContext(this, String.Format(ResourceStrings.ErrorDecisionProcessTokenAssociatedObjectDestroying(),
                    GetOwner().HierarchicalName, ParentOverride.HierarchicalName));
            }
            // Another token's release blocks this one only while the owner's current action is
            // Wait.
            if ((this != releasingToken) && (GetOwner().CurrentAction() == TokenProcessingAction.Wait))
            {
                SetBlocked(true);
            }
            // Clearing goes through the setter, so this token also leaves the object's token list.
            ParentOverride = null;
        }

        internal void Finish(TokenRunSpace2 finishingToken)
        {
            // When another token finishes, this one is blocked only if the owner's next action is
            // Wait. When this token finishes itself, it is suspended and no longer tracked.
            if (this != finishingToken)
            {
                if (GetOwner().NextAction() == TokenProcessingAction.Wait)
                {
                    SetBlocked(true);
                    return;
                }
            }
            else
            {
                SetSuspended(true);
                SetTracked(false);
            }
        }

        public void SubscribeCompleted(EventHandler<RunSpaceEventArgs> handler)
        {
            EventHandler<RunSpaceEventArgs> current;
            EventHandler<RunSpaceEventArgs> updated;
            do
            {
                // Lock-free update: the combined delegate is stored only if completed still holds
                // the value that was read. Otherwise the loop reads again and retries.
                current = completed;
                updated = (EventHandler<RunSpaceEventArgs>)Delegate.Combine(current, handler);
            }
            while (System.Threading.Interlocked.CompareExchange(ref completed, updated, current) != current);
        }

        public void UnsubscribeCompleted(EventHandler<RunSpaceEventArgs> handler)
        {
            EventHandler<RunSpaceEventArgs> current;
            EventHandler<RunSpaceEventArgs> updated;
            do
            {
                // Same retry loop as SubscribeCompleted. Removing a handler that is not subscribed
                // leaves the list unchanged.
                current = completed;
                updated = (EventHandler<RunSpaceEventArgs>)Delegate.Remove(current, handler);
            }
            while (System.Threading.Interlocked.CompareExchange(ref completed, updated, current) != current);
        }

        internal void RaiseCompleted()
        {
            // completed is read once, so the handlers that run are those subscribed at that
            // moment. Each handler receives this token in the arguments.
            completed?.Invoke(this, new RunSpaceEventArgs(this));
        }

        internal void ResetForReuse()
        {
            if (ParentTokenRunSpace != null)
            {
                // Unsubscribes the same stored delegate that Activate subscribed.
                ParentTokenRunSpace.UnsubscribeCompleted(parentCompletedHandler);
                ParentTokenRunSpace = null;
            }
            pendingTask = null;
            taskInstanceId = -1;
            foreach (CalendarEvent calendarEvent in calendarEvents)
            {
                // Each event is unscheduled before it goes back to the pool, so a pooled event is
                // never left on the calendar.
                GetModelContext().Unschedule(calendarEvent);
                base.GetRunContext().GetEventPool().Return(calendarEvent);
            }
            calendarEvents.Clear();
            foreach (RunSpaceSlot slot in waiterSlots)
            {
                // Stops the waited-for tokens from calling back into this token after it is
                // reused.
                slot.RunSpace.UnsubscribeCompleted(waiterCompletedHandler);
            }
            waiterSlots.Clear();
            SetOwner(null);
            traceInfo = null;
            StepIndex = -1;
            ParentOverride = null;
            contextObject = null;
            contextOrdinal = -1;
            SetWaitCount(0);
            // Drops every subscriber to this token, including tokens that wait on it and child
            // tokens that subscribed to it as their parent.
            completed = null;
            SetSuccessor(null);
            ClearFlags();
            // Slot 0 survives the base Clear because its value is saved here and written back
            // after the clear.
            double rowReferences = RowReferences().GetValue();
            base.Clear(DisplayMode.Mode2);
            RowReferences().SetValue(rowReferences);
        }

        internal TokenRunSpace2 NextToken()
        {
            return predecessor;
        }

        internal void SetPredecessor(TokenRunSpace2 value)
        {
            predecessor = value;
        }

        internal TokenRunSpace2 PreviousToken()
        {
            return successor;
        }

        internal void SetSuccessor(TokenRunSpace2 value)
        {
            successor = value;
        }

        /// <summary>Takes over the state values of the specified token.</summary>
        public void CopyFrom(TokenRunSpace2 source)
        {
            // The tracked flag is copied only when both tokens act on the same object.
            if (ParentOverride == source.ParentOverride)
            {
                SetTracked(source.IsTracked());
            }
            SetMarked(source.IsMarked());
            // Slot 0 is always copied. The other slots are copied only when both tokens share a
            // definition, because their slots then line up by index. The loop starts at 1 because
            // slot 0 is already done.
            RowReferences().CopyFrom(source.RowReferences());
            if (ElementDefinition.definition == source.ElementDefinition.definition)
            {
                for (int i = 1; i < StateRunSpaces.Length; i++)
                {
                    StateRunSpaces[i].CopyFrom(source.StateRunSpaces[i]);
                }
            }
        }

        protected void ClearFlags()
        {
            flags = ElementFlags.None;
        }

        private Boolean HasFlag(ElementFlags flag)
        {
            // Every bit of flag must be set, so a combined value checks all of its bits.
            return (flags & flag) == flag;
        }

        private void SetFlag(ElementFlags flag, Boolean value)
        {
            if (value)
            {
                flags |= flag;
                return;
            }
            flags &= ~flag;
        }

        public Boolean IsMarked() => HasFlag(ElementFlags.Marked);
        public void SetMarked(Boolean value) => SetFlag(ElementFlags.Marked, value);

        public Boolean IsPaused() => HasFlag(ElementFlags.Paused);
        public void SetPaused(Boolean value) => SetFlag(ElementFlags.Paused, value);

        public Boolean IsCancelled() => HasFlag(ElementFlags.Cancelled);
        public void SetCancelled(Boolean value) => SetFlag(ElementFlags.Cancelled, value);

        public Boolean IsBlocked() => HasFlag(ElementFlags.Blocked);
        public void SetBlocked(Boolean value) => SetFlag(ElementFlags.Blocked, value);

        public Boolean IsSuspended() => HasFlag(ElementFlags.Suspended);
        public void SetSuspended(Boolean value) => SetFlag(ElementFlags.Suspended, value);

        public Boolean IsTracked() => HasFlag(ElementFlags.Tracked);
        public void SetTracked(Boolean value) => SetFlag(ElementFlags.Tracked, value);

        public Boolean IsFinished() => HasFlag(ElementFlags.Finished);
        public void SetFinished(Boolean value) => SetFlag(ElementFlags.Finished, value);

        public Boolean IsWaiting() => HasFlag(ElementFlags.Waiting);
        public void SetWaiting(Boolean value) => SetFlag(ElementFlags.Waiting, value);

        public Boolean IsDetached() => HasFlag(ElementFlags.Detached);
        public void SetDetached(Boolean value) => SetFlag(ElementFlags.Detached, value);

        /// <summary>Gets the object run space associated with this token.</summary>
        public override ObjectRunSpace AssociatedObjectRunSpace
        {
            get
            {
                // An object that has gone back to the agent population's free list reads as null,
                // even though the field still holds it.
                if ((associatedObject == null) || associatedObject.IsAgentPopulationMemberOnFreeList) { return null; }
                return associatedObject;
            }
            set
            {
                // Assigning the same object is skipped, so RemoveToken and AddToken run only on a
                // real change.
                if (value != associatedObject)
                {
                    associatedObject?.RemoveToken(this);
                    associatedObject = value;
                    associatedObject?.AddToken(this);
                }
            }
        }

        /// <summary>
        /// The object set at activation, read without the free-list check of AssociatedObjectRunSpace;
        /// setting it goes through AssociatedObjectRunSpace so the object's token list stays in step.
        /// </summary>
        public override ObjectRunSpace ParentOverride
        {
            get { return associatedObject; }
            set { AssociatedObjectRunSpace = value; }
        }

        public override ObjectRunSpace ContextObjectRunSpace
        {
            get
            {
                // For a population agent, the ordinal captured at activation must still match. An
                // agent activated with ordinal 12 that now reports 13 has been reused, so null is
                // returned; null is also returned for an agent on the free list. Any other object
                // is returned as stored.
                if (contextObject is PopulationAgent agent)
                {
                    if ((contextObject.GetOrdinal() != contextOrdinal) || agent.IsAgentPopulationMemberOnFreeList)
                    {
                        return null;
                    }
                }
                return contextObject;
            }
        }

        public override LogExpressions.ModelElement MyElementInstance
        {
            get { return ElementDefinition; }
        }

        public override ObjectRunSpace ParentObjectRunSpace
        {
            get
            {
                // With no owner sequence the base parent is used; otherwise the owner's parent is
                // used.
                if (GetOwner() == null) { return base.ParentRunSpace; }
                return GetOwner().ParentRunSpace;
            }
        }

        public override RunSpaceTableCache GetTableRowReferences()
        {
            return tableRowReferences;
        }

        /// <summary>
        /// Gets a flag indicating whether or not object is connected with an object that has tracing turned on.
        /// </summary>
        public override Boolean TraceFlag
        {
            get
            {
                // Without profiling, or at the Default step level, a run with the no-agents flag
                // turns tracing off for a token whose owner is not active; a null owner does not
                // count as inactive. With profiling and another level, Always and Never decide the
                // result, and any other level falls through to the base flag. A null traceInfo
                // during profiling also reaches the base flag.
                if (!base.GetRunContext().IsProfilingFlag() ||
                  (traceInfo?.TraceLevel == StepTraceLevel.Default))
                {
                    if (base.GetRunContext().HasNoAgentsFlag() && (GetOwner()?.IsActiveFlag() == false))
                    {
                        return false;
                    }
                }
                else if (base.GetRunContext().IsProfilingFlag())
                {
                    if (traceInfo?.TraceLevel == StepTraceLevel.Always)
                    {
                        return true;
                    }
                    if (traceInfo?.TraceLevel == StepTraceLevel.Never)
                    {
                        return false;
                    }
                }

                return base.TraceFlag;
            }
        }

        /// <summary>Gets the token run space that contains this token.</summary>
        TokenRunSpace2 ITokenRunContext.TokenRunSpace => this;

        /// <summary>
        /// Returns ParentOverride, so the free-list check in AssociatedObjectRunSpace is skipped
        /// here.
        /// </summary>
        ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace => ParentOverride;

        private Boolean IsSeizedByThis(SeizeRecord record)
        {
            // Compares by reference with this token.
            return record.GetProcess() == this;
        }

        [Flags]
        private enum ElementFlags
        {
            None = 0,
            Marked = 0x1,
            Paused = 0x2,
            Cancelled = 0x4,
            Blocked = 0x8,
            Suspended = 0x10,
            Tracked = 0x20,
            Finished = 0x40,
            Waiting = 0x80,
            Detached = 0x100
        }
    }
}
