/*
 * Chooses the destination node for a traveling entity according to a set-node step, checking route
 * constraints before and after the choice, and records the result on the entity.
 * RoutingHandlerPool keeps released handlers on a free list linked through NextPooled, and Acquire
 * hands one out and calls Initialize, which subscribes to constraint and parent-initialization
 * events. When the constraint manager reports a shortage, a retry calendar event is scheduled. On
 * a successful retry the token continues through the primary exit and the handler returns itself
 * to the pool. Release runs Reset, which unsubscribes, unschedules the retry, frees a blocked
 * token and returns the constraint manager to its own pool.
 */
using System;
using Dorvetec.DorvetecEnums;
using Localization;
using Constraints;
using Definitions;
using Nodes;
using Textures;
using Storage;
using Properties;
using Descriptors;
using PropertyGrid;
using LogExpressions;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace App.Reservations
{
	/// <summary>
	/// Selects the destination node for a traveling entity and retries when constraints are not satisfied.
	/// </summary>
	internal class RoutingHandler : IDisposable
	{
		/// <summary>
		/// Calendar used to schedule and unschedule the retry event; it is fixed for the handler's
		/// whole pooled lifetime.
		/// </summary>
		private readonly Calendar calendar;
		/// <summary>
		/// Set by Initialize and cleared by Reset, so it is only valid while the handler is handed
		/// out.
		/// </summary>
		private SetNodeInstance step;
		/// <summary>
		/// Rented once in the constructor and kept across reuses, so reuse allocates no new
		/// calendar event.
		/// </summary>
		private readonly CalendarEvent retryEvent;
		/// <summary>
		/// The handler delegates are built once, so the same instances are added in Initialize and
		/// removed in Reset without allocating on each reuse.
		/// </summary>
		private readonly EventHandler<ConstraintStateEventArgs> constraintStateChangedHandler;
		private readonly EventHandler agentInitializedHandler;
		private readonly EventHandler entityInitializedHandler;

		public RoutingHandler(Calendar calendar)
		{
			this.calendar = calendar;
			// The event starts inactive and is only placed on the calendar by ScheduleRetry.
			retryEvent = calendar.Pool().Rent();
			retryEvent.SetActive(false);
			retryEvent.SetCallback(new TableRowHandler(OnRetryEvent));
			constraintStateChangedHandler = new EventHandler<ConstraintStateEventArgs>(OnConstraintStateChanged);
			agentInitializedHandler = new EventHandler(OnAgentInitialized);
			entityInitializedHandler = new EventHandler(OnEntityInitialized);
		}

		/// <summary>
		/// Called by RoutingHandlerPool.Acquire on both new and reused handlers, so every
		/// subscription made here must be undone in Reset.
		/// </summary>
		internal void Initialize(SetNodeInstance step, TokenRunSpace2 token, TravelingEntity entity, ConstraintManager constraints)
		{
			this.step = step;
			ExecutionContext = token;
			ActiveElement = entity;
			RouteSource = constraints;

			// The parent override may be an agent, a traveling entity, or neither, and only the
			// matching initialization event is subscribed.
			PopulationAgent agent = ExecutionContext.ParentOverride as PopulationAgent;
			if (agent != null)
				agent.AddInitializedHandler(agentInitializedHandler);

			TravelingEntity parentEntity = ExecutionContext.ParentOverride as TravelingEntity;
			if (parentEntity != null)
				parentEntity.AddInitializedHandler(entityInitializedHandler);

			// A null constraint manager is allowed, and then no shortage can ever trigger a retry.
			if (RouteSource != null)
				RouteSource.AddStateChangedHandler(constraintStateChangedHandler);
		}

		public TokenRunSpace2 ExecutionContext { get; private set; }

		public TravelingEntity ActiveElement { get; private set; }

		public ConstraintManager RouteSource { get; private set; }

		/// <summary>
		/// Link to the next free handler while this one sits in the pool; it is null whenever the
		/// handler is in use.
		/// </summary>
		internal RoutingHandler NextPooled { get; set; }

		/// <summary>
		/// Tries to select and assign the destination node. Returns false if the constraints are not satisfied.
		/// </summary>
		public bool TrySelectDestination()
		{
			DestinationModes destinationMode;
			TransferNode destination;
			int sequenceIndex;

			// With a null RouteSource the null-propagating expression yields null, the comparison
			// is false, and the local-constraint check is skipped.
			if (RouteSource?.GetLocalConstraints().Count > 0)
			{
				if (ExecutionContext.TraceFlag)
				{
					string message = string.Format(ResourceStrings.SetNodeCheckingRouteConstraintLogic(), ActiveElement.HierarchicalName);
					ExecutionContext.traceMethod(ExecutionContext, ScopeKind.Scope0, message);
				}
				if (!RouteSource.CheckAllConstraintLogic())
				{
					if (ExecutionContext.TraceFlag)
					{
						string message = string.Format(ResourceStrings.SetNodeRouteConstraintLogicIsNotSatisfied(), ActiveElement.HierarchicalName);
						ExecutionContext.traceMethod(ExecutionContext, ScopeKind.Scope0, message);
					}
					// A false result leaves the entity's destination and sequence index untouched;
					// a later shortage event brings the handler back here through the retry.
					return false;
				}
			}

			// The mode is read again on every call, so a retry uses the current value of the
			// expression.
			destinationMode = (DestinationModes)step.GetDestinationType().GetEnumValue(ExecutionContext, ExecutionContext.ParentRunSpace);
			destination = null;
			sequenceIndex = 0;
			switch (destinationMode)
			{
				case DestinationModes.Specific:
					destination = ElementResolver.ResolveSpecificElement<TransferNode>(ExecutionContext, step.GetNodeName(), false, false);
					break;
				case DestinationModes.BySequence:
					RunSpaceTableCache sequenceTables = ActiveElement.tableRowReferences;
					if (sequenceTables.PrimaryTable == null)
					{
						ErrorReporter.ReportErrorInContext(ExecutionContext,
							string.Format(ResourceStrings.ErrorSetNodeStepNullSequenceTableReferenceException(), ActiveElement.HierarchicalName));
					}
					// The next row is computed locally and wraps to the first row: with the
					// current index 4 in a five-row table, 5 >= 5 gives index 0.
					sequenceIndex = ActiveElement.GetSequenceIndex() + 1;
					if (sequenceIndex >= sequenceTables.CountRows(sequenceTables.PrimaryTable(), sequenceTables.ActiveRunSpace()))
						sequenceIndex = 0;
					// The index is only written back to the entity further down, after the
					// shared-constraint check passes, so a failed check does not skip a row.
					destination = ActiveElement.ResolveNodeAt(sequenceIndex);
					break;
				case DestinationModes.ByCondition:
					destination = FindNode(null);
					break;
				case DestinationModes.ByNodeIdNumber:
					// The evaluated real value is truncated toward zero, so 3.9 selects node id 3.
					int nodeId = (int)step.GetNodeIdNumber().EvaluateAsReal(ExecutionContext, ExecutionContext.ParentRunSpace);
					destination = FindNode(nodeId);
					break;
			}

			// Shared (location) constraints can only be checked against a concrete node, so a null
			// destination skips them and is assigned as is.
			if (destination != null)
			{
				if (RouteSource?.GetSharedConstraints().Count > 0)
				{
					if (ExecutionContext.TraceFlag)
					{
						string message = string.Format(ResourceStrings.SetNodeCheckingRouteConstraintLogic(), ActiveElement.HierarchicalName, destination.HierarchicalName);
						ExecutionContext.traceMethod(ExecutionContext, ScopeKind.Scope0, message);
					}
					if (!RouteSource.CheckLocationConstraints(destination, ColumnValue.Empty))
					{
						if (ExecutionContext.TraceFlag)
						{
							string message = string.Format(ResourceStrings.SetNodeRouteConstraintLogicIsNotSatisfied(), ActiveElement.HierarchicalName, destination.HierarchicalName);
							ExecutionContext.traceMethod(ExecutionContext, ScopeKind.Scope0, message);
						}
						return false;
					}
				}
			}

			// Commits the advanced sequence index and moves the entity's primary table reference
			// to that row.
			if (destinationMode == DestinationModes.BySequence)
			{
				RunSpaceTableCache references = ActiveElement.tableRowReferences;
				ActiveElement.SetSequenceIndex(sequenceIndex);
				ActiveElement.tableRowReferences.FormatTable(references.PrimaryTable(), references.ActiveRunSpace(),
					(FenceToken)ActiveElement.GetSequenceIndex(), ExecutionContext);
			}

			if (ExecutionContext.TraceFlag)
			{
				string destinationName = (destination != null ? destination.HierarchicalName : null) ?? "Nothing";
				string message = string.Format(ResourceStrings.SetNodeStepAssigningDestinationNode(), ActiveElement.HierarchicalName, destinationName);
				ExecutionContext.traceMethod(ExecutionContext, ScopeKind.Scope0, message);
			}

			ActiveElement.DestinationNode = destination;
			// The entity is locked only when a destination exists and the auto-clear expression
			// evaluates above 0.
			ActiveElement.SetLocked(ActiveElement.DestinationNode != null &&
				step.GetAutoClearIfVisitDifferentNode().Evaluate(ExecutionContext, ExecutionContext.ParentRunSpace).GetNumber() > 0d);

			if (destination != null && RouteSource != null)
			{
				if (ExecutionContext.TraceFlag)
				{
					string destinationName = destination.HierarchicalName ?? "Nothing";
					string message = string.Format(ResourceStrings.SetNodeCheckingReservationsToSatisfyRouteConstraintLogic(), ActiveElement.HierarchicalName, destinationName);
					ExecutionContext.traceMethod(ExecutionContext, ScopeKind.Scope0, message);
				}
				// Runs only after the destination is assigned and the lock is set.
				RouteSource.RefreshConstraints(destination, ColumnValue.Empty);
			}

			// Also returned when no destination was found, in which case the entity is left with a
			// null destination.
			return true;
		}

		/// <summary>
		/// Callback of retryEvent; on failure the handler stays subscribed and waits for the next
		/// shortage notification.
		/// </summary>
		private void OnRetryEvent(CalendarEvent calendarEvent)
		{
			if (TrySelectDestination())
			{
				ExecutionContext.traceInfo.PrimaryExit.Execute(ExecutionContext);
				// Returns this handler to the pool, which resets it, so nothing may use its state
				// after this call.
				Dispose();
			}
		}

		private void ScheduleRetry()
		{
			// The IsScheduled guard keeps several shortage notifications arriving before the retry
			// runs from queuing it more than once.
			if (!retryEvent.IsScheduled())
				calendar.ScheduleUrgentNow(retryEvent);
		}

		/// <summary>
		/// Searches the entity's current facility first, then each enclosing facility through
		/// CurrentFacilityRunSpace, and returns the first node that matches.
		/// </summary>
		private TransferNode FindNode(int? nodeId = null)
		{
			// Filtering is on when a node id is given or the match condition is nonzero; otherwise
			// the first node found in any facility is returned.
			bool filter = nodeId.HasValue ||
				step.GetMatchCondition().EvaluateAsDouble(ExecutionContext, ExecutionContext.ParentRunSpace) != 0d;
			for (ObjectRunSpace facility = ActiveElement.CurrentFacilityRunSpace; facility != null; facility = facility.CurrentFacilityRunSpace)
			{
				if (facility.NodeRunSpaces != null)
				{
					foreach (TransferNode node in facility.NodeRunSpaces)
					{
						// With an id only the node ordinal is compared; without one the match
						// condition is evaluated with each candidate node.
						if (!filter ||
							(nodeId.HasValue && ((ObjectRunSpace)node).GetOrdinal() == nodeId.Value) ||
							(!nodeId.HasValue && step.GetMatchCondition().Evaluate(ExecutionContext, ExecutionContext.ParentRunSpace, (ElementRunSpace)null, node).GetNumber() > 0d))
						{
							return node;
						}
					}
				}
			}
			// Returned when no facility in the chain has a matching node, which leaves the entity
			// with no destination.
			return null;
		}

		private void OnConstraintStateChanged(object sender, ConstraintStateEventArgs e)
		{
			// Only shortage state changes trigger a retry.
			if (e.IsShortage())
				ScheduleRetry();
		}

		private void OnAgentInitialized(object sender, EventArgs e)
		{
			// Gives up routing when the token is blocked once the parent agent finishes
			// initializing; the entity handler below does the same.
			if (ExecutionContext.IsBlocked())
				Dispose();
		}

		private void OnEntityInitialized(object sender, EventArgs e)
		{
			if (ExecutionContext.IsBlocked())
				Dispose();
		}

		/// <summary>
		/// Reads ExecutionContext before clearing it, so the order of steps here matters; the
		/// handler is only meant to be called through RoutingHandlerPool.Release.
		/// </summary>
		internal void Reset()
		{
			step = null;
			// Removes any pending retry so a pooled handler never fires for a previous token.
			calendar.Unschedule(retryEvent);

			PopulationAgent agent = ExecutionContext.ParentOverride as PopulationAgent;
			if (agent != null)
				agent.RemoveInitializedHandler(agentInitializedHandler);

			TravelingEntity parentEntity = ExecutionContext.ParentOverride as TravelingEntity;
			if (parentEntity != null)
				parentEntity.RemoveInitializedHandler(entityInitializedHandler);

			// A blocked token is handed back to its owner here, since no retry will continue it
			// once the handler is released.
			if (ExecutionContext.IsBlocked())
				ExecutionContext.GetOwner().ReleaseToken(ExecutionContext);

			ExecutionContext = null;
			ActiveElement = null;
			if (RouteSource != null)
			{
				RouteSource.RemoveStateChangedHandler(constraintStateChangedHandler);
				// The constraint manager goes back to its context's pool, so this handler must not
				// keep a reference to it.
				RouteSource.GetContext().GetConstraintPool().Release(RouteSource);
				RouteSource = null;
			}
			NextPooled = null;
		}

		/// <summary>
		/// Goes through ExecutionContext's run context to reach the pool, so it only works while
		/// the handler is initialized.
		/// </summary>
		public void Dispose()
		{
			((ElementRunSpace)ExecutionContext).GetRunContext().GetRoutingHandlerPool().Release(this);
		}
	}

	/// <summary>
	/// Keeps released routing handlers for reuse.
	/// </summary>
	internal class RoutingHandlerPool
	{
		private readonly Calendar calendar;
		/// <summary>
		/// Head of the free list of released handlers, linked through NextPooled and reused
		/// last-in, first-out.
		/// </summary>
		private RoutingHandler firstFree;

		public RoutingHandlerPool(Calendar calendar)
		{
			this.calendar = calendar;
		}

		public RoutingHandler Acquire(SetNodeInstance step, TokenRunSpace2 token, TravelingEntity entity, ConstraintManager constraints)
		{
			RoutingHandler handler;
			// An empty free list means a new handler, which rents its own retry event from the
			// calendar pool.
			if (firstFree == null)
			{
				handler = new RoutingHandler(calendar);
			}
			else
			{
				handler = firstFree;
				firstFree = handler.NextPooled;
				// Unlinks the reused handler so it does not carry the rest of the free list with
				// it.
				handler.NextPooled = null;
			}
			handler.Initialize(step, token, entity, constraints);
			return handler;
		}

		public void Release(RoutingHandler handler)
		{
			// Reset runs before the handler is pushed, so every handler on the free list is
			// already unsubscribed and unscheduled.
			handler.Reset();
			handler.NextPooled = firstFree;
			firstFree = handler;
		}
	}
}
