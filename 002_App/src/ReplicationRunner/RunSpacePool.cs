/*
 * Hands out TokenRunSpace2 objects for one token definition and takes them back for reuse. Acquire
 * pops the head of a free list when there is one, and otherwise builds a new run space from a
 * creator instance. Either way, the run space is activated with the caller's arguments. Release
 * resets a run space and pushes it onto the head of that list, which is linked through the run
 * spaces themselves.
 */
using AddInLoading;
using Allocation;
using App.Experiments;
using Definitions;
using Descriptors;
using Storage;

namespace ReplicationRunner {
    internal class RunSpacePool {
        private ModelRun _modelRun;
        private TokenInstance _creatorInstance;
        /// <summary>
        /// Head of the free list; null when the list is empty.
        /// </summary>
        private TokenRunSpace2 _freeRunSpaces;

        public RunSpacePool(TokenDefinition tokenDefinition, ModelRun modelRun) {
            _modelRun = modelRun;
            _creatorInstance = tokenDefinition.CreateInstance("CreatorInstance") as TokenInstance;
        }

        public TokenRunSpace2 Acquire(TokenRunSpace2 parentTokenRunSpace, StepSequence stepSequence, ObjectRunSpace associatedObject, ObjectRunSpace contextObject, TaskNode task, LotAllocation allocation, RunSpaceTableCache tableCache) {
            TokenRunSpace2 runSpace;
            if (_freeRunSpaces == null) {
                runSpace = _creatorInstance.CreateElementRunSpace(_modelRun.SiteObjectsRunSpace(), _modelRun) as TokenRunSpace2;
            } else {
                runSpace = _freeRunSpaces;
                // The next free run space is reached through NextToken, and
                // SetPredecessor(null) detaches the head before reuse.
                _freeRunSpaces = runSpace.NextToken();
                runSpace.SetPredecessor(null);
            }
            runSpace.Activate(parentTokenRunSpace, stepSequence, associatedObject, contextObject, task, allocation, tableCache);
            return runSpace;
        }

        public void Release(TokenRunSpace2 runSpace) {
            runSpace.ResetForReuse();
            runSpace.SetPredecessor(_freeRunSpaces);
            _freeRunSpaces = runSpace;
        }
    }
}
