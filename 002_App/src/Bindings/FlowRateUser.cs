/*
 * Connects regulator nodes to traveling entities through two FlowConstraintBase subclasses, and
 * carries transfer parameters in pooled request objects. TransferConstraint ties an entity to a
 * regulator's outflow registration. Its hooks trace changes, resize the entity and tell the
 * regulator the outflow completed, and Release undoes what its constructor registered.
 * FlowLinkConstraint registers as the entity's inlet and as a regulator allocation, and watches
 * the entity's transferred and link-entered events. It unbinds when the entity enters a different
 * link or when a transfer event arrives outside the stopped case. TransferRequest holds one
 * transfer's data and is reused through TransferRequestFactory's queue.
 */
using System;
using System.Collections.Generic;
using Dorvetec.DorvetecEnums;
using AllocationModel;
using App.Collections;
using Bindings;
using Definitions;
using Localization;
using LogExpressions;
using Nodes;
using PeriodicStatistics;
using Routing;
using Storage;
using Support;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Bindings {
    /// <summary>
    /// Entity and regulator stay set from construction until Release, which clears both. Every hook
    /// checks for null because it can run after or during Release.
    /// </summary>
    internal class TransferConstraint : FlowConstraintBase {
        private RegulatorNode m_regulator;
        private TravelingEntity m_entity;

        public TransferConstraint(TravelingEntity entity, RegulatorNode regulator, TransferRequest request) {
            this.m_regulator = regulator;
            this.m_entity = entity;
            // The shared static callback receives this instance as its first argument, and
            // OnAgentRemoved casts it back.
            this.m_entity.AttachSource(this);
            this.m_entity.RegisterCallback(this, s_releaseCallback);

            // Links the request back to this constraint before the regulator sees the request.
            request.SetTransferConstraint(this);

            this.m_regulator.RegisterOutflow(request, this);
        }

        internal TravelingEntity GetEntity() {
            return this.m_entity;
        }

        internal RegulatorNode GetRegulator() {
            return this.m_regulator;
        }

        public void NotifyOutflowCompletedIfStopped() {
            // The entity must be a Textures.PopulationAgent, since the explicit cast throws
            // otherwise. Only a zero result from Speed() reports completion.
            if (this.m_entity != null && ((Textures.PopulationAgent)this.m_entity).ShouldReportStatistics().Speed() == 0.0) {
                this.m_regulator.OnOutflowCompleted(this);
            }
        }

        /// <summary>
        /// Read on every limit conversion, so the entity must still be set whenever a limit getter
        /// runs.
        /// </summary>
        protected override double EntityDensity { get { return this.m_entity.GetDensity(); } }

        protected override void OnConstrainingVolumeFlow(double? oldFlow, double newFlow) {
            // Traces only when the regulator is set and its run context has TraceFlag. A null
            // regulator makes the ?. chain yield null, and ?? turns that into false. The old value
            // prints as the localized "unspecified" text when it was never set.
            if (((ElementRunSpace)(this.m_regulator))?.GetRunContext().TraceFlag ?? false) {
                ((ElementRunSpace)(this.m_regulator)).GetRunContext().traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, string.Format(ResourceStrings.RegulatorFlowInboundConstrainVolume(), this.m_entity?.HierarchicalName, FlowConstraintBase.GetEntityName(this.m_entity), this.m_regulator?.HierarchicalName, newFlow, oldFlow?.ToString() ?? ResourceStrings.RegulatorFlowOldValueUnspecified()));
            }
        }

        protected override void OnConstrainingWeightFlow(double? oldFlow, double newFlow) {
            if (((ElementRunSpace)(this.m_regulator))?.GetRunContext().TraceFlag ?? false) {
                ((ElementRunSpace)(this.m_regulator)).GetRunContext().traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, string.Format(ResourceStrings.RegulatorFlowInboundConstrainWeight(), this.m_entity?.HierarchicalName, FlowConstraintBase.GetEntityName(this.m_entity), this.m_regulator?.HierarchicalName, newFlow, oldFlow?.ToString() ?? ResourceStrings.RegulatorFlowOldValueUnspecified()));
            }
        }

        /// <summary>
        /// Constraint changes go to the entity; starvation changes go to the regulator in
        /// OnStarvationChanged.
        /// </summary>
        protected override void OnConstraintChanged() {
            this.m_entity?.OnSourceUpdated(this);
        }

        protected override void OnStarvingVolumeFlow(double? oldVolume, double newVolume) {
            if (((ElementRunSpace)(this.m_regulator))?.GetRunContext().TraceFlag ?? false) {
                ((ElementRunSpace)(this.m_regulator)).GetRunContext().traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, string.Format(ResourceStrings.RegulatorFlowInboundStarveVolume(), this.m_entity?.HierarchicalName, FlowConstraintBase.GetEntityName(this.m_entity), this.m_regulator?.HierarchicalName, newVolume, oldVolume?.ToString() ?? ResourceStrings.RegulatorFlowOldValueUnspecified()));
            }
        }

        protected override void OnStarvingWeightFlow(double? oldWeight, double newWeight) {
            if (((ElementRunSpace)(this.m_regulator))?.GetRunContext().TraceFlag ?? false) {
                ((ElementRunSpace)(this.m_regulator)).GetRunContext().traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, string.Format(ResourceStrings.RegulatorFlowInboundStarveWeight(), this.m_entity?.HierarchicalName, FlowConstraintBase.GetEntityName(this.m_entity), this.m_regulator?.HierarchicalName, newWeight, oldWeight?.ToString() ?? ResourceStrings.RegulatorFlowOldValueUnspecified()));
            }
        }

        /// <summary>
        /// Starvation recalculation is reported to the regulator the same way as a completed
        /// outflow.
        /// </summary>
        protected override void OnStarvationChanged() {
            if (this.m_regulator != null) {
                this.m_regulator.OnOutflowCompleted(this);
            }
        }

        /// <summary>
        /// Runs only when a rate actually changed, including the drop to zero when Release calls
        /// ResetFlows while the entity is still set.
        /// </summary>
        protected override void UpdateDonorAndReceiverRates() {
            // The entity is resized only when it is live (not on the free list and not idle-empty)
            // and its unit length differs from the new rate.
            if (this.m_entity != null && !this.m_entity.IsAgentPopulationMemberOnFreeList && !this.m_entity.IsIdleEmpty() && this.m_entity.GetUnitLength() != this.GetCurrentWeightRate()) {
                this.m_entity.SetUnitLength(this.GetCurrentWeightRate());
                // After resizing, the entity is detached from this constraint. The regulator is
                // still notified below either way.
                this.m_entity?.DetachSource(this);
            }
            if (this.m_regulator != null) {
                this.m_regulator.OnOutflowCompleted(this);
            }
        }

        /// <summary>
        /// Shared handler for the registered callback. It releases the constraint and resumes
        /// ranking.
        /// </summary>
        private static void OnAgentRemoved(object sender, PopulationAgent agent) {
            (sender as TransferConstraint).Release(true);
        }
        
        /// <summary>
        /// Calling this a second time does nothing, because the entity reference is cleared at the
        /// end.
        /// </summary>
        public void Release(bool needToResumeRanking = true) {
            if (this.m_entity == null) {
                return;
            }
            // Marks the base as disposed and drops all rates to zero, which can reach
            // UpdateDonorAndReceiverRates and the regulator while the links still exist.
            this.ResetFlows();

            // Checked again in case the callbacks run by ResetFlows cleared the entity, in which
            // case the teardown below is skipped.
            if (this.m_entity == null) {
                return;
            }
            this.m_entity.UnregisterCallback(this);
            this.m_entity.OnSourceRemoved(this);

            // Pass false to unregister without asking the regulator to ReleaseWhenIdle.
            this.m_regulator?.UnregisterOutflow(this);
            if (needToResumeRanking) {
                this.m_regulator?.ReleaseWhenIdle();
            }
            this.m_entity = null;
            this.m_regulator = null;
        }

        /// <summary>
        /// One delegate shared by all instances; the instance is recovered from the sender
        /// argument.
        /// </summary>
        private static readonly Action<object, PopulationAgent> s_releaseCallback = OnAgentRemoved;
    }

    /// <summary>
    /// Registers itself both as an allocation of the regulator and as an inlet of the entity.
    /// Unbind reverses each registration made by BindEntity and the constructor.
    /// </summary>
    internal class FlowLinkConstraint : FlowConstraintBase {
        private RegulatorNode m_regulator;
        private TravelingEntity m_entity;
        private LinkElement2 m_currentLink;
        private EventHandler<ScheduledEventArgs> m_scheduledObserver;
        private EventHandler<TravelingEntity.LinkEnteredEventArgs> m_linkEnteredObserver;
        private bool m_isActive;
        /// <summary>
        /// Active only inside ReleaseEntityGuarded. OnScheduledEvent reads it to tell a transfer
        /// raised here from other transfer events.
        /// </summary>
        private readonly NestingCounter m_releaseGuard = new NestingCounter(null);

        public FlowLinkConstraint(RegulatorNode regulator, TravelingEntity entity) {
            this.m_regulator = regulator;
            this.BindEntity(entity);
            this.m_regulator.AddAllocation(this);
        }

        /// <summary>
        /// A null entity registers nothing and leaves the current link unchanged. The tail link
        /// recorded here is what OnLinkEntered compares against.
        /// </summary>
        internal void BindEntity(TravelingEntity entity) {
            this.m_entity = entity;
            if (this.m_entity != null) {
                this.m_entity.RegisterCallback(this, s_unbindCallback);
                this.m_entity.GetTransferredEvent().AddHandler(this.ScheduledObserver);
                this.m_entity.AddLinkEnteredHandler(this.LinkEnteredObserver);
                this.m_entity.AddInlet(this);
                this.m_currentLink = this.m_entity.GetTailLink();
            }
        }

        public RegulatorNode GetRegulator() {
            return m_regulator;
        }

        public TravelingEntity GetEntity() {
            return m_entity;
        }

        protected override double EntityDensity { get { return this.m_entity.GetDensity(); } }

        /// <summary>
        /// Same trace rule as TransferConstraint, but the message lists the regulator before the
        /// entity.
        /// </summary>
        protected override void OnConstrainingVolumeFlow(double? oldFlow, double newFlow) {
            if (((ElementRunSpace)(this.m_regulator))?.GetRunContext().TraceFlag ?? false) {
                ((ElementRunSpace)(this.m_regulator)).GetRunContext().traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, string.Format(ResourceStrings.RegulatorFlowOutboundConstrainVolume(), this.m_regulator?.HierarchicalName, this.m_entity?.HierarchicalName, FlowConstraintBase.GetEntityName(this.m_entity), newFlow, oldFlow?.ToString() ?? ResourceStrings.RegulatorFlowOldValueUnspecified()));
            }
        }

        protected override void OnConstrainingWeightFlow(double? oldFlow, double newFlow) {
            if (((ElementRunSpace)(this.m_regulator))?.GetRunContext().TraceFlag ?? false) {
                ((ElementRunSpace)(this.m_regulator)).GetRunContext().traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, string.Format(ResourceStrings.RegulatorFlowOutboundConstrainWeight(), this.m_regulator?.HierarchicalName, this.m_entity?.HierarchicalName, FlowConstraintBase.GetEntityName(this.m_entity), newFlow, oldFlow?.ToString() ?? ResourceStrings.RegulatorFlowOldValueUnspecified()));
            }
        }

        /// <summary>
        /// Constraint changes go to the regulator; starvation changes go to the entity as an inlet
        /// update.
        /// </summary>
        protected override void OnConstraintChanged() {
            if (this.m_regulator != null) {
                this.m_regulator.OnAllocationChanged(this);
            }
        }

        protected override void OnStarvingVolumeFlow(double? oldVolume, double newVolume) {
            if (((ElementRunSpace)(this.m_regulator))?.GetRunContext().TraceFlag ?? false) {
                ((ElementRunSpace)(this.m_regulator)).GetRunContext().traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, string.Format(ResourceStrings.RegulatorFlowOutboundStarveVolume(), this.m_regulator?.HierarchicalName, this.m_entity?.HierarchicalName, FlowConstraintBase.GetEntityName(this.m_entity), newVolume, oldVolume?.ToString() ?? ResourceStrings.RegulatorFlowOldValueUnspecified()));
            }
        }

        protected override void OnStarvingWeightFlow(double? oldWeight, double newWeight) {
            if (((ElementRunSpace)(this.m_regulator))?.GetRunContext().TraceFlag ?? false) {
                ((ElementRunSpace)(this.m_regulator)).GetRunContext().traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, string.Format(ResourceStrings.RegulatorFlowOutboundStarveWeight(), this.m_regulator?.HierarchicalName, this.m_entity?.HierarchicalName, FlowConstraintBase.GetEntityName(this.m_entity), newWeight, oldWeight?.ToString() ?? ResourceStrings.RegulatorFlowOldValueUnspecified()));
            }
        }

        protected override void OnStarvationChanged() {
            if (this.m_entity != null) {
                this.m_entity.OnInletUpdated(this);
            }
        }

        /// <summary>
        /// Once unbound, the rates are no longer recomputed. Unbind runs ResetFlows before clearing
        /// the entity, so the final zero update still happens.
        /// </summary>
        protected override bool DoUpdateCurrentRates { get { return this.m_entity != null; } }

        /// <summary>
        /// The regulator is notified on every rate change. OnInletAdded follows only when the
        /// entity is not on the free list and UpdateInletLoad reports true for the new rate.
        /// </summary>
        protected override void UpdateDonorAndReceiverRates() {
            this.m_regulator.OnAllocationChanged(this);
            if (!this.m_entity.IsAgentPopulationMemberOnFreeList && this.m_entity.UpdateInletLoad(this, this.GetCurrentWeightRate()) && this.m_entity != null) {
                this.m_entity.OnInletAdded(this);
            }
        }

        /// <summary>
        /// Shared handler for the registered callback. It unbinds and leaves IsActive true.
        /// </summary>
        private static void OnAgentRemoved(object sender, PopulationAgent agent) {
            (sender as FlowLinkConstraint).Unbind(true);
        }

        /// <summary>
        /// Cached so Unbind removes the same delegate instance that BindEntity added. The
        /// link-entered observer below is cached for the same reason.
        /// </summary>
        private EventHandler<ScheduledEventArgs> ScheduledObserver {
            get {
                if (this.m_scheduledObserver == null) {
                    this.m_scheduledObserver = this.OnScheduledEvent;
                }
                return this.m_scheduledObserver;
            }
        }

        private EventHandler<TravelingEntity.LinkEnteredEventArgs> LinkEnteredObserver {
            get {
                if (this.m_linkEnteredObserver == null) {
                    this.m_linkEnteredObserver = this.OnLinkEntered;
                }
                return this.m_linkEnteredObserver;
            }
        }

        /// <summary>
        /// Set by SetIsActive or by the argument of the last Unbind call.
        /// </summary>
        public bool IsActive() {
            return this.m_isActive;
        }

        public void SetIsActive(bool value) {
            this.m_isActive = value;
        }

        /// <summary>
        /// Does nothing once unbound. ResetFlows runs before the handlers are removed, so the
        /// zero-rate updates still reach the entity. isActive is stored as the final IsActive
        /// result.
        /// </summary>
        internal void Unbind(bool isActive = false) {
            if (this.m_entity == null) {
                return;
            }

            this.ResetFlows();

            // Checked again in case ResetFlows' callbacks already cleared the entity.
            if (this.m_entity != null) {
                this.m_entity.UnregisterCallback(this);
                this.m_entity.GetTransferredEvent().RemoveHandler(this.ScheduledObserver);
                this.m_entity.RemoveLinkEnteredHandler(this.LinkEnteredObserver);
                this.m_entity.RemoveInlet(this);
            }

            this.SetIsActive(isActive);
            this.m_regulator?.RemoveAllocation(this);
            this.m_regulator = null;
            this.m_entity = null;
        }

        /// <summary>
        /// Keeps the release guard active while the entity is resized and, for a single-inlet
        /// entity, its transferred event is raised. OnScheduledEvent therefore unbinds for a
        /// transfer raised here.
        /// </summary>
        public void ReleaseEntityGuarded() {
            if (this.m_entity != null) {
                using (NestingCounter.CounterScope scope = this.m_releaseGuard.CreateScope()) {
                    // The local copy keeps both calls on the same entity even if a handler unbinds
                    // this constraint and clears m_entity.
                    TravelingEntity entity = this.m_entity;
                    entity.ResizeToCurrentLink();
                    if (entity.IsSingleInlet()) {
                        entity.GetTransferredEvent().Raise((ObjectRunSpace)entity);
                    }
                }
            }
        }

        public TravelingEntity GetSoleOutflowTarget() {
            return this.m_regulator.SoleOutflowTarget();
        }

        /// <summary>
        /// True only for a requested flow strictly above zero.
        /// </summary>
        public bool HasPositiveTokens() {
            return this.m_regulator.ComputeRequestedFlow() > 0.0;
        }

        private static readonly Action<object, PopulationAgent> s_unbindCallback = OnAgentRemoved;

        /// <summary>
        /// Stays bound only when the entity has a primary inlet, Speed() is zero and the event did
        /// not come from ReleaseEntityGuarded. Every other case unbinds with IsActive false.
        /// </summary>
        private void OnScheduledEvent(object sender, ScheduledEventArgs e) {
            if (this.m_entity != null && this.m_entity.HasPrimaryInlet() && ((Textures.PopulationAgent)this.m_entity).ShouldReportStatistics().Speed() == 0.0 && !this.m_releaseGuard.IsActive) {
                return;
            }
            this.Unbind(false);
        }

        private void OnLinkEntered(object sender, TravelingEntity.LinkEnteredEventArgs e) {
            // Links are compared by reference. When no link was recorded at bind time, the first
            // entered link is adopted instead of causing an unbind.
            if (this.m_currentLink != null && !ReferenceEquals(this.m_currentLink, e.GetLink())) {
                this.Unbind(false);
                return;
            }
            this.m_currentLink = e.GetLink();
        }
    }

    /// <summary>
    /// Pooled carrier of one transfer's parameters. The constraint and flow amount are set
    /// separately from Initialize, and ResetState clears them between uses.
    /// </summary>
    internal class TransferRequest : ITokenRunContext {
        private TokenRunSpace2 m_token;
        private TravelingEntity m_entity;
        private TransferToType m_transferToType;
        private object m_transferObject;
        private LinkSelector.SelectionCriteria m_outputRoute;
        private NodeOutputFlowStrategy m_outputFlowStrategy;
        private NodeSplitAllocationRule m_splitAllocationRule;
        private NodeInput m_transferNode;
        private TransferConstraint m_transferConstraint;
        private double m_flowAmount;

        /// <summary>
        /// Sets every field except the transfer constraint and flow amount. On a recycled request,
        /// those two still hold the values ResetState left.
        /// </summary>
        internal void Initialize(TokenRunSpace2 token, TravelingEntity entity, TransferToType transferToType, object transferObject, LinkSelector.SelectionCriteria outputRoute, NodeOutputFlowStrategy outputFlowStrategy, NodeSplitAllocationRule splitAllocationRule, NodeInput transferNode) {
            this.m_token = token;
            this.m_entity = entity;
            this.m_transferToType = transferToType;
            this.m_transferObject = transferObject;
            this.m_outputRoute = outputRoute;
            this.m_outputFlowStrategy = outputFlowStrategy;
            this.m_splitAllocationRule = splitAllocationRule;
            this.m_transferNode = transferNode;
        }

        public TokenRunSpace2 GetTokenRunSpace() {
            return this.m_token;
        }

        public TravelingEntity GetEntity() {
            return this.m_entity;
        }

        public TransferToType GetTransferToType() {
            return this.m_transferToType;
        }

        public object GetTransferObject() {
            return this.m_transferObject;
        }

        public void SetTransferObject(object transferObject) {
            this.m_transferObject = transferObject;
        }

        public LinkSelector.SelectionCriteria GetOutputRoute() {
            return this.m_outputRoute;
        }

        public NodeOutputFlowStrategy GetOutputFlowStrategy() {
            return this.m_outputFlowStrategy;
        }

        public NodeSplitAllocationRule GetSplitAllocationRule() {
            return this.m_splitAllocationRule;
        }

        public NodeInput GetTransferNode() {
            return this.m_transferNode;
        }

        public TransferConstraint GetTransferConstraint() {
            return this.m_transferConstraint;
        }

        public void SetTransferConstraint(TransferConstraint constraint) {
            this.m_transferConstraint = constraint;
        }

        public double GetFlowAmount() {
            return this.m_flowAmount;
        }

        public void SetFlowAmount(double flowAmount) {
            this.m_flowAmount = flowAmount;
        }

        /// <summary>
        /// Reaches the factory through the entity's run context, so it must run while the entity is
        /// still set. Recycle then clears the entity through ResetState.
        /// </summary>
        public void ReturnToPool() {
            ((ElementRunSpace)this.m_entity).GetRunContext().GetTransferRequestFactory().Recycle(this);
        }

        /// <summary>
        /// Clears the references and the flow amount. The transfer type, route, strategy,
        /// allocation rule and node are kept until the next Initialize overwrites them.
        /// </summary>
        internal void ResetState() {
            this.m_token = null;
            this.m_entity = null;
            this.m_transferObject = null;
            this.m_transferConstraint = null;
            this.m_flowAmount = 0.0;
        }

        /// <summary>
        /// Refuses only a container transfer object whose parent is reporting statistics. Any other
        /// object, including null, can be transferred.
        /// </summary>
        public bool CanBeTransferred() {
            ContainerRunSpace container = this.GetTransferObject() as ContainerRunSpace;
            if (container != null && container.ParentRunSpace.IsReportingStatistics()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Explicit interface members that expose the token and the entity through
        /// ITokenRunContext.
        /// </summary>
        TokenRunSpace2 ITokenRunContext.TokenRunSpace {
            get { return this.GetTokenRunSpace(); }
        }

        ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace {
            get { return this.m_entity; }
        }
    }
}

namespace AllocationModel {
    /// <summary>
    /// Keeps returned requests in a first-in, first-out queue and hands them out again before
    /// allocating new ones.
    /// </summary>
    internal class TransferRequestFactory {
        public TransferRequest Create(TokenRunSpace2 token, TravelingEntity entity, TransferToType transferToType, object transferObject, LinkSelector.SelectionCriteria outputRoute, NodeOutputFlowStrategy outputFlowStrategy, NodeSplitAllocationRule splitAllocationRule, NodeInput transferNode) {
            TransferRequest request = null;
            // Reuses the oldest recycled request if there is one; otherwise it allocates a new
            // request. Either way, Initialize fills it.
            if (this.presentRoster.Count == 0) {
                request = new TransferRequest();
            } else {
                request = this.presentRoster.Dequeue();
            }
            request.Initialize(token, entity, transferToType, transferObject, outputRoute, outputFlowStrategy, splitAllocationRule, transferNode);

            return request;
        }

        /// <summary>
        /// Clears the request before queuing it, so a reused request never carries the previous
        /// entity or constraint.
        /// </summary>
        public void Recycle(TransferRequest request) {
            request.ResetState();
            this.presentRoster.Enqueue(request);
        }

        private readonly Queue<TransferRequest> presentRoster = new Queue<TransferRequest>();
    }
}
