/*
 * Maintains the runtime graph of a network element as a list of links and a list of shortest-path
 * nodes. A path node is rented from the run context's pool when a link first touches its transfer
 * node, and it is returned once its last link is removed. Initialize reads the network's settings,
 * loads links from the parent run space and subscribes update triggers; Clear releases those
 * subscriptions. Path queries find the path nodes at both ends and delegate to them, turning
 * positive-infinity results into NaN. UpdatePaths either recomputes every node at once or, when
 * deferred, only bumps UpdateCount and clears the dirty flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AllocationModel;
using App.Experiments;
using Bindings;
using Calendars;
using Definitions;
using Descriptors;
using Localization;
using LogExpressions;
using Nodes;
using PeriodicStatistics;
using Properties;
using PropertyGrid;
using Recording;
using Routing;
using Scheduling;
using Dorvetec.DorvetecEnums;
using GalteZa;
using Storage;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;
using ErrorReporter = Properties.ErrorReporter;

namespace App.Inventory
{
  /// <summary>
  /// Run space of a network element. It keeps the links and shortest path nodes of the
  /// network and refreshes the shortest paths when links change or update events occur.
  /// </summary>
  internal class NetworkRunSpace : ElementRunSpace
  {
    /// <summary>
    /// Wrapper over m_links built once in the constructor; the list itself changes only through
    /// AddLink and RemoveLink.
    /// </summary>
    internal ReadOnlyListView<LinkElement2> LinksView;
    private EventHandler m_linksChanged;
    private NetworkTurnaroundMethod m_turnaroundMethod;
    internal ReadOnlyListView<ShortestPathNode> NodesView;
    private NetworkShortestPathsGraphType m_graphType;
    private EventHandler m_pathsChanged;
    private bool m_tieBreakerEnabled;
    /// <summary>
    /// Cleared by a deferred UpdatePaths; it is set only from outside through SetPathsDirty.
    /// </summary>
    private bool m_pathsDirty;
    private bool m_exclusionConditionEnabled;
    /// <summary>
    /// Holds a number when the WeightMultiplier property text parses as a double; null means
    /// GetLinkCost evaluates the expression again for each link.
    /// </summary>
    private double? m_fixedWeightMultiplier;
    /// <summary>
    /// Created lazily by SubscribeUpdateTriggers and set back to null by UnsubscribeUpdateTriggers,
    /// so null means no subscriptions are held.
    /// </summary>
    private List<PathSubscription> m_subscriptions;
    /// <summary>
    /// Read in Initialize only for non-Static graph types, so a Static graph keeps false. Link
    /// handlers then never update, and the UpdateEvent subscription is made.
    /// </summary>
    private bool m_autoUpdate;
    private List<LinkElement2> m_linkBuffer;
    private readonly List<LinkElement2> m_links = new List<LinkElement2>();
    private readonly List<ShortestPathNode> m_nodes = new List<ShortestPathNode>();
    /// <summary>
    /// Starts at 1 and grows by one on each deferred update that finds the paths dirty; after two
    /// such updates it reads 3.
    /// </summary>
    private double m_updateCount = 1d;

    public NetworkRunSpace(ObjectRunSpace owner, ModelRun modelRun, ModelElement element) : base(owner, modelRun, element)
    {
      LinksView = ReadOnlyListExtensions.AsReadOnly(m_links);
      NodesView = ReadOnlyListExtensions.AsReadOnly(m_nodes);
    }

    /// <summary>
    /// Reuses the path node that an end's transfer node already has for this network and rents a
    /// new one otherwise. Both nodes and the link record each other before m_links changes and the
    /// links-changed event fires, so handlers see the link fully wired.
    /// </summary>
    internal void AddLink(LinkElement2 link)
    {
      TransferNode startNode = link.StartNode();
      ShortestPathNode fromNode = startNode.FindPathNode(this);
      if (fromNode == null)
      {
        fromNode = GetRunContext().GetShortestPathNodePool().Rent(this, startNode);
      }
      TransferNode endNode = link.EndNode();
      ShortestPathNode toNode = endNode.FindPathNode(this);
      if (toNode == null)
      {
        toNode = GetRunContext().GetShortestPathNodePool().Rent(this, endNode);
      }
      fromNode.AddLink(link);
      toNode.AddLink(link);
      link.AddNetworkRunSpace(this);
      m_links.Add(link);
      m_linksChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// If either end has no path node for this network, nothing is changed and no event fires.
    /// Otherwise the link is detached everywhere, the event fires, and each end node is then
    /// checked for pool return.
    /// </summary>
    internal void RemoveLink(LinkElement2 link)
    {
      ShortestPathNode fromNode = link.StartNode().FindPathNode(this);
      ShortestPathNode toNode = link.EndNode().FindPathNode(this);
      if (fromNode == null || toNode == null)
      {
        return;
      }
      fromNode.RemoveLink(link);
      toNode.RemoveLink(link);
      link.RemoveNetworkRunSpace(this);
      m_links.Remove(link);
      m_linksChanged?.Invoke(this, EventArgs.Empty);
      // A node goes back to the pool only when it has no incoming and no outgoing links left. For
      // example, a node that still has one incoming link stays in place.
      if (fromNode.GetIncomingLinks().Count + fromNode.GetOutgoingLinks().Count == 0)
      {
        GetRunContext().GetShortestPathNodePool().Return(fromNode);
      }
      if (toNode.GetIncomingLinks().Count + toNode.GetOutgoingLinks().Count == 0)
      {
        GetRunContext().GetShortestPathNodePool().Return(toNode);
      }
    }

    public void AddLinksChangedHandler(EventHandler handler)
    {
      m_linksChanged += handler;
    }

    public void RemoveLinksChangedHandler(EventHandler handler)
    {
      m_linksChanged -= handler;
    }

    /// <summary>
    /// Only Dynamic graphs with auto update react. The deferred update it requests changes
    /// something only if the paths were marked dirty.
    /// </summary>
    public void HandleLinkAdded(LinkElement2 link)
    {
      if (m_autoUpdate && GraphType == NetworkShortestPathsGraphType.Dynamic)
      {
        UpdatePaths(NetworkShortestPathsUpdateType.Deferred, true);
      }
    }

    /// <summary>
    /// Reacts only to links now of type Bidirectional, and only under DynamicWithTrafficDirection
    /// with auto update on.
    /// </summary>
    public void HandleLinkTypeChanged(LinkElement2 link)
    {
      if (link.LinkType() == LinkType.Bidirectional && m_autoUpdate && GraphType == NetworkShortestPathsGraphType.DynamicWithTrafficDirection)
      {
        UpdatePaths(NetworkShortestPathsUpdateType.Deferred, true);
      }
    }

    /// <summary>
    /// Besides the conditions of HandleLinkTypeChanged, this requires exactly one item in the
    /// link's contents queue. It passes false, so no paths-changed event is raised.
    /// </summary>
    public void HandleLinkQueueChanged(LinkElement2 link)
    {
      if (link.LinkType() == LinkType.Bidirectional && m_autoUpdate && GraphType == NetworkShortestPathsGraphType.DynamicWithTrafficDirection && link.GetContentsQueue().NumberInQueue == 1)
      {
        UpdatePaths(NetworkShortestPathsUpdateType.Deferred, false);
      }
    }

    public NetworkTurnaroundMethod TurnaroundMethod
    {
      get { return m_turnaroundMethod; }
      private set { m_turnaroundMethod = value; }
    }

    /// <summary>
    /// Does nothing without a parent run space. AllLinks takes every child link of the parent;
    /// otherwise each MemberLinks row is resolved, and rows that do not resolve to a LinkElement2
    /// are skipped.
    /// </summary>
    private void InitializeLinks()
    {
      if (ParentRunSpace == null)
      {
        return;
      }
      NetworkElement network = (NetworkElement)ElementDefinition;
      List<LinkElement2> links;
      if ((NetworkLinksType)network.LinksType().GetEnumValue(this, ParentRunSpace) == NetworkLinksType.AllLinks)
      {
        links = ParentRunSpace.GetChildLinks().ToList();
      }
      else
      {
        links = new List<LinkElement2>();
        int count = network.MemberLinks().GetRowCount(this, ParentRunSpace, this);
        for (int index = 0; index < count; index++)
        {
          // One scope per row, disposed before the next row is resolved.
          using (ResolutionScope scope = network.MemberLinks().CreateRowScope(index, this, ParentRunSpace, this, StatisticsOption.Option0))
          {
            LinkElement2 link = scope.CreateHandle<OutboundLinkProperty>(0).ResolveElement(this, ParentRunSpace, index) as LinkElement2;
            if (link != null)
            {
              links.Add(link);
            }
          }
        }
      }
      foreach (LinkElement2 link in links)
      {
        // The casts require every link to be a FixedObjectRunSpace whose instance is a RouteLink;
        // any other kind throws InvalidCastException. The link type is set before AddLink so it is
        // already in place when handlers run.
        RouteLink routeLink = (RouteLink)((FixedObjectRunSpace)link).GetFixedObjectInstance();
        link.SetLinkType((LinkType)routeLink.GetLinkTypeProperty().GetEnumValue(link, link.ParentRunSpace));
        AddLink(link);
      }
    }

    /// <summary>
    /// Stores the node's position as its index, keeping the rule that node.GetIndex() equals its
    /// slot in m_nodes.
    /// </summary>
    internal void AddNode(ShortestPathNode node)
    {
      node.SetIndex(m_nodes.Count);
      m_nodes.Add(node);
    }

    /// <summary>
    /// Removes by moving the last node into the freed slot. For [A,B,C], removing A gives [C,B]
    /// with C's index set to 0. List order is not kept, and the node's stored index must be correct
    /// on entry.
    /// </summary>
    internal void RemoveNode(ShortestPathNode node)
    {
      int lastIndex = m_nodes.Count - 1;
      if (node.GetIndex() == lastIndex)
      {
        m_nodes.RemoveAt(node.GetIndex());
        return;
      }
      ShortestPathNode lastNode = m_nodes[lastIndex];
      m_nodes[node.GetIndex()] = lastNode;
      lastNode.SetIndex(node.GetIndex());
      m_nodes.RemoveAt(lastIndex);
    }

    /// <summary>
    /// Returns null for a null end, for identical ends, or when either end has no path node in this
    /// network; otherwise it asks the start node through FindNextLink with no start link.
    /// </summary>
    public LinkElement2 GetShortestPathLink(TransferNode from, TransferNode to)
    {
      if (from == null || to == null || from == to)
      {
        return null;
      }
      ShortestPathNode fromNode = from.FindPathNode(this);
      ShortestPathNode toNode = to.FindPathNode(this);
      if (fromNode == null || toNode == null)
      {
        return null;
      }
      return fromNode.FindNextLink(toNode, null, false, null);
    }

    /// <summary>
    /// Has the same guards as GetShortestPathLink but reads the start node's GetNextLink.
    /// </summary>
    public LinkElement2 GetLink(TransferNode from, TransferNode to)
    {
      if (from == null || to == null || from == to)
      {
        return null;
      }
      ShortestPathNode fromNode = from.FindPathNode(this);
      ShortestPathNode toNode = to.FindPathNode(this);
      if (fromNode == null || toNode == null)
      {
        return null;
      }
      return fromNode.GetNextLink(toNode);
    }

    /// <summary>
    /// Identical ends return 0 before any node lookup, so a transfer node outside this network
    /// still costs 0 to itself. A positive-infinity distance becomes NaN, so callers test only for
    /// NaN.
    /// </summary>
    public double GetShortestPathCost(TransferNode from, TransferNode to)
    {
      if (from == null || to == null)
      {
        return double.NaN;
      }
      if (from == to)
      {
        return 0d;
      }
      ShortestPathNode fromNode = from.FindPathNode(this);
      ShortestPathNode toNode = to.FindPathNode(this);
      if (fromNode == null || toNode == null)
      {
        return double.NaN;
      }
      double distance = fromNode.GetDistance(toNode);
      return double.IsPositiveInfinity(distance) ? double.NaN : distance;
    }

    /// <summary>
    /// Has the same guards and NaN mapping as GetShortestPathCost, applied to the start node's
    /// GetWeight.
    /// </summary>
    public double GetPathCost(TransferNode from, TransferNode to)
    {
      if (from == null || to == null)
      {
        return double.NaN;
      }
      if (from == to)
      {
        return 0d;
      }
      ShortestPathNode fromNode = from.FindPathNode(this);
      ShortestPathNode toNode = to.FindPathNode(this);
      if (fromNode == null || toNode == null)
      {
        return double.NaN;
      }
      double weight = fromNode.GetWeight(toNode);
      return double.IsPositiveInfinity(weight) ? double.NaN : weight;
    }

    /// <summary>
    /// Has the same guards and NaN mapping, applied to the hop count from GetHops.
    /// </summary>
    public double GetPathLength(TransferNode from, TransferNode to)
    {
      if (from == null || to == null)
      {
        return double.NaN;
      }
      if (from == to)
      {
        return 0d;
      }
      ShortestPathNode fromNode = from.FindPathNode(this);
      ShortestPathNode toNode = to.FindPathNode(this);
      if (fromNode == null || toNode == null)
      {
        return double.NaN;
      }
      double hops = fromNode.GetHops(toNode);
      return double.IsPositiveInfinity(hops) ? double.NaN : hops;
    }

    /// <summary>
    /// On every guard the caller's list is cleared, so an empty list means no path. Otherwise
    /// FillLinks fills it from the start node, taking startLink into account.
    /// </summary>
    public void GetPathLinks(TransferNode from, TransferNode to, LinkElement2 startLink, List<LinkElement2> links)
    {
      if (from == null || to == null || from == to)
      {
        links.Clear();
        return;
      }
      ShortestPathNode fromNode = from.FindPathNode(this);
      ShortestPathNode toNode = to.FindPathNode(this);
      if (fromNode == null || toNode == null)
      {
        links.Clear();
        return;
      }
      fromNode.FillLinks(toNode, startLink, links);
    }

    /// <summary>
    /// True only if the exclusion condition was enabled at Initialize and its evaluation for this
    /// link is above zero.
    /// </summary>
    public bool IsLinkCostEnabled(LinkElement2 link)
    {
      return m_exclusionConditionEnabled && (double)((NetworkElement)ElementDefinition).ExclusionCondition().Evaluate(link, ParentRunSpace, null, this, true, -1) > 0d;
    }

    /// <summary>
    /// Uses the fixed multiplier when one was parsed, else evaluates the expression for the link. A
    /// negative, NaN or positive-infinity weight is reported through ErrorReporter, and the same
    /// value is then returned; for example, -1 is reported and returned as -1.
    /// </summary>
    public double GetLinkCost(LinkElement2 link)
    {
      double weight = m_fixedWeightMultiplier ?? (double)((NetworkElement)ElementDefinition).WeightMultiplier().Evaluate(link, ParentRunSpace, null, this, true, -1);
      if (weight < 0d || double.IsNaN(weight) || double.IsPositiveInfinity(weight))
      {
        ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorNetworkInvalidShortestPathsWeightMultiplier(), weight, link.HierarchicalName));
      }
      return weight;
    }

    /// <summary>
    /// By the checks in GetShortestPathCost, identical ends count as having a path, while null or
    /// unknown ends do not.
    /// </summary>
    public bool HasPath(TransferNode from, TransferNode to)
    {
      return !double.IsNaN(GetShortestPathCost(from, to));
    }

    internal NetworkShortestPathsGraphType GraphType
    {
      get { return m_graphType; }
      private set { m_graphType = value; }
    }

    /// <summary>
    /// Immediate recomputes every node and raises the event if raiseEvent is set. Any other type
    /// acts only while the paths are dirty: it bumps UpdateCount, clears the flag and raises the
    /// event if asked.
    /// </summary>
    public void UpdatePaths(NetworkShortestPathsUpdateType updateType, bool raiseEvent = true)
    {
      if (updateType == NetworkShortestPathsUpdateType.Immediate)
      {
        foreach (ShortestPathNode node in m_nodes)
        {
          node.UpdateShortestPaths();
        }
        if (raiseEvent)
        {
          m_pathsChanged?.Invoke(this, EventArgs.Empty);
        }
      }
      else if (IsPathsDirty)
      {
        UpdateCount = UpdateCount + 1d;
        // Clearing the flag makes further deferred calls do nothing until something marks the
        // paths dirty again.
        SetPathsDirty(false);
        if (raiseEvent)
        {
          m_pathsChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    public void AddPathsChangedHandler(EventHandler handler)
    {
      m_pathsChanged += handler;
    }

    public void RemovePathsChangedHandler(EventHandler handler)
    {
      m_pathsChanged -= handler;
    }

    internal bool TieBreakerEnabled
    {
      get { return m_tieBreakerEnabled; }
      private set { m_tieBreakerEnabled = value; }
    }

    /// <summary>
    /// Created on first access and then returned on every call, so all users share one list.
    /// </summary>
    internal List<LinkElement2> LinkBuffer
    {
      get
      {
        if (m_linkBuffer == null)
        {
          m_linkBuffer = new List<LinkElement2>();
        }
        return m_linkBuffer;
      }
    }

    public double UpdateCount
    {
      get { return m_updateCount; }
      private set { m_updateCount = value; }
    }

    internal bool IsPathsDirty
    {
      get { return m_pathsDirty; }
    }

    internal void SetPathsDirty(bool value)
    {
      m_pathsDirty = value;
    }

    /// <summary>
    /// For each UpdateTriggers row whose event resolves, it acquires a pooled subscription with
    /// that row's condition (column 1) and update type (column 2). The assignment reference is
    /// resolved once for all rows. Without auto update, the network's UpdateEvent is also
    /// subscribed as an Immediate update with no condition and row -1.
    /// </summary>
    private void SubscribeUpdateTriggers()
    {
      if (ParentRunSpace == null)
      {
        return;
      }
      NetworkElement network = (NetworkElement)ElementDefinition;
      int count = network.UpdateTriggers().GetRowCount(this, ParentRunSpace, this);
      if (count > 0)
      {
        ItemReference reference = ElementResolver.ResolveAssignmentInElement(this, network.UpdateTriggers(), this);
        for (int index = 0; index < count; index++)
        {
          using (ResolutionScope scope = network.UpdateTriggers().CreateRowScope(index, this, ParentRunSpace, this, StatisticsOption.Option0))
          {
            EventSource eventSource = ElementResolver.ResolveEventByProperty(this, scope.CreateHandle<LogExpressions.EventDefinition>(0), index);
            if (eventSource == null)
            {
              continue;
            }
            ElementHandle<NumericExpression> condition = scope.CreateHandle<NumericExpression>(1);
            NetworkShortestPathsUpdateType updateType = (NetworkShortestPathsUpdateType)scope.CreateHandle<EnumGridProperty>(2).ResolveEnum(this, ParentRunSpace, index);
            if (m_subscriptions == null)
            {
              m_subscriptions = new List<PathSubscription>();
            }
            m_subscriptions.Add(GetRunContext().GetPathSubscriptionPool().Acquire(this, eventSource, condition, updateType, reference, index));
          }
        }
      }
      if (!m_autoUpdate)
      {
        EventSource updateEvent = ElementResolver.ResolveEvent(this, network.UpdateEvent());
        if (updateEvent != null)
        {
          if (m_subscriptions == null)
          {
            m_subscriptions = new List<PathSubscription>();
          }
          m_subscriptions.Add(GetRunContext().GetPathSubscriptionPool().Acquire(this, updateEvent, ElementHandle<NumericExpression>.Empty, NetworkShortestPathsUpdateType.Immediate, ItemReference.Empty, -1));
        }
      }
    }

    /// <summary>
    /// Returns every subscription to the pool and drops the list, so a second call does nothing.
    /// </summary>
    private void UnsubscribeUpdateTriggers()
    {
      if (m_subscriptions == null)
      {
        return;
      }
      foreach (PathSubscription subscription in m_subscriptions)
      {
        GetRunContext().GetPathSubscriptionPool().Release(subscription);
      }
      m_subscriptions = null;
    }

    /// <summary>
    /// The visit queue is the element's first state run space.
    /// </summary>
    public QueueState<IVisitRequest> VisitQueue
    {
      get { return (QueueState<IVisitRequest>)StateRunSpaces[0]; }
    }

    /// <summary>
    /// The entry leaves its queue before the request is told it was cancelled.
    /// </summary>
    private static void CancelVisitRequest(ExecutionContext context, QueueEntry<IVisitRequest> entry)
    {
      IVisitRequest request = entry.GetItem();
      entry.RemoveFromParentQueueState(false);
      request.NotifyVisitRequestCancelled();
    }

    /// <summary>
    /// Reference comparison excludes the visit queue from state statistics reporting; all other
    /// states go to the base class.
    /// </summary>
    public override bool ReportStateStatistics(StateInstance state)
    {
      if ((object)state == VisitQueue)
      {
        return false;
      }
      return base.ReportStateStatistics(state);
    }

    /// <summary>
    /// Order matters: GraphType must be known before m_autoUpdate is read, and m_autoUpdate must be
    /// set before SubscribeUpdateTriggers decides on the UpdateEvent subscription. The queue
    /// ranking is set before links are loaded.
    /// </summary>
    public override void Initialize(bool initializeProperties, bool initializeStatistics)
    {
      base.Initialize(initializeProperties, initializeStatistics);
      if (initializeProperties)
      {
        NetworkElement network = (NetworkElement)ElementDefinition;
        GraphType = (NetworkShortestPathsGraphType)network.ShortestPathsGraphType().GetEnumValue(this, ParentRunSpace);
        if (GraphType != NetworkShortestPathsGraphType.Static)
        {
          m_autoUpdate = network.AutoUpdate().ResolveBooleanValue(this, ParentRunSpace);
        }
        TieBreakerEnabled = (NetworkShortestPathsTieBreakerRule)network.TieBreakerRule().GetEnumValue(this, ParentRunSpace) == NetworkShortestPathsTieBreakerRule.Random;
        m_exclusionConditionEnabled = network.ExclusionCondition().Evaluate(this, ParentRunSpace) > 0d;
        double weightMultiplier;
        // A plain number such as "2.5" becomes the fixed multiplier; text that does not parse
        // leaves null, so the expression is evaluated per link.
        m_fixedWeightMultiplier = double.TryParse(network.WeightMultiplier().StringValue, out weightMultiplier) ? weightMultiplier : (double?)null;
        TurnaroundMethod = (NetworkTurnaroundMethod)network.TurnaroundMethod().GetEnumValue(this, ParentRunSpace);
        VisitQueue.SetRankingWithCallback(QueueRanking.FirstInFirstOut, null, CancelVisitRequest);
        InitializeLinks();
        SubscribeUpdateTriggers();
      }
      if (initializeStatistics)
      {
        VisitQueue.EnsureStatistics();
      }
    }

    /// <summary>
    /// Subscriptions are released before the base class clears the run space.
    /// </summary>
    public override void Clear(DisplayMode mode)
    {
      UnsubscribeUpdateTriggers();
      base.Clear(mode);
    }

    /// <summary>
    /// NetworkElementData implements INetworkRuntimeData, which lets RuntimeData cast the element
    /// data.
    /// </summary>
    protected override IElementData CreateElementData()
    {
      return new NetworkElementData(this);
    }

    internal INetworkRuntimeData RuntimeData
    {
      get { return (INetworkRuntimeData)GetElementData(); }
    }
  }
}
