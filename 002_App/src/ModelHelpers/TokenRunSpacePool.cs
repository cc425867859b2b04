/*
 * Keeps released PooledRunSpace instances in a singly linked free list threaded through each
 * instance's next link. Acquire reuses the most recently released instance and creates a new one
 * only when the list is empty.
 */
using App.Experiments;
using DataTable2;
using Descriptors;
using Hosting;
using Storage;

namespace ModelHelpers
{
    /// <summary>Keeps released run contexts for reuse.</summary>
    internal class TokenRunSpacePool
    {
        private ModelRun modelRun;
        private PooledRunSpace firstFree;

        public TokenRunSpacePool(ModelRun run)
        {
            modelRun = run;
        }

        public PooledRunSpace Acquire(ObjectRunSpace associatedObjectRunSpace, LogExpressions.ElementRunSpace contextRunSpace, ObjectRunSpace parentRunSpace, RunSpaceTableCache rowReferences = null)
        {
            PooledRunSpace runSpace;
            if (firstFree == null)
            {
                runSpace = new PooledRunSpace(modelRun);
            }
            else
            {
                runSpace = firstFree;
                // Pops the head of the list and unlinks it, so the instance that is handed out
                // holds no reference into the list.
                firstFree = runSpace.GetNextPooled();
                runSpace.SetNextPooled(null);
            }
            runSpace.Initialize(associatedObjectRunSpace, contextRunSpace, parentRunSpace, rowReferences);
            return runSpace;
        }

        public void Release(PooledRunSpace runSpace)
        {
            // References are cleared before the instance goes back on the list.
            runSpace.ResetState();
            runSpace.SetNextPooled(firstFree);
            firstFree = runSpace;
        }
    }
}
