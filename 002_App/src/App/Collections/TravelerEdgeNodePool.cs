/*
 * Recycles TravelerEdgeNode objects through a free list threaded through their Next links. Take
 * reuses the most recently released node before it allocates a new one, and Release pushes a node
 * back on the head.
 */
using Dorvetec;

namespace App.Collections
{
    #region Object Pool Classes

    // This class is a manual object pool.
    //
    internal class TravelerEdgeNodePool
    {
        private TravelerEdgeNode freeListHead;

        public TravelerEdgeNode Take(Nodes.TravelingEntity runtimeTraveler, Dorvetec.TravelerEdgeType edgeType)
        {
            TravelerEdgeNode link;

            if (freeListHead == null)
            {
                link = new TravelerEdgeNode();
            }
            else
            {
                link = freeListHead;
                freeListHead = link.Next;
                // The node is detached before it is handed out, so the caller never sees the rest
                // of the free list.
                link.Next = null;
            }

            link.Set(runtimeTraveler, edgeType);
            return link;
        }

        public void Release(TravelerEdgeNode link)
        {
            // Clearing first stops a pooled node from keeping its entity reachable.
            link.Clear();
            link.Next = freeListHead;
            freeListHead = link;
        }
    }
    #endregion
}
