/*
 * Links a network run space to a timer, so that each time the timer fires, the network's shortest
 * paths are recomputed with the stored update type. Initialize records the network, timer and
 * update type, and subscribes the one handler built in the constructor. Detach clears the network
 * and unsubscribes, and OnEventFired does nothing once the network is null. The next-subscription
 * link lets PathSubscriptionPool chain free instances.
 */
using System;
using AllocationModel;
using App.Inventory;
using Descriptors;
using PeriodicStatistics;
using Dorvetec.DorvetecEnums;
using Storage;

namespace Routing
{
    internal class PathSubscription
    {
        internal PathSubscription()
        {
            _eventFiredHandler = new EventHandler<ScheduledEventArgs>(OnEventFired);
        }

        internal void Initialize(NetworkRunSpace sourceObject, EventSource parentTimer, ElementHandle<NumericExpression> triggerConditionPropertyInstance, NetworkShortestPathsUpdateType updateType, ItemReference timingExpressionElement, int iterationOffset)
        {
            SetLocation(sourceObject);
            SetTracker(parentTimer);
            SetUpdateType(updateType);

            // The returned scheduled event is kept so that Detach can unsubscribe through it.
            _scheduledEvent = parentTimer.Subscribe((Calendars.ExecutionContext)sourceObject, triggerConditionPropertyInstance, timingExpressionElement, iterationOffset, _eventFiredHandler, false);
        }

        internal NetworkRunSpace GetLocation() { return _location; }
        private void SetLocation(NetworkRunSpace value) { _location = value; }
        private NetworkRunSpace _location;
        internal EventSource GetTracker() { return _tracker; }
        private void SetTracker(EventSource value) { _tracker = value; }
        private EventSource _tracker;
        internal NetworkShortestPathsUpdateType GetUpdateType() { return _updateType; }
        private void SetUpdateType(NetworkShortestPathsUpdateType value) { _updateType = value; }
        private NetworkShortestPathsUpdateType _updateType;
        internal PathSubscription GetNextSubscription() { return _nextSubscription; }
        internal void SetNextSubscription(PathSubscription value) { _nextSubscription = value; }
        private PathSubscription _nextSubscription;

        internal void Detach()
        {
            SetLocation(null);
            // The null-conditional makes Detach do nothing here when it runs twice or before
            // Initialize.
            _scheduledEvent?.GetElement().Unsubscribe(_scheduledEvent);
            SetTracker(null);
            _scheduledEvent = null;
        }

        private ScheduledEvent _scheduledEvent;

        private readonly EventHandler<ScheduledEventArgs> _eventFiredHandler;

        private void OnEventFired(object sender, ScheduledEventArgs e)
        {
            GetLocation()?.UpdatePaths(GetUpdateType(), true);
        }
    }

}
