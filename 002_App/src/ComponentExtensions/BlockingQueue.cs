/*
 * Two lock-guarded collections let consumer threads block until a producer adds something. The
 * queue hands out items in FIFO order, one at a time or as a whole batch, and the list hands out
 * the first item matching a predicate. Each producer call pulses one waiting thread on the same
 * monitor that guards the collection. Consumers re-check the count in a loop after waking.
 */
namespace ComponentExtensions
{
    using System.Threading;

    internal class
    BlockingQueue<T>
    {
        private System.Collections.Generic.Queue<T> queue    = new System.Collections.Generic.Queue<T>();
        private object                              syncRoot = new object();

        public void Enqueue(T item)
        {
            lock (this.syncRoot)
            {
                this.queue.Enqueue(item);
                // Pulse wakes at most one thread blocked in Dequeue or DequeueAll, and it must run
                // while syncRoot is held, so it stays inside the lock.
                System.Threading.Monitor.Pulse(this.syncRoot);
            }
        }

        public T Dequeue()
        {
            lock (this.syncRoot)
            {
                // Wait until queue is not empty
                while (this.queue.Count == 0)
                {
                    // Wait releases the lock while blocked and takes it back before returning, so
                    // the loop re-checks Count in case another consumer took the item first; there
                    // is no timeout.
                    System.Threading.Monitor.Wait(this.syncRoot);
                }

                return this.queue.Dequeue();
            }
        }

        public System.Collections.Generic.List<T> DequeueAll()
        {
            lock (this.syncRoot)
            {
                while (this.queue.Count == 0)
                {
                    System.Threading.Monitor.Wait(this.syncRoot);
                }

                // The snapshot is taken and the queue cleared under one lock, so no concurrent
                // Enqueue is lost or returned twice; a queue holding a,b,c yields [a,b,c] and ends
                // empty.
                var result = new System.Collections.Generic.List<T>(this.queue.ToArray());
                this.queue.Clear();

                return result;
            }
        }
    }

    internal class
    BlockingList<T>
    {
        private System.Collections.Generic.List<T> items    = new System.Collections.Generic.List<T>();
        private object                             syncRoot = new object();

        public void Add(T item)
        {
            lock (this.syncRoot)
            {
                this.items.Add(item);
                System.Threading.Monitor.Pulse(this.syncRoot);
            }
        }

        public T TakeMatching(System.Predicate<T> predicate)
        {
            lock (this.syncRoot)
            {
                // Wait until list is not empty
                while (this.items.Count == 0)
                {
                    System.Threading.Monitor.Wait(this.syncRoot);
                }

                // Take the first item that matches the predicate, or else the first item
                var index = this.items.FindIndex(predicate);

                // FindIndex gives -1 when nothing matches, so the oldest item is taken instead;
                // for [x,y], a predicate matching y returns y, and one matching nothing returns x.
                if (index == -1)
                {
                    index = 0;
                }

                var item = this.items[index];
                this.items.RemoveAt(index);

                // Pass it back
                return item;
            }
        }
    }
}
