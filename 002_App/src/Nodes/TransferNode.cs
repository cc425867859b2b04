/*
 * Runtime state of a transfer node. It admits traveling entities up to a traveler capacity, queues
 * the ones that cannot enter yet, routes entities on to the associated object's input, counts
 * occupancy and routed entities, and fires the node's interface processes. Admission runs
 * AcceptEntity, then TryEnterNode, then CanEnter; a refused entity is wrapped in a pooled
 * NodeTransferEntry and ranked in the entry queue. NotifyExited (through a single pending recheck
 * event) and a rise in capacity both run AdmitQueuedEntities again. Initialize sets up the node
 * input, queue rankings, counters and capacity, and nearest-node lookups are cached per facility
 * object level.
 */
using System;
using System.Collections.Generic;
using AddInLoading;
using Allocation;
using App.Collections;
using App.Experiments;
using App.Inventory;
using Bindings;
using Calendars;
using Constraints;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using PropertyGrid;
using Routing;
using Schedules;
using GalteZa;
using Storage;
using Tables;
using Textures;
using DataTable2;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ErrorReporter = Properties.ErrorReporter;

namespace Nodes;

internal class TransferNode : FixedObjectRunSpace
{
	/// <summary>
	/// The facility node definition this run space was built from. Capacity, ranking, exemption and
	/// travel-mode properties are all read from it.
	/// </summary>
	private readonly FacilityNode nodeDefinition;

	/// <summary>
	/// Rented once in the constructor and reused for every recheck; ScheduleQueueRecheck schedules
	/// it only while it is not already pending.
	/// </summary>
	private CalendarEvent queueRecheckEvent;

	private EventHandler<NodeOccupancyChangedEventArgs> occupancyChanged;

	/// <summary>
	/// Counts every entity in the node, including idle ones. numberIdle is the idle subset, which
	/// CanEnter subtracts before comparing with capacity.
	/// </summary>
	private int numberInNode;

	private int numberIdle;

	/// <summary>
	/// The capacity seen at the previous change. OnTravelerCapacityChanged compares against it so
	/// queued entities are admitted only when capacity goes up.
	/// </summary>
	private double lastTravelerCapacity;

	/// <summary>
	/// Counts entities whose flow enters this node. The sealed count is the part of this that
	/// NotifyFlowEntered marked sealed.
	/// </summary>
	private int numberRoutingIn;

	private int numberRoutingInSealed;

	private EventHandler<PathEventArgs> flowChanged;

	private NodeInput nodeInput;

	private StepSequence onEnteredProcess;

	private StepSequence onExitedProcess;

	private StepSequence onEnteredToAssociatedProcess;

	private StepSequence onEnteredFromAssociatedProcess;

	private StepSequence onEnteredParkingProcess;

	private StepSequence onExitedParkingProcess;

	/// <summary>
	/// These hold the results of UpdateNearestNodes and stay valid while nearestNodesLevel is not
	/// below the facility's object level.
	/// </summary>
	private TransferNode nearestNode;

	private TransferNode nearestInputNode;

	private TransferNode nearestOutputNode;

	private int nearestNodesLevel;

	/// <summary>
	/// Holds at most one path node per network. Registering a second path node for the same network
	/// throws from Dictionary.Add.
	/// </summary>
	private readonly Dictionary<NetworkRunSpace, ShortestPathNode> networkNodes = new Dictionary<NetworkRunSpace, ShortestPathNode>();

	public TransferNode(ObjectRunSpace parent, ModelRun run, IExportContext2 context)
		: base(parent, run, context)
	{
		nodeDefinition = ElementDefinition as FacilityNode;
		// The capacity state is watched so a raised capacity can admit waiting entities and a
		// negative value can be reported and clamped.
		GetCurrentTravelerCapacityState().AddSubscription(new RuleVisitor(OnTravelerCapacityChanged), default(StateInstance.NotificationScope?));
		queueRecheckEvent = run.GetEventPool().Rent();
		// The recheck event starts inactive with its callback already bound, and does nothing
		// until it is scheduled.
		queueRecheckEvent.SetActive(false);
		queueRecheckEvent.SetCallback(new TableRowHandler(OnQueueRecheck));
	}

	/// <summary>
	/// These getters read fixed slots of the element and state run-space arrays. Each cast throws
	/// InvalidCastException if its slot holds another type.
	/// </summary>
	public Station2 GetParkingStation()
	{
		return (Station2)ElementRunSpaces[1];
	}

	public QueueState<TransporterPickupRequest> GetRidePickupQueue()
	{
		return (QueueState<TransporterPickupRequest>)StateRunSpaces[5];
	}

	public QueueState<NodeTransferEntry> GetEntryQueue()
	{
		return (QueueState<NodeTransferEntry>)StateRunSpaces[6];
	}

	public IntegerCell GetCurrentTravelerCapacityState()
	{
		return (IntegerCell)StateRunSpaces[7];
	}

	internal void RegisterPathNode(ShortestPathNode pathNode)
	{
		networkNodes.Add(pathNode.GetNetwork(), pathNode);
	}

	internal void UnregisterPathNode(ShortestPathNode pathNode)
	{
		networkNodes.Remove(pathNode.GetNetwork());
	}

	internal ShortestPathNode FindPathNode(NetworkRunSpace network)
	{
		// A null network returns null before the dictionary lookup, which would throw on a null
		// key.
		if (network != null && networkNodes.TryGetValue(network, out var value))
		{
			return value;
		}
		return null;
	}

	internal ShortestPathNode GetGlobalNetworkPathNode()
	{
		return FindPathNode(CurrentFacilityRunSpace.GetGlobalNetwork());
	}

	/// <summary>
	/// When the entity can enter at once, the entry queue's statistics are cleared and nothing is
	/// queued. Otherwise the entity is marked as waiting, wrapped in a pooled entry, and ranked
	/// into the queue with the current time in hours.
	/// </summary>
	public void AcceptEntity(TravelingEntity entity, TokenRunSpace2 token)
	{
		if (TryEnterNode(entity, token))
		{
			GetEntryQueue().ClearStatistics();
			return;
		}
		if (token.TraceFlag)
		{
			string message = string.Format(ResourceStrings.TraceTransferStepEntityWaitingToTransferIntoNode(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
			token.traceMethod(token, ScopeKind.Scope0, message);
		}
		// The state is set before queueing because CanEnter treats a waiting entity as
		// eligible only when it is at the queue head.
		entity.SetTransitionState(Dorvetec.EntityLocationTransitionState.WaitingToTransferToNode);
		// The entry goes back to the run context's pool through NodeTransferEntry.Release, which
		// is called when the entity is admitted from the queue or when its queue entry is
		// cancelled.
		NodeTransferEntry entry = ((ElementRunSpace)this).GetRunContext().GetNodeTransferEntryPool().Acquire(token, entity, this);
		GetEntryQueue().InsertItemWithRank(((ElementRunSpace)this).GetRunContext().nodeTransferEntryPopulation.Acquire(entry), GetModelContext().CurrentHours());
	}

	private bool TryEnterNode(TravelingEntity entity, TokenRunSpace2 token)
	{
		return TryEnterNode(entity, token, null);
	}

	private bool TryEnterFromQueue(QueueEntry<NodeTransferEntry> queueEntry)
	{
		return TryEnterNode(queueEntry.GetItem().Entity, queueEntry.GetItem().TokenRunSpace, queueEntry);
	}

	/// <summary>
	/// Handles both new arrivals (queueEntry null) and the queue head. On success, a queued entry
	/// is removed from the queue and released before the entity enters the node.
	/// </summary>
	private bool TryEnterNode(TravelingEntity entity, TokenRunSpace2 token, QueueEntry<NodeTransferEntry> queueEntry)
	{
		using (PooledRunSpace runSpace = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(entity, this, ParentRunSpace, null))
		{
			// An entity counts as idle when the entry exemption condition gives a positive value; idle
			// entities bypass the capacity check below.
			entity.SetIdle(nodeDefinition.GetEntryExemptionConditionProperty().Evaluate(runSpace, ParentRunSpace) > 0.0);
		}
		// Idle entities skip CanEnter entirely, so they enter even when the node is full.
		if (entity.IsIdle() || CanEnter(entity))
		{
			if (queueEntry != null)
			{
				NodeTransferEntry entry = queueEntry.GetItem();
				GetEntryQueue().RemoveItem(queueEntry);
				entry.Release();
			}
			if (token.TraceFlag)
			{
				string message = string.Format(ResourceStrings.TraceTransferStepEntityTransferringIntoNode(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
				token.traceMethod(token, ScopeKind.Scope0, message);
			}
			entity.EnterNode(this);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Does nothing when the node has no associated input. Otherwise it clears any destination node
	/// and hands the entity to the input's logic element or queue source. For a container input it
	/// goes to the source input, or to the regulator's transfer queue when a regulator is given.
	/// </summary>
	public void RouteEntity(TokenRunSpace2 token, TravelingEntity entity, RegulatorNode regulator)
	{
		if (GetNodeInput() == null)
		{
			return;
		}
		if (token.TraceFlag)
		{
			string message = string.Format(ResourceStrings.TraceTransferStepEntityTransferringIntoNodeAssociatedObject(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, GetNodeInput().GetContext().HierarchicalName);
			token.traceMethod(token, ScopeKind.Scope0, message);
		}
		if (entity.HasDestinationFlag())
		{
			entity.DestinationNode = null;
		}
		// Logic types not listed here fall through without passing the entity anywhere.
		switch (GetNodeInput().GetLogicType())
		{
		case Dorvetec.DorvetecEnums.NodeInputLogicType.FacilityNode:
			GetNodeInput().GetLogicElement().AcceptEntity(entity, token);
			break;
		case Dorvetec.DorvetecEnums.NodeInputLogicType.ProcessStation:
			GetNodeInput().GetQueueSource().RequestEntry(entity, token);
			break;
		case Dorvetec.DorvetecEnums.NodeInputLogicType.Container:
			if (regulator == null)
			{
				GetNodeInput().GetSourceInput().EnterElement(entity, token);
			}
			else
			{
				regulator.EnqueueTransferWithNode(token, entity, Dorvetec.DorvetecEnums.TransferToType.FlowRegulator, GetNodeInput());
			}
			break;
		}
	}

	/// <summary>
	/// The checks run in a fixed order. First capacity, then an empty queue admits anyone. A
	/// waiting entity passes only as the queue head, and a newcomer may jump the queue only when
	/// the ranking puts it ahead of the head. Example: capacity 3 with 4 in the node, 1 of them
	/// idle, gives 4 minus 1 = 3, which is at least 3, so entry is refused.
	/// </summary>
	public bool CanEnter(TravelingEntity entity)
	{
		if (GetNumberInNode() - numberIdle >= GetCurrentTravelerCapacityState().ReadIntegerValue())
		{
			return false;
		}
		if (GetEntryQueue().NumberInQueue == 0)
		{
			return true;
		}
		if (entity.GetTransitionState() == Dorvetec.EntityLocationTransitionState.WaitingToTransferToNode)
		{
			return entity == GetEntryQueue().GetItemQueue().Head().GetItem().Entity;
		}
		// Ranking rules not listed fall to the default case and admit the newcomer.
		switch (GetEntryQueue().GetItemQueue().Ranking())
		{
		default:
			return true;
		case Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut:
			return false;
		case Dorvetec.DorvetecEnums.QueueRanking.LastInFirstOut:
			return true;
		case Dorvetec.DorvetecEnums.QueueRanking.SmallestValueFirst:
		case Dorvetec.DorvetecEnums.QueueRanking.LargestValueFirst:
			{
				using PooledRunSpace runSpace = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(entity, this, ParentRunSpace, null);
				double num = nodeDefinition.GetEntryRankingExpressionProperty().Evaluate(runSpace, ParentRunSpace);
				double num2 = GetEntryQueue().GetItemQueue().Head().GetRank();
				// Only a strictly better rank wins. With SmallestValueFirst and a head rank of 5,
				// a newcomer ranked 4 enters, while one ranked 5 must wait behind the head.
				return (GetEntryQueue().GetItemQueue().Ranking() == Dorvetec.DorvetecEnums.QueueRanking.SmallestValueFirst) ? (num < num2) : (num > num2);
			}
		}
	}

	/// <summary>
	/// Only raises a warning and blocks nothing. It fires when the entity's tail link and the
	/// requested link are both bidirectional and the tail link is blocked by the requested link.
	/// </summary>
	public void WarnOnTransferDeadlock(TokenRunSpace2 token, TravelingEntity entity, LinkElement2 link)
	{
		if (entity.GetTailLink() != null && entity.GetTailLink().LinkType() == Dorvetec.DorvetecEnums.LinkType.Bidirectional && link.LinkType() == Dorvetec.DorvetecEnums.LinkType.Bidirectional && entity.GetTailLink().IsBlockedBy(link))
		{
			token.runtimeWarningHandler(token.ParentRunSpace, new RuntimeWarning("TransferStep_PotentialTransferDeadlockDetectedAtNode"), token, ResourceStrings.Warning_TransferStep_PotentialTransferDeadlockDetectedAtNode_Heading, string.Format(ResourceStrings.Warning_TransferStep_PotentialTransferDeadlockDetectedAtNode_Content, HierarchicalName), null);
		}
	}

	/// <summary>
	/// Admits entities from the head in order and stops at the first head that cannot enter, so no
	/// entity further back overtakes a blocked head. A successful entry removes the head from the
	/// queue, so the loop moves on.
	/// </summary>
	public void AdmitQueuedEntities()
	{
		while (GetEntryQueue().NumberInQueue > 0)
		{
			QueueEntry<NodeTransferEntry> queueEntry = GetEntryQueue().GetItemQueue().Head();
			if (!TryEnterFromQueue(queueEntry))
			{
				break;
			}
		}
	}

	/// <summary>
	/// Scheduling only when the event is not already pending turns several exits at the same moment
	/// into one recheck.
	/// </summary>
	private void ScheduleQueueRecheck()
	{
		if (!queueRecheckEvent.IsScheduled())
		{
			GetModelContext().ScheduleNormalNow(queueRecheckEvent);
		}
	}

	private void OnQueueRecheck(CalendarEvent calendarEvent)
	{
		AdmitQueuedEntities();
	}

	/// <summary>
	/// The queue cancellation callback set in Initialize. It removes the entry and unsubscribes the
	/// token from the entity's transferring and transferred events. It then releases the token,
	/// clears the waiting state, tells the entity's station that the entity left, and returns the
	/// entry to the pool.
	/// </summary>
	private static void CancelQueuedEntry(ExecutionContext context, QueueEntry<NodeTransferEntry> queueEntry)
	{
		NodeTransferEntry entry = queueEntry.GetItem();
		queueEntry.RemoveFromParentQueueState(false);
		entry.Entity.GetTransferringEvent().UnsubscribeFor((ExecutionContext)entry.TokenRunSpace);
		entry.Entity.GetTransferredEvent().UnsubscribeFor((ExecutionContext)entry.TokenRunSpace);
		entry.TokenRunSpace.GetOwner().ReleaseToken(entry.TokenRunSpace);
		entry.Entity.SetTransitionState(Dorvetec.EntityLocationTransitionState.None);
		if (entry.Entity.GetStationRef() != null)
		{
			entry.Entity.GetStationRef().OnEntityLeft(entry.Entity);
		}
		entry.Release();
	}

	/// <summary>
	/// The entity's idle flag at entry decides whether numberIdle also goes up.
	/// </summary>
	internal void NotifyEntered(TravelingEntity entity)
	{
		numberInNode++;
		if (entity.IsIdle())
		{
			numberIdle++;
		}
		this.occupancyChanged?.Invoke(this, new NodeOccupancyChangedEventArgs(entity, Dorvetec.Nodes.NodeOccupancyChangeType.EnteredNode));
	}

	/// <summary>
	/// The decrement follows the caller's wasIdle flag. That flag must match the idle state counted
	/// in NotifyEntered, or numberIdle stops matching the idle entities actually present.
	/// </summary>
	internal void NotifyExited(TravelingEntity entity, bool wasIdle)
	{
		numberInNode--;
		if (wasIdle)
		{
			numberIdle--;
		}
		// With infinite capacity no entity waits for space, so no recheck is scheduled.
		if (GetCurrentTravelerCapacityState().Operations() < double.PositiveInfinity)
		{
			ScheduleQueueRecheck();
		}
		this.occupancyChanged?.Invoke(this, new NodeOccupancyChangedEventArgs(entity, Dorvetec.Nodes.NodeOccupancyChangeType.ExitedNode));
	}

	/// <summary>
	/// Adds the handler without a lock. Delegate.Combine is retried with CompareExchange until no
	/// other thread has replaced the delegate in between, the usual pattern for thread-safe event
	/// accessors.
	/// </summary>
	public void AddOccupancyChangedHandler(EventHandler<NodeOccupancyChangedEventArgs> handler)
	{
		EventHandler<NodeOccupancyChangedEventArgs> eventHandler = occupancyChanged;
		EventHandler<NodeOccupancyChangedEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<NodeOccupancyChangedEventArgs> value = (EventHandler<NodeOccupancyChangedEventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref occupancyChanged, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	/// <summary>
	/// Uses the same compare-and-swap loop as the add method, with Delegate.Remove.
	/// </summary>
	public void RemoveOccupancyChangedHandler(EventHandler<NodeOccupancyChangedEventArgs> handler)
	{
		EventHandler<NodeOccupancyChangedEventArgs> eventHandler = occupancyChanged;
		EventHandler<NodeOccupancyChangedEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<NodeOccupancyChangedEventArgs> value = (EventHandler<NodeOccupancyChangedEventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref occupancyChanged, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	public int GetNumberInNode()
	{
		return numberInNode;
	}

	public int GetNumberIdle()
	{
		return numberIdle;
	}

	/// <summary>
	/// Only the parking station triggers the parking processes; other stations are ignored here.
	/// </summary>
	internal override void NotifyEntityEnteredStation(TravelingEntity entity, Station2 station)
	{
		if (station == GetParkingStation())
		{
			FireEnteredParkingProcess(entity);
		}
	}

	internal override void NotifyEntityExitedStation(TravelingEntity entity, Station2 station)
	{
		if (station == GetParkingStation())
		{
			FireExitedParkingProcess(entity);
		}
	}

	/// <summary>
	/// A negative capacity is reported as a warning and reset to 0. Queued entities are admitted
	/// only when capacity rises above the last value seen: going from 2 to 3 admits, going from 3
	/// to 2 does not.
	/// </summary>
	private void OnTravelerCapacityChanged(StateInstance state)
	{
		if (GetCurrentTravelerCapacityState().Operations() < 0.0)
		{
			runtimeWarningHandler(ParentRunSpace, new RuntimeWarning("Node_InvalidTravelerCapacityAssignment"), null, string.Format(ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedHeading, GetCurrentTravelerCapacityState().GetHierarchicalName(), GetCurrentTravelerCapacityState().Operations()), ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedContent, null);
			GetCurrentTravelerCapacityState().SetDoubleIfChanged(0.0);
		}
		bool flag = GetCurrentTravelerCapacityState().Operations() > lastTravelerCapacity;
		lastTravelerCapacity = GetCurrentTravelerCapacityState().Operations();
		if (flag)
		{
			AdmitQueuedEntities();
		}
	}

	/// <summary>
	/// These three getters evaluate the definition's property for each entity in a pooled run space
	/// scoped to that entity and this node, then cast the result to the enum.
	/// </summary>
	public Dorvetec.DorvetecEnums.NodeOutboundTravelMode GetOutboundTravelMode(TravelingEntity entity)
	{
		using PooledRunSpace runSpace = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(entity, this, ParentRunSpace, null);
		return (Dorvetec.DorvetecEnums.NodeOutboundTravelMode)(object)nodeDefinition.GetOutboundTravelModeProperty().GetEnumValue(runSpace, ParentRunSpace);
	}

	public Dorvetec.DorvetecEnums.NodeOutputFlowStrategy GetOutputFlowStrategy(TravelingEntity entity)
	{
		using PooledRunSpace runSpace = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(entity, this, ParentRunSpace, null);
		return (Dorvetec.DorvetecEnums.NodeOutputFlowStrategy)(object)nodeDefinition.GetOutputFlowControlModeProperty().GetEnumValue(runSpace, ParentRunSpace);
	}

	public Dorvetec.DorvetecEnums.NodeSplitAllocationRule GetSplitAllocationRule(TravelingEntity entity)
	{
		using PooledRunSpace runSpace = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(entity, this, ParentRunSpace, null);
		return (Dorvetec.DorvetecEnums.NodeSplitAllocationRule)(object)nodeDefinition.GetFlowSplitAllocationRuleProperty().GetEnumValue(runSpace, ParentRunSpace);
	}

	public int GetRoutingInCount()
	{
		return numberRoutingIn;
	}

	private void SetRoutingInCount(int value)
	{
		numberRoutingIn = value;
	}

	public int GetSealedRoutingInCount()
	{
		return numberRoutingInSealed;
	}

	private void SetSealedRoutingInCount(int value)
	{
		numberRoutingInSealed = value;
	}

	/// <summary>
	/// UsesDefaultCostCenter returns false when there is no node input. The short-circuit therefore
	/// keeps GetNodeInput().GetContext() from running on null. A sealed entity also raises the
	/// sealed count before the input is refreshed and flow listeners are told.
	/// </summary>
	internal void NotifyFlowEntered(TravelingEntity entity)
	{
		int count = this.GetRoutingInCount();
		this.SetRoutingInCount(count + 1);
		entity.SetSealed(UsesDefaultCostCenter() && entity.CanTransferTo(GetNodeInput().GetContext()));
		if (entity.IsSealed())
		{
			count = this.GetSealedRoutingInCount();
			this.SetSealedRoutingInCount(count + 1);
		}
		GetNodeInput()?.RefreshValue();
		flowChanged?.Invoke(this, new PathEventArgs(this, entity, true));
	}

	/// <summary>
	/// Reverses NotifyFlowEntered and clears the sealed flag, so the next entry works it out again.
	/// </summary>
	internal void NotifyFlowExited(TravelingEntity entity)
	{
		int count = this.GetRoutingInCount();
		this.SetRoutingInCount(count - 1);
		if (entity.IsSealed())
		{
			count = this.GetSealedRoutingInCount();
			this.SetSealedRoutingInCount(count - 1);
			entity.SetSealed(false);
		}
		GetNodeInput()?.RefreshValue();
		flowChanged?.Invoke(this, new PathEventArgs(this, entity, false));
	}

	/// <summary>
	/// A negative expected operation time is reported with its value in display time units, but it
	/// is still returned.
	/// </summary>
	internal double ComputeFlowLimit(TravelingEntity entity)
	{
		using PooledRunSpace runSpace = ((ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(entity, this, ParentRunSpace, null);
		double num = (double)nodeDefinition.GetSequenceExpectedOperationTimeProperty().EvaluateValue(runSpace, runSpace.ParentRunSpace, true);
		if (num < 0.0)
		{
			ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorNegativeValueException(), ((ElementRunSpace)this).GetRunContext().ScaleToDisplayUnits(num, Dorvetec.DorvetecEnums.UnitType.Time).ToString(), ((ElementRunSpace)this).GetRunContext().GetDisplayUnitName(Dorvetec.DorvetecEnums.UnitType.Time) + " ", nodeDefinition.GetSequenceExpectedOperationTimeProperty().GetHierarchicalName()));
		}
		return num;
	}

	public void AddFlowChangedHandler(EventHandler<PathEventArgs> handler)
	{
		EventHandler<PathEventArgs> eventHandler = flowChanged;
		EventHandler<PathEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<PathEventArgs> value = (EventHandler<PathEventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref flowChanged, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	public void RemoveFlowChangedHandler(EventHandler<PathEventArgs> handler)
	{
		EventHandler<PathEventArgs> eventHandler = flowChanged;
		EventHandler<PathEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<PathEventArgs> value = (EventHandler<PathEventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref flowChanged, value, eventHandler2);
		}
		while ((object)eventHandler != eventHandler2);
	}

	public NodeInput GetNodeInput()
	{
		return nodeInput;
	}

	private void SetNodeInput(NodeInput value)
	{
		nodeInput = value;
	}

	/// <summary>
	/// True only when a node input exists and is satisfied; RefreshesCostCenter does the same with
	/// IsPending.
	/// </summary>
	public bool UsesDefaultCostCenter()
	{
		if (GetNodeInput() != null)
		{
			return GetNodeInput().IsSatisfied();
		}
		return false;
	}

	public bool RefreshesCostCenter()
	{
		if (GetNodeInput() != null)
		{
			return GetNodeInput().IsPending();
		}
		return false;
	}

	/// <summary>
	/// After the base caching, resolves each interface process to this node's StepSequence run
	/// space. A process that is not defined, or that is not a StepSequence, leaves its field null,
	/// and the matching Fire method then does nothing.
	/// </summary>
	protected override void CacheInterfaceProcessRunSpaces()
	{
		base.CacheInterfaceProcessRunSpaces();
		Storage.ObjectDefinition objectDefinition = ElementDefinition.definition as Storage.ObjectDefinition;
		ProcessElement onEntered = objectDefinition.GetInterfaceProcess(Dorvetec.Containers.NodeInterfaceProcess.OnEntered);
		onEnteredProcess = ((ModelElement)onEntered)?.FindRunSpace(this) as StepSequence;
		ProcessElement onExited = objectDefinition.GetInterfaceProcess(Dorvetec.Containers.NodeInterfaceProcess.OnExited);
		onExitedProcess = ((ModelElement)onExited)?.FindRunSpace(this) as StepSequence;
		ProcessElement onEnteredToAssociated = objectDefinition.GetInterfaceProcess(Dorvetec.Containers.NodeInterfaceProcess.OnEnteredToAssociatedObject);
		onEnteredToAssociatedProcess = ((ModelElement)onEnteredToAssociated)?.FindRunSpace(this) as StepSequence;
		ProcessElement onEnteredFromAssociated = objectDefinition.GetInterfaceProcess(Dorvetec.Containers.NodeInterfaceProcess.OnEnteredFromAssociatedObject);
		onEnteredFromAssociatedProcess = ((ModelElement)onEnteredFromAssociated)?.FindRunSpace(this) as StepSequence;
		ProcessElement onEnteredParking = objectDefinition.GetInterfaceProcess(Dorvetec.Containers.NodeInterfaceProcess.OnEnteredParking);
		onEnteredParkingProcess = ((ModelElement)onEnteredParking)?.FindRunSpace(this) as StepSequence;
		ProcessElement onExitedParking = objectDefinition.GetInterfaceProcess(Dorvetec.Containers.NodeInterfaceProcess.OnExitedParking);
		onExitedParkingProcess = ((ModelElement)onExitedParking)?.FindRunSpace(this) as StepSequence;
	}

	/// <summary>
	/// Each Fire method runs its process only when the run space exists and ResolvesToAlternate
	/// returns true.
	/// </summary>
	internal void FireEnteredProcess(TravelingEntity entity)
	{
		if (onEnteredProcess != null && onEnteredProcess.ResolvesToAlternate())
		{
			onEnteredProcess.ExecuteEntity(entity, null, null, null, null, default(ColumnValue), false, false);
		}
	}

	internal void FireExitedProcess(TravelingEntity entity)
	{
		if (onExitedProcess != null && onExitedProcess.ResolvesToAlternate())
		{
			onExitedProcess.ExecuteEntity(entity, null, null, null, null, default(ColumnValue), false, false);
		}
	}

	internal bool HasEnteredToAssociatedProcess()
	{
		return onEnteredToAssociatedProcess != null;
	}

	internal void FireEnteredToAssociatedProcess(TravelingEntity entity)
	{
		if (onEnteredToAssociatedProcess != null && onEnteredToAssociatedProcess.ResolvesToAlternate())
		{
			onEnteredToAssociatedProcess.ExecuteEntity(entity, null, null, null, null, default(ColumnValue), false, false);
		}
	}

	internal bool HasEnteredFromAssociatedProcess()
	{
		return onEnteredFromAssociatedProcess != null;
	}

	internal void FireEnteredFromAssociatedProcess(TravelingEntity entity)
	{
		if (onEnteredFromAssociatedProcess != null && onEnteredFromAssociatedProcess.ResolvesToAlternate())
		{
			onEnteredFromAssociatedProcess.ExecuteEntity(entity, null, null, null, null, default(ColumnValue), false, false);
		}
	}

	internal void FireEnteredParkingProcess(TravelingEntity entity)
	{
		if (onEnteredParkingProcess != null && onEnteredParkingProcess.ResolvesToAlternate())
		{
			onEnteredParkingProcess.ExecuteEntity(entity, null, null, null, null, default(ColumnValue), false, false);
		}
	}

	internal void FireExitedParkingProcess(TravelingEntity entity)
	{
		if (onExitedParkingProcess != null && onExitedParkingProcess.ResolvesToAlternate())
		{
			onExitedParkingProcess.ExecuteEntity(entity, null, null, null, null, default(ColumnValue), false, false);
		}
	}

	/// <summary>
	/// A node with links attached may only be moved with the Assign mode; any other mode throws.
	/// </summary>
	public override void SetLocation(LocationData location, ObjectRunSpace.LocationMode mode)
	{
		if (nodeDefinition.CountAllLinks() > 0 && mode != ObjectRunSpace.LocationMode.Assign)
		{
			throw new NotSupportedException("Nodes with links attached cannot change position at runtime.");
		}
		base.SetLocation(location, mode);
	}

	/// <summary>
	/// The cache is recomputed only when the facility's object level has risen past the level
	/// recorded at the last update.
	/// </summary>
	public TransferNode GetNearestNode()
	{
		if (this.nearestNodesLevel < CurrentFacilityRunSpace.GetObjectLevel())
		{
			UpdateNearestNodes();
		}
		return nearestNode;
	}

	public TransferNode GetNearestInputNode()
	{
		if (this.nearestNodesLevel < CurrentFacilityRunSpace.GetObjectLevel())
		{
			UpdateNearestNodes();
		}
		return nearestInputNode;
	}

	public TransferNode GetNearestOutputNode()
	{
		if (this.nearestNodesLevel < CurrentFacilityRunSpace.GetObjectLevel())
		{
			UpdateNearestNodes();
		}
		return nearestOutputNode;
	}

	/// <summary>
	/// Scans every facility node by squared distance; no square root is needed just to compare. It
	/// skips this node and any node that shares this node's input context. Input candidates are
	/// nodes that use the default cost center, and output candidates are nodes that do not but
	/// refresh it. Example: an offset of (3,4,0) gives 25.
	/// </summary>
	private void UpdateNearestNodes()
	{
		nearestNode = null;
		nearestInputNode = null;
		nearestOutputNode = null;
		// The NaN start values are never compared, because each test checks the null reference
		// first.
		double num = double.NaN;
		double num2 = double.NaN;
		double num3 = double.NaN;
		foreach (TransferNode item in CurrentFacilityRunSpace.NodeRunSpaces)
		{
			if ((object)item == this || (GetNodeInput() != null && item.GetNodeInput() != null && (object)item.GetNodeInput().GetContext() == GetNodeInput().GetContext()))
			{
				continue;
			}
			Direction3D offset = Location - item.Location;
			double num4 = offset.X * offset.X + offset.Y * offset.Y + offset.Z * offset.Z;
			if (nearestNode == null || num4 < num)
			{
				nearestNode = item;
				num = num4;
			}
			if (item.UsesDefaultCostCenter())
			{
				if (nearestInputNode == null || num4 < num2)
				{
					nearestInputNode = item;
					num2 = num4;
				}
			}
			else if (item.RefreshesCostCenter() && (nearestOutputNode == null || num4 < num3))
			{
				nearestOutputNode = item;
				num3 = num4;
			}
		}
		// Storing the level lets the getters reuse these results until the object level rises
		// again.
		nearestNodesLevel = CurrentFacilityRunSpace.GetObjectLevel();
	}

	protected override IElementData CreateElementData()
	{
		return new TransferNodeRuntimeData(this);
	}

	public INodeRuntimeData GetNodeRuntimeData()
	{
		return ((ElementRunSpace)this).GetElementData() as INodeRuntimeData;
	}

	/// <summary>
	/// With initialize set, runtime state is reset; with initializeRuntimePass set, queue
	/// statistics are ensured. Both may be set in one call.
	/// </summary>
	public override void Initialize(bool initialize, bool initializeRuntimePass)
	{
		base.Initialize(initialize, initializeRuntimePass);
		if (initialize)
		{
			if (nodeDefinition.ReferencedObject != null && nodeDefinition.ParentObject != null)
			{
				// A node input is created only when the definition has both a referenced object
				// and a parent object. It wraps the parent object's run space.
				SetNodeInput(new NodeInput(this, ((ModelElement)nodeDefinition.ParentObject).FindRunSpace(ParentRunSpace) as FixedObjectRunSpace));
			}
			GetRidePickupQueue().SetRanking(Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut, null);
			// The cancel callback is stored in a static field, so every node shares one delegate
			// instead of allocating a new one on each Initialize.
			GetEntryQueue().SetRankingWithCallback((Dorvetec.DorvetecEnums.QueueRanking)nodeDefinition.GetEntryRankingRuleProperty().GetEnumValue(this, ParentRunSpace), nodeDefinition.GetEntryRankingExpressionProperty(), TransferCallbackCache.transferCallback ?? (TransferCallbackCache.transferCallback = CancelQueuedEntry));
			numberInNode = 0;
			numberIdle = 0;
			this.SetRoutingInCount(0);
			this.SetSealedRoutingInCount(0);
			// Capacity is floored to a whole number, so 2.7 becomes 2. It is also stored as the
			// last value seen, so a later increase can be detected.
			double num = Math.Floor(nodeDefinition.GetInitialTravelerCapacityProperty().Evaluate(this, ParentRunSpace));
			lastTravelerCapacity = num;
			GetCurrentTravelerCapacityState().SetDoubleValue(num);
		}
		if (initializeRuntimePass)
		{
			GetRidePickupQueue().EnsureStatistics();
			GetEntryQueue().EnsureStatistics();
		}
	}

	/// <summary>
	/// Unschedules the pending queue recheck and stops the node input from listening, then runs the
	/// base clear.
	/// </summary>
	public override void Clear(DisplayMode mode)
	{
		if (mode != DisplayMode.Mode3 || mode != default(DisplayMode))
		{
			((ElementRunSpace)this).GetRunContext().Clock().Unschedule(queueRecheckEvent);
			GetNodeInput()?.StopListening();
		}
		base.Clear(mode);
	}

	/// <summary>
	/// Holds the one shared queue-cancellation delegate assigned in Initialize.
	/// </summary>
	private static class TransferCallbackCache
	{
		public static Action<ExecutionContext, QueueEntry<NodeTransferEntry>> transferCallback;
	}
}
