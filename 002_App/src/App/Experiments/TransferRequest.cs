/*
 * Runs one routing attempt for a traveling entity: it filters and ranks the destination nodes its
 * NodeSelector offers, then assigns the best one that confirms, or else waits in the routing
 * group's route request queue until retried. Enter binds the request to a selector, claims the
 * entity for the routing group and sets up a ConstraintManager. EvaluateCandidates, also reached
 * through RetryCandidates, builds the ranked list that TryTransfer and CompareDestinations read. A
 * successful transfer or Cancel queues the completion event; its callback releases the token or
 * sends it out the primary exit, then returns the object to its pool, where Reset clears
 * everything Enter set.
 */
using System;
using System.Collections.Generic;
using AddInLoading;
using App.Inventory;
using Calendars;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using Nodes;
using Properties;
using PropertyGrid;
using Recording;
using Routing;
using Steps2;
using Storage;
using Tables;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace App.Experiments
{
	internal class TransferRequest : ITokenRunContext, IDisposable
	{
		/// <summary>
		/// Supplies the mover token, traveling entity, routing group and candidates through the
		/// accessors below; set by Enter and disposed in Reset, so those accessors work only in
		/// between.
		/// </summary>
		private NodeSelector nodeSelector;

		/// <summary>
		/// Taken from the entity's run context in Enter and cleared in Reset; Dispose needs it to
		/// find the pool.
		/// </summary>
		private ModelRun modelRun;

		/// <summary>
		/// Created only when the constraint log is enabled, so it stays null otherwise; ended on
		/// transfer or cancel.
		/// </summary>
		private ConstraintRecord constraintRecord;

		private ConstraintManager blocker;

		/// <summary>
		/// Built once in the constructor so the same delegate instance is added to and removed from
		/// each pooled ConstraintManager.
		/// </summary>
		private readonly EventHandler<ConstraintStateEventArgs> constraintStateChangedHandler;

		/// <summary>
		/// Non-null while a constraint check is queued on the clock; ScheduleConstraintCheck uses
		/// it to keep at most one pending.
		/// </summary>
		private CalendarEvent constraintCheckEvent;

		private readonly TableRowHandler constraintCheckCallback;

		/// <summary>
		/// True once CheckAllConstraintLogic has run since the last constraint state change,
		/// letting OnConstraintCheck skip a repeat.
		/// </summary>
		private bool constraintLogicChecked;

		/// <summary>
		/// Set when a destination is assigned; together with isReleased it makes IsFinished true,
		/// which turns later evaluation and transfer calls into no-ops.
		/// </summary>
		private bool isTransferring;

		private bool isReleased;

		private readonly TableRowHandler completionCallback;

		/// <summary>
		/// Rented in Enter and queued on transfer or cancel; OnCompleted clears it, so Reset only
		/// unschedules an event that never fired.
		/// </summary>
		private CalendarEvent completionEvent;

		/// <summary>
		/// Null until the first failed TryTransfer queues the request; whether it is set decides if
		/// a transfer requeues this entry or removes the queue's first item.
		/// </summary>
		private QueueEntry<TransferRequest> queueEntry;

		/// <summary>
		/// One execution context per destination node, created on first request by GetWaitingList
		/// and kept until Reset.
		/// </summary>
		private readonly Dictionary<TransferNode, TypedExecutionContext<TransferRequest>> waitingLists = new Dictionary<TransferNode, TypedExecutionContext<TransferRequest>>();

		/// <summary>
		/// Candidate-view indexes whose shared location constraints were already checked; cleared
		/// on every constraint state change.
		/// </summary>
		private readonly HashSet<int> checkedIndexes = new HashSet<int>();

		/// <summary>
		/// Eligible candidates from the last EvaluateCandidates, with cost and view index; their
		/// order is the preference used by TryTransfer and CompareDestinations.
		/// </summary>
		private readonly List<RankedCandidate> candidates = new List<RankedCandidate>();

		/// <summary>
		/// Link in the TransferRequestPool free list; null while the request is in use.
		/// </summary>
		private TransferRequest nextPooled;

		TokenRunSpace2 ITokenRunContext.TokenRunSpace => TokenSpace();

		ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace => AssociatedObject();

		public bool IsTransferring()
		{
			return isTransferring;
		}

		private void SetTransferring(bool value)
		{
			isTransferring = value;
		}

		public bool IsReleased()
		{
			return isReleased;
		}

		private void SetReleased(bool value)
		{
			isReleased = value;
		}

		/// <summary>
		/// Either outcome ends the request; EvaluateCandidates and TryTransfer check this and do
		/// nothing once it holds.
		/// </summary>
		public bool IsFinished()
		{
			return IsTransferring() || IsReleased();
		}

		public TransferRequest NextPooled()
		{
			return nextPooled;
		}

		public void SetNextPooled(TransferRequest request)
		{
			nextPooled = request;
		}

		internal TransferRequest()
		{
			constraintStateChangedHandler = OnConstraintStateChanged;
			constraintCheckCallback = OnConstraintCheck;
			completionCallback = OnCompleted;
		}

		/// <summary>
		/// Prepares a fresh or pooled request; must run before any other member, because the
		/// accessors read the selector set here.
		/// </summary>
		internal void Enter(NodeSelector selector, RepeatGroup firstGroup, RepeatGroup secondGroup)
		{
			nodeSelector = selector;
			// The entity must also be an ElementRunSpace for this cast to succeed.
			modelRun = ((ElementRunSpace)AssociatedObject()).GetRunContext();
			completionEvent = modelRun.GetEventPool().Rent();
			completionEvent.SetCallback(completionCallback);
			SetTransferring(false);
			SetReleased(false);
			// An entity already held by a pending routing group makes this request report an error
			// and leaves the existing group in place.
			if (AssociatedObject().GetCurrentRoutingGroup() != null)
			{
				Properties.ErrorReporter.ReportErrorInContext(TokenSpace(), string.Format(ResourceStrings.ErrorRouteRequestPriorRouteRequestStillPendingException(), AssociatedObject().HierarchicalName, AssociatedObject().GetCurrentRoutingGroup().HierarchicalName));
			}
			else
			{
				AssociatedObject().SetCurrentRoutingGroup(Location());
			}
			// The second group is passed before the first, the reverse of Enter's parameter order.
			SetBlocker(ConstraintManager.CreateConstraintManager(TokenSpace(), AssociatedObject(), secondGroup, firstGroup));
			// Counts this request as an open constraint on the pending transfer; the success path
			// of TryTransfer and Cancel remove it again.
			TokenSpace().GetPendingTransfer()?.AddConstraint();
			if (modelRun.IsConstraintLogEnabled())
			{
				// The record label falls back to the display name when the description is blank,
				// and the instance id is 0 without a pending transfer.
				constraintRecord = modelRun.CreateConstraintRecord(AssociatedObject(), TokenSpace().GetPendingTransfer()?.InstanceId ?? 0, "Destination Availability", selector.GetCandidateSet().GetInstanceName(), nodeSelector.GetCandidateSet().GetQualifiedName(), string.IsNullOrWhiteSpace(nodeSelector.GetCandidateSet().GetDescription()) ? nodeSelector.GetCandidateSet().GetDisplayName() : nodeSelector.GetCandidateSet().GetDescription());
				// Re-checks on constraint changes are wired only when logging and tracing are both
				// on and the manager holds at least one constraint.
				if (Blocker()?.GetAllConstraints().Count > 0 && modelRun.IsTraceEnabled())
				{
					Blocker().AddStateChangedHandler(constraintStateChangedHandler);
					ScheduleConstraintCheck();
				}
			}
			if (modelRun.AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep())
			{
				AssociatedObject().DestinationNode = null;
			}
			// Paired with the NotifyFlowEntered calls in TryTransfer and Cancel.
			AssociatedObject().DestinationNode?.NotifyFlowExited(AssociatedObject());
			// Without queue bypassing the candidate list stays empty until RetryCandidates runs,
			// so an immediate TryTransfer finds nothing and queues the request.
			if (modelRun.AllowRouteRequestQueueBypassing())
			{
				EvaluateCandidates();
			}
		}

		public TokenRunSpace2 TokenSpace()
		{
			return nodeSelector.GetMover();
		}

		public TravelingEntity AssociatedObject()
		{
			return nodeSelector.GetLocation();
		}

		public RoutingGroupRunSpace Location()
		{
			return nodeSelector.GetEntity();
		}

		public DorvetecEnums.BlockedRoutingRule RoutingRule()
		{
			return nodeSelector.GetBlockedRule();
		}

		public ConstraintManager Blocker()
		{
			return blocker;
		}

		private void SetBlocker(ConstraintManager manager)
		{
			blocker = manager;
		}

		/// <summary>
		/// Rebuilds the ranked candidate list and returns true when at least one candidate passed;
		/// returns false when already finished (list untouched) or when route-wide constraint logic
		/// fails (list emptied).
		/// </summary>
		private bool EvaluateCandidates()
		{
			if (IsFinished())
			{
				return false;
			}
			candidates.Clear();
			checkedIndexes.Clear();
			// Route-wide constraint logic gates the whole evaluation before any node is examined.
			if (Blocker()?.GetLocalConstraints().Count > 0)
			{
				if (TokenSpace().TraceFlag)
				{
					string message = string.Format(ResourceStrings.RouteRequestCheckingRouteConstraintLogic(), AssociatedObject().HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message);
				}
				bool satisfied = Blocker().CheckAllConstraintLogic();
				// Marked checked even when unsatisfied, so OnConstraintCheck will not rerun it
				// before the next state change.
				constraintLogicChecked = true;
				if (!satisfied)
				{
					if (TokenSpace().TraceFlag)
					{
						string message2 = string.Format(ResourceStrings.RouteRequestRouteConstraintLogicIsNotSatisfied(), AssociatedObject().HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
						TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message2);
					}
					return false;
				}
			}
			if (TokenSpace().TraceFlag)
			{
				string message3 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodesAvailability(), AssociatedObject().HierarchicalName, nodeSelector.GetCandidatesView().Count.ToString(), nodeSelector.GetCandidateSet().GetInstanceName());
				TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message3);
			}
			// For a view of three nodes where the second is blocked, the list ends with view
			// indexes 0 and 2, which then get costs and are sorted.
			for (int i = 0; i < nodeSelector.GetCandidatesView().Count; i++)
			{
				ColumnValue candidate = nodeSelector.GetCandidatesView()[i];
				if (IsCandidateEligible(candidate, i, out var isPreferred))
				{
					// Cost starts at -1 and the view index is stored as rank; when only one
					// candidate survives it keeps -1, because costs are computed only for two or
					// more.
					candidates.Add(new RankedCandidate(candidate, -1.0, isPreferred, i));
					// Registers the node with the routing group's slot for this queue entry, which
					// is still null before the request is first queued.
					Location().AddToSlot(candidate.GetExpression(), queueEntry);
				}
			}
			// The eligibility checks call into routing-group and selector logic, so the request
			// may have finished meanwhile; it then returns true without ranking.
			if (IsFinished())
			{
				return true;
			}
			if (TokenSpace().TraceFlag)
			{
				string message4 = string.Format(ResourceStrings.RouteRequestFinishedCheckingDestinationNodesAvailability(), AssociatedObject().HierarchicalName, candidates.Count.ToString(), nodeSelector.GetCandidateSet().GetInstanceName());
				TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message4);
			}
			if (candidates.Count > 1)
			{
				// Only the ShortestWaitForSpaceTime goal asks the selector for a goal index; -1 is
				// passed otherwise.
				int goalIndex = ((nodeSelector.GetGoal() == DorvetecEnums.NodeSelectionGoal.ShortestWaitForSpaceTime) ? nodeSelector.FindCandidateIndex() : (-1));
				int j = 0;
				for (int count = candidates.Count; j < count; j++)
				{
					double cost = nodeSelector.ComputeCost(candidates[j].GetCandidate(), candidates[j].GetRank(), goalIndex);
					candidates[j] = new RankedCandidate(candidates[j].GetCandidate(), cost, candidates[j].GetIsPreferred(), candidates[j].GetRank());
				}
				if (nodeSelector.GetBlockedRule() == DorvetecEnums.BlockedRoutingRule.BestScore)
				{
					// BestScore orders by the preferred comparer and every other rule by distance;
					// List.Sort is unstable, so ties need not keep view order.
					candidates.Sort(RankedCandidate.GetPreferredComparer());
				}
				else
				{
					candidates.Sort(RankedCandidate.GetDistanceComparer());
				}
			}
			return candidates.Count > 0;
		}

		/// <summary>
		/// Runs the filters in a fixed order and rejects at the first failure, tracing the reason;
		/// isPreferred carries the IsNodeAvailable result into the ranked candidate.
		/// </summary>
		private bool IsCandidateEligible(ColumnValue candidate, int index, out bool isPreferred)
		{
			TransferNode node = candidate.GetExpression();
			isPreferred = false;
			if (TokenSpace().TraceFlag)
			{
				string message = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailability(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
				TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message);
			}
			// A blocked entity–node pair is rejected before any other check, leaving isPreferred
			// false.
			if (Location().IsPairBlocked(AssociatedObject(), node))
			{
				if (TokenSpace().TraceFlag)
				{
					string message2 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityIsCancelledDestinationNodeAssignment(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message2);
				}
				return false;
			}
			isPreferred = Location().IsNodeAvailable(AssociatedObject(), node);
			if (nodeSelector.GetBlockedRule() == DorvetecEnums.BlockedRoutingRule.SkipIfOtherPathAvailable && isPreferred)
			{
				if (TokenSpace().TraceFlag)
				{
					string message3 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityNoSpaceAvailable(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message3);
				}
				return false;
			}
			if (!nodeSelector.CanAccept(candidate))
			{
				if (TokenSpace().TraceFlag)
				{
					string message4 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityDestinationSelectionConditionReturnedFalse(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message4);
				}
				return false;
			}
			// Rule-set checks run only when the model run defines them.
			if (modelRun.HasRoutingRuleSet() && !modelRun.CheckRoutingDependency(((ElementRunSpace)AssociatedObject()).GetDisplayPath(), nodeSelector.GetCandidateSet().GetInstanceName(), nodeSelector.GetEntity().HierarchicalName))
			{
				if (TokenSpace().TraceFlag)
				{
					string message5 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityStipulatedNodeListRoutingDependencyPreventingAssignment(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message5);
				}
				return false;
			}
			if (modelRun.HasQueueRuleSet() && !modelRun.IsNodeListAllowed(((ElementRunSpace)AssociatedObject()).GetDisplayPath(), nodeSelector.GetCandidateSet().GetInstanceName(), ((ElementRunSpace)node).GetDisplayPath(), nodeSelector.GetEntity().HierarchicalName))
			{
				if (TokenSpace().TraceFlag)
				{
					string message6 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityStipulatedNodeListRequirementPreventingAssignment(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message6);
				}
				return false;
			}
			if (Blocker()?.GetSharedConstraints().Count > 0)
			{
				if (TokenSpace().TraceFlag)
				{
					string message7 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityCheckingRouteConstraintLogic(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message7);
				}
				bool satisfied = Blocker().CheckLocationConstraints(node, candidate);
				// The index is recorded whether or not the check passes; indexes rejected by
				// earlier filters stay unrecorded, so OnConstraintCheck checks them later.
				checkedIndexes.Add(index);
				if (!satisfied)
				{
					if (TokenSpace().TraceFlag)
					{
						string message8 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityRouteConstraintLogicIsNotSatisfied(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
						TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message8);
					}
					return false;
				}
			}
			// The routing group's on-evaluating hook is consulted only when it has one, and a
			// false result rejects the node.
			if (Location().IsEvaluatingBlocked())
			{
				if (TokenSpace().TraceFlag)
				{
					string message9 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityExecutingOnEvaluatingRouteRequestProcess(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message9);
				}
				if (!Location().CanUseDestination(AssociatedObject(), candidate))
				{
					if (TokenSpace().TraceFlag)
					{
						string message10 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityOnEvaluatingRouteRequestProcessReturnedFalse(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
						TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message10);
					}
					return false;
				}
			}
			if (TokenSpace().TraceFlag)
			{
				string message11 = string.Format(ResourceStrings.RouteRequestFinishedCheckingDestinationNodeAvailability(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
				TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message11);
			}
			return true;
		}

		/// <summary>
		/// The queue entry captured is the one current at first creation, so a context made before
		/// the request is queued holds null.
		/// </summary>
		internal TypedExecutionContext<TransferRequest> GetWaitingList(TransferNode node, ContextSelector contextSelector, ExecutionContext context)
		{
			if (!waitingLists.TryGetValue(node, out var value))
			{
				value = new TypedExecutionContext<TransferRequest>(context, Location(), AssociatedObject(), contextSelector.ContextObject(), queueEntry);
				waitingLists.Add(node, value);
			}
			return value;
		}

		/// <summary>
		/// Orders two nodes by which appears first in the ranked list: with candidates [B, A, C],
		/// (A, C) gives -1 and (C, B) gives 1; 0 when neither is present.
		/// </summary>
		internal int CompareDestinations(TransferNode first, TransferNode second)
		{
			foreach (RankedCandidate item in candidates)
			{
				if (item.GetCandidate().GetExpression() == first)
				{
					return -1;
				}
				if (item.GetCandidate().GetExpression() == second)
				{
					return 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns true only when a destination is assigned; otherwise it queues the request once
		/// and returns false, leaving later retries to the queue.
		/// </summary>
		public bool TryTransfer(TransferNode node = null)
		{
			if (IsFinished())
			{
				return false;
			}
			// Without an explicit node it walks the ranked list and takes the first candidate the
			// confirmation hook accepts, or simply the first when there is no hook; an empty or
			// fully rejected list leaves node null.
			if (node == null)
			{
				int index = 0;
				while (node == null && index < candidates.Count)
				{
					node = candidates[index].GetCandidate().GetExpression();
					if (Location().HasConfirmationRule())
					{
						if (TokenSpace().TraceFlag)
						{
							string message = string.Format(ResourceStrings.RouteRequestTryingAssignDestinationNodeExecutingOnConfirmingDestinationAssignmentProcess(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
							TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message);
						}
						if (!Location().TryConfirmDestination(AssociatedObject(), candidates[index].GetCandidate()))
						{
							if (TokenSpace().TraceFlag)
							{
								string message2 = string.Format(ResourceStrings.RouteRequestTryingAssignDestinationNodeOnConfirmingDestinationAssignmentProcessReturnedFalse(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
								TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message2);
							}
							node = null;
							index++;
						}
					}
				}
			}
			else if (Location().HasConfirmationRule())
			{
				if (TokenSpace().TraceFlag)
				{
					string message3 = string.Format(ResourceStrings.RouteRequestTryingAssignDestinationNodeExecutingOnConfirmingDestinationAssignmentProcess(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message3);
				}
				// An explicit node is looked up in the selector to feed the confirmation hook.
				nodeSelector.TryGetCandidate(node, out var candidate);
				if (!Location().TryConfirmDestination(AssociatedObject(), candidate))
				{
					if (TokenSpace().TraceFlag)
					{
						string message4 = string.Format(ResourceStrings.RouteRequestTryingAssignDestinationNodeOnConfirmingDestinationAssignmentProcessReturnedFalse(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
						TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message4);
					}
					node = null;
				}
			}
			// Checked again because the confirmation hook runs model logic that may have finished
			// this request.
			if (IsFinished())
			{
				return false;
			}
			if (node != null)
			{
				SetTransferring(true);
				// Frees the entity for its next routing request, matching the claim made in Enter.
				AssociatedObject().SetCurrentRoutingGroup(null);
				AssociatedObject().DestinationNode?.NotifyFlowEntered(AssociatedObject());
				// A queued request requeues its own entry; an unqueued one removes the first item
				// of the routing group's queue.
				if (queueEntry != null)
				{
					Location().RequeueRouteRequest(queueEntry);
				}
				else
				{
					Location().GetRouteRequestQueue().RemoveQueueItem(0);
				}
				Location().AssignDestination(TokenSpace(), AssociatedObject(), node, nodeSelector.GetCandidateSet());
				if (Blocker() != null)
				{
					if (TokenSpace().TraceFlag)
					{
						string message5 = string.Format(ResourceStrings.RouteRequestCheckingReservationsToSatisfyRouteConstraintLogic(), AssociatedObject().HierarchicalName, node.HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
						TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message5);
					}
					// Refreshes constraint reservations against the chosen candidate after the
					// destination is assigned.
					nodeSelector.TryGetCandidate(node, out var selected);
					Blocker()?.RefreshConstraints(node, selected);
				}
				TokenSpace().GetPendingTransfer()?.RemoveConstraint();
				modelRun.EndConstraintRecord(constraintRecord);
				// Completion runs later from the clock rather than inline, so the caller sees true
				// before the token moves on.
				modelRun.Clock().EnqueueReady(completionEvent);
				return true;
			}
			// The queue entry is acquired and queued on the first failure only; later failures
			// just return false.
			if (queueEntry == null)
			{
				if (TokenSpace().TraceFlag)
				{
					string message6 = string.Format(ResourceStrings.RouteRequestWaitingToBeAssignedDestinationNode(), AssociatedObject().HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message6);
				}
				queueEntry = modelRun.transferRequestPopulation.Acquire(this);
				Location().EnqueueRouteRequest(queueEntry);
			}
			return false;
		}

		internal bool RetryCandidates()
		{
			return EvaluateCandidates();
		}

		internal void TransferTo(TransferNode node)
		{
			TryTransfer(node);
		}

		/// <summary>
		/// Ends the request without a destination: it undoes the same bookkeeping as a successful
		/// transfer, resets rather than refreshes constraints, and schedules completion, which then
		/// releases the token.
		/// </summary>
		internal void Cancel()
		{
			SetReleased(true);
			if (TokenSpace().TraceFlag)
			{
				string message = string.Format(ResourceStrings.RouteRequestCancellingRequest(), AssociatedObject().HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
				TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message);
			}
			TokenSpace().GetPendingTransfer()?.RemoveConstraint();
			modelRun.EndConstraintRecord(constraintRecord);
			AssociatedObject().SetCurrentRoutingGroup(null);
			AssociatedObject().DestinationNode?.NotifyFlowEntered(AssociatedObject());
			Location().RequeueRouteRequest(queueEntry);
			Blocker()?.ResetAllConstraints();
			modelRun.Clock().EnqueueReady(completionEvent);
		}

		/// <summary>
		/// Any constraint change invalidates both check caches; a re-check is scheduled unless the
		/// changed constraint's type is Null.
		/// </summary>
		private void OnConstraintStateChanged(object sender, ConstraintStateEventArgs e)
		{
			constraintLogicChecked = false;
			checkedIndexes.Clear();
			if (e.Constraint().GetConstraintType() != DorvetecEnums.ConstraintType.Null)
			{
				ScheduleConstraintCheck();
			}
		}

		private void ScheduleConstraintCheck()
		{
			// Coalesces bursts of state changes into one queued check.
			if (constraintCheckEvent == null)
			{
				constraintCheckEvent = modelRun.Clock().Pool().Rent();
				constraintCheckEvent.SetCallback(constraintCheckCallback);
				modelRun.Clock().EnqueueReady(constraintCheckEvent);
			}
		}

		private void OnConstraintCheck(CalendarEvent calendarEvent)
		{
			// Cleared first so a state change during this check can schedule another.
			constraintCheckEvent = null;
			if (Blocker().GetLocalConstraints().Count > 0 && !constraintLogicChecked)
			{
				if (TokenSpace().TraceFlag)
				{
					string message = string.Format(ResourceStrings.RouteRequestCheckingRouteConstraintLogic(), AssociatedObject().HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
					TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message);
				}
				Blocker().CheckAllConstraintLogic();
				constraintLogicChecked = true;
			}
			// Stops when there are no shared constraints or every view index was already checked;
			// the results of the checks below are not used here.
			if (Blocker().GetSharedConstraints().Count <= 0 || checkedIndexes.Count >= nodeSelector.GetCandidatesView().Count)
			{
				return;
			}
			// With a view of four and indexes {0, 2} checked, this checks 1 and 3 and fills the
			// set, so the next call returns at the test above.
			for (int i = 0; i < nodeSelector.GetCandidatesView().Count; i++)
			{
				if (!checkedIndexes.Contains(i))
				{
					if (TokenSpace().TraceFlag)
					{
						string message2 = string.Format(ResourceStrings.RouteRequestCheckingDestinationNodeAvailabilityCheckingRouteConstraintLogic(), AssociatedObject().HierarchicalName, nodeSelector.GetCandidatesView()[i].GetExpression().HierarchicalName, nodeSelector.GetCandidateSet().GetInstanceName());
						TokenSpace().traceMethod(TokenSpace(), ScopeKind.Scope0, message2);
					}
					Blocker().CheckLocationConstraints(nodeSelector.GetCandidatesView()[i].GetExpression(), nodeSelector.GetCandidatesView()[i]);
					checkedIndexes.Add(i);
				}
			}
		}

		private void OnCompleted(CalendarEvent calendarEvent)
		{
			// The event has fired, so clearing it keeps Reset from unscheduling it.
			completionEvent = null;
			// Cancelled requests hand the token back to its owner; transferred ones continue
			// through the primary exit.
			if (IsReleased())
			{
				TokenSpace().GetOwner().ReleaseToken(TokenSpace());
			}
			else
			{
				TokenSpace().traceInfo.PrimaryExit.Execute(TokenSpace(), true);
			}
			// Returns this object to the pool, which resets it; nothing may touch it afterwards.
			Dispose();
		}

		/// <summary>
		/// Called by the pool on return, so a reused instance starts with no subscription, pending
		/// events, selector, candidates or queue entry.
		/// </summary>
		internal void Reset()
		{
			if (Blocker() != null)
			{
				Blocker().RemoveStateChangedHandler(constraintStateChangedHandler);
				constraintLogicChecked = false;
				checkedIndexes.Clear();
				if (constraintCheckEvent != null)
				{
					modelRun.Clock().Unschedule(constraintCheckEvent);
					modelRun.GetEventPool().Return(constraintCheckEvent);
					constraintCheckEvent = null;
				}
				// The manager goes back to the pool of its own context, after which the field is
				// cleared.
				Blocker().GetContext().GetConstraintPool().Release(Blocker());
				SetBlocker(null);
			}
			if (completionEvent != null)
			{
				modelRun.Clock().Unschedule(completionEvent);
				modelRun.GetEventPool().Return(completionEvent);
				completionEvent = null;
			}
			// The selector is disposed here, so every accessor that reads it is unusable until the
			// next Enter.
			nodeSelector.Dispose();
			nodeSelector = null;
			constraintRecord = null;
			candidates.Clear();
			waitingLists.Clear();
			queueEntry = null;
			modelRun = null;
			SetNextPooled(null);
		}

		/// <summary>
		/// Relies on modelRun, so it must run before Reset clears it.
		/// </summary>
		public void Dispose()
		{
			modelRun.GetTransferRequestPool().Return(this);
		}
	}
}
