namespace Constraints
{
    using App.Experiments;
    using App.Inventory;
    using Nodes;
    using Properties2;
    using Resources2;

    internal class BatchMatcherPool
    {
        private readonly ModelRun modelRun;

        private BatchMatcher pooled;

        internal BatchMatcherPool(ModelRun owningModel)
        {
            this.modelRun = owningModel;
        }

        /// <summary>
        /// Gets a <see cref="BatchMatcher"></see> instance initialized for use. This method is
        /// designed to be used in conjunction with <see cref="Release(BatchMatcher)"></see>
        /// to recycle object instances until the simulation run completes.
        /// </summary>
        /// <param name="flowToken">The token that is waiting.</param>
        /// <param name="en">The waiting entity.</param>
        /// <param name="es">The queue block run space.</param>
        /// <returns>
        /// A <see cref="BatchMatcher"></see> ready for use from this pool.
        /// </returns>
        public BatchMatcher Acquire(Definitions.TokenRunSpace2 flowToken, TravelingEntity en, QueueBlockRunSpace es)
        {
            BatchMatcher result;
            if (this.pooled == null)
            {
                result = new BatchMatcher(this.modelRun);
            }
            else
            {
                result = this.pooled;
                this.pooled = result.NextInPool;
                result.NextInPool = null;
            }

            result.Enter(flowToken, en, es);
            return result;
        }

        /// <summary>
        /// Returns an instance to the pool for reuse.
        /// </summary>
        /// <param name="indicator">Instance to return.</param>
        public void Release(BatchMatcher indicator)
        {
            // Reset, clearing any references
            indicator.Reset();

            // Put me into the pool
            indicator.NextInPool = this.pooled;
            this.pooled = indicator;
        }
    }
}
