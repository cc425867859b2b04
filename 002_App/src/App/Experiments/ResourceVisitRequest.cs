/*
 * Asks a moving resource to travel to the destination node of a resource requirement on behalf of
 * the token that owns a VisitRequestGroup, and reports the outcome back to that group. Start
 * registers the request with the resource's state and adds a constraint to the token's pending
 * transfer. If the request is eligible, Start accepts it at once; otherwise it waits in the global
 * network's visit queue. NotifyVisitRequestAccepted moves the request into the resource's own
 * visit request queue. The completed and cancelled callbacks undo the registration, end the
 * constraint record and tell the group, and Clear empties the fields so the group can start the
 * same instance again.
 */
using Calendars;
using Definitions;
using Localization;
using LogExpressions;
using Nodes;
using Properties;
using PropertyGrid;
using Recording;
using Routing;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace App.Experiments
{
    /// <summary>
    /// A request for a moving resource to visit the destination node of a resource requirement.
    /// </summary>
    internal class ResourceVisitRequest : ITokenRunContext, IVisitRequest
    {
        /// <summary>
        /// Set once by the owning group and kept across Clear, so StartVisitRequest can reuse this
        /// instance for a later request in the same group.
        /// </summary>
        private readonly VisitRequestGroup m_resourceVisitRequestsGroup;
        /// <summary>
        /// Supplies the destination node and the priority; it is null after Clear, so
        /// DestinationNodeRunSpace and VisitRequestPriority may only be read between Start and
        /// Clear.
        /// </summary>
        private ResourceRequirement m_requirement;
        private ConstraintRecord m_arrivalRecord;
        private TravelingEntity m_associateRunSpace;
        private ColumnValue m_reason;
        /// <summary>
        /// Holds the entry in the global visit queue while waiting and the entry in the resource's
        /// own queue once accepted; the completed and cancelled callbacks dereference it, so it
        /// must be set by then.
        /// </summary>
        private QueueEntry<IVisitRequest> m_queueEntry;

        /// <summary>
        /// Initializes a new instance of the ResourceVisitRequest class.
        /// </summary>
        /// <param name="visitRequestsGroup"> The visit request group this request belongs to </param>
        public ResourceVisitRequest(VisitRequestGroup visitRequestsGroup)
        {
            this.m_resourceVisitRequestsGroup = visitRequestsGroup;
        }

        /// <summary>
        /// The owning group gives access to the seizing token and to the seize node that the traces
        /// and records refer to.
        /// </summary>
        public VisitRequestGroup GetBatch()
        {
            return this.m_resourceVisitRequestsGroup;
        }

        /// <summary>
        /// Starts the visit request. The request is accepted at once when the resource is eligible;
        /// otherwise it is queued at the resource.
        /// </summary>
        /// <param name="resource">The resource asked to visit.</param>
        /// <param name="reason">The value the request was made for.</param>
        /// <param name="requirement">The resource requirement giving destination and priority.</param>
        internal void Start(ObjectRunSpace resource, ColumnValue reason, ResourceRequirement requirement)
        {
            // The `as` cast yields null for a resource that is not a TravelingEntity, which
            // triggers the error report below.
            this.SetAssociatedObject(resource as TravelingEntity);
            if (this.GetAssociatedObject() == null)
            {
                Properties.ErrorReporter.ReportErrorInContext((ExecutionContext)this.GetBatch().GetToken(), string.Format(ResourceStrings.ErrorResourceMoveRequestInvalidMoveRequestExceptionNotMoveableResource(), resource.HierarchicalName));
            }
            this.SetReason(reason);
            // The requirement must be stored before DestinationNodeRunSpace is read on the next
            // line, because that property reads it.
            this.m_requirement = requirement;
            if (this.DestinationNodeRunSpace == null)
            {
                Properties.ErrorReporter.ReportErrorInContext((ExecutionContext)this.GetBatch().GetToken(), string.Format(ResourceStrings.ErrorResourceMoveRequestInvalidMoveRequestExceptionNullDestinationNodeReference()));
            }
            ((ObjectRunSpace)this.GetAssociatedObject()).ResourceState().AddVisitRequest(this);
            // Each request adds one constraint to the token's pending transfer;
            // NotifyVisitRequestCompleted and NotifyVisitRequestCancelled each remove one to keep
            // the count balanced.
            this.GetBatch().GetToken().GetPendingTransfer()?.AddConstraint();
            if (((ElementRunSpace)this.GetAssociatedObject()).GetRunContext().IsConstraintLogEnabled())
            {
                // A record exists only while resource constraints are being logged; otherwise it
                // stays null until it is ended. The task id falls back to 0 when the token has no
                // pending transfer.
                this.m_arrivalRecord = ((ElementRunSpace)this.GetAssociatedObject()).GetRunContext().CreateConstraintRecord(this.GetBatch().GetAssociatedObject(), this.GetBatch().GetToken().GetPendingTransfer()?.InstanceId ?? 0, "Resource Arrival", this.GetAssociatedObject().HierarchicalName, ((ElementRunSpace)this.GetAssociatedObject()).GetDisplayPath(), this.GetAssociatedObject().GetDescriptionOrName());
            }
            // Passes its own associated object, so the identity check in
            // IsEligibleForPlanVisitSelection passes here and only reachability and the resource's
            // evaluation decide the outcome.
            if (IsEligibleForPlanVisitSelection(this.GetBatch().GetToken(), this.GetAssociatedObject(), this.GetReason()))
            {
                // On this path m_queueEntry is still null, which NotifyVisitRequestAccepted uses
                // to tell that the request never waited in the global queue.
                NotifyVisitRequestAccepted(this.GetBatch().GetToken(), this.GetAssociatedObject());
                return;
            }
            if (this.GetBatch().GetToken().TraceFlag)
            {
                string debugMessage = string.Format(ResourceStrings.ResourceMoveRequestWaitingForResourceToAcceptRequest(), this.GetBatch().GetAssociatedObject().HierarchicalName, this.GetAssociatedObject().HierarchicalName, this.DestinationNodeRunSpace.HierarchicalName);
                this.GetBatch().GetToken().traceMethod(this.GetBatch().GetToken(), ScopeKind.Scope0, debugMessage);
            }
            // A waiting request is queued ranked by the current time. The accepted callback
            // later removes this same entry.
            this.m_queueEntry = ((ElementRunSpace)this.GetAssociatedObject()).GetRunContext().visitRequestPopulation.Acquire((IVisitRequest)this);
            ((ObjectRunSpace)((ElementRunSpace)this.GetAssociatedObject()).GetRunContext().SiteObjectsRunSpace()).GetGlobalNetwork().VisitQueue.InsertItemWithRank(this.m_queueEntry, this.GetAssociatedObject().GetModelContext().CurrentHours());
        }

        public TravelingEntity GetAssociatedObject()
        {
            return this.m_associateRunSpace;
        }

        private void SetAssociatedObject(TravelingEntity associateRunSpace)
        {
            this.m_associateRunSpace = associateRunSpace;
        }

        public ColumnValue GetReason()
        {
            return this.m_reason;
        }

        private void SetReason(ColumnValue reason)
        {
            this.m_reason = reason;
        }

        /// <summary>
        /// Called by the group's Reset for each started request; the group reference is kept so the
        /// instance can be started again.
        /// </summary>
        internal void Clear()
        {
            this.SetAssociatedObject(null);
            this.SetReason(ColumnValue.Empty);
            this.m_requirement = null;
            this.m_arrivalRecord = null;
            this.m_queueEntry = null;
        }

        /// <summary>
        /// Gets the reason stating why this request exists.
        /// </summary>
        public VisitReason VisitRequestReason
        {
            get
            {
                // Every resource visit request reports the same reason value.
                return VisitReason.Reason1;
            }
        }

        /// <summary>
        /// Gets the priority of this visit request.
        /// </summary>
        public double VisitRequestPriority
        {
            get
            {
                // Recomputed on every read from the requirement, the resource and the stored
                // reason, so the priority can change while the request waits.
                return this.m_requirement.ComputeMovePriority((ObjectRunSpace)this.GetAssociatedObject(), this.GetReason());
            }
        }

        /// <summary>
        /// Gets the node the resource is asked to visit.
        /// </summary>
        public TransferNode DestinationNodeRunSpace
        {
            get
            {
                return this.m_requirement.DestinationNode;
            }
        }

        /// <summary>
        /// Exposes the destination through the IVisitRequest interface under its interface name.
        /// </summary>
        TransferNode IVisitRequest.VisitExpression => DestinationNodeRunSpace;

        /// <summary>
        /// Runs three checks in order and stops at the first failure: the candidate must be this
        /// request's own resource, the resource must reach the destination, and the resource's
        /// move-request evaluation against the seize node must succeed. For example, an unreachable
        /// node returns false before EvaluateMoveRequest runs.
        /// </summary>
        public bool IsEligibleForPlanVisitSelection(TokenRunSpace2 token, TravelingEntity associateRunSpace, ColumnValue reason)
        {
            if (associateRunSpace != this.GetAssociatedObject())
            {
                return false;
            }

            if (!this.GetAssociatedObject().CanReach(this.DestinationNodeRunSpace))
            {
                if (this.GetBatch().GetToken().TraceFlag)
                {
                    string debugMessage = string.Format(ResourceStrings.ResourceMoveRequestCheckingResourceAvailabilityFollowableTravelPathNotFound(), this.GetAssociatedObject().HierarchicalName, this.GetBatch().GetAssociatedObject().HierarchicalName, this.DestinationNodeRunSpace.HierarchicalName);
                    this.GetBatch().GetToken().traceMethod(this.GetBatch().GetToken(), ScopeKind.Scope0, debugMessage);
                }
                return false;
            }

            if (!this.GetAssociatedObject().EvaluateMoveRequest(this.GetBatch().GetAssociatedObject()))
            {
                if (this.GetBatch().GetToken().TraceFlag)
                {
                    string debugMessage = string.Format(ResourceStrings.ResourceMoveRequestCheckingResourceAvailabilityOnEvaluatingMoveRequestProcessReturnedFalse(), this.GetAssociatedObject().HierarchicalName, this.GetBatch().GetAssociatedObject().HierarchicalName, this.DestinationNodeRunSpace.HierarchicalName);
                    this.GetBatch().GetToken().traceMethod(this.GetBatch().GetToken(), ScopeKind.Scope0, debugMessage);
                }
                return false;
            }

            // This visit request is eligible.
            return true;
        }

        /// <summary>
        /// Same as IsEligibleForPlanVisitSelection but without the EvaluateMoveRequest check, so
        /// only the identity and reachability tests apply.
        /// </summary>
        public bool IsEligibleForSelectVisitSelection(TokenRunSpace2 token, TravelingEntity associateRunSpace)
        {
            if (associateRunSpace != this.GetAssociatedObject())
            {
                return false;
            }

            if (!this.GetAssociatedObject().CanReach(this.DestinationNodeRunSpace))
            {
                if (this.GetBatch().GetToken().TraceFlag)
                {
                    string debugMessage = string.Format(ResourceStrings.ResourceMoveRequestCheckingResourceAvailabilityFollowableTravelPathNotFound(), this.GetAssociatedObject().HierarchicalName, this.GetBatch().GetAssociatedObject().HierarchicalName, this.DestinationNodeRunSpace.HierarchicalName);
                    this.GetBatch().GetToken().traceMethod(this.GetBatch().GetToken(), ScopeKind.Scope0, debugMessage);
                }
                return false;
            }

            // This visit request is eligible.
            return true;
        }

        /// <summary>
        /// Callback when the visit request has been accepted to be serviced by the resource.
        /// </summary>
        public void NotifyVisitRequestAccepted(TokenRunSpace2 token, TravelingEntity associateRunSpace)
        {
            if (this.GetBatch().GetToken().TraceFlag)
            {
                string debugMessage = string.Format(ResourceStrings.ResourceMoveRequestAcceptingRequest(), this.GetAssociatedObject().HierarchicalName, this.GetBatch().GetAssociatedObject().HierarchicalName, this.DestinationNodeRunSpace.HierarchicalName);
                this.GetBatch().GetToken().traceMethod(this.GetBatch().GetToken(), ScopeKind.Scope0, debugMessage);
            }

            // A null entry means the request was accepted directly from Start, so there is nothing
            // to remove from the global queue.
            if (this.m_queueEntry == null)
            {
                ((ObjectRunSpace)((ElementRunSpace)this.GetAssociatedObject()).GetRunContext().SiteObjectsRunSpace()).GetGlobalNetwork().VisitQueue.ClearStatistics();
            }
            else
            {
                ((ObjectRunSpace)((ElementRunSpace)this.GetAssociatedObject()).GetRunContext().SiteObjectsRunSpace()).GetGlobalNetwork().VisitQueue.RemoveItem(this.m_queueEntry);
            }
            // A fresh entry from the population replaces the global one, ranked by the current
            // time in the resource's own queue; the completed and cancelled callbacks remove this
            // entry later.
            this.m_queueEntry = ((ElementRunSpace)this.GetAssociatedObject()).GetRunContext().visitRequestPopulation.Acquire((IVisitRequest)this);
            this.GetAssociatedObject().GetVisitRequestQueue().InsertItemWithRank(this.m_queueEntry, this.GetAssociatedObject().GetModelContext().CurrentHours());
            this.GetAssociatedObject().GetDistanceToObject(this.GetBatch().GetAssociatedObject());
        }

        /// <summary>
        /// Callback when the resource has completed the visit.
        /// </summary>
        public void NotifyVisitRequestCompleted()
        {
            if (this.GetBatch().GetToken().TraceFlag)
            {
                string debugMessage = string.Format(ResourceStrings.ResourceMoveRequestCompletedRequest(), this.GetAssociatedObject().HierarchicalName, this.GetBatch().GetAssociatedObject().HierarchicalName, this.DestinationNodeRunSpace.HierarchicalName);
                this.GetBatch().GetToken().traceMethod(this.GetBatch().GetToken(), ScopeKind.Scope0, debugMessage);
            }
            ((ObjectRunSpace)this.GetAssociatedObject()).ResourceState().RemoveVisitRequest(this);
            // Undoes the constraint that Start added to the pending transfer.
            this.GetBatch().GetToken().GetPendingTransfer()?.RemoveConstraint();
            ((ElementRunSpace)this.GetAssociatedObject()).GetRunContext().EndConstraintRecord(this.m_arrivalRecord);
            // Removes whichever queue entry is current and then drops the reference, so a later
            // Start begins with a null entry.
            this.m_queueEntry.RemoveFromParentQueueState(false);
            this.m_queueEntry = null;
            // Last step, after the resource state and queue are cleaned up: the group increments
            // its completed count and schedules its completion check, which continues the token
            // once the group is closed and completed plus cancelled equals the number started.
            this.GetBatch().MarkCompleted();
        }

        /// <summary>
        /// Callback when the visit request has been cancelled.
        /// </summary>
        public void NotifyVisitRequestCancelled()
        {
            if (this.GetBatch().GetToken().TraceFlag)
            {
                string debugMessage = string.Format(ResourceStrings.ResourceMoveRequestCancellingRequest(), this.GetBatch().GetAssociatedObject().HierarchicalName, this.GetAssociatedObject().HierarchicalName, this.DestinationNodeRunSpace.HierarchicalName);
                this.GetBatch().GetToken().traceMethod(this.GetBatch().GetToken(), ScopeKind.Scope0, debugMessage);
            }
            ((ObjectRunSpace)this.GetAssociatedObject()).ResourceState().RemoveVisitRequest(this);
            // Mirrors the completed path so that the constraint count stays balanced even when the
            // visit never happens.
            this.GetBatch().GetToken().GetPendingTransfer()?.RemoveConstraint();
            ((ElementRunSpace)this.GetAssociatedObject()).GetRunContext().EndConstraintRecord(this.m_arrivalRecord);
            this.m_queueEntry.RemoveFromParentQueueState(false);
            this.m_queueEntry = null;
            // Counts as cancelled in the group; if every request of a closed group is cancelled
            // and none completed, the token is released instead of exiting, unless its definition
            // is named "Seize".
            this.GetBatch().MarkCancelled();
        }

        /// <summary>
        /// Runs under the seizing token of the owning group, not under any token of the resource.
        /// </summary>
        TokenRunSpace2 ITokenRunContext.TokenRunSpace
        {
            get
            {
                return this.GetBatch().GetToken();
            }
        }

        /// <summary>
        /// Refers to the seize node of the group, which differs from GetAssociatedObject, the
        /// resource asked to visit.
        /// </summary>
        ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace
        {
            get
            {
                return this.GetBatch().GetAssociatedObject();
            }
        }
    }
}
