/*
 * Defines a routing-group model element in three layers: a definition that declares its editable
 * properties, one route request queue state and one event; an element that binds the matching
 * property instances by position; and a run space that holds per-run state. At run time, transfer
 * requests enter the route request queue through EnqueueRouteRequest, which schedules a pooled
 * update event. When that event fires, TrySelectRouteRequests walks the queue, asks each request
 * to retry its candidates, and hands one chosen request a destination on each pass. When the
 * dynamic selection rule evaluates to 1, per-node selection slots collect candidate entries and a
 * selector picks among them across nodes. Optional add-on processes can stop evaluation and
 * confirmation, and failed confirmations are kept as blocked entity-node pairs until the next
 * search reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dorvetec.DorvetecEnums;
using AddInLoading;
using AllocationModel;
using App.Experiments;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using PeriodicStatistics;
using Properties;
using Properties2;
using PropertyGrid;
using Routing;
using Scheduling;
using Steps2;
using Storage;
using Tables;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using TransferRequest = App.Experiments.TransferRequest;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;
using PooledRunSpace = DataTable2.PooledRunSpace;

namespace App.Inventory
{
	/// <summary>
	/// Declares the element's properties, its route request queue and its AssigningDestination
	/// event; GetPropertyForLoad maps property names found in older saved files to the current
	/// names.
	/// </summary>
	internal class RoutingGroupDefinition : ElementDefinition
	{
		/// <summary>
		/// The properties are added to the root group at the end of this constructor in the same
		/// order that RoutingGroupElement.BindPropertyInstanceReferences casts them; changing one
		/// order without the other makes those casts read the wrong instance.
		/// </summary>
		public RoutingGroupDefinition(ServiceContainer services) : base("RoutingGroup", services)
		{
			//Authorship section:
			this.SetDescription(ResourceStrings.ElementDescriptionRoutingGroup);

			//Structure section:
			NodeListPropertyDefinition nodeListNameProperty = new NodeListPropertyDefinition("DestinationNodeListName")
			{
				DisplayName = ResourceStrings.RoutingGroup_DestinationNodeListName_DisplayName,
				Description = ResourceStrings.RoutingGroup_DestinationNodeListName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = String.Empty,
				RequiredValue = false
			};

			// The selected value becomes the queue's ranking rule in
			// RoutingGroupRunSpace.Initialize.
			EnumProperty rankingRuleProperty = new EnumProperty("RouteRequestRankingRule", typeof(QueueRanking))
			{
				DisplayName = ResourceStrings.RoutingGroup_RouteRequestRankingRule_DisplayName,
				Description = ResourceStrings.RoutingGroup_RouteRequestRankingRule_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = QueueRanking.FirstInFirstOut.ToString()
			};

			// Ranking expression used by the queue together with the ranking rule; it is passed to
			// SetRankingWithCallback in Initialize.
			ExpressionProperty expressionProperty = new ExpressionProperty("RouteRequestRankingExpression")
			{
				DisplayName = ResourceStrings.RoutingGroup_RouteRequestRankingExpression_DisplayName,
				Description = ResourceStrings.RoutingGroup_RouteRequestRankingExpression_Description,
				ParentProperty = rankingRuleProperty,
				DefaultString = "Entity.Priority"
			};
			// Ties this expression to the ranking rule through a GreaterThan switch with value 1,
			// so its relevance depends on the rule's numeric value rather than being fixed.
			expressionProperty.SwitchProperty = rankingRuleProperty;
			expressionProperty.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
			expressionProperty.SetSwitchValue(1d);
			expressionProperty.RequiredValue = false;

			// RoutingGroupRunSpace.Initialize creates per-node selection slots only when this rule
			// evaluates to the number 1; any other value keeps the plain queue-order search.
			SelectionRuleProperty dynamicSelectionRuleProperty = new SelectionRuleProperty("RouteRequestDynamicSelectionRule")
			{
				DisplayName = ResourceStrings.RoutingGroup_RouteRequestDynamicSelectionRule_DisplayName,
				Description = ResourceStrings.RoutingGroup_RouteRequestDynamicSelectionRule_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic
			};

			// None of the four process references below accept input arguments or return values;
			// Initialize resolves each one to a step sequence, and a missing reference stays null
			// at run time.
			ElementReferenceProperty onPreQueueSearchProcessProperty = new ElementReferenceProperty("OnStartingRouteRequestQueueSearchProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.RoutingGroup_OnStartingRouteRequestQueueSearchProcess_DisplayName,
				Description = ResourceStrings.RoutingGroup_OnStartingRouteRequestQueueSearchProcess_Description,
				CategoryName = ResourceStrings.CategoryName_AddOnProcessTriggers,
				DefaultString = String.Empty,
				RequiredValue = false,
				allowProcessInputArguments = false,
				allowProcessReturnValues = false
			};

			// The resolved process becomes _evaluatingProcess, which both gates
			// TrySelectRouteRequests and decides CanUseDestination.
			ElementReferenceProperty onEvaluateRequestProcessProperty = new ElementReferenceProperty("OnEvaluatingRouteRequestProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.RoutingGroup_OnEvaluatingRouteRequestProcess_DisplayName,
				Description = ResourceStrings.RoutingGroup_OnEvaluatingRouteRequestProcess_Description,
				CategoryName = ResourceStrings.CategoryName_AddOnProcessTriggers,
				DefaultString = String.Empty,
				RequiredValue = false,
				allowProcessInputArguments = false,
				allowProcessReturnValues = false
			};

			// The resolved process becomes _confirmingProcess; a false result in
			// TryConfirmDestination records a blocked entity-node pair.
			ElementReferenceProperty onConfirmingDestinationProcessProperty = new ElementReferenceProperty(
				"OnConfirmingDestinationAssignmentProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.RoutingGroup_OnConfirmingDestinationAssignmentProcess_DisplayName,
				Description = ResourceStrings.RoutingGroup_OnConfirmingDestinationAssignmentProcess_Description,
				CategoryName = ResourceStrings.CategoryName_AddOnProcessTriggers,
				DefaultString = String.Empty,
				RequiredValue = false,
				allowProcessInputArguments = false,
				allowProcessReturnValues = false
			};

			// The resolved process runs last in AssignDestination, with the chosen node as its
			// second argument.
			ElementReferenceProperty onAssignedDestinationProcessProperty = new ElementReferenceProperty("OnAssignedDestinationProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.RoutingGroup_OnAssignedDestinationProcess_DisplayName,
				Description = ResourceStrings.RoutingGroup_OnAssignedDestinationProcess_Description,
				CategoryName = ResourceStrings.CategoryName_AddOnProcessTriggers,
				DefaultString = String.Empty,
				RequiredValue = false,
				allowProcessInputArguments = false,
				allowProcessReturnValues = false
			};

			// Each row pairs an event name with a condition; Initialize turns every row whose
			// event resolves into a ConnectionBinding.
			RepeatingPropertyDefinition selectRequestsTriggers = new RepeatingPropertyDefinition("EvaluateRouteRequestsTriggers", this)
			{
				DisplayName = ResourceStrings.RoutingGroup_EvaluateRouteRequestsTriggers_DisplayName,
				Description = ResourceStrings.RoutingGroup_EvaluateRouteRequestsTriggers_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				RequiredValue = false
			};
			// The two row properties take this group's Name as their CategoryName, which places
			// them under this expanded group.
			PropertyGroup selectRequestsExpanded = new PropertyGroup()
			{
				Name = ResourceStrings.CategoryName_EvaluateRouteRequestsTrigger,
				Description = ResourceStrings.CategoryName_EvaluateRouteRequestsTrigger,
				InitiallyExpanded = true
			};
			selectRequestsTriggers.Definitions.AddGroup(selectRequestsExpanded);

			StringProperty entitySelectRequestsTriggeringEventNameProperty = new StringProperty("EvaluateRouteRequestsTriggeringEventName")
			{
				DisplayName = ResourceStrings.RoutingGroup_EvaluateRouteRequestsTriggeringEventName_DisplayName,
				Description = ResourceStrings.RoutingGroup_EvaluateRouteRequestsTriggeringEventName_Description,
				CategoryName = selectRequestsExpanded.Name,
				DefaultString = String.Empty,
				RequiredValue = false
			};

			ExpressionProperty selectRequestsTriggerConditionProperty = new ExpressionProperty("EvaluateRouteRequestsTriggerCondition")
			{
				DisplayName = ResourceStrings.RoutingGroup_EvaluateRouteRequestsTriggerCondition_DisplayName,
				Description = ResourceStrings.RoutingGroup_EvaluateRouteRequestsTriggerCondition_Description,
				CategoryName = selectRequestsExpanded.Name,
				DefaultString = String.Empty,
				RequiredValue = false,
			};

			// Row order matters: Initialize reads the event name as row handle 0 and the condition
			// as row handle 1.
			selectRequestsTriggers.Definitions.Add(entitySelectRequestsTriggeringEventNameProperty);
			selectRequestsTriggers.Definitions.Add(selectRequestsTriggerConditionProperty);

			// The run space checks whether this property still equals its default string; when it
			// does, IsNodeAvailable skips evaluating the expression and calls the station-space
			// check directly.
			ExpressionProperty destinationBlockedCondition = new ExpressionProperty("DestinationBlockedCondition")
			{
				DisplayName = ResourceStrings.RoutingGroup_DestinationBlockedCondition_DisplayName,
				Description = ResourceStrings.RoutingGroup_DestinationBlockedCondition_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "Candidate.Node.AssociatedStation != Nothing && Candidate.Node.AssociatedStationHasSpaceFor(Entity) == False",
				RequiredValue = false,
				SupportForeignStates = true,
			};

			// Root order: node list, ranking rule, ranking expression, selection rule, four
			// processes, triggers, blocked condition.
			this.GetRootPropertyGroup().Add(nodeListNameProperty);
			this.GetRootPropertyGroup().Add(rankingRuleProperty);
			this.GetRootPropertyGroup().Add(expressionProperty);
			this.GetRootPropertyGroup().Add(dynamicSelectionRuleProperty);
			this.GetRootPropertyGroup().Add(onPreQueueSearchProcessProperty);
			this.GetRootPropertyGroup().Add(onEvaluateRequestProcessProperty);
			this.GetRootPropertyGroup().Add(onConfirmingDestinationProcessProperty);
			this.GetRootPropertyGroup().Add(onAssignedDestinationProcessProperty);
			this.GetRootPropertyGroup().Add(selectRequestsTriggers);
			this.GetRootPropertyGroup().Add(destinationBlockedCondition);

			//Storage section:
			QueueStateDefinition<TransferRequest> routeRequestQueue = new QueueStateDefinition<TransferRequest>("RouteRequestQueue", Dorvetec.Containers.QueueStateType.RoutingGroupRouteRequestQueue)
			{
				Description = ResourceStrings.RoutingGroup_RouteRequestQueue_Description
			};
			// RequeueRouteRequest removes entries directly from this queue.
			routeRequestQueue.CanRemove = true;

			// The run space reads this state as StateRunSpaces[0], so it must remain the first
			// appended state.
			this.GetStates().AppendState(routeRequestQueue);

			//Behavior section:
			Recording.EventDefinition assigningDestinationProcessTrigger = new Recording.EventDefinition(
				"AssigningDestination", false)
			{
				Description = ResourceStrings.RoutingGroup_AssigningDestination_Event_Description
			};
			// This is the only event added here; the run space reads it as EventRunSpaces[0] and
			// raises it in AssignDestination.
			this.GetEvents().AddEvent(assigningDestinationProcessTrigger);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new RoutingGroupElement(this, name, ElementScope.Private);
		}

		public static RoutingGroupElement CreateElement(string name, ServiceContainer services)
		{
			return (RoutingGroupElement)ElementDefinition.GetCachedDefinition(typeof(RoutingGroupDefinition), services).CreateInstance(name);
		}

		public override Type ElementType { get { return typeof(RoutingGroupElement); } }
		public override Type RunSpaceType { get { return typeof(RoutingGroupRunSpace); } }

		/// <summary>
		/// Each rename applies only to files older than the version given in its test. For example,
		/// a version-100 file naming "NodeListName" maps to DestinationNodeListName, while a
		/// version-120 file passes that name on to the base lookup.
		/// </summary>
		public override PropertyDefinition GetPropertyForLoad(string PropertyName, XmlReadContext context)
		{
			if ((context.GetFileVersion() < 44) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "RankingRule"))
			{
				return this.GetRootPropertyGroup().FindProperty("RouteRequestRankingRule", FactoryFlag.Flag0);
			}
			if ((context.GetFileVersion() < 44) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "RankingExpression"))
			{
				return this.GetRootPropertyGroup().FindProperty("RouteRequestRankingExpression", FactoryFlag.Flag0);
			}
			if ((context.GetFileVersion() < 45) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "BlockedCondition"))
			{
				return this.GetRootPropertyGroup().FindProperty("DestinationBlockedCondition", FactoryFlag.Flag0);
			}
			if ((context.GetFileVersion() < 118) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "NodeListName"))
			{
				return this.GetRootPropertyGroup().FindProperty("DestinationNodeListName", FactoryFlag.Flag0);
			}
			if ((context.GetFileVersion() < 119) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "SelectRouteRequestsTriggers"))
			{
				return this.GetRootPropertyGroup().FindProperty("EvaluateRouteRequestsTriggers", FactoryFlag.Flag0);
			}
			if ((context.GetFileVersion() < 119) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "SelectRouteRequestsTriggeringEventName"))
			{
				// The two trigger sub-properties live inside the repeating definition, so they are
				// looked up through it rather than in the root group.
				RepeatingPropertyDefinition advancedTriggerProp = this.GetRootPropertyGroup().FindProperty("EvaluateRouteRequestsTriggers", FactoryFlag.Flag0) as RepeatingPropertyDefinition;
				return advancedTriggerProp.Definitions.FindProperty("EvaluateRouteRequestsTriggeringEventName", FactoryFlag.Flag0);
			}
			if ((context.GetFileVersion() < 119) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "SelectRouteRequestsTriggerCondition"))
			{
				RepeatingPropertyDefinition advancedTriggerProp = this.GetRootPropertyGroup().FindProperty("EvaluateRouteRequestsTriggers", FactoryFlag.Flag0) as RepeatingPropertyDefinition;
				return advancedTriggerProp.Definitions.FindProperty("EvaluateRouteRequestsTriggerCondition", FactoryFlag.Flag0);
			}
			if ((context.GetFileVersion() < 133) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "DynamicSelectionRule"))
			{
				return this.GetRootPropertyGroup().FindProperty("RouteRequestDynamicSelectionRule", FactoryFlag.Flag0);
			}
			if ((context.GetFileVersion() < 182) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "OnConfirmingDestinationNodeAssignmentProcess"))
			{
				return this.GetRootPropertyGroup().FindProperty("OnConfirmingDestinationAssignmentProcess", FactoryFlag.Flag0);
			}
			if ((context.GetFileVersion() < 182) && StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "OnDestinationNodeAssignedProcess"))
			{
				return this.GetRootPropertyGroup().FindProperty("OnAssignedDestinationProcess", FactoryFlag.Flag0);
			}

			return base.GetPropertyForLoad(PropertyName, context);
		}
	}

	internal class RoutingGroupElement : ModelElement
	{
		private NodeListPropertyInstance _destinationNodeListName;
		private EnumGridProperty _routeRequestRankingRule;
		private NumericExpression _routeRequestRankingExpression;
		private SequenceRule _routeRequestDynamicSelectionRule;
		private ElementPropertyInstance _onStartingRequestQueueSearchProcess;
		private ElementPropertyInstance _onEvaluateRequestProcess;
		private ElementPropertyInstance _onConfirmingDestinationAssignmentProcess;
		private ElementPropertyInstance _onDestinationNodeAssignedProcess;
		private RepeatGroup _evaluateRouteRequestsTriggers;
		private NumericExpression _destinationBlockedCondition;

		public NodeListPropertyInstance GetNodeListName() { return _destinationNodeListName; }
		public EnumGridProperty GetRankingRule() { return _routeRequestRankingRule; }
		public NumericExpression GetRankingExpression() { return _routeRequestRankingExpression; }
		public SequenceRule GetDynamicSelectionRule() { return _routeRequestDynamicSelectionRule; }
		public ElementPropertyInstance GetStartingSearchProcess() { return _onStartingRequestQueueSearchProcess; }
		public ElementPropertyInstance GetEvaluatingProcess() { return _onEvaluateRequestProcess; }
		public ElementPropertyInstance GetConfirmingAssignmentProcess() { return _onConfirmingDestinationAssignmentProcess; }
		public ElementPropertyInstance GetAssignedDestinationProcess() { return _onDestinationNodeAssignedProcess; }
		public RepeatGroup GetTriggers() { return _evaluateRouteRequestsTriggers; }
		public NumericExpression GetBlockedCondition() { return _destinationBlockedCondition; }

		public RoutingGroupElement(RoutingGroupDefinition definition, string name, ElementScope scope)
			: base(definition, name, scope)
		{
		}

		/// <summary>
		/// Reads instances starting at the index after the base class's own and advances once per
		/// property; the returned index is the first slot left unused.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int startIndex)
		{
			int index = base.BindPropertyInstanceReferences(startIndex);
			this._destinationNodeListName = (NodeListPropertyInstance)propertyGroup[index++];
			this._routeRequestRankingRule = (EnumGridProperty)propertyGroup[index++];
			this._routeRequestRankingExpression = (NumericExpression)propertyGroup[index++];
			this._routeRequestDynamicSelectionRule = (SequenceRule)propertyGroup[index++];
			this._onStartingRequestQueueSearchProcess = (ElementPropertyInstance)propertyGroup[index++];
			this._onEvaluateRequestProcess = (ElementPropertyInstance)propertyGroup[index++];
			this._onConfirmingDestinationAssignmentProcess = (ElementPropertyInstance)propertyGroup[index++];
			this._onDestinationNodeAssignedProcess = (ElementPropertyInstance)propertyGroup[index++];
			this._evaluateRouteRequestsTriggers = (RepeatGroup)propertyGroup[index++];
			this._destinationBlockedCondition = (NumericExpression)propertyGroup[index++];
			return index;
		}

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace associatedObject, ModelRun modelRun)
		{
			return new RoutingGroupRunSpace(associatedObject, modelRun, this);
		}

		public override int IconIndex { get { return 8; } }

		/// <summary>
		/// Keeps binding by the two process names that GetPropertyForLoad also renames for files
		/// older than version 182.
		/// </summary>
		public override PropertyInstance GetPropertyForBinding(String PropertyName)
		{
			if (StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "OnConfirmingDestinationNodeAssignmentProcess"))
				return this.GetConfirmingAssignmentProcess();
			if (StringExtensions.IsSameIgnoreCaseAlt(PropertyName, "OnDestinationNodeAssignedProcess"))
				return this.GetAssignedDestinationProcess();

			return base.GetPropertyForBinding(PropertyName);
		}
	}

	/// <summary>
	/// Per-run state of a routing group: the route request queue, the update event that drives the
	/// search, per-node watchers and optional selection slots, the resolved add-on processes, and
	/// the blocked pairs left by failed confirmations.
	/// </summary>
	internal class RoutingGroupRunSpace : ElementRunSpace
	{
		private readonly RoutingGroupElement _element;
		/// <summary>
		/// Set at the start of each search and by RequeueRouteRequest; while set, the next pass
		/// reruns the starting search process and clears _blockedPairs.
		/// </summary>
		private bool _needsSearchReset;
		private StepSequence _startingSearchProcess;
		/// <summary>
		/// Rented from the model's event pool in the constructor, created inactive, with
		/// OnUpdateEvent as its callback; Clear unschedules it.
		/// </summary>
		private readonly CalendarEvent _updateEvent;
		/// <summary>
		/// Null unless Initialize found the dynamic selection rule equal to 1; Clear sets it back
		/// to null.
		/// </summary>
		private Dictionary<TransferNode, SelectionSlot> _selectionSlots;
		private readonly EventHandler<ConstraintStateEventArgs> _constraintStateHandler;
		private StepSequence _evaluatingProcess;
		/// <summary>
		/// True when the blocked condition is still at its default string, as checked in
		/// Initialize.
		/// </summary>
		private bool _usesDefaultBlockedCondition;
		/// <summary>
		/// True after Initialize and whenever an assignment leaves the queue empty; any enqueued
		/// request whose routing rule is not SelectAvailableOnly clears it. While it and
		/// _usesDefaultBlockedCondition are both true, the search can stop early when every node is
		/// full.
		/// </summary>
		private bool _allRequestsRequireAvailable;
		/// <summary>
		/// Set by EnqueueRouteRequest and RequeueRouteRequest; the search resets it before a scan
		/// and abandons that scan as soon as it turns true.
		/// </summary>
		private bool _queueChanged;
		private StepSequence _confirmingProcess;
		private StepSequence _assignedProcess;

		//queue
		public QueueState<TransferRequest> GetRouteRequestQueue() { return (QueueState<TransferRequest>)StateRunSpaces[0]; }

		public EventSource GetDestinationLink() { return EventRunSpaces[0]; }

		/// <summary>
		/// Keys are the known destination nodes; the all-blocked check in the search iterates them.
		/// </summary>
		private readonly Dictionary<TransferNode, NodeOccupancyWatcher> _nodeWatchers = new Dictionary<TransferNode, NodeOccupancyWatcher>();
		/// <summary>
		/// Holds the node most recently assigned for each key; MapNodeKey overwrites older entries.
		/// </summary>
		private readonly Dictionary<ListReference2, TransferNode> _nodeKeys = new Dictionary<ListReference2, TransferNode>();
		private readonly List<ConnectionBinding> _connectionBindings = new List<ConnectionBinding>();
		private readonly HashSet<BlockedPair> _blockedPairs = new HashSet<BlockedPair>();

		/// <summary>
		/// The update event is created inactive; it only runs once scheduled through
		/// RefreshUpdateRegistration or EnsureUpdateScheduled.
		/// </summary>
		public RoutingGroupRunSpace(ObjectRunSpace associatedObject, ModelRun modelRun, ModelElement associatedElement)
			: base(associatedObject, modelRun, associatedElement)
		{
			_element = ElementDefinition as RoutingGroupElement;
			_updateEvent = modelRun.GetEventPool().Rent();
			_updateEvent.SetActive(false);
			_updateEvent.SetCallback(new TableRowHandler(this.OnUpdateEvent));
			_constraintStateHandler = new EventHandler<ConstraintStateEventArgs>(this.OnConstraintStateChanged);
		}

		/// <summary>
		/// The pooled context carries the entity, and this run space only when the run setting asks
		/// for the routing group as context; the using block returns it to the pool after the node
		/// list is resolved.
		/// </summary>
		internal ListReference2 ComputeDestinationKey(TravelingEntity entity)
		{
			RoutingGroupRunSpace elementContext = GetRunContext().RoutingGroupAsContextOnEvaluatingToken() ? this : null;
			using (PooledRunSpace rankingContext = GetRunContext().GetTokenRunSpacePool().Acquire(entity, elementContext, ParentRunSpace, null))
			{
				return ElementResolver.ResolveListInRunSpace(rankingContext, _element.GetNodeListName(), ParentRunSpace, Dorvetec.ListType.Node);
			}
		}

		/// <summary>
		/// A node that is already known is ignored, so calling this again for the same node creates
		/// no second watcher or slot.
		/// </summary>
		internal void AddNode(TransferNode node)
		{
			if (!_nodeWatchers.ContainsKey(node))
			{
				_nodeWatchers.Add(node, new NodeOccupancyWatcher(this, node));
				// Slots are built only when dynamic selection is enabled; unlike the other pooled
				// contexts in this class, this one is kept in the slot and not disposed here.
				if (_selectionSlots != null)
				{
					PooledRunSpace selectionContext = GetRunContext().GetTokenRunSpacePool().Acquire(node, ParentRunSpace, ParentRunSpace, tableRowReferences);
					ContextSelector selector = ContextSelector.Create(selectionContext, _element.GetDynamicSelectionRule());
					RouteRequestCandidates candidates = new RouteRequestCandidates(this, node, selectionContext, selector);
					_selectionSlots.Add(node, new SelectionSlot(selectionContext, selector, candidates));
				}
			}
		}

		/// <summary>
		/// Later mappings replace earlier ones, so a key always points at the node from its most
		/// recent assignment.
		/// </summary>
		internal void MapNodeKey(ListReference2 key, TransferNode node)
		{
			if (_nodeKeys.ContainsKey(key))
			{
				_nodeKeys[key] = node;
				return;
			}
			_nodeKeys.Add(key, node);
		}

		/// <summary>
		/// Returns null when the key has never been mapped.
		/// </summary>
		internal TransferNode LookupNode(ListReference2 key)
		{
			TransferNode node;
			_nodeKeys.TryGetValue(key, out node);
			return node;
		}

		/// <summary>
		/// Each pass of the loop transfers at most one request, and the loop repeats until the
		/// queue is empty or a pass finds nothing to transfer, is gated off or sees every node
		/// blocked.
		/// </summary>
		private void TrySelectRouteRequests()
		{
			// Profiling is optional; when no observer is present the scope is null and the finally
			// block does nothing.
			ProfilerHost.ProfilerScope? profilerScope = GetRunContext().ExpressionObserverAccessor()?.BeginScope(string.Concat(HierarchicalName, " (TrySelectRouteRequests Event)"), ElementDefinition);
			try
			{
				_needsSearchReset = true;
				while (GetRouteRequestQueue().NumberInQueue > 0)
				{
					// Unschedules any pending update, since this pass is doing the work that
					// update would have started.
					GetModelContext().Unschedule(_updateEvent);
					if (TraceFlag)
					{
						string message = string.Format(ResourceStrings.RoutingGroupCheckingRouteRequestQueue(), HierarchicalName, GetRouteRequestQueue().NumberInQueue.ToString());
						traceMethod(null, ScopeKind.Scope0, message);
					}

					// Shortcut that needs only the queue head. IsNodeAvailable returns true when a
					// node is blocked, so a single node with space clears allBlocked. For example,
					// with node A full and node B with space, B makes allBlocked false and the
					// search goes on; with no known nodes at all, allBlocked stays true and the
					// search stops.
					if (_allRequestsRequireAvailable && _usesDefaultBlockedCondition)
					{
						TravelingEntity headEntity = GetRouteRequestQueue().GetItemQueue().Head().GetItem().AssociatedObject();
						bool allBlocked = true;
						foreach (TransferNode node in _nodeWatchers.Keys)
						{
							if (!IsNodeAvailable(headEntity, node))
							{
								allBlocked = false;
								break;
							}
						}
						if (allBlocked)
						{
							if (TraceFlag)
							{
								string message = string.Format(ResourceStrings.RoutingGroupNoSpaceAvailableAtAnyDestination(), HierarchicalName);
								traceMethod(null, ScopeKind.Scope0, message);
							}
							return;
						}
					}

					// Stops the search when an evaluating process exists, and either it does not
					// resolve to an alternate or its cycle counter is false, and its total counter
					// is at most zero.
					if (_evaluatingProcess != null
						&& (!_evaluatingProcess.ResolvesToAlternate() || !_evaluatingProcess.CycleCounter().GetValue())
						&& _evaluatingProcess.TotalCounter().GetValue() <= 0d)
					{
						if (TraceFlag)
						{
							string message = string.Format(ResourceStrings.RoutingGroupEvaluatingRouteRequestNotAllowed(), HierarchicalName);
							traceMethod(null, ScopeKind.Scope0, message);
						}
						return;
					}

					// Same gate as above, applied to the confirming process.
					if (_confirmingProcess != null
						&& (!_confirmingProcess.ResolvesToAlternate() || !_confirmingProcess.CycleCounter().GetValue())
						&& _confirmingProcess.TotalCounter().GetValue() <= 0d)
					{
						if (TraceFlag)
						{
							string message = string.Format(ResourceStrings.RoutingGroupConfirmingDestinationNotAllowed(), HierarchicalName);
							traceMethod(null, ScopeKind.Scope0, message);
						}
						return;
					}

					// Reruns the starting search process and forgets earlier failed confirmations,
					// so pairs refused before the reset can be tried again.
					if (_needsSearchReset || _updateEvent.IsScheduled())
					{
						_startingSearchProcess?.ExecuteEntity(ParentRunSpace, null, null, null, tableRowReferences, default(ColumnValue), false, false);
						_blockedPairs.Clear();
						_needsSearchReset = false;
					}

					QueueEntry<TransferRequest> selectedEntry = null;
					TransferNode selectedNode = null;
					ContextSelector selectedSelector = ContextSelector.Empty;
					int itemIndex;
					EntryQueue<TransferRequest>.EntryEnumerator enumerator;

					// Queue-order search: entries are numbered 1, 2, 3 and so on as they are
					// scanned, and the first one whose RetryCandidates returns true is selected.
					// With three entries where only the second is ready, positions 1 and 2 are
					// set, the second is chosen and the third is not visited.
					if (_selectionSlots == null)
					{
						_queueChanged = false;
						itemIndex = 0;
						enumerator = GetRouteRequestQueue().GetItemQueue().CreateEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								QueueEntry<TransferRequest> entry = enumerator.Current;
								entry.SetPosition(++itemIndex);
								bool ready = entry.GetItem().RetryCandidates();
								// A retry that enqueued or removed a request invalidates the
								// enumeration, so the scan stops here and the outer loop starts
								// over.
								if (_queueChanged)
								{
									break;
								}
								if (ready)
								{
									selectedEntry = entry;
									break;
								}
							}
						}
						finally
						{
							enumerator.Dispose();
						}
					}
					else
					{
						// Dynamic-selection search: every entry is retried so that candidate
						// entries can collect in the per-node slots through AddToSlot; if the
						// queue changes partway, all slot lists are discarded because they
						// describe a stale queue.
						_queueChanged = false;
						itemIndex = 0;
						enumerator = GetRouteRequestQueue().GetItemQueue().CreateEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								QueueEntry<TransferRequest> entry = enumerator.Current;
								entry.SetPosition(++itemIndex);
								entry.GetItem().RetryCandidates();
								if (_queueChanged)
								{
									foreach (SelectionSlot slot in _selectionSlots.Values)
									{
										slot.candidates.ClearEntries();
									}
									break;
								}
							}
						}
						finally
						{
							enumerator.Dispose();
						}

						// Each node's selector picks one candidate, and the first pick becomes the
						// current best. A later pick replaces it when it is better: by the
						// selector's Compare when cross-node comparisons are allowed, with ties
						// broken by the earlier queue position and then, for the same entry, by
						// CompareDestinations. Without cross-node comparisons, only position and
						// destination order count, so a pick at position 1 beats one at position
						// 3.
						if (!_queueChanged)
						{
							foreach (KeyValuePair<TransferNode, SelectionSlot> pair in _selectionSlots)
							{
								TransferNode node = pair.Key;
								SelectionSlot slot = pair.Value;
								if (slot.candidates.GetCount() > 0)
								{
									slot.selector.BeginSelection(slot.context, this, (EntityKind)GetRouteRequestQueue());
									TypedExecutionContext<TransferRequest> chosen = slot.selector.Select(slot.candidates) as TypedExecutionContext<TransferRequest>;
									if (chosen != null)
									{
										bool isBetter = false;
										if (selectedEntry == null)
										{
											isBetter = true;
										}
										else if (GetRunContext().AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules())
										{
											int comparison = slot.selector.Compare(selectedSelector);
											if (comparison < 0 || (comparison == 0 && (chosen.ItemSource.GetPosition() < selectedEntry.GetPosition() || (ReferenceEquals(chosen.ItemSource, selectedEntry) && chosen.ItemSource.GetItem().CompareDestinations(node, selectedNode) < 0))))
											{
												isBetter = true;
											}
										}
										else if (chosen.ItemSource.GetPosition() < selectedEntry.GetPosition() || (ReferenceEquals(chosen.ItemSource, selectedEntry) && chosen.ItemSource.GetItem().CompareDestinations(node, selectedNode) < 0))
										{
											isBetter = true;
										}
										if (isBetter)
										{
											selectedEntry = chosen.ItemSource;
											selectedNode = node;
											selectedSelector = slot.selector;
										}
									}
									// Candidates are cleared after each node, so the next search
									// starts with empty slots.
									slot.candidates.ClearEntries();
								}
							}
						}
					}

					// When the queue changed, nothing is transferred in this pass and the loop
					// rescans.
					if (!_queueChanged)
					{
						// No ready request: the search ends here and waits for the next update.
						if (selectedEntry == null)
						{
							return;
						}
						if (TraceFlag)
						{
							string message = string.Format(ResourceStrings.RoutingGroupSelectingRouteRequestQueueItem(),
								HierarchicalName,
								selectedEntry.AssociatedObjectRunSpace.HierarchicalName,
								selectedEntry.GetPosition().ToString(),
								GetRouteRequestQueue().NumberInQueue.ToString());
							traceMethod(null, ScopeKind.Scope0, message);
						}
						// In the queue-order path selectedNode is still null here; only the
						// dynamic-selection path supplies a node.
						selectedEntry.GetItem().TransferTo(selectedNode);
					}
				}
			}
			finally
			{
				if (profilerScope != null)
				{
					profilerScope.Dispose();
				}
			}
		}

		private void OnUpdateEvent(CalendarEvent calendarEvent)
		{
			TrySelectRouteRequests();
		}

		/// <summary>
		/// An update that is already scheduled with a Kind below 2 is removed and scheduled again
		/// through Schedule; one scheduled with Kind 2 or more is left as it is.
		/// </summary>
		internal void RefreshUpdateRegistration()
		{
			if (_updateEvent.IsScheduled() && _updateEvent.Kind() < 2)
			{
				GetModelContext().Unschedule(_updateEvent);
			}
			if (!_updateEvent.IsScheduled())
			{
				GetModelContext().Schedule(_updateEvent);
			}
		}

		/// <summary>
		/// Uses deferred scheduling and does nothing if an update is already pending.
		/// </summary>
		internal void EnsureUpdateScheduled()
		{
			if (!_updateEvent.IsScheduled())
			{
				GetModelContext().ScheduleDeferred(_updateEvent);
			}
		}

		/// <summary>
		/// Only shortage changes trigger a recheck; a run setting chooses between deferred
		/// scheduling and the regular registration.
		/// </summary>
		private void OnConstraintStateChanged(object sender, ConstraintStateEventArgs args)
		{
			if (args.IsShortage())
			{
				if (GetRunContext().ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents())
				{
					EnsureUpdateScheduled();
					return;
				}
				RefreshUpdateRegistration();
			}
		}

		/// <summary>
		/// Reports true when an evaluating process exists and either it resolves to an alternate
		/// with its cycle counter set, or its total counter is at most zero.
		/// </summary>
		internal bool IsEvaluatingBlocked()
		{
			return _evaluatingProcess != null && ((_evaluatingProcess.ResolvesToAlternate() && _evaluatingProcess.CycleCounter().GetValue()) || _evaluatingProcess.TotalCounter().GetValue() <= 0d);
		}

		/// <summary>
		/// Under the regular-process setting, a missing evaluating process allows every
		/// destination, and otherwise the result must exceed zero; without that setting,
		/// RunAndTrace decides.
		/// </summary>
		internal bool CanUseDestination(TravelingEntity entity, ColumnValue candidate)
		{
			if (GetRunContext().RunOnEvaluatingRouteRequestAsRegularProcess())
			{
				if (_evaluatingProcess == null)
				{
					return true;
				}
				return _evaluatingProcess.ExecuteEntity(entity, candidate.GetExpression(), null, null, null, candidate, false, false) > 0d;
			}
			return StepSequence.RunAndTrace(_evaluatingProcess, entity, candidate.GetExpression(), tableRowReferences, candidate);
		}

		/// <summary>
		/// Returns true when the node counts as blocked for the entity. With the default condition,
		/// a node without a queue source on its input is never blocked, and one with a queue source
		/// is blocked when its station-space check returns zero or less. A customised condition is
		/// blocked when it evaluates above zero.
		/// </summary>
		internal bool IsNodeAvailable(TravelingEntity entity, TransferNode node)
		{
			if (_usesDefaultBlockedCondition)
			{
				if (node.GetNodeInput()?.GetQueueSource() != null)
				{
					ExpressionValue[] arguments = new ExpressionValue[1];
					// The entity is passed as the single argument to the space check.
					arguments[0] = (ExpressionValue)(ElementRunSpace)entity;
					return NodeObject.AssociatedStationHasSpaceFor(node, null, arguments) <= 0d;
				}
				return false;
			}
			RoutingGroupRunSpace elementContext = GetRunContext().RoutingGroupAsContextOnEvaluatingToken() ? this : null;
			using (PooledRunSpace blockedContext = GetRunContext().GetTokenRunSpacePool().Acquire(entity, elementContext, ParentRunSpace, null))
			{
				return (double)_element.GetBlockedCondition().Evaluate(blockedContext, ParentRunSpace, null, node, true, -1) > 0d;
			}
		}

		/// <summary>
		/// Subscribes to the request's blocker so that a shortage can reschedule the search, ranks
		/// the entry by the current clock hours, schedules an update, and marks the queue as
		/// changed so any scan in progress restarts.
		/// </summary>
		internal void EnqueueRouteRequest(QueueEntry<TransferRequest> entry)
		{
			if (entry.GetItem().Blocker() != null)
			{
				entry.GetItem().Blocker().AddStateChangedHandler(_constraintStateHandler);
			}
			if (entry.GetItem().RoutingRule() != BlockedRoutingRule.SelectAvailableOnly)
			{
				_allRequestsRequireAvailable = false;
			}
			GetRouteRequestQueue().InsertItemWithRank(entry, GetRunContext().Clock().CurrentHours());
			RefreshUpdateRegistration();
			_queueChanged = true;
		}

		/// <summary>
		/// Removes the entry from the queue and detaches the blocker handler added on enqueue; it
		/// also forces a search reset and flags the queue change for any running scan.
		/// </summary>
		internal void RequeueRouteRequest(QueueEntry<TransferRequest> entry)
		{
			if (entry.GetItem().Blocker() != null)
			{
				entry.GetItem().Blocker().RemoveStateChangedHandler(_constraintStateHandler);
			}
			GetRouteRequestQueue().RemoveItem(entry);
			_needsSearchReset = true;
			_queueChanged = true;
		}

		/// <summary>
		/// Callback given to the queue in Initialize together with the ranking rule.
		/// </summary>
		private static void CancelRequest(ExecutionContext context, QueueEntry<TransferRequest> entry)
		{
			entry.GetItem().Cancel();
		}

		/// <summary>
		/// Does nothing when dynamic selection is off or the entry is null.
		/// </summary>
		internal void AddToSlot(TransferNode node, QueueEntry<TransferRequest> entry)
		{
			if (_selectionSlots != null && entry != null)
			{
				_selectionSlots[node].candidates.AddEntry(entry);
			}
		}

		internal bool HasConfirmationRule()
		{
			return _confirmingProcess != null;
		}

		/// <summary>
		/// A refused confirmation stores the entity-candidate pair, which IsPairBlocked then
		/// reports until the next search reset clears _blockedPairs.
		/// </summary>
		internal bool TryConfirmDestination(TravelingEntity entity, ColumnValue candidate)
		{
			bool confirmed = StepSequence.RunAndTrace(_confirmingProcess, entity, candidate.GetExpression(), tableRowReferences, candidate);
			if (!confirmed)
			{
				BlockedPair pair = new BlockedPair(entity, candidate.GetExpression());
				_blockedPairs.Add(pair);
			}
			return confirmed;
		}

		internal bool IsPairBlocked(TravelingEntity entity, TransferNode node)
		{
			BlockedPair pair = new BlockedPair(entity, node);
			return _blockedPairs.Contains(pair);
		}

		/// <summary>
		/// Raises the destination event, notifies the node's selector that it was selected, sets
		/// the entity's destination, records the key-to-node mapping, runs routing evaluation and
		/// then the assigned process.
		/// </summary>
		internal void AssignDestination(TokenRunSpace2 token, TravelingEntity entity, TransferNode node, ListReference2 key)
		{
			GetDestinationLink().Raise(entity, node);
			if (_selectionSlots != null)
			{
				SelectionSlot slot = _selectionSlots[node];
				slot.selector.Notify(slot.context, this, entity, GalteZa.Extensions.SelectionRuleNotificationReason.Selected);
			}
			if (TraceFlag)
			{
				string message = string.Format(ResourceStrings.RoutingGroupAssigningDestinationNode(), entity.HierarchicalName, node.HierarchicalName, key.GetInstanceName());
				traceMethod(token, ScopeKind.Scope0, message);
			}
			entity.DestinationNode = node;
			this.MapNodeKey(key, node);
			// Destination details are recorded only for nodes using the default cost center whose
			// input context has a resource state.
			if (node.UsesDefaultCostCenter())
			{
				if (node.GetNodeInput().GetContext()?.ResourceState() != null)
				{
					ObjectRunSpace.DestinationDetails details = new ObjectRunSpace.DestinationDetails();
					details.SetPolicy(key);
					details.SetOwner(node.GetNodeInput().GetContext());
					details.SetElement(this);
					entity.RecentDestinationDetails = details;
				}
			}
			GetRunContext().EvaluateRouting(entity, key, this);
			_assignedProcess?.ExecuteEntity(entity, node, null, null, tableRowReferences, default(ColumnValue), false, false);
			// An empty queue restores the all-require-available assumption, re-enabling the
			// all-blocked shortcut for the next requests.
			if (GetRouteRequestQueue().NumberInQueue == 0)
			{
				_allRequestsRequireAvailable = true;
			}
		}

		/// <summary>
		/// Property-dependent setup runs only when initializeProperties is set; the queue's
		/// statistics are set up separately when initializeStatistics is set.
		/// </summary>
		public override void Initialize(bool initializeProperties, bool initializeStatistics)
		{
			base.Initialize(initializeProperties, initializeStatistics);
			if (initializeProperties)
			{
				GetRouteRequestQueue().SetRankingWithCallback((QueueRanking)_element.GetRankingRule().GetEnumValue(this, ParentRunSpace), _element.GetRankingExpression(), CancelRequest);
				if (((PropertyInstance)_element.GetDynamicSelectionRule()).Evaluate(this, ParentRunSpace).GetNumber() == 1d)
				{
					_selectionSlots = new Dictionary<TransferNode, SelectionSlot>();
				}
				_usesDefaultBlockedCondition = _element.GetBlockedCondition().HasEquivalentStringValueToDefaultString();
				_allRequestsRequireAvailable = true;
				// Trigger rows whose event does not resolve are skipped, so the number of bindings
				// can be smaller than the number of rows.
				int triggerCount = _element.GetTriggers().GetRowCount(this, ParentRunSpace, this);
				if (triggerCount > 0)
				{
					ItemReference triggerReference = ElementResolver.ResolveAssignmentInElement(this, _element.GetTriggers(), this);
					for (int triggerIndex = 0; triggerIndex < triggerCount; triggerIndex++)
					{
						using (ResolutionScope row = _element.GetTriggers().CreateRowScope(triggerIndex, this, ParentRunSpace, this, StatisticsOption.Option0))
						{
							EventSource triggeringEvent = ElementResolver.ResolveEventByProperty(this, row.CreateHandle<LogExpressions.EventDefinition>(0), triggerIndex);
							if (triggeringEvent != null)
							{
								_connectionBindings.Add(new ConnectionBinding(this, triggeringEvent, row.CreateHandle<NumericExpression>(1), triggerReference, triggerIndex));
							}
						}
					}
				}
				// The four processes are resolved here and nulled in Clear, so they are only
				// available between Initialize and Clear.
				_startingSearchProcess = ElementResolver.ResolveSpecificElement<StepSequence>(this, _element.GetStartingSearchProcess(), false, false);
				_evaluatingProcess = ElementResolver.ResolveSpecificElement<StepSequence>(this, _element.GetEvaluatingProcess(), false, false);
				_confirmingProcess = ElementResolver.ResolveSpecificElement<StepSequence>(this, _element.GetConfirmingAssignmentProcess(), false, false);
				_assignedProcess = ElementResolver.ResolveSpecificElement<StepSequence>(this, _element.GetAssignedDestinationProcess(), false, false);
			}
			if (initializeStatistics)
			{
				GetRouteRequestQueue().EnsureStatistics();
			}
		}

		/// <summary>
		/// Unschedules the update, drops the slots, the key mappings, the resolved processes and
		/// the blocked pairs, and disposes every watcher and binding before their collections are
		/// cleared.
		/// </summary>
		public override void Clear(DisplayMode mode)
		{
			GetRunContext().Clock().Unschedule(_updateEvent);
			_selectionSlots = null;
			_nodeKeys.Clear();
			_startingSearchProcess = null;
			_evaluatingProcess = null;
			_confirmingProcess = null;
			_assignedProcess = null;
			_blockedPairs.Clear();
			foreach (NodeOccupancyWatcher watcher in _nodeWatchers.Values)
			{
				watcher.Dispose();
			}
			_nodeWatchers.Clear();
			for (int bindingIndex = 0; bindingIndex < _connectionBindings.Count; bindingIndex++)
			{
				_connectionBindings[bindingIndex].Dispose();
			}
			_connectionBindings.Clear();
			base.Clear(mode);
		}

		/// <summary>
		/// Everything one node needs for dynamic selection: its pooled context, its selector and
		/// its candidate list.
		/// </summary>
		private struct SelectionSlot
		{
			public readonly ExecutionContext context;
			public readonly ContextSelector selector;
			public readonly RouteRequestCandidates candidates;

			public SelectionSlot(ExecutionContext context, ContextSelector selector, RouteRequestCandidates candidates)
			{
				this.context = context;
				this.selector = selector;
				this.candidates = candidates;
			}
		}

		/// <summary>
		/// Presents one node's candidate entries to the selector as execution contexts.
		/// GetEnumerator resets and returns one shared enumerator, so only one enumeration can be
		/// active at a time.
		/// </summary>
		private class RouteRequestCandidates : IEnumerable<GalteZa.IExecutionContext>, IEnumerable
		{
			public readonly RoutingGroupRunSpace owner;
			public readonly TransferNode node;
			public readonly ExecutionContext context;
			public readonly ContextSelector selectorRule;
			private readonly CandidateEnumerator _enumerator;
			private readonly List<QueueEntry<TransferRequest>> _entries = new List<QueueEntry<TransferRequest>>();

			internal RouteRequestCandidates(RoutingGroupRunSpace owner, TransferNode node, ExecutionContext context, ContextSelector selectorRule)
			{
				this.owner = owner;
				this.node = node;
				this.context = context;
				this.selectorRule = selectorRule;
				_enumerator = new CandidateEnumerator(this);
			}

			public void AddEntry(QueueEntry<TransferRequest> entry)
			{
				_entries.Add(entry);
			}

			public int GetCount()
			{
				return _entries.Count;
			}

			public void ClearEntries()
			{
				_entries.Clear();
			}

			public IEnumerator<GalteZa.IExecutionContext> GetEnumerator()
			{
				_enumerator.Reset();
				return _enumerator;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			private class CandidateEnumerator : IEnumerator<GalteZa.IExecutionContext>, IEnumerator, IDisposable
			{
				private readonly RouteRequestCandidates _owner;
				private List<QueueEntry<TransferRequest>>.Enumerator _entryEnumerator;
				private GalteZa.IExecutionContext _current;

				internal CandidateEnumerator(RouteRequestCandidates owner)
				{
					_owner = owner;
				}

				public GalteZa.IExecutionContext Current
				{
					get { return _current; }
				}

				object IEnumerator.Current
				{
					get { return Current; }
				}

				public bool MoveNext()
				{
					if (_entryEnumerator.MoveNext())
					{
						// Each queued request is turned into its waiting-list context for this
						// node, selector and context.
						_current = (GalteZa.IExecutionContext)_entryEnumerator.Current.GetItem().GetWaitingList(_owner.node, _owner.selectorRule, _owner.context);
						return true;
					}
					return false;
				}

				public void Reset()
				{
					_current = null;
					_entryEnumerator = _owner._entries.GetEnumerator();
				}

				public void Dispose()
				{
				}
			}
		}

		/// <summary>
		/// Key for _blockedPairs; two pairs are equal only when they hold the same entity and node
		/// instances.
		/// </summary>
		private struct BlockedPair : IEquatable<BlockedPair>
		{
			public readonly TravelingEntity entity;
			public readonly TransferNode node;

			public BlockedPair(TravelingEntity entity, TransferNode node)
			{
				this.entity = entity;
				this.node = node;
			}

			public override bool Equals(object obj)
			{
				if (obj is BlockedPair)
				{
					BlockedPair other = (BlockedPair)obj;
					return Equals(other);
				}
				return false;
			}

			public override int GetHashCode()
			{
				// Multiplication binds tighter than XOR, so this computes ((391 ^ entityHash) *
				// 23) ^ nodeHash with wraparound; when both hashes are 0, the result is 391 * 23 =
				// 8993.
				return unchecked(((17 * 23 ^ entity.GetHashCode()) * 23) ^ node.GetHashCode());
			}

			public bool Equals(BlockedPair other)
			{
				return ReferenceEquals(entity, other.entity) && ReferenceEquals(node, other.node);
			}
		}
	}
}
