/*
 * Recycles EntityTransfer requests for one model run through an intrusive free list linked by
 * NextInPool, and starts each request as it is acquired.
 */
using Recording;
using App.Inventory;
using Resources2;
using Nodes;
using ModelRun = App.Experiments.ModelRun;

namespace Routing
{
    internal class TransferPool
    {
        private readonly ModelRun _run;
        private EntityTransfer _firstFree;

        internal TransferPool(ModelRun runSpace)
        {
            _run = runSpace;
        }

        internal EntityTransfer Acquire(PathPlannerRunSpace token, Definitions.TokenRunSpace2 ts, TravelingEntity sourceObject)
        {
            EntityTransfer tt;
            if (_firstFree == null)
            {
                tt = new EntityTransfer(_run);
            }
            else
            {
                tt = _firstFree;
                _firstFree = tt.NextInPool;
                tt.NextInPool = null;
            }

            // Start can fail at once, in which case the returned request has already scheduled its
            // own release.
            tt.Start(token, ts, sourceObject);
            return tt;
        }

        internal void Release(EntityTransfer value)
        {
            // Reset drops every subscription before the instance goes back onto the free list.
            value.Reset();
            value.NextInPool = _firstFree;
            _firstFree = value;
        }
    }
}
