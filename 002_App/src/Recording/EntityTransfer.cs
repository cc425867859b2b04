/*
 * Moves a traveling entity from its current node onto the links toward its destination node, but
 * only once every link on that path can be entered. Start binds a request to a planner, a token
 * run space and the entity, and the property setters subscribe it to entity, network and link
 * events. Start then checks that the destination is reachable and enqueues the request on the
 * planner. TryEnter finds the path links once, caches whether they are clear, and records the
 * first blocking link; TryComplete performs the transfer when the path is clear. Change handlers
 * clear the cached state and schedule one retry event on the run's clock. Every path that finishes
 * a request schedules a deferred release that returns it to the transfer pool, where Reset
 * unsubscribes everything.
 */
using App.Experiments;
using App.Inventory;
using Bindings;
using Localization;
using Nodes;
using Properties;
using Resources2;
using Routing;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Steps2;
using Storage;
using Textures;
using System;
using System.Collections.Generic;
using Constraints;
using Scheduling;

namespace Recording
{
    internal class EntityTransfer : ITokenRunContext
    {
        #region Initialization

        /// <summary>
        /// Each delegate is built once per instance and reused for every subscribe and unsubscribe,
        /// across every time the instance is reused from the pool.
        /// </summary>
        internal EntityTransfer(ModelRun run)
        {
            _run = run;
            _entityStateChangedHandler = new RuleVisitor(OnEntityStateChanged);
            _facilityStateChangedHandler = new RuleVisitor(OnFacilityStateChanged);
            _destinationChangedHandler = new Action<TravelingEntity>(OnDestinationChanged);
            _pathsChangedHandler = new EventHandler(OnPathsChanged);
            _entityResetHandler = new EventHandler(OnEntityReset);
            _trafficDirectionChangedHandler = new Action<LinkElement2>(OnTrafficDirectionChanged);
            _occupancyChangedHandler = new Action<LinkElement2>(OnOccupancyChanged);
            _retryCallback = new TableRowHandler(OnRetry);
            _releaseCallback = new TableRowHandler(OnRelease);
            // The candidate-links view is set once, here, over the _links list that TryEnter
            // fills.
            SetCandidateLinks(ReadOnlyListExtensions.AsReadOnly<LinkElement2>(_links));
        }

        private readonly ModelRun _run;
        private readonly RuleVisitor _entityStateChangedHandler;
        private readonly RuleVisitor _facilityStateChangedHandler;
        private readonly Action<TravelingEntity> _destinationChangedHandler;
        private readonly EventHandler _pathsChangedHandler;
        private readonly EventHandler _entityResetHandler;
        private readonly Action<LinkElement2> _trafficDirectionChangedHandler;
        private readonly Action<LinkElement2> _occupancyChangedHandler;
        private readonly TableRowHandler _retryCallback;
        private readonly TableRowHandler _releaseCallback;

        private readonly List<LinkElement2> _links = new List<LinkElement2>();
        private PathPlannerRunSpace _executionContext;

        /// <summary>
        /// The planner's queue entry for this request; each finishing path removes it from the
        /// planner queue, and Reset clears it.
        /// </summary>
        internal QueueEntry<EntityTransfer> releaseSignal;

        /// <summary>
        /// Order matters: the model is set before anything can trace or fail, and setting Entity
        /// subscribes to the entity's events before the state checks below.
        /// </summary>
        internal void Start(PathPlannerRunSpace token, Definitions.TokenRunSpace2 ts, TravelingEntity sourceObject)
        {
            SetExecutionContext(token);
            SetModel(ts);
            Entity = sourceObject;
            sourceObject.FacilityRef?.FinishTraversal();
            sourceObject.SetTransitionState(EntityLocationTransitionState.WaitingToTransferToLink);
            CurrentFacility = sourceObject.GetCurrentNetwork();
            SetCurrentNode(sourceObject.CurrentNode);
            NextNode = sourceObject.DestinationNode;
            // An unreachable destination fails at once, so the request is never enqueued on the
            // planner.
            if (!sourceObject.CurrentFacilityRunSpace.GetGlobalNetwork().HasPath(GetCurrentNode(), NextNode))
            {
                Fail();
                return;
            }
            if (GetModel().TraceFlag)
            {
                var message = ResourceStrings.PlanPathRequestNew();
                var args = new object[] { sourceObject.HierarchicalName, CurrentFacility.HierarchicalName, GetCurrentNode().HierarchicalName, NextNode.HierarchicalName };
                var formattedMessage = string.Format(message, args);
                GetModel().traceMethod(GetModel(), ScopeKind.Scope0, formattedMessage);
            }
            GetExecutionContext().EnqueueRequest(this);
        }

        internal PathPlannerRunSpace GetExecutionContext() { return _executionContext; }
        private void SetExecutionContext(PathPlannerRunSpace value)
        {
            _executionContext = value;
        }

        #endregion Initialization
        #region Model / Entity / CurrentFacility / CurrentNode / NextNode

        private Definitions.TokenRunSpace2 _model;

        internal Definitions.TokenRunSpace2 GetModel()
        {
            return _model;
        }
        /// <summary>
        /// The pending-transfer constraint moves with the model: it is removed from the old one and
        /// added to the new one. The reference check keeps a repeated assignment from adding it
        /// twice, and setting null in Reset only removes it.
        /// </summary>
        private void SetModel(Definitions.TokenRunSpace2 value)
        {
            if (!ReferenceEquals(value, _model))
            {
                _model?.GetPendingTransfer()?.RemoveConstraint();
                _model = value;
                _model?.GetPendingTransfer()?.AddConstraint();
            }
        }

        private TravelingEntity _entity;

        /// <summary>
        /// The setter swaps four subscriptions between the old and new entity: travel-mode state,
        /// network state, arrival and initialization. Assigning null in Reset or OnEntityReset
        /// drops all four.
        /// </summary>
        internal TravelingEntity Entity
        {
            get { return _entity; }
            private set
            {
                if (!ReferenceEquals(value, _entity))
                {
                    if (_entity != null)
                    {
                        _entity.GetCurrentTravelModeState().RemoveSubscription(_entityStateChangedHandler, null);
                        _entity.GetCurrentNetworkState().RemoveSubscription(_facilityStateChangedHandler, null);
                        _entity.RemoveArrivedHandler(_destinationChangedHandler);
                        ((PopulationAgent)_entity).RemoveInitializedHandler(_entityResetHandler);
                    }
                    _entity = value;
                    if (_entity != null)
                    {
                        _entity.GetCurrentTravelModeState().AddSubscription(_entityStateChangedHandler, null);
                        _entity.GetCurrentNetworkState().AddSubscription(_facilityStateChangedHandler, null);
                        _entity.AddArrivedHandler(_destinationChangedHandler);
                        ((PopulationAgent)_entity).AddInitializedHandler(_entityResetHandler);
                    }
                }
            }
        }

        private NetworkRunSpace _currentFacility;

        /// <summary>
        /// The paths-changed subscription follows whichever network the entity is currently on.
        /// </summary>
        internal NetworkRunSpace CurrentFacility
        {
            get { return _currentFacility; }
            private set
            {
                if (!ReferenceEquals(value, _currentFacility))
                {
                    if (_currentFacility != null)
                    {
                        _currentFacility.RemovePathsChangedHandler(_pathsChangedHandler);
                    }
                    _currentFacility = value;
                    if (_currentFacility != null)
                    {
                        _currentFacility.AddPathsChangedHandler(_pathsChangedHandler);
                    }
                }
            }
        }

        private TransferNode _currentNode;

        internal TransferNode GetCurrentNode() { return _currentNode; }
        private void SetCurrentNode(TransferNode value) { _currentNode = value; }
        internal TransferNode NextNode
        {
            get { return _nextNode; }
            private set { _nextNode = value; }
        }
        private TransferNode _nextNode;

        #endregion Model / Entity / CurrentFacility / CurrentNode / NextNode
        #region BlockingLink / BlockingNode

        private Scheduling.ReadOnlyListView<LinkElement2> _candidateLinks;

        internal Scheduling.ReadOnlyListView<LinkElement2> GetCandidateLinks() { return _candidateLinks; }
        private void SetCandidateLinks(Scheduling.ReadOnlyListView<LinkElement2> value) { _candidateLinks = value; }

        private LinkElement2 _blockingLink;

        /// <summary>
        /// Traffic-direction and occupancy events are watched only on the link that last blocked
        /// the path, so changes on other links never wake this request. A clear path sets this to
        /// null and drops both subscriptions.
        /// </summary>
        internal LinkElement2 BlockingLink
        {
            get { return _blockingLink; }
            private set
            {
                if (!ReferenceEquals(value, _blockingLink))
                {
                    if (_blockingLink != null)
                    {
                        _blockingLink.RemoveTrafficDirectionChanged(_trafficDirectionChangedHandler);
                        _blockingLink.RemoveOccupancyChanged(_occupancyChangedHandler);
                    }
                    _blockingLink = value;
                    if (_blockingLink != null)
                    {
                        _blockingLink.AddTrafficDirectionChanged(_trafficDirectionChangedHandler);
                        _blockingLink.AddOccupancyChanged(_occupancyChangedHandler);
                    }
                }
            }
        }

        private TransferNode _blockingNode;

        /// <summary>
        /// The node from which BlockingLink was entered, which the direction test in IsLinkPassable
        /// compares against the link's ends.
        /// </summary>
        internal TransferNode BlockingNode
        {
            get { return _blockingNode; }
            private set { _blockingNode = value; }
        }

        #endregion BlockingLink / BlockingNode
        #region TryEnter / TryComplete

        /// <summary>
        /// True once _links holds the path for the current node and NextNode; handlers reset it
        /// when the network, its paths or the destination change.
        /// </summary>
        private bool _pathLinksFound;
        /// <summary>
        /// Null means not evaluated since the last invalidation. A cached false makes TryEnter
        /// return false until a handler clears it, while a cached true is always rechecked.
        /// </summary>
        private bool? _cachedResult;

        /// <summary>
        /// When the call comes from OnRetry, blockerChangeTest is true, and it is passed on as the
        /// flag that hides tracing.
        /// </summary>
        internal bool TryEnter(bool blockerChangeTest = false)
        {
            if (IsFinished())
            {
                return false;
            }

            if (_cachedResult != null
                && _cachedResult.Value == false)
            {
                return false;
            }

            if (!_pathLinksFound)
            {
                // The path is looked up once per invalidation and starts from the entity's tail
                // link; later calls reuse _links and only recheck passability.
                CurrentFacility.GetPathLinks(GetCurrentNode(), NextNode, Entity.GetTailLink(), _links);
                _pathLinksFound = true;
            }

            _cachedResult = IsPathClear(this, _links, out LinkElement2 blockingLink, out TransferNode blockingNode, blockerChangeTest);
            BlockingLink = blockingLink;
            BlockingNode = blockingNode;
            return _cachedResult.Value;
        }

        /// <summary>
        /// On success the request is finished and its planner entry removed before the transfer
        /// runs, so a later event or retry finds it finished and does nothing.
        /// </summary>
        internal bool TryComplete()
        {
            if (TryEnter(false))
            {
                SetFinished(true);
                GetExecutionContext().RequestQueue().RemoveItem(releaseSignal);
                if (Entity != null)
                {
                    _run.GetPathTraverserPool().Rent(this);
                    if (GetModel().TraceFlag)
                    {
                        var message = ResourceStrings.PlanPathRequestCompleted();
                        var args = new object[] { Entity.HierarchicalName, CurrentFacility.HierarchicalName, GetCurrentNode().HierarchicalName, NextNode.HierarchicalName };
                        var formattedMessage = string.Format(message, args);
                        GetModel().traceMethod(GetModel(), ScopeKind.Scope0, formattedMessage);
                    }
                    ((TransferStep2)(object)GetModel().traceInfo).TransferOnLink(GetModel(), Entity, Entity.FacilityRef.NextLink());
                }
                ScheduleRelease();
                return true;
            }
            return false;
        }

        private bool _finished;

        internal bool IsFinished() { return _finished; }
        private void SetFinished(bool value) { _finished = value; }

        private EntityTransfer _nextInPool;

        /// <summary>
        /// Link for the intrusive free list kept by TransferPool; it is null while the request is
        /// in use.
        /// </summary>
        internal EntityTransfer NextInPool
        {
            get { return _nextInPool; }
            set { _nextInPool = value; }
        }

        /// <summary>
        /// The setters are given null rather than having their fields cleared, so each one
        /// unsubscribes from its event source. Retry and release events are already null here,
        /// because OnRelease clears them before calling the pool's Release.
        /// </summary>
        internal void Reset()
        {
            SetExecutionContext(null);
            SetModel(null);
            Entity = null;
            CurrentFacility = null;
            SetCurrentNode(null);
            NextNode = null;
            BlockingLink = null;
            BlockingNode = null;

            releaseSignal = null;
            _cachedResult = null;
            _pathLinksFound = false;
            SetFinished(false);
        }

        #endregion TryEnter / TryComplete
        #region ITokenRunContext / Change handlers / Blocking checks

        Definitions.TokenRunSpace2 ITokenRunContext.TokenRunSpace
        {
            get { return GetModel(); }
        }

        ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace
        {
            get { return Entity; }
        }

        /// <summary>
        /// A travel-mode state value of 0 fails the request; any other value leaves it waiting.
        /// </summary>
        private void OnEntityStateChanged(StateInstance state)
        {
            if (IsFinished())
            {
                return;
            }

            if (Entity.GetCurrentTravelModeState().ReadIntegerValue() == 0)
            {
                Fail();
            }
        }

        /// <summary>
        /// The network is read again from the entity. No network fails the request; otherwise both
        /// the path links and the cached result are dropped before the retry.
        /// </summary>
        private void OnFacilityStateChanged(StateInstance state)
        {
            if (IsFinished())
            {
                return;
            }

            CurrentFacility = Entity.GetCurrentNetwork();
            if (CurrentFacility == null)
            {
                Fail();
                return;
            }
            _pathLinksFound = false;
            _cachedResult = null;
            ScheduleRetry();
        }

        /// <summary>
        /// A missing destination, or one equal to the current node, ends the request with no link
        /// transfer: the state is reset to None and the node-output step runs instead. Any other
        /// destination is checked for reachability again.
        /// </summary>
        private void OnDestinationChanged(TravelingEntity entity)
        {
            if (IsFinished())
            {
                return;
            }

            NextNode = Entity.DestinationNode;
            if (NextNode == null || ReferenceEquals(NextNode, GetCurrentNode()))
            {
                SetFinished(true);
                Entity.SetTransitionState(EntityLocationTransitionState.None);
                GetExecutionContext().RequestQueue().RemoveItem(releaseSignal);
                ((TransferStep2)(object)GetModel().traceInfo).TransferToNodeOutput(TransferFromType.NextLink, GetModel(), Entity);
                ScheduleRelease();
                return;
            }
            if (!Entity.CurrentFacilityRunSpace.GetGlobalNetwork().HasPath(GetCurrentNode(), NextNode))
            {
                Fail();
                return;
            }
            _pathLinksFound = false;
            _cachedResult = null;
            ScheduleRetry();
        }

        /// <summary>
        /// Recomputed network paths can change the link list itself, so the links are looked up
        /// again rather than only rechecked.
        /// </summary>
        private void OnPathsChanged(object sender, EventArgs e)
        {
            if (IsFinished())
            {
                return;
            }

            _pathLinksFound = false;
            _cachedResult = null;
            ScheduleRetry();
        }

        /// <summary>
        /// The entity is cleared before release so that Fail and the tracing code are not run
        /// against a reset entity; this handler runs whether or not the request has finished.
        /// </summary>
        private void OnEntityReset(object sender, EventArgs e)
        {
            // Finishing paths have already removed the planner entry, so removal is needed only
            // for a request that is still open.
            if (!IsFinished())
            {
                GetExecutionContext().RequestQueue().RemoveItem(releaseSignal);
            }
            SetFinished(true);
            Entity = null;
            GetModel().traceInfo.AlternateExit.Execute(GetModel());
            ScheduleRelease();
        }

        /// <summary>
        /// Only the blocking link is rechecked from the blocking node, with tracing hidden. If it
        /// is now passable, the cached result is cleared but the path links are kept, and the retry
        /// rechecks the whole path.
        /// </summary>
        private void OnTrafficDirectionChanged(LinkElement2 link)
        {
            if (IsFinished())
            {
                return;
            }

            if (IsLinkPassable(this, BlockingLink, BlockingNode, true))
            {
                _cachedResult = null;
                ScheduleRetry();
            }
        }

        /// <summary>
        /// Same rule as the traffic-direction handler: the cached result is cleared only when the
        /// blocking link itself has become passable.
        /// </summary>
        private void OnOccupancyChanged(LinkElement2 link)
        {
            if (IsFinished())
            {
                return;
            }

            if (IsLinkPassable(this, BlockingLink, BlockingNode, true))
            {
                _cachedResult = null;
                ScheduleRetry();
            }
        }

        /// <summary>
        /// The rules are applied in order. An ending link always passes, and so does a link holding
        /// only this entity with nothing queued. A link with traffic against the direction of entry
        /// fails, and so does a link with no remaining capacity.
        /// </summary>
        private static bool IsLinkPassable(EntityTransfer transfer, LinkElement2 link, TransferNode node, bool hideTracing = false)
        {
            if (transfer.GetModel().TraceFlag && !hideTracing)
            {
                var message = ResourceStrings.PlanPathRequestCheckingLinkAvailability();
                var args = new object[] { transfer.Entity.HierarchicalName, link.HierarchicalName, transfer.CurrentFacility.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.NextNode.HierarchicalName };
                var formattedMessage = string.Format(message, args);
                transfer.GetModel().traceMethod(transfer.GetModel(), ScopeKind.Scope0, formattedMessage);
            }

            if (link.IsEnding())
            {
                return true;
            }

            if (link.QueuedCount() == 0
                && link.GetContentsQueue().NumberInQueue == 1
                && ReferenceEquals(link.GetContentsQueue().GetItemQueue().Head().GetItem(), transfer.Entity))
            {
                return true;
            }

            // The && pairs bind before the ||. Entering at the start node fails when traffic runs
            // Reverse, and entering at the end node fails when it runs Forward. Example: if node
            // is the link's EndNode and the direction is Forward, the link is reported blocked.
            if (ReferenceEquals(node, link.StartNode()) && link.TrafficDirection() == TrafficDirection.Reverse
                || (ReferenceEquals(node, link.EndNode()) && link.TrafficDirection() == TrafficDirection.Forward))
            {
                if (transfer.GetModel().TraceFlag && !hideTracing)
                {
                    var message = ResourceStrings.PlanPathRequestLinkAvailabilityCheckFailedOncomingTraffic();
                    var args = new object[] { transfer.Entity.HierarchicalName, link.HierarchicalName, transfer.CurrentFacility.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.NextNode.HierarchicalName };
                    var formattedMessage = string.Format(message, args);
                    transfer.GetModel().traceMethod(transfer.GetModel(), ScopeKind.Scope0, formattedMessage);
                }
                return false;
            }
            if (link.GetRemainingCapacity() <= 0)
            {
                if (transfer.GetModel().TraceFlag && !hideTracing)
                {
                    var message = ResourceStrings.PlanPathRequestLinkAvailabilityCheckFailedNoCapacity();
                    var args = new object[] { transfer.Entity.HierarchicalName, link.HierarchicalName, transfer.CurrentFacility.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.NextNode.HierarchicalName };
                    var formattedMessage = string.Format(message, args);
                    transfer.GetModel().traceMethod(transfer.GetModel(), ScopeKind.Scope0, formattedMessage);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty link list counts as blocked. Otherwise the links are checked in path order from
        /// the current node, and the first failing link and its entry node are returned.
        /// </summary>
        private static bool IsPathClear(EntityTransfer transfer, List<LinkElement2> links, out LinkElement2 blockingLink, out TransferNode blockingNode, bool hideTracing)
        {
            if (transfer.GetModel().TraceFlag && !hideTracing)
            {
                var message = ResourceStrings.PlanPathRequestCheckingPathAvailability();
                var args = new object[] { transfer.Entity.HierarchicalName, transfer.CurrentFacility.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.NextNode.HierarchicalName };
                var formattedMessage = string.Format(message, args);
                transfer.GetModel().traceMethod(transfer.GetModel(), ScopeKind.Scope0, formattedMessage);
            }

            blockingLink = null;
            blockingNode = null;

            TransferNode currentNode = transfer.GetCurrentNode();
            if (links.Count == 0)
            {
                if (transfer.GetModel().TraceFlag && !hideTracing)
                {
                    var message = ResourceStrings.PlanPathRequestPathAvailabilityCheckFailedNoLinks();
                    var args = new object[] { transfer.Entity.HierarchicalName, transfer.CurrentFacility.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.NextNode.HierarchicalName };
                    var formattedMessage = string.Format(message, args);
                    transfer.GetModel().traceMethod(transfer.GetModel(), ScopeKind.Scope0, formattedMessage);
                }
                return false;
            }
            foreach (LinkElement2 l in links)
            {
                if (!IsLinkPassable(transfer, l, currentNode, hideTracing))
                {
                    if (transfer.GetModel().TraceFlag && !hideTracing)
                    {
                        var message = ResourceStrings.PlanPathRequestPathAvailabilityCheckFailedBlockingLink();
                        var args = new object[] { transfer.Entity.HierarchicalName, transfer.CurrentFacility.HierarchicalName, transfer.GetCurrentNode().HierarchicalName, transfer.NextNode.HierarchicalName, l.HierarchicalName };
                        var formattedMessage = string.Format(message, args);
                        transfer.GetModel().traceMethod(transfer.GetModel(), ScopeKind.Scope0, formattedMessage);
                    }
                    blockingLink = l;
                    blockingNode = currentNode;
                    return false;
                }
                // Moves the entry node to the far end of the link just checked. Example: from A,
                // link A→B (start A, end B) leads to B. A next link C→B is then entered at its end
                // node B, so it is blocked if its direction is Forward.
                currentNode = ReferenceEquals(currentNode, l.StartNode()) ? l.EndNode() : l.StartNode();
            }

            return true;
        }

        #endregion ITokenRunContext / Change handlers / Blocking checks
        #region Fail

        /// <summary>
        /// Fail can be reached with no network or no destination, so the trace uses "Nothing" for
        /// those values; the entity and the current node must still be set.
        /// </summary>
        private void Fail()
        {
            if (GetModel().TraceFlag)
            {
                var message = ResourceStrings.PlanPathRequestFailed();
                var args = new object[]
                {
                    Entity.HierarchicalName,
                    CurrentFacility?.HierarchicalName ?? "Nothing",
                    GetCurrentNode().HierarchicalName,
                    NextNode?.HierarchicalName ?? "Nothing"
                };
                var formattedMessage = string.Format(message, args);
                GetModel().traceMethod(GetModel(), ScopeKind.Scope0, formattedMessage);
            }
            SetFinished(true);
            Entity.SetTransitionState(EntityLocationTransitionState.None);
            GetExecutionContext().RequestQueue().RemoveItem(releaseSignal);
            GetModel().traceInfo.AlternateExit.Execute(GetModel(), true);
            ScheduleRelease();
        }

        #endregion Fail
        #region Scheduling

        private Constraints.CalendarEvent _retryEvent;

        /// <summary>
        /// Clearing _retryEvent first lets a later change schedule a fresh retry. A successful
        /// check only reports back to the planner through OnRequestRemoved; this method does not
        /// call TryComplete.
        /// </summary>
        private void OnRetry(Constraints.CalendarEvent calendarEvent)
        {
            _retryEvent = null;
            if (GetExecutionContext().IsScanFinished())
            {
                return;
            }

            if (TryEnter(true))
            {
                GetExecutionContext().OnRequestRemoved(this);
            }
        }

        /// <summary>
        /// At most one retry is pending, so several changes before it fires lead to a single
        /// recheck.
        /// </summary>
        private void ScheduleRetry()
        {
            if (_retryEvent == null)
            {
                _retryEvent = _run.GetEventPool().Rent();
                _retryEvent.SetCallback(_retryCallback);
                _run.Clock().Schedule(_retryEvent);
            }
        }

        /// <summary>
        /// A pending retry is unscheduled first, so the pooled instance gets no stale callback
        /// after Reset; the pool's Release then resets the request and pushes it onto the free
        /// list.
        /// </summary>
        private void OnRelease(Constraints.CalendarEvent calendarEvent)
        {
            if (_retryEvent != null)
            {
                _run.Clock().Unschedule(_retryEvent);
                _retryEvent = null;
            }

            _releaseEvent = null;
            _run.GetTransferPool().Release(this);
        }

        private Constraints.CalendarEvent _releaseEvent;

        /// <summary>
        /// Release is deferred to a clock event, so callers still on the stack, such as TryComplete
        /// before it returns true, keep working with an instance that has not been reset. A second
        /// request to release is ignored while one is pending.
        /// </summary>
        private void ScheduleRelease()
        {
            if (_releaseEvent == null)
            {
                _releaseEvent = _run.GetEventPool().Rent();
                _releaseEvent.SetCallback(_releaseCallback);
                _run.Clock().Schedule(_releaseEvent);
            }
        }

        #endregion Scheduling
    }
}
