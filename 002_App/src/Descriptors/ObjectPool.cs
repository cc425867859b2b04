namespace Descriptors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using App.Experiments;

    /// <summary>
    /// Pool of buffers to reduce allocation.
    /// </summary>
    internal class ObjectPool
    {
        /// <summary>
        /// The model run this pool serves.
        /// </summary>
        private readonly ModelRun modelRun;

        /// <summary>
        /// Generic stack of objects.
        /// </summary>
        private readonly Stack<PooledSortBuffer> pool = new Stack<PooledSortBuffer>();

        /// <summary>
        /// Initializes a new instance of the ObjectPool class.
        /// </summary>
        /// <param name="y">
        /// The model run this pool serves.
        /// </param>
        public ObjectPool(ModelRun y)
        {
            modelRun = y;
        }

        private ModelRun GetModelRun()
        {
            return modelRun;
        }

        private Stack<PooledSortBuffer> GetPool()
        {
            return pool;
        }

        /// <summary>
        /// Gets a buffer from the pool.
        /// </summary>
        /// <returns>
        /// Returns a buffer for the caller to use.  Caller
        /// must release it back once finished.
        /// </returns>
        public PooledSortBuffer Acquire()
        {
            // An empty pool allocates a fresh buffer tied to this pool, so Acquire never fails for
            // lack of stock and the pool grows only through releases.
            if (this.GetPool().Count == 0)
            {
                return new PooledSortBuffer(this);
            }
            else
            {
                return this.GetPool().Pop();
            }
        }

        /// <summary>
        /// Releases a buffer for reuse.
        /// </summary>
        /// <param name="y">
        /// Buffer to reuse.
        /// </param>
        public void Release(PooledSortBuffer y)
        {
            // Once the run is cancelled, released buffers are dropped instead of stacked, so a
            // cancelled run stops holding buffers and they are left for the garbage collector.
            if (this.GetModelRun().IsCancellationRequested())
            {
                return;
            }

            // Buffers come back in last-in, first-out order. A buffer released twice would be
            // pushed twice and could later go to two callers.
            this.GetPool().Push(y);
        }
    }
}
