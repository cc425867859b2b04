/*
 * Runtime helpers for choosing a transfer node for a routed entity. NodeOccupancyWatcher tells a
 * RoutingGroupRunSpace to refresh its update registration. It does so on each exit from a node,
 * or, for nodes that use the default cost center, after input and capacity changes are batched
 * into one calendar event. NodeSelector is filled from a routing group's destination list for one
 * request and answers per-candidate acceptance and cost questions. RankedCandidate holds a scored
 * candidate with two comparers for ordering such records. NodeSelectorPool recycles selectors
 * through a free list, and disposing a selector returns it there.
 */
using System;
using System.Collections.Generic;
using App.Collections;
using App.Experiments;
using App.Inventory;
using Constraints;
using Definitions;
using LogExpressions;
using Localization;
using Nodes;
using Properties;
using PropertyGrid;
using Routing;
using Scheduling;
using Dorvetec.Engine.Resources;
using Dorvetec.Nodes;
using Dorvetec.DorvetecEnums;
using Storage;
using Steps2;
using Tables;
using DataTable2;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ErrorReporter = Properties.ErrorReporter;

namespace Steps2
{
    internal class NodeOccupancyWatcher : IDisposable
    {
        private RoutingGroupRunSpace routingGroup;
        private TransferNode node;
        /// <summary>
        /// First readings seen since the last update event; null means no change of that kind has
        /// arrived yet, and they are cleared after each event.
        /// </summary>
        private double? firstPreviousValue;
        private double? firstPreviousDelta;
        private ResourceAutoState? firstOldState;
        /// <summary>
        /// Latest readings, overwritten on each change and never cleared.
        /// </summary>
        private double currentValue;
        private double currentDelta;
        private ResourceAutoState currentState;
        /// <summary>
        /// Pooled event, rented only in default-cost-center mode.
        /// </summary>
        private CalendarEvent updateEvent;

        /// <summary>
        /// UsesDefaultCostCenter picks one of two subscription modes. Dispose checks the same flag
        /// to undo the matching subscriptions, so the flag must not change while the watcher is
        /// alive.
        /// </summary>
        public NodeOccupancyWatcher(RoutingGroupRunSpace routingGroup, TransferNode node)
        {
            SetEntity(routingGroup);
            SetNode(node);
            if (GetNode().UsesDefaultCostCenter())
            {
                NodeInput input = GetNode().GetNodeInput();
                input.StartListening();
                input.AddInputChangedHandler(new EventHandler<InputChangedEventArgs>(OnInputChanged));
                ResourceCapacity capacity = input.GetContext().ResourceState();
                if (capacity != null)
                {
                    capacity.AddAvailableCapacityChanged(new EventHandler<ResourceStateChangeArgs>(OnResourceStateChanged));
                }
                // The event starts inactive with OnUpdateEvent as its callback and goes on the
                // clock only when a change arrives.
                updateEvent = ((ElementRunSpace)GetNode()).GetRunContext().GetEventPool().Rent();
                updateEvent.SetActive(false);
                updateEvent.SetCallback(new TableRowHandler(OnUpdateEvent));
                return;
            }
            node.AddOccupancyChangedHandler(new EventHandler<NodeOccupancyChangedEventArgs>(OnNodeOccupancyChanged));
        }

        public RoutingGroupRunSpace GetEntity()
        {
            return this.routingGroup;
        }

        private void SetEntity(RoutingGroupRunSpace value)
        {
            this.routingGroup = value;
        }

        public TransferNode GetNode()
        {
            return this.node;
        }

        private void SetNode(TransferNode value)
        {
            this.node = value;
        }

        private void OnNodeOccupancyChanged(object sender, NodeOccupancyChangedEventArgs e)
        {
            // Entries and other change types are ignored.
            if (e.ChangeType == NodeOccupancyChangeType.ExitedNode)
            {
                GetEntity().RefreshUpdateRegistration();
            }
        }

        private void OnInputChanged(object sender, InputChangedEventArgs e)
        {
            // Without minimal queue checking, each change refreshes at once and nothing is
            // batched.
            if (!((ElementRunSpace)GetNode()).GetRunContext().MinimalAutomaticRouteRequestQueueChecking())
            {
                GetEntity().RefreshUpdateRegistration();
                return;
            }
            // Only the first previous value of a batch is kept, so a batch is compared end to end.
            // Changes from 5 to 3 and then 3 to 4 leave a first value of 5 and a current value of
            // 4, and since 4 < 5 the group refreshes.
            if (firstPreviousValue == null)
            {
                firstPreviousValue = new double?(e.PreviousValue);
            }
            if (firstPreviousDelta == null)
            {
                firstPreviousDelta = new double?(e.PreviousDelta);
            }
            currentValue = e.CurrentValue;
            currentDelta = e.CurrentDelta;
            // Scheduling only when the event is not already scheduled collapses any number of
            // changes into one callback.
            if (!updateEvent.IsScheduled())
            {
                ((ElementRunSpace)GetNode()).GetRunContext().Clock().Schedule(updateEvent);
            }
        }

        private void OnResourceStateChanged(object sender, ResourceStateChangeArgs e)
        {
            if (!((ElementRunSpace)GetNode()).GetRunContext().MinimalAutomaticRouteRequestQueueChecking())
            {
                GetEntity().RefreshUpdateRegistration();
                return;
            }
            // Keeps the state from before the first change of the batch, while currentState
            // follows the latest change.
            if (firstOldState == null)
            {
                firstOldState = new ResourceAutoState?(e.OldState());
            }
            currentState = e.NewState();
            if (!updateEvent.IsScheduled())
            {
                ((ElementRunSpace)GetNode()).GetRunContext().Clock().Schedule(updateEvent);
            }
        }

        /// <summary>
        /// Refreshes when the value dropped or the delta grew across the batch, or when the
        /// resource left OffShift or Failed for another state; both checks can refresh in one call.
        /// Under lifted nullable rules, comparisons against a null first reading are false, so a
        /// batch of state changes alone never refreshes on value or delta.
        /// </summary>
        private void OnUpdateEvent(CalendarEvent calendarEvent)
        {
            if (currentValue < firstPreviousValue || currentDelta > firstPreviousDelta)
            {
                GetEntity().RefreshUpdateRegistration();
            }
            // When no state change was recorded, GetValueOrDefault yields the enum's default
            // value.
            if (firstOldState.GetValueOrDefault() == ResourceAutoState.OffShift || firstOldState.GetValueOrDefault() == ResourceAutoState.Failed)
            {
                if (currentState != ResourceAutoState.OffShift && currentState != ResourceAutoState.Failed)
                {
                    GetEntity().RefreshUpdateRegistration();
                }
            }
            // Only the first readings are cleared, which starts a new batch.
            firstPreviousValue = null;
            firstPreviousDelta = null;
            firstOldState = null;
        }

        /// <summary>
        /// Handlers are removed with new delegate instances, which works because delegates for the
        /// same method and target compare equal. The event is unscheduled before it goes back to
        /// the pool, so it cannot later call back into this watcher.
        /// </summary>
        public void Dispose()
        {
            if (GetNode().UsesDefaultCostCenter())
            {
                NodeInput input = GetNode().GetNodeInput();
                input.RemoveInputChangedHandler(new EventHandler<InputChangedEventArgs>(OnInputChanged));
                ResourceCapacity capacity = input.GetContext().ResourceState();
                if (capacity != null)
                {
                    capacity.RemoveAvailableCapacityChanged(new EventHandler<ResourceStateChangeArgs>(OnResourceStateChanged));
                }
                ((ElementRunSpace)GetNode()).GetRunContext().Clock().Unschedule(updateEvent);
                ((ElementRunSpace)GetNode()).GetRunContext().GetEventPool().Return(updateEvent);
                updateEvent = null;
            }
            else
            {
                GetNode().RemoveOccupancyChangedHandler(new EventHandler<NodeOccupancyChangedEventArgs>(OnNodeOccupancyChanged));
            }
            SetEntity(null);
            SetNode(null);
        }
    }

    /// <summary>
    /// Immutable scored candidate: its column value, distance, preferred flag, and a rank that
    /// breaks ties.
    /// </summary>
    internal struct RankedCandidate
    {
        public RankedCandidate(ColumnValue candidate, double distance, bool isPreferred, int rank)
        {
            this.candidate = candidate;
            this.distance = distance;
            this.isPreferred = isPreferred;
            this.rank = rank;
        }

        public readonly ColumnValue GetCandidate()
        {
            return candidate;
        }

        public readonly double GetDistance()
        {
            return distance;
        }

        public readonly bool GetIsPreferred()
        {
            return isPreferred;
        }

        public readonly int GetRank()
        {
            return rank;
        }

        public static Comparer<RankedCandidate> GetDistanceComparer()
        {
            return distanceComparer;
        }

        public static Comparer<RankedCandidate> GetPreferredComparer()
        {
            return preferredComparer;
        }

        /// <summary>
        /// Ascending distance, then ascending rank; distance 2 with rank 5 sorts before distance 3
        /// with rank 1.
        /// </summary>
        private static readonly Comparer<RankedCandidate> distanceComparer = Comparer<RankedCandidate>.Create((x, y) =>
        {
            int result = x.GetDistance().CompareTo(y.GetDistance());
            if (result != 0)
            {
                return result;
            }
            return x.GetRank().CompareTo(y.GetRank());
        });

        /// <summary>
        /// Compares the preferred flag first, and false sorts below true, so an ascending sort puts
        /// non-preferred candidates before preferred ones. Ties then fall to distance and rank.
        /// </summary>
        private static readonly Comparer<RankedCandidate> preferredComparer = Comparer<RankedCandidate>.Create((x, y) =>
        {
            int result = x.GetIsPreferred().CompareTo(y.GetIsPreferred());
            if (result != 0)
            {
                return result;
            }
            result = x.GetDistance().CompareTo(y.GetDistance());
            if (result != 0)
            {
                return result;
            }
            return x.GetRank().CompareTo(y.GetRank());
        });

        private readonly ColumnValue candidate;

        private readonly double distance;

        private readonly bool isPreferred;

        private readonly int rank;
    }

    /// <summary>
    /// Per-request state, taken from NodeSelectorPool through Initialize and handed back by
    /// Dispose, which resets every field.
    /// </summary>
    internal class NodeSelector : IDisposable
    {
        private ModelRun modelRun;
        private TokenRunSpace2 mover;
        private TravelingEntity location;
        private RoutingGroupRunSpace routingGroup;
        private ListReference2 candidateSet;
        /// <summary>
        /// Made once over the candidates list and kept across pooled reuse.
        /// </summary>
        private readonly ReadOnlyListView<ColumnValue> candidatesView;
        private int goalCount;
        private TransferNode targetNode;
        private NumericExpression selectionCondition;
        /// <summary>
        /// Computed on the first CanAccept call of a request and cleared by Reset.
        /// </summary>
        private bool? conditionHolds;
        private NumericExpression goalExpression;
        /// <summary>
        /// Free-list link, null while the selector is in use.
        /// </summary>
        private NodeSelector nextPooled;
        /// <summary>
        /// Kept in enumeration order, with repeats of the same node; candidatesByNode keeps only
        /// the first candidate for each node.
        /// </summary>
        private readonly List<ColumnValue> candidates = new List<ColumnValue>();
        private readonly Dictionary<TransferNode, ColumnValue> candidatesByNode = new Dictionary<TransferNode, ColumnValue>();
        private NodeSelectionGoal goal = NodeSelectionGoal.PreferredOrder;
        private BlockedRoutingRule blockedRule = BlockedRoutingRule.SelectAvailableOnly;

        public NodeSelector()
        {
            candidatesView = ReadOnlyListExtensions.AsReadOnly<ColumnValue>(candidates);
        }

        /// <summary>
        /// Collects every destination entry that has a node and registers each node with the
        /// routing group. It then evaluates the goal, target, random stream and blocked-rule
        /// properties on the token. modelRun is set last, and Dispose uses it to find the pool.
        /// </summary>
        internal void Initialize(TokenRunSpace2 token, TravelingEntity entity, RoutingGroupRunSpace routingGroup, EnumGridProperty goalProperty, NumericExpression goalExpression, ItemSelectionValue targetNodeProperty, NumericExpression randomStreamExpression, NumericExpression selectionCondition, EnumGridProperty blockedRuleProperty)
        {
            SetMover(token);
            SetLocation(entity);
            SetEntity(routingGroup);
            SetCandidateSet(GetEntity().ComputeDestinationKey(entity));
            if (!GetCandidateSet().IsEmpty())
            {
                // Disposing in finally releases the enumerator even if reading the candidates
                // throws.
                ListReference2.ColumnValueEnumerator enumerator = GetCandidateSet().EnumerateColumnInfos(token, GetCandidateSet().GetValue()).GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ColumnValue candidate = enumerator.Current;
                        if (candidate.GetExpression() != null)
                        {
                            candidates.Add(candidate);
                            if (!candidatesByNode.ContainsKey(candidate.GetExpression()))
                            {
                                candidatesByNode.Add(candidate.GetExpression(), candidate);
                            }
                            GetEntity().AddNode(candidate.GetExpression());
                        }
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }
                // An empty list is only traced, and only when tracing is on.
                if (candidates.Count == 0 && token.TraceFlag)
                {
                    GetMover().traceMethod(GetMover(), ScopeKind.Scope0, string.Format(ResourceStrings.TraceEntityRouteRequestEmptyNodeList(), entity.HierarchicalName, GetCandidateSet().GetInstanceName()));
                }
            }
            SetGoal((NodeSelectionGoal)goalProperty.GetEnumValue(token, token.ParentRunSpace));
            this.goalExpression = goalExpression;
            // The target is resolved only for the distance goals and the stream number only for
            // Random; for other goals they keep their reset values of null and 0.
            if (GetGoal() == NodeSelectionGoal.Closest || GetGoal() == NodeSelectionGoal.Furthest)
            {
                SetTargetNode(ElementResolver.ResolveSpecificElement<TransferNode>(token, targetNodeProperty, false, false));
            }
            if (GetGoal() == NodeSelectionGoal.Random)
            {
                // The value is floored, so 2.7 gives stream 2. A negative result is reported as a
                // property error but is still stored.
                SetGoalCount((int)Math.Floor((double)randomStreamExpression.Evaluate(token, token.ParentRunSpace)));
                if (GetGoalCount() < 0)
                {
                    ErrorReporter.ReportPropertyError(token, randomStreamExpression, string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), GetGoalCount().ToString()));
                }
            }
            this.selectionCondition = selectionCondition;
            SetBlockedRule((BlockedRoutingRule)blockedRuleProperty.GetEnumValue(token, token.ParentRunSpace));
            modelRun = ((ElementRunSpace)GetMover()).GetRunContext();
        }

        public TokenRunSpace2 GetMover()
        {
            return mover;
        }

        private void SetMover(TokenRunSpace2 value)
        {
            mover = value;
        }

        public TravelingEntity GetLocation()
        {
            return location;
        }

        private void SetLocation(TravelingEntity value)
        {
            location = value;
        }

        public RoutingGroupRunSpace GetEntity()
        {
            return routingGroup;
        }

        private void SetEntity(RoutingGroupRunSpace value)
        {
            routingGroup = value;
        }

        public ListReference2 GetCandidateSet()
        {
            return candidateSet;
        }

        private void SetCandidateSet(ListReference2 value)
        {
            candidateSet = value;
        }

        public ReadOnlyListView<ColumnValue> GetCandidatesView()
        {
            return candidatesView;
        }

        public bool TryGetCandidate(TransferNode node, out ColumnValue candidate)
        {
            if (candidatesByNode.TryGetValue(node, out candidate))
            {
                return true;
            }
            // A miss yields ColumnValue.Empty, not a default struct.
            candidate = ColumnValue.Empty;
            return false;
        }

        public NodeSelectionGoal GetGoal()
        {
            return goal;
        }

        private void SetGoal(NodeSelectionGoal value)
        {
            goal = value;
        }

        public int GetGoalCount()
        {
            return goalCount;
        }

        private void SetGoalCount(int value)
        {
            goalCount = value;
        }

        public TransferNode GetTargetNode()
        {
            return targetNode;
        }

        private void SetTargetNode(TransferNode value)
        {
            targetNode = value;
        }

        /// <summary>
        /// GetDefinitionMode is asked once per request, with an empty candidate and index -1. If
        /// that result is not above zero, every candidate is accepted without evaluation. Otherwise
        /// the condition is evaluated for each candidate, either on the moving token or on a pooled
        /// run space for the entity's location that is released straight away, and a result above
        /// zero accepts.
        /// </summary>
        public bool CanAccept(ColumnValue candidate)
        {
            if (conditionHolds == null)
            {
                conditionHolds = new bool?(selectionCondition.GetDefinitionMode(GetMover(), GetMover().ParentRunSpace, ColumnValue.Empty, -1) > 0d);
            }
            if (conditionHolds == false)
            {
                return true;
            }
            bool accepted;
            if (modelRun.UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression())
            {
                accepted = (double)selectionCondition.Evaluate(GetMover(), GetMover().ParentRunSpace, candidate.GetExpression(), candidate) > 0d;
            }
            else
            {
                using (PooledRunSpace runSpace = modelRun.GetTokenRunSpacePool().Acquire(GetLocation(), GetMover().ParentRunSpace, GetMover().ParentRunSpace, null))
                {
                    accepted = (double)selectionCondition.Evaluate(runSpace, GetMover().ParentRunSpace, candidate.GetExpression(), candidate) > 0d;
                }
            }
            // A rejected non-empty candidate is still accepted when GetDefinitionMode for that
            // candidate returns exactly 0.
            if (!accepted && !candidate.Equals(ColumnValue.Empty) && selectionCondition.GetDefinitionMode(GetMover(), GetMover().ParentRunSpace, candidate, -1) == 0d)
            {
                return true;
            }
            return accepted;
        }

        /// <summary>
        /// Goals not handled below leave the cost at positive infinity, and a NaN result is also
        /// turned into positive infinity. The largest and furthest goals negate the measured value,
        /// so values 7 and 3 give costs -7 and -3.
        /// </summary>
        public double ComputeCost(ColumnValue candidate, int position, int count)
        {
            TransferNode node = candidate.GetExpression();
            double cost = double.PositiveInfinity;
            switch (GetGoal())
            {
                case NodeSelectionGoal.SmallestValue:
                case NodeSelectionGoal.LargestValue:
                    cost = (double)goalExpression.Evaluate(GetMover(), GetMover().ParentRunSpace, candidate.GetExpression(), candidate);
                    if (GetGoal() == NodeSelectionGoal.LargestValue)
                    {
                        cost *= -1d;
                    }
                    break;
                case NodeSelectionGoal.Closest:
                case NodeSelectionGoal.Furthest:
                    if (GetTargetNode() != null)
                    {
                        // With a target, the cost is the network path length from the target to
                        // the candidate when the entity's current network has that path, otherwise
                        // the target's direct distance to the candidate. Without a target, it is
                        // the entity's own shortest-path distance to the candidate.
                        cost = GetLocation().GetCurrentNetwork() != null && GetLocation().GetCurrentNetwork().HasPath(GetTargetNode(), node)
                            ? GetLocation().GetCurrentNetwork().GetPathLength(GetTargetNode(), node)
                            : GetTargetNode().GetDistanceToObject(node);
                    }
                    else
                    {
                        cost = GetLocation().GetShortestPathDistanceToNode(node);
                    }
                    if (GetGoal() == NodeSelectionGoal.Furthest)
                    {
                        cost *= -1d;
                    }
                    break;
                case NodeSelectionGoal.Cyclic:
                    // Adds the candidate count to positions up to count. With 4 candidates and
                    // count 2, positions 1 and 2 cost 5 and 6, while positions 3 and 4 cost 3 and
                    // 4.
                    if (position <= count)
                    {
                        cost = position + GetCandidatesView().Count;
                    }
                    else
                    {
                        cost = position;
                    }
                    break;
                case NodeSelectionGoal.Random:
                    // Draws from the stream numbered in Initialize and passes the run's
                    // RandomnessDisabled flag through.
                    cost = modelRun.EventRegistry().GetStream(GetGoalCount()).Uniform(0d, 1d, modelRun.RandomnessDisabled());
                    break;
            }
            if (double.IsNaN(cost))
            {
                cost = double.PositiveInfinity;
            }
            return cost;
        }

        public BlockedRoutingRule GetBlockedRule()
        {
            return blockedRule;
        }

        private void SetBlockedRule(BlockedRoutingRule value)
        {
            blockedRule = value;
        }

        /// <summary>
        /// Matches by object identity against the node the routing group holds for this candidate
        /// set, and returns -1 when no candidate matches.
        /// </summary>
        public int FindCandidateIndex()
        {
            TransferNode current = GetEntity().LookupNode(GetCandidateSet());
            for (int index = 0; index < candidates.Count; index++)
            {
                if (ReferenceEquals(candidates[index].GetExpression(), current))
                {
                    return index;
                }
            }
            return -1;
        }

        public NodeSelector GetNextPooled()
        {
            return nextPooled;
        }

        public void SetNextPooled(NodeSelector value)
        {
            nextPooled = value;
        }

        /// <summary>
        /// Restores every field so that a pooled selector carries nothing from its last request;
        /// the candidate set becomes ListReference2.Empty rather than null.
        /// </summary>
        internal void Reset()
        {
            SetMover(null);
            SetLocation(null);
            SetEntity(null);
            SetCandidateSet(ListReference2.Empty);
            candidates.Clear();
            candidatesByNode.Clear();
            SetGoal(NodeSelectionGoal.PreferredOrder);
            goalExpression = null;
            SetTargetNode(null);
            SetGoalCount(0);
            selectionCondition = null;
            conditionHolds = null;
            SetBlockedRule(BlockedRoutingRule.SelectAvailableOnly);
            modelRun = null;
            SetNextPooled(null);
        }

        /// <summary>
        /// Initialize must have run first, because modelRun is set there.
        /// </summary>
        public void Dispose()
        {
            modelRun.GetNodeSelectorPool().Release(this);
        }
    }
}

namespace Routing
{
    /// <summary>
    /// Free list of selectors linked through nextPooled, with the most recently released selector
    /// handed out first.
    /// </summary>
    internal class NodeSelectorPool
    {
        public NodeSelectorPool()
        {
        }

        /// <summary>
        /// Pops the head of the list, or creates a selector when the list is empty, and unlinks it
        /// before initializing it.
        /// </summary>
        public NodeSelector Acquire(TokenRunSpace2 token, TravelingEntity entity, RoutingGroupRunSpace routingGroup, EnumGridProperty goalProperty, NumericExpression goalExpression, ItemSelectionValue targetNodeProperty, NumericExpression randomStreamExpression, NumericExpression selectionCondition, EnumGridProperty blockedRuleProperty)
        {
            NodeSelector selector;
            if (firstFree == null)
            {
                selector = new NodeSelector();
            }
            else
            {
                selector = firstFree;
                firstFree = selector.GetNextPooled();
                selector.SetNextPooled(null);
            }
            selector.Initialize(token, entity, routingGroup, goalProperty, goalExpression, targetNodeProperty, randomStreamExpression, selectionCondition, blockedRuleProperty);
            return selector;
        }

        public void Release(NodeSelector selector)
        {
            // Resetting before pushing means that selectors on the list hold no request state.
            selector.Reset();
            selector.SetNextPooled(firstFree);
            firstFree = selector;
        }

        private NodeSelector firstFree;
    }
}
