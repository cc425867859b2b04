namespace Constraints
{
    using App.Experiments;
    using App.Inventory;
    using Nodes;
    using Properties2;
    using Resources2;

    /// <summary>
    /// Free list of QueueingMember records linked through NextInPool; it holds every released
    /// record until the run ends and never shrinks.
    /// </summary>
    internal class MemberRunPool
    {
        private readonly ModelRun modelRun;

        private QueueingMember pooled;

        internal MemberRunPool(ModelRun owningModel)
        {
            this.modelRun = owningModel;
        }

        /// <summary>
        /// Gets a <see cref="QueueingMember"></see> instance initialized for use. This method is
        /// designed to be used in conjunction with <see cref="Release(QueueingMember)"></see>
        /// to recycle object instances until the simulation run completes.
        /// </summary>
        /// <param name="flowToken">The token that is waiting.</param>
        /// <param name="en">The waiting entity.</param>
        /// <param name="es">The queue block run space.</param>
        /// <returns>
        /// A <see cref="QueueingMember"></see> ready for use from this pool.
        /// </returns>
        public QueueingMember Acquire(Definitions.TokenRunSpace2 flowToken, TravelingEntity en, QueueBlockRunSpace es)
        {
            QueueingMember result;
            // An empty pool means a fresh record is built; otherwise the head of the free list is
            // reused.
            if (this.pooled == null)
            {
                result = new QueueingMember(this.modelRun);
            }
            else
            {
                result = this.pooled;
                this.pooled = result.NextInPool;
                // Unlinks the record so it holds no reference into the remaining free list while
                // in use.
                result.NextInPool = null;
            }

            // Enter runs for both new and recycled records, so all per-use state must be set
            // there.
            result.Enter(flowToken, en, es);
            return result;
        }

        /// <summary>
        /// Returns an instance to the pool for reuse.
        /// </summary>
        /// <param name="indicator">Instance to return.</param>
        public void Release(QueueingMember indicator)
        {
            // Reset, clearing any references
            indicator.Reset();

            // Put me into the pool
            indicator.NextInPool = this.pooled;
            // Pushed onto the front of the list; the most recently released record is the next one
            // acquired.
            this.pooled = indicator;
        }
    }
}
