/*
 * Represents a traveling entity waiting at a node for a transporter to pick it up, and is reused
 * through a pool. Initialize records the requesting token (only when the wait action is not None),
 * the target, the selection condition and the reservation method, and adds a constraint to the
 * token's pending transfer. Transporters and visit steps test the request with CanAcceptPickup and
 * the two IsEligibleFor methods, each of which returns false at the first failed check and writes
 * a trace line when the calling token traces. EnqueueToParent puts it in the network-wide visit
 * queue, acceptance moves it to the transporter's own queue, and completion or cancellation undoes
 * the constraint, dequeues it and hands it back to the pool.
 */
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;

namespace Bindings
{
    internal class TransporterPickupRequest : Routing.ITokenRunContext, PropertyGrid.IVisitRequest
    {
        /// <summary>
        /// Null when the wait action was None, so completion and cancellation then skip removing
        /// the constraint and releasing the token.
        /// </summary>
        private Definitions.TokenRunSpace2 token;

        private Definitions.StepSequence stepSequence;

        private Properties.PickupTarget pickupTarget;

        /// <summary>
        /// Fixed once in Initialize; when false, the eligibility methods never evaluate the
        /// selection condition for individual transporters.
        /// </summary>
        private bool checkSelectionCondition;

        private Storage.NumericExpression selectionCondition;

        private ReservationMethod reservationMethod;

        /// <summary>
        /// Only set when constraint logging is enabled in the run context; otherwise it stays null
        /// and null is what gets passed to EndConstraintRecord.
        /// </summary>
        private Recording.ConstraintRecord constraintRecord;

        private Nodes.TravelingEntity entity;

        /// <summary>
        /// Free-list link used only by TransporterPickupRequestPool; null while the request is in
        /// use.
        /// </summary>
        private TransporterPickupRequest nextInPool;

        /// <summary>
        /// The entry that holds this request in a queue: first the network-wide visit queue, then
        /// after acceptance the transporter's visit-request queue.
        /// </summary>
        private App.Experiments.QueueEntry<PropertyGrid.IVisitRequest> queueEntry;

        /// <summary>
        /// The pool calls this on every acquire, so a reused request only carries over what
        /// ResetForPool left behind. The constraint added here is removed again in
        /// NotifyVisitRequestCompleted or NotifyVisitRequestCancelled, and only when a waiting
        /// token was kept.
        /// </summary>
        internal void Initialize(Definitions.TokenRunSpace2 requestingToken, TransferTokenWaitAction waitAction, Nodes.TravelingEntity traveler, Properties.PickupTarget target, Storage.NumericExpression condition, ReservationMethod method)
        {
            Definitions.TokenRunSpace2 waitingToken;
            if (waitAction == TransferTokenWaitAction.None)
            {
                waitingToken = null;
            }
            else
            {
                waitingToken = requestingToken;
            }

            this.token = waitingToken;
            this.entity = traveler;
            this.stepSequence = requestingToken.GetOwner();
            this.pickupTarget = target;
            this.selectionCondition = condition;
            // This is an exact comparison with 1.0 and uses the requesting token with no
            // transporter. A result of 0.0 or 2.0 leaves checkSelectionCondition false, and the
            // condition is then never evaluated per transporter.
            this.checkSelectionCondition = ((double)this.selectionCondition.Evaluate(requestingToken, requestingToken.ParentRunSpace) == 1.0);
            this.reservationMethod = method;
            // With no waiting token, or a token with no pending transfer, no constraint is added.
            this.token?.GetPendingTransfer()?.AddConstraint();
            if (this.entity.GetRunContext().IsConstraintLogEnabled())
            {
                // This always uses requestingToken, even when the stored token is null. The
                // instance id falls back to 0 when there is no pending transfer.
                this.constraintRecord = this.entity.GetRunContext().CreateConstraintRecord(this.entity, requestingToken.GetPendingTransfer()?.InstanceId ?? 0, "Transporter Pickup", this.pickupTarget.GetHierarchicalName(), this.pickupTarget.GetSpaceName(), this.pickupTarget.GetDescription());
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Nodes.TravelingEntity GetOwner()
        {
            return entity;
        }

        public TransporterPickupRequest NextInPool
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

        /// <summary>
        /// Checks whether a transporter may pick up this entity. The entity must still be in a ride
        /// pickup queue. If RefreshesCostCenter() is null, the general checks run: not the entity
        /// itself, an eligible rider, no foreign reservation, the selection condition, and a path
        /// to the destination. Otherwise only that exact transporter is accepted. When evaluateRide
        /// is false the method returns before EvaluatePickup and EvaluateRideRequest, so callers
        /// can test eligibility without running those two.
        /// </summary>
        public bool CanAcceptPickup(Nodes.TransporterRunSpace transporter, Definitions.TokenRunSpace2 callingToken, bool evaluateRide)
        {
            if (!((Storage.ObjectRunSpace)this.entity).HasQueueItemInState(QueueStateType.NodeRidePickupQueue))
            {
                return false;
            }
            if (this.entity.RefreshesCostCenter() == null)
            {
                // A transporter that is itself the traveling entity cannot give itself a ride.
                if ((object)transporter == (object)this.entity)
                {
                    return false;
                }
                if (!transporter.IsRiderEligible(this.pickupTarget, this.entity))
                {
                    return false;
                }
                // A transporter with any amount reserved only qualifies if this entity holds one
                // of its reservations. For example, with 1.0 reserved by another entity,
                // GetReservationIndex returns -1 and the transporter is rejected; the trace names
                // the hold node of the first reservation.
                if (transporter.ResourceState() != null && transporter.ResourceState().ReservedAmount() > 0.0 && transporter.ResourceState().GetReservationIndex(this.entity) == -1)
                {
                    if (callingToken.TraceFlag)
                    {
                        var str = string.Format(Localization.ResourceStrings.PickupStepIneligibleRidePickupRequestTransporterIsReservedResource(), (object)this.entity.HierarchicalName, (object)transporter.HierarchicalName, (object)transporter.ResourceState().Reservations()[0].GetHoldNode().HierarchicalName);
                        callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str);
                    }

                    return false;
                }
                if (this.checkSelectionCondition)
                {
                    // The pooled run space lets the condition be evaluated for this entity with
                    // the transporter passed in. The using block disposes it on every exit,
                    // including the early return inside.
                    using (var pooled = this.entity.GetRunContext().GetTokenRunSpacePool().Acquire(this.entity, this.stepSequence.ParentRunSpace, this.stepSequence.ParentRunSpace, null))
                    {
                        // The condition must be strictly positive: 0.0 or any negative value
                        // rejects this transporter.
                        if ((double)this.selectionCondition.Evaluate(pooled, this.stepSequence.ParentRunSpace, (LogExpressions.ElementRunSpace)null, transporter) <= 0.0)
                        {
                            if (callingToken.TraceFlag)
                            {
                                var str3 = string.Format(Localization.ResourceStrings.PickupStepIneligibleRidePickupRequestRideSelectionConditionFalse(), (object)this.entity.HierarchicalName, (object)transporter.HierarchicalName);
                                callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str3);
                            }

                            return false;
                        }
                    }
                }
                // A null destination skips this reachability test entirely.
                if (this.entity.DestinationNode != null && !transporter.CanReach(this.entity.DestinationNode))
                {
                    if (callingToken.TraceFlag)
                    {
                        var format = Localization.ResourceStrings.PickupStepIneligibleRidePickupRequestNoTravelPathToDropoffLocation();
                        var args = new object[4];
                        args[0] = (object)this.entity.HierarchicalName;
                        args[1] = (object)transporter.HierarchicalName;
                        args[2] = (object)transporter.CurrentLocationDescriptionString;
                        args[3] = (object)this.entity.DestinationNode.HierarchicalName;
                        var str5 = string.Format(format, args);
                        callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str5);
                    }

                    return false;
                }
            }
            else if ((object)this.entity.RefreshesCostCenter() != (object)transporter)
            {
                return false;
            }
            if (!evaluateRide)
            {
                return true;
            }
            // EvaluatePickup runs first; if it fails, EvaluateRideRequest is never called.
            if (!transporter.EvaluatePickup(this.entity))
            {
                if (callingToken.TraceFlag)
                {
                    var str9 = string.Format(Localization.ResourceStrings.PickupStepIneligibleRidePickupRequestOnEvaluatingRiderAtPickupFalse(), (object)this.entity.HierarchicalName, (object)transporter.HierarchicalName);
                    callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str9);
                }

                return false;
            }
            if (!this.entity.EvaluateRideRequest(transporter))
            {
                if (callingToken.TraceFlag)
                {
                    var str11 = string.Format(Localization.ResourceStrings.PickupStepIneligibleRidePickupRequestOnEvaluatingRideFalse(), (object)this.entity.HierarchicalName, (object)transporter.HierarchicalName);
                    callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str11);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Drops references so a pooled request holds no entity, token, queue entry or record.
        /// reservationMethod is left as it is, and Initialize overwrites it on the next acquire.
        /// </summary>
        internal void ResetForPool()
        {
            token = null;
            entity = null;
            stepSequence = null;
            // Empty has no transporter, so a pooled request no longer refers to one.
            pickupTarget = Properties.PickupTarget.Empty;
            checkSelectionCondition = false;
            selectionCondition = null;
            nextInPool = null;
            constraintRecord = null;
            queueEntry = null;
        }

        public PropertyGrid.VisitReason VisitRequestReason
        {
            get
            {
                return PropertyGrid.VisitReason.Reason0;
            }
        }

        /// <summary>
        /// Read live from the entity on every access, so a priority change takes effect without
        /// requeuing.
        /// </summary>
        public double VisitRequestPriority
        {
            get
            {
                return this.entity.GetPriority();
            }
        }

        /// <summary>
        /// Can be null when the entity is not at a node; the completion and cancellation paths
        /// guard CurrentNode with null-conditionals.
        /// </summary>
        public Nodes.TransferNode OwnerStation
        {
            get
            {
                return entity.CurrentNode;
            }
        }

        /// <summary>
        /// The node to visit for a pickup is where the entity waits.
        /// </summary>
        Nodes.TransferNode PropertyGrid.IVisitRequest.VisitExpression => OwnerStation;

        /// <summary>
        /// Plan-visit check, stricter than CanAcceptPickup. It rejects when the entity already has
        /// a transporter set through RefreshesCostCenter(). It applies the FirstAvailableAtLocation
        /// rule and requires paths to both the pickup node and the destination. It calls
        /// EvaluateRiderReservation instead of EvaluatePickup, and it passes the row to the
        /// selection condition.
        /// </summary>
        public bool IsEligibleForPlanVisitSelection(Definitions.TokenRunSpace2 callingToken, Nodes.TravelingEntity candidate, PropertyGrid.ColumnValue row)
        {
            var transporter = candidate as Nodes.TransporterRunSpace;
            if (transporter == null)
            {
                return false;
            }
            if (!((Storage.ObjectRunSpace)entity).HasQueueItemInState(QueueStateType.NodeRidePickupQueue) || this.entity.RefreshesCostCenter() != null)
            {
                return false;
            }
            if ((object)transporter == (object)entity)
            {
                return false;
            }
            if (!transporter.IsRiderEligible(pickupTarget, entity))
            {
                return false;
            }
            // Under FirstAvailableAtLocation, only a transporter already at the entity's node
            // qualifies; other methods accept transporters elsewhere in the network.
            if (reservationMethod == ReservationMethod.FirstAvailableAtLocation && (object)transporter.CurrentNode != (object)entity.CurrentNode)
            {
                return false;
            }
            if (transporter.ResourceState() != null && transporter.ResourceState().ReservedAmount() > 0.0 && transporter.ResourceState().GetReservationIndex(this.entity) == -1)
            {
                if (callingToken.TraceFlag)
                {
                    var message = string.Format(Localization.ResourceStrings.PlanVisitStepIneligibleRidePickupRequestTransporterIsReservedResource(), (object)this.entity.HierarchicalName, (object)transporter.HierarchicalName, (object)transporter.ResourceState().Reservations()[0].GetHoldNode().HierarchicalName);
                    callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, message);
                }
                return false;
            }
            if (checkSelectionCondition)
            {
                using (DataTable2.PooledRunSpace pooled = entity.GetRunContext().GetTokenRunSpacePool().Acquire(entity, stepSequence.ParentRunSpace, stepSequence.ParentRunSpace, null))
                {
                    // Unlike CanAcceptPickup, the row is passed as an extra argument so the
                    // condition can refer to it.
                    if ((double)selectionCondition.Evaluate(pooled, stepSequence.ParentRunSpace, transporter, row) <= 0.0)
                    {
                        if (callingToken.TraceFlag)
                        {
                            var str = string.Format(Localization.ResourceStrings.PlanVisitStepIneligibleRidePickupRequestRideSelectionConditionFalse(), (object)this.entity.HierarchicalName, (object)transporter.HierarchicalName);
                            callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str);
                        }

                        return false;
                    }
                }
            }
            // The pickup node must be reachable; when the entity has no current node, the trace
            // shows NoDestination in its place.
            if (!transporter.CanReach(entity.CurrentNode))
            {
                if (callingToken.TraceFlag)
                {
                    var format = Localization.ResourceStrings.PlanVisitStepIneligibleRidePickupRequestNoTravelPathToPickupLocation();
                    var args = new object[4];
                    args[0] = (object)this.entity.HierarchicalName;
                    args[1] = (object)transporter.HierarchicalName;
                    args[2] = (object)transporter.CurrentLocationDescriptionString;
                    args[3] = (object)(this.entity.CurrentNode?.HierarchicalName ?? Nodes.NodeObject.NoDestination);
                    var str3 = string.Format(format, args);
                    callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str3);
                }

                return false;
            }
            if (entity.DestinationNode != null && !transporter.CanReach(entity.DestinationNode))
            {
                if (callingToken.TraceFlag)
                {
                    var format = Localization.ResourceStrings.PlanVisitStepIneligibleRidePickupRequestNoTravelPathToDropoffLocation();
                    var args = new object[4];
                    args[0] = (object)this.entity.HierarchicalName;
                    args[1] = (object)transporter.HierarchicalName;
                    args[2] = (object)transporter.CurrentLocationDescriptionString;
                    args[3] = (object)this.entity.DestinationNode.HierarchicalName;
                    var str5 = string.Format(format, args);
                    callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str5);
                }

                return false;
            }
            // EvaluateRiderReservation runs before EvaluateRideRequest, and a failure stops before
            // the second call.
            if (!transporter.EvaluateRiderReservation(entity))
            {
                if (callingToken.TraceFlag)
                {
                    var str7 = string.Format(Localization.ResourceStrings.PlanVisitStepIneligibleRidePickupRequestOnEvaluatingRiderReservationFalse(), (object)this.entity.HierarchicalName, (object)transporter.HierarchicalName);
                    callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str7);
                }

                return false;
            }
            if (!entity.EvaluateRideRequest(transporter))
            {
                if (callingToken.TraceFlag)
                {
                    var str9 = string.Format(Localization.ResourceStrings.PlanVisitStepIneligibleRidePickupRequestOnEvaluatingRideFalse(), (object)this.entity.HierarchicalName, (object)transporter.HierarchicalName);
                    callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str9);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Select-visit check limited to reachability: the candidate must be a transporter that can
        /// reach the entity's current node and, if set, its destination. The queue state,
        /// reservation, selection condition and evaluation checks are not applied here.
        /// </summary>
        public bool IsEligibleForSelectVisitSelection(Definitions.TokenRunSpace2 callingToken, Nodes.TravelingEntity candidate)
        {
            var transporter = candidate as Nodes.TransporterRunSpace;
            if (transporter == null)
            {
                return false;
            }
            if (!transporter.CanReach(this.entity.CurrentNode))
            {
                if (callingToken.TraceFlag)
                {
                    var format = Localization.ResourceStrings.SelectVisitStepIneligibleRidePickupRequestNoTravelPathToPickupLocation();
                    var args = new object[4];
                    args[0] = (object)this.entity.HierarchicalName;
                    args[1] = (object)transporter.HierarchicalName;
                    args[2] = (object)transporter.CurrentLocationDescriptionString;
                    args[3] = (object)(this.entity.CurrentNode?.HierarchicalName ?? Nodes.NodeObject.NoDestination);
                    var str = string.Format(format, args);
                    callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str);
                }
                return false;
            }
            if (this.entity.DestinationNode != null && !transporter.CanReach(this.entity.DestinationNode))
            {
                if (callingToken.TraceFlag)
                {
                    var format = Localization.ResourceStrings.SelectVisitStepIneligibleRidePickupRequestNoTravelPathToDropoffLocation();
                    var args = new object[4];
                    args[0] = (object)this.entity.HierarchicalName;
                    args[1] = (object)transporter.HierarchicalName;
                    args[2] = (object)transporter.CurrentLocationDescriptionString;
                    args[3] = (object)this.entity.DestinationNode.HierarchicalName;
                    var str3 = string.Format(format, args);
                    callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, str3);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps the request in a population entry and inserts it into the global network's visit
        /// queue, using the current model time in hours as its rank. The entry is kept in
        /// queueEntry so acceptance can take it out again.
        /// </summary>
        public void EnqueueToParent()
        {
            queueEntry = entity.GetRunContext().visitRequestPopulation.Acquire(this);
            ((Storage.ObjectRunSpace)this.entity.GetRunContext().SiteObjectsRunSpace()).GetGlobalNetwork().VisitQueue.InsertItemWithRank(queueEntry, entity.GetModelContext().CurrentHours());
        }

        /// <summary>
        /// Acceptance binds the entity to the transporter, releases whatever the entity had reserved
        /// of it (the whole amount), and moves the request from the model-level queue to the
        /// transporter's own pickup queue.
        /// </summary>
        public void NotifyVisitRequestAccepted(Definitions.TokenRunSpace2 callingToken, Nodes.TravelingEntity candidate)
        {
            // A candidate that is not a transporter leaves everything unchanged.
            var transporter = candidate as Nodes.TransporterRunSpace;
            if (transporter == null)
            {
                return;
            }
            entity.SetOccupiedSegment(transporter);
            // Passing positive infinity releases the entity's whole reserved amount, whatever its
            // size.
            transporter.ResourceState()?.ReleaseReservedAmount(this.entity, double.PositiveInfinity, callingToken, false, false, true);
            if (callingToken.TraceFlag)
            {
                var message = string.Format(Localization.ResourceStrings.RidePickupRequestRideReservationAccepted(), (object)this.entity.HierarchicalName, (object)transporter.HierarchicalName);
                callingToken.traceMethod(callingToken, Localization.ScopeKind.Scope0, message);
            }

            // The entry from EnqueueToParent is taken out of the network-wide queue before a new
            // entry is acquired for the transporter.
            if (queueEntry == null)
            {
                ((Storage.ObjectRunSpace)this.entity.GetRunContext().SiteObjectsRunSpace()).GetGlobalNetwork().VisitQueue.ClearStatistics();
            }
            else
            {
                ((Storage.ObjectRunSpace)this.entity.GetRunContext().SiteObjectsRunSpace()).GetGlobalNetwork().VisitQueue.RemoveItem(queueEntry);
            }
            // A fresh entry is acquired rather than reusing the removed one, and it is ranked by
            // the current model hours.
            queueEntry = this.entity.GetRunContext().visitRequestPopulation.Acquire(this);
            transporter.GetVisitRequestQueue().InsertItemWithRank(queueEntry, this.entity.GetModelContext().CurrentHours());
            // Raised last, after the request is already in the transporter's queue.
            transporter.FireReservationAccepted(this.entity);
        }

        /// <summary>
        /// Undoes the constraint, ends the record and removes the entity from its node's ride
        /// pickup queue and from whichever queue holds the entry. It then returns the request to
        /// the pool.
        /// </summary>
        public void NotifyVisitRequestCompleted()
        {
            token?.GetPendingTransfer()?.RemoveConstraint();
            this.entity.GetRunContext().EndConstraintRecord(constraintRecord);
            this.entity.CurrentNode?.GetRidePickupQueue().RemoveQueueItem(this.entity);
            queueEntry?.RemoveFromParentQueueState(false);
            queueEntry = null;
            // Must stay last: Release calls ResetForPool, which nulls the entity and token that
            // the lines above still use.
            this.entity.GetRunContext().GetPickupRequestPool().Release(this);
        }

        /// <summary>
        /// Does the same cleanup as completion, and also resets the entity's transition state. When
        /// a waiting token exists, it unsubscribes that token from the entity's transferring and
        /// transferred events and hands the token back to its owning step sequence.
        /// </summary>
        public void NotifyVisitRequestCancelled()
        {
            token?.GetPendingTransfer()?.RemoveConstraint();
            this.entity.GetRunContext().EndConstraintRecord(constraintRecord);
            entity.SetTransitionState(Dorvetec.EntityLocationTransitionState.None);
            this.entity.CurrentNode?.GetRidePickupQueue().RemoveQueueItem(this.entity);
            queueEntry?.RemoveFromParentQueueState(false);
            queueEntry = null;
            if (this.token != null)
            {
                this.entity.GetTransferringEvent().UnsubscribeFor(this.token);
                this.entity.GetTransferredEvent().UnsubscribeFor(this.token);
                this.token.GetOwner().ReleaseToken(this.token);
            }
            // Last for the same reason as in completion: the reset clears the fields used above.
            this.entity.GetRunContext().GetPickupRequestPool().Release(this);
        }

        /// <summary>
        /// Null for requests created with wait action None.
        /// </summary>
        Definitions.TokenRunSpace2 Routing.ITokenRunContext.TokenRunSpace
        {
            get
            {
                return token;
            }
        }

        Storage.ObjectRunSpace Routing.ITokenRunContext.AssociatedObjectRunSpace
        {
            get
            {
                return entity;
            }
        }
    }
}
