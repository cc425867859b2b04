/*
 * Holds a waiting member entity's place in a queue block until a batch matcher takes it or it
 * leaves. Enter marks the entity as waiting for transfer and queues a pooled entry for it.
 * MatchGroup later calls TransferToBatch, which removes the entry, takes the entity out of its
 * station and container, and inserts it into the batch parent's members queue. Every finishing
 * path marks the record finished and calls ScheduleCheck, whose callback returns the instance to
 * the member pool.
 */
namespace Properties2
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using App.Experiments;
    using App.Inventory;
    using Constraints;
    using Localization;
    using Nodes;
    using Resources2;
    using Routing;
    using Schedules;
    using Storage;

    /// <summary>
    /// Represents an entity that is waiting to be transferred to a batch members queue.
    /// </summary>
    internal class QueueingMember : ITokenRunContext
    {
        private Definitions.TokenRunSpace2 runSpace;
        private QueueBlockRunSpace parentEntity;

        private QueueEntry<QueueingMember> memberHandle;

        private bool isFinished;

        /// <summary>
        /// Links instances in the pool's free list; Acquire sets it to null, so it is null while
        /// the instance is in use.
        /// </summary>
        [AllowNull] private QueueingMember nextInPool;

        private readonly ModelRun modelRun;

        /// <summary>
        /// Bound once, so the same delegate is added to and removed from each entity.
        /// </summary>
        private readonly EventHandler entityHandler;

        private readonly TableRowHandler checkCallback;

        [AllowNull][NotNull] private TravelingEntity currentLocation;
        private CalendarEvent scheduledCheck;

        /// <summary>
        /// Initializes a new instance. Called by the owning pool when creating a new member.
        /// </summary>
        /// <param name="owningModel">The model run that owns this member.</param>
        internal QueueingMember(ModelRun owningModel)
        {
            this.modelRun = owningModel;
            entityHandler = this.OnEntityEvent;
            checkCallback = this.OnScheduledCheck;
        }

        /// <summary>
        /// Called by the owning pool to set up this member (either fresh or recycled).
        /// </summary>
        /// <param name="flowToken">Token that is waiting.</param>
        /// <param name="en">The waiting entity.</param>
        /// <param name="es">The queue block run space.</param>
        internal void Enter(Definitions.TokenRunSpace2 flowToken, TravelingEntity en, QueueBlockRunSpace es)
        {
            this.SetRunSpace(flowToken);
            this.CurrentLocation = en;
            // The transition state is set on the entity before it is queued, and LeaveQueue sets
            // it back to None.
            this.CurrentLocation.SetTransitionState(Dorvetec.EntityLocationTransitionState.WaitingToTransferToBatchMembersQueue);
            this.SetParentEntity(es);

            if (this.RunSpace().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceBatchMemberRequestNew(), this.CurrentLocation.HierarchicalName, this.ParentEntity().HierarchicalName);
                this.RunSpace().traceMethod(this.RunSpace(), ScopeKind.Scope0, message);
            }

            // The entry from the population is kept so that TransferToBatch and LeaveQueue can
            // remove it from the parent's second queue.
            this.SetMemberHandle(this.modelRun.queueingMemberPopulation.Acquire(this));
            this.ParentEntity().ForwardFirstQueueEntity(this.MemberHandle());
        }

        internal Definitions.TokenRunSpace2 RunSpace()
        {
            return runSpace;
        }

        private void SetRunSpace(Definitions.TokenRunSpace2 value)
        {
            runSpace = value;
        }

        internal TravelingEntity CurrentLocation
        {
            get
            {
                return currentLocation;
            }

            private set
            {
                // Moves the initialized handler between entities and does nothing when the same
                // entity is set again; null detaches it.
                if (ReferenceEquals(value, currentLocation))
                {
                    return;
                }

                if (currentLocation != null)
                {
                    currentLocation.RemoveInitializedHandler(entityHandler);
                }

                currentLocation = value;

                if (currentLocation != null)
                {
                    currentLocation.AddInitializedHandler(entityHandler);
                }
            }
        }

        internal QueueBlockRunSpace ParentEntity()
        {
            return parentEntity;
        }

        private void SetParentEntity(QueueBlockRunSpace value)
        {
            parentEntity = value;
        }

        internal QueueEntry<QueueingMember> MemberHandle()
        {
            return memberHandle;
        }

        private void SetMemberHandle(QueueEntry<QueueingMember> value)
        {
            memberHandle = value;
        }

        internal bool TransferToBatch(BatchMatcher batchMatcher)
        {
            // A finished record returns false, so a member already transferred or cancelled is not
            // moved again and MatchGroup does not count it.
            if (this.IsFinished())
            {
                return false;
            }

            if (this.RunSpace().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceBatchMemberRequestCompleting(), this.CurrentLocation.HierarchicalName, batchMatcher.CurrentLocation.HierarchicalName);
                this.RunSpace().traceMethod(this.RunSpace(), ScopeKind.Scope0, message);
            }

            // This indicator has served its purpose
            this.SetFinished(true);

            // Remove me from the queue
            this.ParentEntity().GetSecondQueue().RemoveItem(this.MemberHandle());

            // The null-conditional calls allow for the entity having been detached by
            // OnEntityEvent, which sets CurrentLocation to null.
            this.CurrentLocation?.GetTransferringEvent().Raise(this.CurrentLocation);

            this.CurrentLocation?.ClearPendingNodes();

            // Takes the entity out of its station and container, where it has them, before it
            // joins the batch.
            this.CurrentLocation?.GetStationRef()?.ExitStation(this.CurrentLocation);

            this.CurrentLocation?.GetContainerRef()?.ExitElement(this.CurrentLocation);

            // The token exits before the entity moves, while the record is already marked
            // finished.
            this.RunSpace().traceInfo.PrimaryExit.Execute(this.RunSpace());
            // The pool release happens later, in OnScheduledCheck, not here.
            this.ScheduleCheck();

            // Transfer me to the batch
            if (this.CurrentLocation != null && batchMatcher.CurrentLocation != null)
            {
                // The member is queued in the batch parent's members queue, ranked by the model's
                // current hours, and then its location is set to that parent.
                batchMatcher.CurrentLocation.GetBatchMembersQueue().InsertItemWithRank(this.modelRun.entityPopulation.Acquire(this.CurrentLocation), this.ParentEntity().GetModelContext().CurrentHours());
                this.CurrentLocation?.SetNewLocation(batchMatcher.CurrentLocation, Dorvetec.EntityLocationType.BatchMembersQueue, LocationData.Origin);
                this.CurrentLocation?.GetTransferredEvent().Raise(this.CurrentLocation);
            }
            else
            {
                // If either entity is missing, the record is already finished and dequeued, but
                // false is returned so MatchGroup does not count it.
                return false;
            }

            return true;
        }

        internal void LeaveQueue()
        {
            // A finished record was already transferred, cancelled or dropped, so it must not be
            // removed a second time.
            if (this.IsFinished())
            {
                return;
            }

            if (this.RunSpace().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceBatchMemberRequestCancelling(), this.CurrentLocation.HierarchicalName, this.ParentEntity().HierarchicalName);
                this.RunSpace().traceMethod(this.RunSpace(), ScopeKind.Scope0, message);
            }

            // This indicator has served its purpose
            this.SetFinished(true);

            // Undoes the transition state set in Enter.
            this.CurrentLocation.SetTransitionState(Dorvetec.EntityLocationTransitionState.None);

            // Remove me from the queue
            this.ParentEntity().GetSecondQueue().RemoveItem(this.MemberHandle());

            // The token goes back to its owner instead of through the primary exit.
            this.RunSpace().GetOwner().ReleaseToken(this.RunSpace());
            this.ScheduleCheck();
        }

        internal bool IsFinished()
        {
            return isFinished;
        }

        private void SetFinished(bool value)
        {
            isFinished = value;
        }

        [AllowNull] internal QueueingMember NextInPool
        {
            get
            {
                return nextInPool;
            }

            set
            {
                nextInPool = value;
            }
        }

        internal void Reset()
        {
            this.SetRunSpace(null);
            // Setting CurrentLocation to null detaches the handler from the last entity before the
            // instance is pooled.
            this.CurrentLocation = null;
            this.SetParentEntity(null);
            this.SetMemberHandle(null);
            this.SetFinished(false);
        }

        #region ITokenRunContext

        Definitions.TokenRunSpace2 ITokenRunContext.TokenRunSpace => this.RunSpace();

        ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace => this.CurrentLocation;

        #endregion

        /// <summary>
        /// Fires through the handler attached to the entity; marking the record finished makes
        /// later TransferToBatch and LeaveQueue calls do nothing.
        /// </summary>
        private void OnEntityEvent(object sender, EventArgs e)
        {
            // This indicator has served its purpose
            this.SetFinished(true);

            this.CurrentLocation = null;

            this.RunSpace().traceInfo.PrimaryExit.Execute(this.RunSpace());
            this.ScheduleCheck();
        }

        private void OnScheduledCheck(CalendarEvent calendarEvent)
        {
            // Cleared before Release so the recycled instance can rent a new event; Reset leaves
            // this field alone.
            this.scheduledCheck = null;

            // Schedule another check
            this.modelRun.GetMemberRunPool().Release(this);
        }

        private void ScheduleCheck()
        {
            if (this.scheduledCheck == null)
            {
                // Rents at most one event per use; repeat calls while it is held do nothing, so
                // Release runs once.
                this.scheduledCheck = this.modelRun.GetEventPool().Rent();
                this.scheduledCheck.SetCallback(checkCallback);
                this.modelRun.Clock().Unschedule(this.scheduledCheck);
            }
        }
    }
}
