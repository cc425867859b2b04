/*
 * Recycles PendingWatch objects through a singly linked free list threaded through their next
 * links, reusing the most recently recycled instance first.
 */
namespace App.Reservations
{
    internal class PendingWatchPool
    {
        // Pooling-related fields
        private PendingWatch freeList;

        public PendingWatchPool()
        {
        }

        public PendingWatch Acquire(global::Definitions.TokenRunSpace2 token, global::Storage.NumericExpression condition)
        {
            PendingWatch watch;

            if (this.freeList == null)
            {
                watch = new PendingWatch();
            }
            else
            {
                watch = this.freeList;

                this.freeList = watch.GetNext();
                // Detaches the popped watch so it no longer points into the free list.
                watch.SetNext(null);
            }

            watch.Start(token, condition);
            return watch;
        }

        public void Recycle(PendingWatch watch)
        {
            // Release clears the watch's state before it is pushed back.
            watch.Release();

            watch.SetNext(this.freeList);
            this.freeList = watch;
        }
    }
}
