/*
 * Links a RoutingGroupRunSpace to an EventSource: the constructor subscribes with a trigger
 * condition, and each trigger makes the routing group refresh its update registration. Dispose
 * unsubscribes by routing group and drops both references.
 */
using System;
using AllocationModel;
using App.Inventory;
using Descriptors;
using PeriodicStatistics;
using Storage;

namespace Routing
{
	internal class ConnectionBinding : IDisposable
	{
		private RoutingGroupRunSpace source;

		private EventSource target;

		public RoutingGroupRunSpace Source()
		{
			return source;
		}

		private void SetSource(RoutingGroupRunSpace routingGroup)
		{
			source = routingGroup;
		}

		public EventSource Target()
		{
			return target;
		}

		private void SetTarget(EventSource eventSource)
		{
			target = eventSource;
		}

		public ConnectionBinding(RoutingGroupRunSpace routingGroup, EventSource eventSource, ElementHandle<NumericExpression> triggerConditionPropertyInstance, ItemReference reference, int index)
		{
			SetSource(routingGroup);
			SetTarget(eventSource);
			Target().Subscribe(routingGroup, triggerConditionPropertyInstance, reference, index, OnTriggered, false);
		}

		private void OnTriggered(object sender, ScheduledEventArgs e)
		{
			Source().RefreshUpdateRegistration();
		}

		public void Dispose()
		{
			// Unsubscribes by the routing group instance, so it must run before SetSource clears
			// it.
			Target().UnsubscribeFor(Source());
			SetSource(null);
			SetTarget(null);
		}
	}
}
