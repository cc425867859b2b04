/*
 * Keeps a pool of RunContext objects for one model run so that contexts are reused rather than
 * newly allocated. Rent hands out a context initialized for the given run spaces and table, and
 * Return resets it and puts it back.
 */
namespace Descriptors
{
    using App.Experiments;
    using LogExpressions;
    using Tables;
    using Storage;

    internal class RunSpacePool
    {
        private ModelRun modelRun;
        /// <summary>
        /// Head of a singly linked free list. Pooled contexts are chained through their
        /// ParentContext property.
        /// </summary>
        private RunContext freeContexts;

        public RunSpacePool(ModelRun run)
        {
            this.modelRun = run;
        }

        public RunContext Rent(ObjectRunSpace associatedObject, ElementRunSpace contextElement, ObjectRunSpace parentObject, BoundTable table, ObjectRunSpace tableRunSpace, int token)
        {
            RunContext context;
            if (this.freeContexts == null)
            {
                context = new RunContext(this.modelRun);
            }
            else
            {
                context = this.freeContexts;
                this.freeContexts = context.ParentContext;
                // Unlinks the rented context so it holds no reference into the rest of the free
                // list.
                context.ParentContext = null;
            }
            context.Initialize(associatedObject, contextElement, parentObject, table, tableRunSpace, token);
            return context;
        }

        public void Return(RunContext context)
        {
            // ClearReferences also nulls ParentContext, so the free-list link is set only after
            // clearing.
            context.ClearReferences();
            context.ParentContext = this.freeContexts;
            this.freeContexts = context;
        }
    }
}
