/*
 * Runs a path planner during a simulation. Transfer requests are ranked into the request queue. A
 * single calendar event, rented in the constructor and inactive until scheduled, walks that queue
 * and asks each request to complete. EnqueueRequest and OnRequestRemoved schedule the event only
 * when it is not already scheduled, so several changes before it fires lead to one pass.
 * CanPlanPath decides whether an entity's trip may be planned by this element.
 */
namespace App.Inventory
{
	using System;
	using App.Experiments;
	using Constraints;
	using DataTable2;
	using Localization;
	using LogExpressions;
	using Nodes;
	using Recording;
	using Resources2;
	using Dorvetec.DorvetecEnums;
	using Storage;
	using TokenRunSpace2 = Definitions.TokenRunSpace2;
	internal class PathPlannerRunSpace : ElementRunSpace
	{
		private readonly PathPlannerInstance _instance;
		private readonly CalendarEvent _planEvent;

		public PathPlannerRunSpace(ObjectRunSpace parent, ModelRun run, ModelElement element) : base(parent, run, element)
		{
			_instance = (PathPlannerInstance)element;
			// The event is rented once per run space and reused for every dispatch pass; its
			// callback is DispatchRequests.
			_planEvent = GetRunContext().Clock().Pool().Rent();
			_planEvent.SetActive(false);
			_planEvent.SetCallback(new TableRowHandler(this.DispatchRequests));
		}

		public override void Initialize(bool inputsChanged, bool structureChanged)
		{
			base.Initialize(inputsChanged, structureChanged);
			if (inputsChanged)
			{
				// Ranking is reset only when inputs change, and queue statistics are ensured only
				// when structure changes. Both flags may be true in the same call.
				RequestQueue().SetRanking((Dorvetec.DorvetecEnums.QueueRanking)_instance.RequestRankingRule().GetEnumValue(this, ParentRunSpace), _instance.RequestRankingExpression());
			}
			if (structureChanged)
			{
				RequestQueue().EnsureStatistics();
			}
		}

		internal bool CanPlanPath(Definitions.TokenRunSpace2 token, TravelingEntity entity)
		{
			if (token.TraceFlag)
			{
				string message = string.Format(ResourceStrings.PathPlannerCheckingPlanPathCondition(), entity.HierarchicalName, HierarchicalName);
				traceMethod(token, ScopeKind.Scope0, message);
			}
			// With no destination, or with a destination that is the current node, the method
			// returns false without evaluating the condition. The object casts make this a
			// reference comparison that bypasses any overloaded equality.
			if (entity.DestinationNode == null || (object)entity.DestinationNode == (object)entity.CurrentNode)
			{
				if (token.TraceFlag)
				{
					string message = string.Format(ResourceStrings.PathPlannerIneligibleDestinationNode(), entity.HierarchicalName, HierarchicalName);
					traceMethod(token, ScopeKind.Scope0, message);
				}
				return false;
			}

			// The condition is evaluated on a pooled run space built for the entity at its current
			// node. The finally block disposes it even when evaluation throws.
			PooledRunSpace pooled = GetRunContext().GetTokenRunSpacePool().Acquire(entity, entity.CurrentNode, ParentRunSpace, token.GetTableRowReferences());
			try
			{
				// Only a result above zero passes. Zero or a negative value counts as not
				// satisfied.
				bool result = (double)_instance.PlanPathCondition().Evaluate(pooled, ParentRunSpace, this, (ElementRunSpace)null, true, -1) > 0d;
				if (!result && token.TraceFlag)
				{
					string message = string.Format(ResourceStrings.PathPlannerPlanPathConditionNotSatisfied(), entity.HierarchicalName, HierarchicalName);
					traceMethod(token, ScopeKind.Scope0, message);
				}
				return result;
			}
			finally
			{
				if (pooled != null)
				{
					((IDisposable)pooled).Dispose();
				}
			}
		}

		internal void EnqueueRequest(EntityTransfer request)
		{
			// The release signal is acquired and stored on the request before insertion. It is
			// then ranked using the current time in hours.
			request.releaseSignal = GetRunContext().entityTransferPopulation.Acquire(request);
			RequestQueue().InsertItemWithRank(request.releaseSignal, this.GetModelContext().CurrentHours());
			ScheduleDispatch();
		}

		internal void OnRequestRemoved(EntityTransfer request)
		{
			ScheduleDispatch();
		}

		internal Definitions.QueueState<EntityTransfer> RequestQueue()
		{
			return (Definitions.QueueState<EntityTransfer>)StateRunSpaces[0];
		}

		internal bool IsScanFinished()
		{
			return _planEvent.IsScheduled();
		}

		private void DispatchRequests(CalendarEvent calendarEvent)
		{
			// An empty queue makes the pass a no-op, even though the event fired.
			if (RequestQueue().NumberInQueue == 0)
			{
				return;
			}
			if (TraceFlag)
			{
				string message = string.Format(ResourceStrings.PathPlannerCheckingRequestQueue(), HierarchicalName, RequestQueue().NumberInQueue.ToString());
				traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, message);
			}

			QueueEntry<EntityTransfer> entry = RequestQueue().GetItemQueue().Head();
			int position = 1;
			while (entry != null)
			{
				entry.SetPosition(position);
				EntityTransfer request = entry.GetItem();
				// The next link is captured before TryComplete, so the walk can continue even if
				// completing the request takes its entry out of the queue.
				entry = entry.GetNext();
				if (TraceFlag)
				{
					string message = string.Format(ResourceStrings.PathPlannerCheckingRequest(), HierarchicalName, request.Entity.HierarchicalName, request.releaseSignal.GetRank().ToString(), RequestQueue().NumberInQueue.ToString());
					traceMethod((TokenRunSpace2)null, ScopeKind.Scope0, message);
				}
				// Positions count only requests that remain. For example, with three entries where
				// the first completes, they get positions 1, 1 and 2.
				if (!request.TryComplete())
				{
					position++;
				}
				// The walk stops as soon as the plan event is scheduled again during the pass, for
				// example through ScheduleDispatch. The next pass starts again from the head of
				// the queue.
				if (IsScanFinished())
				{
					return;
				}
			}
		}

		private void ScheduleDispatch()
		{
			if (!IsScanFinished())
			{
				GetRunContext().Clock().Schedule(_planEvent);
			}
		}
	}
}
