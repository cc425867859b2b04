/*
 * Reuses StationAvailabilityTracker objects through a last-in, first-out free list linked by each
 * tracker's nextPooled field. A new tracker is allocated only when that list is empty.
 */
using App.Experiments;
using Definitions;
using Nodes;

namespace Localization
{
    internal class TrackerPool
    {
        private StationAvailabilityTracker firstFree;

        public TrackerPool()
        {
        }

        public StationAvailabilityTracker Acquire(TokenRunSpace2 tokenRunSpace, TravelingEntity entity, Station2 station)
        {
            StationAvailabilityTracker tracker;
            if (this.firstFree == null)
            {
                tracker = new StationAvailabilityTracker();
            }
            else
            {
                tracker = this.firstFree;
                this.firstFree = tracker.GetNextPooled();
                // The link is cleared so an acquired tracker does not keep pointing into the free
                // list.
                tracker.SetNextPooled((StationAvailabilityTracker) null);
            }
            tracker.Initialize(tokenRunSpace, entity, station);
            return tracker;
        }

        public void Return(StationAvailabilityTracker tracker)
        {
            // Reset runs before linking because Reset also clears nextPooled; in the other order
            // the link just set would be wiped out.
            tracker.Reset();
            tracker.SetNextPooled(this.firstFree);
            this.firstFree = tracker;
        }
    }
}
