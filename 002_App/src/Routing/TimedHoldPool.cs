/*
 * Pools TimedHold objects in a last-in, first-out free list and keeps the ModelRun, which every
 * new hold needs for scheduling its calendar events.
 */
using App.Experiments;
using PropertyGrid;
using Storage;
namespace Routing
{
    class TimedHoldPool
    {
        private readonly ModelRun modelRun;
        private TimedHold head;
        public TimedHoldPool(ModelRun y) => modelRun = y;
        public TimedHold Rent(ObjectRunSpace y, ObjectRunSpace z, ListReference2 aa, double ab, double ac)
        {
            TimedHold ff;

            if (head == null)
                ff = new TimedHold(modelRun);
            else
            {
                ff = head;
                head = ff.GetNextInPool();
                ff.SetNextInPool(null);
            }
            ff.Initialize(y, z, aa, ab, ac);
            return ff;
        }
        public void Return(TimedHold y)
        {
            // Reset unschedules any pending event before the hold is linked back into the free
            // list.
            y.Reset();
            y.SetNextInPool(head);
            head = y;
        }
    }
}
