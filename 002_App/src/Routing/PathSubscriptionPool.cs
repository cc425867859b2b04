/*
 * Recycles PathSubscription instances through an intrusive singly linked free list, reusing the
 * most recently released one first.
 */
namespace Routing
{
    internal class PathSubscriptionPool
    {
        internal PathSubscription Acquire(App.Inventory.NetworkRunSpace sourceObject, PeriodicStatistics.EventSource parentTimer, AllocationModel.ElementHandle<Storage.NumericExpression> triggerConditionPropertyInstance, Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType updateType, Descriptors.ItemReference timingExpressionElement, int iterationOffset)
        {
            PathSubscription element;
            if (_firstFree == null)
            {
                element = new PathSubscription();
            }
            else
            {
                // The head is popped and its link cleared, so a subscription in use never points
                // into the free list.
                element = _firstFree;
                _firstFree = element.GetNextSubscription();
                element.SetNextSubscription(null);
            }

            element.Initialize(sourceObject, parentTimer, triggerConditionPropertyInstance, updateType, timingExpressionElement, iterationOffset);
            return element;
        }

        internal void Release(PathSubscription value)
        {
            // Detaching before the push means a pooled subscription no longer receives timer
            // events.
            value.Detach();
            value.SetNextSubscription(_firstFree);
            _firstFree = value;
        }

        private PathSubscription _firstFree;
    }
}
