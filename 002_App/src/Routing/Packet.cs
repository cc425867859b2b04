/*
 * SeizeRecord carries the per-entity state of one seize: entity, origin, the process token, a
 * pooled request tag, an allocation with a snapshot of its InstanceId, and sequence, cost, trace
 * and assignment-group values. SeizeRecordPool recycles records through a LIFO free list threaded
 * through each record's next-in-pool link. Rent pops a record, or creates one when the list is
 * empty, and then calls Initialize. Initialize acquires a request tag from the model run's token
 * run-space pool and subscribes to the process's completion event. Return calls ResetState, which
 * releases that tag and drops the process reference, then pushes the record back for reuse.
 */
using System;
using Dorvetec.DorvetecEnums;
using App.Experiments;
using Storage;
using Definitions;
using Tables;
using AddInLoading;
using PropertyGrid;
using Nodes;
using ReplicationRunner;
using Descriptors;
using LogExpressions;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Routing
{
    /// <summary>
    /// Per-entity record associated with a given seize.
    /// </summary>
    internal class SeizeRecord
    {
        /// <summary>
        /// Shared with the pool; it supplies the token run-space pool that Initialize acquires the
        /// request tag from and ResetState releases it to.
        /// </summary>
        private readonly ModelRun pModelRun;
        private ObjectRunSpace pEntity;
        private ObjectRunSpace pOrigin;
        private TokenRunSpace2 pProcess;
        private DataTable2.PooledRunSpace pRequestTag;
        private TaskNode pAllocation;
        private int pSequence;
        private double pAccruedCost;
        private ListReference2 pCostRule;
        private TransferNode pTrace;
        private bool pIsHeld;
        private SeizePerUseCostAccrualMethod pAccrualMethod;
        private double pUnitCost;
        private StepSequence pAssignmentGroup;
        /// <summary>
        /// Built once per record, so the same delegate instance is passed to SubscribeCompleted in
        /// Initialize and to UnsubscribeCompleted in ResetState.
        /// </summary>
        private readonly EventHandler<RunSpaceEventArgs> pProcessCompletedHandler;
        /// <summary>
        /// Free-list link; meaningful only while the record sits in the pool, and cleared when
        /// rented or reset.
        /// </summary>
        private SeizeRecord pNextInPool;
        /// <summary>
        /// Snapshot of the allocation's InstanceId taken at Initialize, or -1 when no allocation
        /// was given.
        /// </summary>
        private int pSlotIndex = -1;

        public SeizeRecord(ModelRun modelRun)
        {
            this.pModelRun = modelRun;
            this.pProcessCompletedHandler = new EventHandler<RunSpaceEventArgs>(this.Process_Completed);
        }
        /// <summary>
        /// Initialize this seize record
        /// </summary>
        internal void Initialize(ObjectRunSpace entity, ObjectRunSpace origin, TokenRunSpace2 process, TaskNode allocation, int sequence, double accruedCost, bool isHeld, SeizePerUseCostAccrualMethod accrualMethod, ListReference2 costRule, TransferNode trace, RunSpaceTableCache tableCache, StepSequence assignmentGroup)
        {
            this.SetEntity(entity);
            this.SetOrigin(origin);
            this.SetProcess(process);
            // Lets Process_Completed null the process reference when the token completes, so
            // GetProcess reports null afterwards.
            this.GetProcess().SubscribeCompleted(pProcessCompletedHandler);
            // The origin is cast to ElementRunSpace and its parent run space is passed along; the
            // tag stays held until ResetState releases it.
            this.SetRequestTag(pModelRun.GetTokenRunSpacePool().Acquire(entity, (ElementRunSpace)origin, origin.ParentRunSpace, tableCache));
            // The snapshot lets GetMatchingAllocation detect later that the allocation's
            // InstanceId has changed.
            this.SetSlotIndex(allocation?.InstanceId ?? -1);
            this.pAllocation = allocation;
            this.SetSequence(sequence);
            this.SetAccruedCost(accruedCost);
            this.SetHeld(isHeld);
            this.SetAccrualMethod(accrualMethod);
            // Unit cost always starts at zero, whatever the other arguments are; callers set it
            // afterwards through SetUnitCost.
            this.SetUnitCost(0d);
            this.SetCostRule(costRule);
            this.SetTrace(trace);
            this.SetAssignmentGroup(assignmentGroup);
        }
        public ObjectRunSpace GetEntity()
        {
            return this.pEntity;
        }
        private void SetEntity(ObjectRunSpace value)
        {
            this.pEntity = value;
        }
        public ObjectRunSpace GetOrigin()
        {
            return this.pOrigin;
        }
        private void SetOrigin(ObjectRunSpace value)
        {
            this.pOrigin = value;
        }
        public TokenRunSpace2 GetProcess()
        {
            return this.pProcess;
        }
        private void SetProcess(TokenRunSpace2 value)
        {
            this.pProcess = value;
        }
        public DataTable2.PooledRunSpace GetRequestTag()
        {
            return this.pRequestTag;
        }
        private void SetRequestTag(DataTable2.PooledRunSpace value)
        {
            this.pRequestTag = value;
        }
        public int GetSlotIndex()
        {
            return this.pSlotIndex;
        }
        private void SetSlotIndex(int value)
        {
            this.pSlotIndex = value;
        }
        /// <summary>
        /// The allocation of this record, or null if it no longer belongs to the same instance.
        /// </summary>
        public TaskNode GetMatchingAllocation()
        {
            // Example: InstanceId 7 at Initialize gives slot index 7, so while the allocation
            // still reports 7 it is returned; if it later reports 8, the result is null.
            if (this.pAllocation != null && this.pAllocation.InstanceId == this.GetSlotIndex())
            {
                return this.pAllocation;
            }
            return null;
        }
        public int GetSequence()
        {
            return this.pSequence;
        }
        public void SetSequence(int value)
        {
            this.pSequence = value;
        }
        public double GetAccruedCost()
        {
            return this.pAccruedCost;
        }
        private void SetAccruedCost(double value)
        {
            this.pAccruedCost = value;
        }
        public ListReference2 GetCostRule()
        {
            return this.pCostRule;
        }
        private void SetCostRule(ListReference2 value)
        {
            this.pCostRule = value;
        }
        public TransferNode GetTrace()
        {
            return this.pTrace;
        }
        private void SetTrace(TransferNode value)
        {
            this.pTrace = value;
        }
        public bool IsHeld()
        {
            return this.pIsHeld;
        }
        private void SetHeld(bool value)
        {
            this.pIsHeld = value;
        }
        public SeizePerUseCostAccrualMethod GetAccrualMethod()
        {
            return this.pAccrualMethod;
        }
        private void SetAccrualMethod(SeizePerUseCostAccrualMethod value)
        {
            this.pAccrualMethod = value;
        }
        public double GetUnitCost()
        {
            return this.pUnitCost;
        }
        public void SetUnitCost(double value)
        {
            this.pUnitCost = value;
        }
        public StepSequence GetAssignmentGroup()
        {
            return this.pAssignmentGroup;
        }
        private void SetAssignmentGroup(StepSequence value)
        {
            this.pAssignmentGroup = value;
        }
        private void Process_Completed(object sender, RunSpaceEventArgs e)
        {
            // Only clears the reference; the subscription itself is left as is.
            this.SetProcess(null);
        }
        public SeizeRecord GetNextInPool()
        {
            return this.pNextInPool;
        }
        public void SetNextInPool(SeizeRecord value)
        {
            this.pNextInPool = value;
        }
        /// <summary>
        /// Release this record, cleanup
        /// </summary>
        internal void ResetState()
        {
            this.SetEntity(null);
            this.SetOrigin(null);
            // Skipped when the process has already completed, because Process_Completed has
            // already set the reference to null.
            if (this.GetProcess() != null)
            {
                this.GetProcess().UnsubscribeCompleted(pProcessCompletedHandler);
                this.SetProcess(null);
            }
            // The tag goes back to the model run's pool here, and the next Initialize acquires a
            // fresh one.
            pModelRun.GetTokenRunSpacePool().Release(this.GetRequestTag());
            this.SetRequestTag(null);
            this.pAllocation = null;
            // The cost rule is reset to ListReference2.Empty rather than null. Sequence, costs,
            // held flag, accrual method, unit cost and slot index are left as they are, because
            // Initialize overwrites all of them on the next Rent.
            this.SetCostRule(ListReference2.Empty);
            this.SetTrace(null);
            this.SetAssignmentGroup(null);
            this.SetNextInPool(null);
        }
    }
    /// <summary>
    /// Pool of reusable seize records
    /// </summary>
    internal class SeizeRecordPool
    {
        private readonly ModelRun pModelRun;
        /// <summary>
        /// Head of the free list; null when no returned records are waiting, which makes Rent
        /// allocate.
        /// </summary>
        private SeizeRecord pFirstFreeRecord;
        /// <summary>
        /// Creates a new record pool for a model run.
        /// </summary>
        public SeizeRecordPool(ModelRun modelRun)
        {
            this.pModelRun = modelRun;
        }
        /// <summary>
        /// Take a seize record from this pool.
        /// </summary>
        public SeizeRecord Rent(ObjectRunSpace entity, ObjectRunSpace origin, TokenRunSpace2 process, TaskNode allocation, int sequence, double accruedCost, bool isHeld, SeizePerUseCostAccrualMethod accrualMethod, ListReference2 costRule, TransferNode trace, RunSpaceTableCache tableCache, StepSequence assignmentGroup)
        {
            SeizeRecord record;
            if (this.pFirstFreeRecord == null)
            {
                // The pool grows only on demand, and Return is the only path that adds records to
                // it.
                record = new SeizeRecord(this.pModelRun);
            }
            else
            {
                record = this.pFirstFreeRecord;
                // Pop the head and detach it, so a rented record never points into the free list.
                this.pFirstFreeRecord = record.GetNextInPool();
                record.SetNextInPool(null);
            }
            record.Initialize(entity, origin, process, allocation, sequence, accruedCost, isHeld, accrualMethod, costRule, trace, tableCache, assignmentGroup);
            return record;
        }
        /// <summary>
        /// Release a seize record
        /// </summary>
        public void Return(SeizeRecord record)
        {
            // Resetting before pushing releases the request tag and references while the record
            // sits idle.
            record.ResetState();
            record.SetNextInPool(this.pFirstFreeRecord);
            // Push onto the head, so the most recently returned record is the next one rented.
            this.pFirstFreeRecord = record;
        }
    }
    /// <summary>
    /// Arguments carrying a seize record.
    /// </summary>
    internal class SeizeRecordEventArgs : EventArgs
    {
        private readonly SeizeRecord pSeizeRecord;
        public SeizeRecordEventArgs(SeizeRecord record)
        {
            this.pSeizeRecord = record;
        }
        public SeizeRecord GetRecord()
        {
            return this.pSeizeRecord;
        }
    }
}
