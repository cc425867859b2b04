/*
 * Recycles TransporterPickupRequest objects through a singly linked free list threaded through
 * NextInPool. Acquire takes the most recently released request, or allocates one, and always calls
 * Initialize. Release resets the request and pushes it on the head, so reuse is last-in first-out.
 */
using Dorvetec.DorvetecEnums;

namespace Properties
{
    internal class TransporterPickupRequestPool
    {
        private Bindings.TransporterPickupRequest freeList;

        public Bindings.TransporterPickupRequest Acquire(Definitions.TokenRunSpace2 token, TransferTokenWaitAction waitAction, Nodes.TravelingEntity entity, PickupTarget target, Storage.NumericExpression condition, ReservationMethod method)
        {
            Bindings.TransporterPickupRequest request;
            if (this.freeList == null)
            {
                request = new Bindings.TransporterPickupRequest();
            }
            else
            {
                var pooled = this.freeList;
                request = pooled;
                this.freeList = pooled.NextInPool;
                // The link is cleared so a request in use never points into the free list.
                pooled.NextInPool = null;
            }

            request.Initialize(token, waitAction, entity, target, condition, method);
            return request;
        }

        public void Release(Bindings.TransporterPickupRequest request)
        {
            // The reset happens before the push, so the free list holds only cleared requests.
            request.ResetForPool();
            request.NextInPool = freeList;
            freeList = request;
        }
    }
}
