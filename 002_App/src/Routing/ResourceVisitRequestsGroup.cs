using System;
using System.Collections.Generic;
using App.Experiments;
using ComponentExtensions;
using Constraints;
using Definitions;
using LogExpressions;
using PropertyGrid;
using Scheduling;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Routing
{
    /// <summary>
    /// Represents a collection of visit requests issued by a single seize request.
    /// Counts how many visits were started, completed and cancelled, and continues
    /// the seizing token once every visit request has been settled.
    /// </summary>
    internal class VisitRequestGroup : IDisposable
    {
        private SeizeRequest m_seizeRequest;
        private ModelRun m_modelRun;
        private readonly ReadOnlyListView<ResourceVisitRequest> m_readOnlyResourceVisitRequests;
        private bool m_completed;
        private int m_activeCount;
        private int m_completedCount;
        private int m_cancelledCount;
        private readonly TableRowHandler m_completionCheckHandler;
        private CalendarEvent m_completionCheckEvent;
        private VisitRequestGroup m_nextPooled;

        // Holds the individual resource visit requests added to this group.
        private readonly List<ResourceVisitRequest> m_resourceVisitRequests = new List<ResourceVisitRequest>();

        /// <summary>
        /// Initializes a new instance of the <see cref="VisitRequestGroup"/> class.
        /// </summary>
        public VisitRequestGroup()
        {
            // The handler is made once per instance and kept across pooling. Initialize attaches
            // it to each newly acquired event.
            this.m_completionCheckHandler = new TableRowHandler(this.OnCompletionCheck);
            this.m_readOnlyResourceVisitRequests = ReadOnlyListExtensions.AsReadOnly<ResourceVisitRequest>(m_resourceVisitRequests);
        }

        /// <summary>
        /// Assigns this group to its seize request and prepares the event used to check for completion.
        /// </summary>
        /// <param name="seizeRequest">The seize request that owns this group.</param>
        internal void Initialize(SeizeRequest seizeRequest)
        {
            this.m_seizeRequest = seizeRequest;
            // The run context comes from the seize node. Events, the clock and this group's pool
            // are all taken from it.
            this.m_modelRun = ((ElementRunSpace)seizeRequest.GetSeizeNode()).GetRunContext();
            this.m_completionCheckEvent = this.m_modelRun.GetEventPool().Rent();
            this.m_completionCheckEvent.SetActive(false);
            this.m_completionCheckEvent.SetCallback(this.m_completionCheckHandler);
        }

        /// <summary>
        /// Gets the token that is seizing the resources.
        /// </summary>
        public TokenRunSpace2 GetToken()
        {
            return this.m_seizeRequest.GetSeizer();
        }

        /// <summary>
        /// Gets the object associated with the seize request.
        /// </summary>
        public ObjectRunSpace GetAssociatedObject()
        {
            return this.m_seizeRequest.GetSeizeNode();
        }

        /// <summary>
        /// Gets the visit requests of this group.
        /// </summary>
        public ReadOnlyListView<ResourceVisitRequest> GetRequests()
        {
            return this.m_readOnlyResourceVisitRequests;
        }

        /// <summary>
        /// Adds and starts a visit request, reusing a previously created request when one is available.
        /// </summary>
        /// <param name="resource">The resource asked to visit.</param>
        /// <param name="reason">The value the request was made for.</param>
        /// <param name="requirement">The resource requirement giving destination and priority.</param>
        public void StartVisitRequest(ObjectRunSpace resource, ColumnValue reason, ResourceRequirement requirement)
        {
            ResourceVisitRequest visitRequest;
            // Entries below the active count are in use. A request left over from an earlier use
            // of this pooled group is reused in place, and the list only ever grows.
            if (this.GetActiveCount() < this.m_resourceVisitRequests.Count)
            {
                visitRequest = this.m_resourceVisitRequests[this.GetActiveCount()];
            }
            else
            {
                visitRequest = new ResourceVisitRequest(this);
                this.m_resourceVisitRequests.Add(visitRequest);
            }

            // The count is raised before Start. Start can accept the visit at once, so the request
            // must already be counted when that happens.
            this.SetActiveCount(this.GetActiveCount() + 1);
            visitRequest.Start(resource, reason, requirement);
        }

        /// <summary>
        /// Must be called after all visits have been added.
        /// </summary>
        public void Close()
        {
            // The flag is set before scheduling so the check can pass. A group closed with no
            // visits still settles, because 0 + 0 == 0.
            m_completed = true;
            // All three triggers share one calendar event, and the IsScheduled guard keeps it
            // queued at most once. Several settlements at the same clock time therefore lead to a
            // single check.
            if (!this.m_completionCheckEvent.IsScheduled())
            {
                this.m_modelRun.Clock().Schedule(this.m_completionCheckEvent);
            }
        }

        public int GetActiveCount()
        {
            return m_activeCount;
        }

        private void SetActiveCount(int value)
        {
            m_activeCount = value;
        }

        /// <summary>
        /// Records that one of the visit requests has been completed.
        /// </summary>
        public void MarkCompleted()
        {
            this.SetCompletedCount(this.GetCompletedCount() + 1);
            if (!this.m_completionCheckEvent.IsScheduled())
            {
                this.m_modelRun.Clock().Schedule(this.m_completionCheckEvent);
            }
        }

        public int GetCompletedCount()
        {
            return m_completedCount;
        }

        private void SetCompletedCount(int value)
        {
            m_completedCount = value;
        }

        /// <summary>
        /// Records that one of the visit requests has been cancelled.
        /// </summary>
        public void MarkCancelled()
        {
            this.SetCancelledCount(this.GetCancelledCount() + 1);
            if (!this.m_completionCheckEvent.IsScheduled())
            {
                this.m_modelRun.Clock().Schedule(this.m_completionCheckEvent);
            }
        }

        public int GetCancelledCount()
        {
            return m_cancelledCount;
        }

        private void SetCancelledCount(int value)
        {
            m_cancelledCount = value;
        }

        private void OnCompletionCheck(CalendarEvent calendarEvent)
        {
            // The group settles only after Close has run and every started visit is either
            // completed or cancelled. For example, with 3 started, 2 completed and 1 cancelled, 2
            // + 1 == 3, so the token continues.
            if (this.m_completed && this.GetCompletedCount() + this.GetCancelledCount() == this.GetActiveCount())
            {
                // The token resumes when at least one visit completed, or when the step kind
                // equals "Seize" (case ignored). If every visit was cancelled under any other step
                // kind, the token is ended instead.
                if (this.GetCompletedCount() > 0 || StringExtensions.IsSameIgnoreCaseAlt(this.GetToken().traceInfo.definition.Name, "Seize"))
                {
                    this.m_seizeRequest.GetSeizer().traceInfo.PrimaryExit.Execute(this.m_seizeRequest.GetSeizer(), true);
                }
                else
                {
                    this.m_seizeRequest.GetSeizer().GetOwner().ReleaseToken(this.m_seizeRequest.GetSeizer());
                }
                // This returns the group to the pool, which resets it at once. The seize request,
                // model run and event are then null, so nothing may use this group after this
                // call.
                Dispose();
            }
        }

        public VisitRequestGroup GetNextPooled()
        {
            return m_nextPooled;
        }

        public void SetNextPooled(VisitRequestGroup next)
        {
            m_nextPooled = next;
        }

        /// <summary>
        /// Cleans up the state of the group so it can be recycled.
        /// </summary>
        internal void Reset()
        {
            // Only the first active-count requests are cleared. Requests past that index were
            // cleared when they were last reset.
            for (int i = 0; i < this.GetActiveCount(); ++i)
            {
                m_resourceVisitRequests[i].Clear();
            }
            // The event is cancelled before it goes back to the event pool, so a pending check
            // cannot fire on a group that is already recycled.
            this.m_modelRun.Clock().Unschedule(this.m_completionCheckEvent);
            this.m_modelRun.GetEventPool().Return(this.m_completionCheckEvent);
            this.m_completionCheckEvent = null;
            this.SetActiveCount(0);
            this.SetCompletedCount(0);
            this.SetCancelledCount(0);
            this.m_completed = false;
            // The group owns its seize request and disposes it when it is recycled.
            this.m_seizeRequest.Dispose();
            this.m_seizeRequest = null;
            this.m_modelRun = null;
            this.SetNextPooled(null);
        }

        public void Dispose()
        {
            this.m_modelRun.GetVisitRequestGroupPool().Release(this);
        }
    }

    /// <summary>
    /// Keeps released visit request groups for reuse.
    /// </summary>
    internal class VisitRequestGroupPool
    {
        /// <summary>
        /// This is the head of an intrusive LIFO free list, linked through each group's next-pooled
        /// field.
        /// </summary>
        private VisitRequestGroup m_firstFree;

        public VisitRequestGroupPool()
        {
        }

        public VisitRequestGroup Acquire(SeizeRequest seizeRequest)
        {
            VisitRequestGroup group;
            if (m_firstFree == null)
            {
                group = new VisitRequestGroup();
            }
            else
            {
                group = m_firstFree;
                m_firstFree = group.GetNextPooled();
                // The link is cleared so an acquired group holds no reference into the free list.
                group.SetNextPooled(null);
            }
            // Initialize runs on both the new path and the reused path, so every acquired group
            // gets a fresh event and run context.
            group.Initialize(seizeRequest);
            return group;
        }

        public void Release(VisitRequestGroup group)
        {
            // Reset runs before the group is linked in, and Reset itself clears the link. The link
            // is then set on the following line.
            group.Reset();
            group.SetNextPooled(m_firstFree);
            m_firstFree = group;
        }
    }
}
