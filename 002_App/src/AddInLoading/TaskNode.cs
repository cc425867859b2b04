/*
 * Holds one task of a task network that a task sequence instance runs, and moves it through
 * NotReady, Executing, Suspended, Constrained, Finished and Cancelled, with Inactive after Reset.
 * Initialize resolves the task's precedence data, name, branch type, condition or probability,
 * process and auto-cancel trigger once from properties. Links run both ways: adding a predecessor
 * or a successor also registers the other side, and the successor subscribes to the predecessor's
 * StateChanged. Through that subscription, a predecessor that finishes or cancels makes each
 * successor run Evaluate, which starts or cancels the task by branch type. Starting spawns a token
 * on the process, and the token's completion finishes the task. The expected order is the
 * constructor, Initialize, linking, then Arm, with Reset clearing the node for reuse.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using Allocation;
using AllocationModel;
using App.Experiments;
using Calendars;
using Constraints;
using Definitions;
using Descriptors;
using Experimentation;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using Recording;
using ReplicationRunner;
using Routing;
using Scheduling;
using Storage;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ErrorReporter = Properties.ErrorReporter;
using PooledRunSpace = DataTable2.PooledRunSpace;

    namespace AddInLoading
    {
        /// <summary>
        /// This is an internal class since a user never gets or looks at a task run instance.
        /// </summary>
        internal class TaskNode
        {

            /// <summary>
            /// Constructor
            /// </summary>
            public TaskNode(TaskSequenceInstance taskSequenceRunInstance)
            {
                // The owner must be stored first, because the next line reaches the run context
                // through this.Owner.
                this._taskSequenceRunInstance = taskSequenceRunInstance;
                this._modelRun = this.Owner.Sequence().GetRunContext();
                // Each handler is built once and kept in a field, so every subscription this node
                // makes uses the same delegate instance.
                _startEventHandler = new TableRowHandler(OnStartEvent);
                _processFinishedHandler = new EventHandler<RunSpaceEventArgs>(OnProcessFinished);
                _predecessorStateChangedHandler = new EventHandler<TaskStateChangedEventArgs>(OnPredecessorStateChanged);
                _seizeFilter = new Func<SeizeRecord, bool>(IsSeizeForThisTask);
                // Predecessors and Successors expose these wrappers; the wrapped lists are the
                // ones that AddPredecessor, AddSuccessor and the two Register methods fill.
                _sortedImmediatePredecessors = ReadOnlyListExtensions.AsReadOnly<TaskNode>(_immediatePredecessors);
                _sortedImmediateSuccessors = ReadOnlyListExtensions.AsReadOnly<TaskNode>(_immediateSuccessors);
            }// TaskNode

            #region Construction / Cleanup Methods

            /// <summary>
            /// Resolves every per-task setting once. elementObjectID is the row index passed to
            /// each resolution, and it is kept as OrdinalIndex for later expression evaluation and
            /// comparer tie-breaks.
            /// </summary>
            internal void Initialize(ElementHandle<UnitizedNumericProperty> taskIDNumberPropertyInstance,
                ElementHandle<Experimentation.SequenceNumberProperty> taskSequenceNumberPropertyInstance,
                ElementHandle<PropertyInstance> taskNamePropertyInstance,
                ElementHandle<EnumGridProperty> taskBranchTypePropertyInstance,
                ElementHandle<NumericExpression> taskConditionOrProbabilityPropertyInstance,
                ElementHandle<ElementPropertyInstance> taskProcessNamePropertyInstance,
                ElementHandle<Experimentation.IntListSetting> taskImmediatePredecessorsPropertyInstance,
                ElementHandle<Experimentation.IntListSetting> taskImmediateSuccessorsPropertyInstance,
                ElementHandle<EnumGridProperty> taskAutoCancelTriggerPropertyInstance,
                int elementObjectID)
            {
                // All property resolution below happens inside this pooled run space, which lives
                // only for the using block.
                using (PooledRunSpace runContext = _modelRun.GetTokenRunSpacePool().Acquire(this.Owner.Owner(),
                                                                     (ElementRunSpace)this.Owner.Sequence().ParentRunSpace,
                                                                     this.Owner.Sequence().ParentRunSpace,
                                                                     this.Owner.Entrance()))
                {
                    // The precedence method decides which ordering data is read. For a value not
                    // handled here, Priority and Time keep their current values, which are the
                    // field defaults (int.MaxValue and SequenceNumber.MaxValue()) on a fresh or
                    // reset node.
                    switch (this.Owner.PrecedenceMethod())
                    {
                        case Dorvetec.DorvetecEnums.TaskPrecedenceMethod.SequenceNumberMethod:
                            SequenceNumber? taskSequenceNumber = taskSequenceNumberPropertyInstance.ResolveOptionalValue(runContext,
                                                                                                                        runContext.ParentRunSpace,
                                                                                                                        elementObjectID);
                            // When no sequence number is given, the task orders as zero.
                            Time = taskSequenceNumber ?? SequenceNumber.Zero();
                            Priority = -1;
                            break;

                        case Dorvetec.DorvetecEnums.TaskPrecedenceMethod.ImmediatePredecessorsMethod:
                        case Dorvetec.DorvetecEnums.TaskPrecedenceMethod.ImmediateSuccessorsMethod:
                            Time = SequenceNumber.Invalid();
                            // The task ID is resolved as a double and truncated toward zero, so
                            // 3.7 becomes Priority 3.
                            Priority = (int)(double)taskIDNumberPropertyInstance.Resolve((ExecutionContext)runContext,
                                                                                         runContext.ParentRunSpace,
                                                                                         elementObjectID);
                            // Only one of the two index arrays is filled; the other stays null.
                            if (this.Owner.PrecedenceMethod() == Dorvetec.DorvetecEnums.TaskPrecedenceMethod.ImmediatePredecessorsMethod)
                                PredecessorIndexes = taskImmediatePredecessorsPropertyInstance.ResolveIndices(runContext,
                                                                                                             runContext.ParentRunSpace,
                                                                                                             elementObjectID);
                            else
                                SuccessorIndexes = taskImmediateSuccessorsPropertyInstance.ResolveIndices(runContext,
                                                                                                         runContext.ParentRunSpace,
                                                                                                         elementObjectID);
                            break;
                    }// switch (this.Owner.PrecedenceMethod())

                    Name = taskNamePropertyInstance.ResolveText((ExecutionContext)runContext,
                                                                runContext.ParentRunSpace,
                                                                elementObjectID,
                                                                true,
                                                                false);
                    // A blank name falls back to the ordering value. Under the sequence-number
                    // method this is Time's text; otherwise it is Priority, so task ID 5 gives the
                    // name "5".
                    if (string.IsNullOrEmpty(this.Name))
                        Name = this.Owner.PrecedenceMethod() == Dorvetec.DorvetecEnums.TaskPrecedenceMethod.SequenceNumberMethod ?
                                        this.Time.ToString() :
                                        this.Priority.ToString();

                    this.BranchType = (Dorvetec.DorvetecEnums.TaskBranchType)taskBranchTypePropertyInstance.ResolveEnum(runContext,
                                                                                                                runContext.ParentRunSpace,
                                                                                                                elementObjectID);
                    // Only the handle is stored. The expression is resolved again on every
                    // Conditional or probabilistic evaluation, so it can yield a different value
                    // each time.
                    _taskConditionOrProbabilityPropertyInstance = taskConditionOrProbabilityPropertyInstance;

                    // Process may resolve to null, and StartTask treats that as a task with no
                    // work that finishes immediately.
                    Process = ElementResolver.ResolveSpecificElementByProperty<StepSequence, ElementPropertyInstance>((ExecutionContext)runContext,
                                                                                                                    taskProcessNamePropertyInstance,
                                                                                                                    elementObjectID,
                                                                                                                    false,
                                                                                                                    false);
                    AutoCancelTrigger = (Dorvetec.DorvetecEnums.TaskAutoCancelTrigger)taskAutoCancelTriggerPropertyInstance.ResolveEnum(runContext,
                                                                                                                                runContext.ParentRunSpace,
                                                                                                                                elementObjectID);
                    OrdinalIndex = elementObjectID;
                }

                // This is set after the run space is released and written to the field directly,
                // so it raises no StateChanged and makes no model-state update.
                _currentState = Dorvetec.Engine.TaskSequences.TaskState.NotReady;
            }// Initialize

            #endregion Construction / Cleanup Methods

            #region References

            /// <summary>
            /// TaskSequenceRunInstance
            /// </summary>
            public TaskSequenceInstance Owner => _taskSequenceRunInstance;
            private readonly TaskSequenceInstance _taskSequenceRunInstance;

            /// <summary>
            /// Taken from the sequence's run context in the constructor. It supplies instance IDs,
            /// the clock, task records, the event pool and random streams.
            /// </summary>
            private readonly ModelRun _modelRun;
            #endregion References

            #region State and State Event Handling

            /// <summary>
            /// Writes through the State setter notify the run and listeners; the direct writes in
            /// Initialize and Reset do neither.
            /// </summary>
            private Dorvetec.Engine.TaskSequences.TaskState _currentState;

            public Dorvetec.Engine.TaskSequences.TaskState State
            {
                get { return _currentState; }
                private set
                {
                    // Assigning the current value is a no-op, so repeated assignments raise no
                    // duplicate events.
                    if (value != _currentState)
                    {
                        Dorvetec.Engine.TaskSequences.TaskState oldState = _currentState;
                        _currentState = value;

                        // The run-level task state is updated only while the owner is running;
                        // listeners are notified either way.
                        if (this.Owner.IsRunning())
                            _modelRun.UpdateTaskState(this.Owner.Owner(), this.InstanceId, _currentState);

                        // Fire event
                        EventHandler<TaskStateChangedEventArgs> handler = StateChanged;
                        // The handler is copied to a local first, so an unsubscribe between the
                        // null check and the call cannot make the call hit null.
                        if (handler != null)
                            handler(this, new TaskStateChangedEventArgs(oldState, _currentState));
                    }
                }
            }// State

            /// <summary>
            /// Occurs when the State property has changed value.
            /// </summary>
            public event EventHandler<TaskStateChangedEventArgs> StateChanged;

            #endregion State and State Event Handling

            #region Task Defined Properties

            /// <summary>
            /// Priority
            /// </summary>
            public int Priority
            {
                get { return _taskNumber; }
                private set { _taskNumber = value; }
            }
            /// <summary>
            /// int.MaxValue places a task with no priority after every resolved priority under
            /// ByPriorityComparer. The sequence-number method sets Priority to -1.
            /// </summary>
            private int _taskNumber = int.MaxValue;

            /// <summary>
            /// Time
            /// </summary>
            public SequenceNumber Time
            {
                get { return _taskSequenceNumber; }
                private set { _taskSequenceNumber = value; }
            }
            private SequenceNumber _taskSequenceNumber = SequenceNumber.MaxValue();

            /// <summary>
            /// InstanceId
            /// </summary>
            public int InstanceId
            {
                get { return _instanceId; }
                private set { _instanceId = value; }
            }
            /// <summary>
            /// -1 marks a task with no active run. StartTask assigns a fresh ID each time, and
            /// FinishTask sets it back to -1.
            /// </summary>
            private int _instanceId = -1;

            /// <summary>
            /// Name
            /// </summary>
            public string Name
            {
                get { return _taskName; }
                private set { _taskName = value; }
            }
            string _taskName;
            #endregion Task Defined Properties

            #region ToString
            /// <summary>
            /// ToString override
            /// </summary>
            public override string ToString()
            {
                // Seizures are read from the owner's owner. Their count and the display names of
                // the first and last origins go into the description.
                ReadOnlyListView<SeizeRecord> resourceIDs = this.Owner.Owner().ActiveSeizures;
                // The argument order must match the placeholders of the TaskDescription resource
                // string: name, ID, priority, time, state, start, end, owner, token, seizure
                // count, first origin and last origin.
                return string.Format(ResourceStrings.TaskDescription(),
                                      this.Name,
                                      this.InstanceId,
                                      this.Priority,
                                      this.Time,
                                      this.State,
                                      this.Owner.Token().GetModelContext().StartTime().ToString(),
                                      this.Owner.Token().GetModelContext().EndTime(),
                                      this.Owner.Owner().Name,
                                      this.Token?.HierarchicalName,
                                      Enumerable.Count<SeizeRecord>(resourceIDs),
                                      resourceIDs?.FirstOrDefault()?.GetOrigin().DisplayName,
                                      resourceIDs?.LastOrDefault()?.GetOrigin().DisplayName
                                    );
            }// ToString
            #endregion ToString

            #region Task Network Branching

            /// <summary>
            /// Type of task branching
            /// </summary>
            public Dorvetec.DorvetecEnums.TaskBranchType BranchType
            {
                get { return this._taskBranchType; }
                private set { this._taskBranchType = value; }
            }
            private Dorvetec.DorvetecEnums.TaskBranchType _taskBranchType;

            /// <summary>
            /// Cached group selector, filled on first use. Arm clears its selection before each new
            /// pass, and Reset drops it.
            /// </summary>
            private ProbabilityBranchSelector _branchSelector;

            /// <summary>
            /// The selector shared by the probabilistic branches of this task
            /// </summary>
            private ProbabilityBranchSelector GetBranchSelector()
            {
                // Only the two probabilistic branch types belong to a selector group; every other
                // type gets null.
                if (this.BranchType != Dorvetec.DorvetecEnums.TaskBranchType.IndependentProbabilistic
                    && this.BranchType != Dorvetec.DorvetecEnums.TaskBranchType.Probabilistic)
                    return null;

                // The first call asks the owner for this task's group, and later calls reuse the
                // cached result.
                _branchSelector ??= this.Owner.GetGroupOfTask(this);
                return _branchSelector;
            }// GetBranchSelector

            private ElementHandle<NumericExpression> _taskConditionOrProbabilityPropertyInstance;

            /// <summary>
            /// Evaluates the probability expression that defines the likelihood of processing this task.
            /// </summary>
            internal double EvaluateCondition()
            {
                // NaN tells the caller that no probability applies to this branch type.
                if (this.BranchType != Dorvetec.DorvetecEnums.TaskBranchType.IndependentProbabilistic
                    && this.BranchType != Dorvetec.DorvetecEnums.TaskBranchType.Probabilistic)
                    return Double.NaN;

                using (PooledRunSpace runContext = _modelRun.GetTokenRunSpacePool().Acquire(this.Owner.Owner(),
                                                                     (ElementRunSpace)this.Owner.Sequence().ParentRunSpace,
                                                                     this.Owner.Sequence().ParentRunSpace,
                                                                     this.Owner.Entrance()))
                {
                    // The expression is resolved at this task's OrdinalIndex, the same row index
                    // Initialize used.
                    double rawResult = (double)_taskConditionOrProbabilityPropertyInstance.Resolve((ExecutionContext)runContext,
                                                                                                   this.Owner.Sequence().ParentRunSpace,
                                                                                                   this.OrdinalIndex);

                    #region Traces
                    if (this.Owner.Sequence().TraceFlag)
                    {
                        string text = string.Format(ResourceStrings.TraceTaskSequenceBranchProbability(),
                                                    rawResult.ToString(),
                                                    this.Name,
                                                    this.Owner.Sequence().HierarchicalName,
                                                    this.Owner.OwnerName);
                        this.Owner.Sequence().traceMethod(this.Owner.Token(), ScopeKind.Scope0, text);
                    }
                    #endregion Traces

                    // An out-of-range value is reported but still returned. For example, 1.2 is
                    // reported, and in the IndependentProbabilistic branch it then always passes,
                    // because the draw is at most 1. A NaN result fails both comparisons and is
                    // not reported.
                    if (rawResult < 0.0 || rawResult > 1.0)
                    {
                        // The error is reported against the owner's token, or against the sequence
                        // when there is no token.
                        ExecutionContext errorContext = this.Owner.Token();
                        if (errorContext == null)
                            errorContext = this.Owner.Sequence();
                        ErrorReporter.ReportErrorInContext(errorContext,
                                                           string.Format(ResourceStrings.ErrorTaskSequenceTaskBranchProbabilityOutOfRange(),
                                                                         rawResult.ToString(),
                                                                         this.Name,
                                                                         this.Owner.Sequence().HierarchicalName,
                                                                         this.Owner.OwnerName));
                    }

                    return rawResult;
                }
            }// EvaluateCondition

            #endregion Task Network Branching

            #region Task Process Definition
            public StepSequence Process
            {
                get { return _taskProcess; }
                private set { _taskProcess = value; }
            }
            StepSequence _taskProcess;
            #endregion Task Process Definition

            #region Task Process Run
            /// <summary>
            /// Token running the task process
            /// </summary>
            public TokenRunSpace2 Token
            {
                // Non-null only between a StartTask that spawned a process token and the matching
                // FinishTask. Arm throws while it is set.
                get { return _processRunInstance; }
                private set { _processRunInstance = value; }
            }
            private TokenRunSpace2 _processRunInstance;

            /// <summary>
            /// AutoCancelTrigger
            /// </summary>
            public Dorvetec.DorvetecEnums.TaskAutoCancelTrigger AutoCancelTrigger
            {
                get { return _autoCancelTask; }
                private set { _autoCancelTask = value; }
            }
            private Dorvetec.DorvetecEnums.TaskAutoCancelTrigger _autoCancelTask;

            /// <summary>
            /// OrdinalIndex
            /// </summary>
            public int OrdinalIndex
            {
                get { return _elementObjectID; }
                private set { _elementObjectID = value; }
            }
            private int _elementObjectID = -1;

            #endregion Task Process Run

            #region Task Immediate Predecessors and Successors
            /// <summary>
            /// Predecessors
            /// </summary>
            public ReadOnlyListView<TaskNode> Predecessors { get { return _sortedImmediatePredecessors; } }
            private readonly ReadOnlyListView<TaskNode> _sortedImmediatePredecessors;
            /// <summary>
            /// Duplicates are not checked, so adding the same task twice lists it twice and
            /// subscribes twice.
            /// </summary>
            private readonly List<TaskNode> _immediatePredecessors = new List<TaskNode>();

            /// <summary>
            /// PredecessorIndexes
            /// </summary>
            public int[] PredecessorIndexes { get { return _taskPredecessorTaskIDs; } private set { _taskPredecessorTaskIDs = value; } }
            /// <summary>
            /// Initialize only stores these indices. Turning them into node links is done through
            /// AddPredecessor or AddSuccessor.
            /// </summary>
            private int[] _taskPredecessorTaskIDs;

            /// <summary>
            /// The back-link goes through RegisterSuccessor rather than AddSuccessor, so the two
            /// nodes do not call each other endlessly.
            /// </summary>
            internal void AddPredecessor(TaskNode task)
            {
                _immediatePredecessors.Add(task);

                // Subscribe for when the predecessor task changes state, we need to notify this task
                task.StateChanged += _predecessorStateChangedHandler;

                // Mark the predecessor task as this task is dependent on it.
                task.RegisterSuccessor(this);
            }// AddPredecessor

            /// <summary>
            /// Only records the link. Successors are not subscribed to, because this node never
            /// reacts to a successor's state.
            /// </summary>
            internal void RegisterSuccessor(TaskNode task)
            {
                _immediateSuccessors.Add(task);
            }// RegisterSuccessor

            /// <summary>
            /// Successors
            /// </summary>
            public ReadOnlyListView<TaskNode> Successors { get { return _sortedImmediateSuccessors; } }
            private readonly ReadOnlyListView<TaskNode> _sortedImmediateSuccessors;
            private readonly List<TaskNode> _immediateSuccessors = new List<TaskNode>();

            /// <summary>
            /// SuccessorIndexes
            /// </summary>
            public int[] SuccessorIndexes { get { return _taskSuccessorTaskIDs; } private set { _taskSuccessorTaskIDs = value; } }
            int[] _taskSuccessorTaskIDs;

            /// <summary>
            /// Mirrors AddPredecessor, ending in the same wiring: the successor lists this node and
            /// subscribes to this node's StateChanged.
            /// </summary>
            internal void AddSuccessor(TaskNode task)
            {
                // Add the task to our list of successors
                _immediateSuccessors.Add(task);

                // Also need to let the new successor know about this predecessor
                task.RegisterPredecessor(this);
            }// AddSuccessor

            internal void RegisterPredecessor(TaskNode task)
            {
                _immediatePredecessors.Add(task);
                // The subscribed handler belongs to this node, the successor, so this node hears
                // when the predecessor passed in changes state.
                task.StateChanged += _predecessorStateChangedHandler;  // let task know about process state change
            }// RegisterPredecessor
            #endregion Task Immediate Predecessors and Successors

            #region Task Sequence Logic Flow

            /// <summary>
            /// Trace first, then a new instance ID and the Executing state, then either an
            /// immediate finish when there is no process, or spawning, linking and entering a
            /// token.
            /// </summary>
            private void StartTask()
            {
                if (this.Owner.Sequence().TraceFlag)
                {
                    string text = string.Format(ResourceStrings.TraceTaskSequenceStartingTask(),
                                                this.Name,
                                                this.Owner.Sequence().HierarchicalName,
                                                this.Owner.OwnerName,
                                                this.Process != null ?
                                                    this.Process.HierarchicalName :
                                                    "<no process specified>");
                    this.Owner.Sequence().traceMethod(this.Owner.Token(), ScopeKind.Scope0, text);
                }

                // Each start draws a new ID from the run, so a task that is re-armed and started
                // again gets a different InstanceId.
                InstanceId = _modelRun.ThirdIdSequence().Next();
                if (this.Owner.IsRunning())
                    _modelRun.ClearTask(this.InstanceId);

                // Executing is raised before any token exists. Successors ignore it, because their
                // handler reacts only to NotReady, Finished and Cancelled.
                State = Dorvetec.Engine.TaskSequences.TaskState.Executing;
                // Records the start time in clock hours; it stays NaN until the first start.
                CachedEvaluation = _modelRun.Clock().CurrentHours();

                // Does task have a process?
                if (this.Process == null)
                {
                    // With no process, the task passes from Executing to Finished in this one
                    // call, and each change raises StateChanged.
                    FinishTask();
                    return;
                }// if (this.Process == null)

                Token = this.Process.SpawnToken(null,
                                                null,
                                                this.Owner.Owner(),
                                                this.Owner.Sequence().ParentRunSpace,
                                                this,
                                                null,
                                                this.Owner.Entrance());

                // For a table anchor, the token is linked to the table row at this task's
                // OrdinalIndex.
                if (this.Owner.Anchor().IsTable())
                    this.Token.tableRowReferences.FormatLink(this.Owner.Anchor(), this.Owner.Anchor().Parent, (FenceToken)this.OrdinalIndex, (ExecutionContext)this.Token);

                // Subscribe to process completion to know when to finish the task
                this.Token.SubscribeCompleted(_processFinishedHandler);

                // A task record exists only when the owner is running. FinishTask releases it.
                if (this.Owner.IsRunning())
                    _taskRecord = (TaskRecord)_modelRun.CreateTaskRecord(this.Token, this.Owner.Owner(), this.Owner.Sequence(), this.InstanceId, this.Name, _currentState);

                // The token is blocked before it enters the process in two cases: the owner check
                // is null and the process's current action is OnActiveProcessEnded, or the owner
                // is gone and its next action is OnActiveProcessEnded.
                if ((this.Owner.Owner == null && this.Process.CurrentAction() == Dorvetec.DorvetecEnums.TokenProcessingAction.OnActiveProcessEnded)
                    || (this.Owner.IsOwnerGone() && this.Process.NextAction() == Dorvetec.DorvetecEnums.TokenProcessingAction.OnActiveProcessEnded))
                    this.Token.SetBlocked(true);

                // Entering the process is the last step, so state, record and subscription are
                // already in place.
                this.Process.EnterToken(this.Token);
            }// StartTask

            private void OnStartEvent(CalendarEvent calendarEvent)
            {
                // The scheduled event has fired, so it is forgotten here; Reset will then not try
                // to unschedule or return it.
                _cancelEvent = null;
                StartTask();
            }// OnStartEvent

            /// <summary>
            /// Simulation time at which the task was last started
            /// </summary>
            public double CachedEvaluation
            {
                get { return _taskSequenceStartTime; }
                private set { _taskSequenceStartTime = value; }
            }
            private double _taskSequenceStartTime = double.NaN;

            /// <summary>
            /// Releases the task record, clears the run identity, and then raises Finished.
            /// </summary>
            private void FinishTask()
            {
                if (this.Owner.Sequence().TraceFlag)
                {
                    string text = string.Format(ResourceStrings.TraceTaskSequenceFinishedTask(),
                                                this.Name,
                                                this.Owner.Sequence().HierarchicalName,
                                                this.Owner.OwnerName);
                    this.Owner.Sequence().traceMethod(this.Owner.Token(), ScopeKind.Scope0, text);
                }

                if (_taskRecord != null)
                {
                    // The release still needs Token and InstanceId, so it must come before both
                    // are cleared.
                    _modelRun.ReleaseTaskRecord((object)_taskRecord, this.Token, this.Owner.Owner(), this.Owner.Sequence(), this.InstanceId);
                    _taskRecord = null;
                }

                InstanceId = -1;
                Token = null;
                // Token and InstanceId are already cleared, so handlers reacting to Finished see a
                // task with no token.
                State = Dorvetec.Engine.TaskSequences.TaskState.Finished;
            }// FinishTask

            /// <summary>
            /// Only traces and changes state. In this class it is reached only from Evaluate while
            /// the task is NotReady, before any token is spawned.
            /// </summary>
            private void CancelTask()
            {
                if (this.Owner.Sequence().TraceFlag)
                {
                    string text = string.Format(ResourceStrings.TraceTaskSequenceCancellingTask(),
                                                this.Name,
                                                this.Owner.Sequence().HierarchicalName,
                                                this.Owner.OwnerName);
                    this.Owner.Sequence().traceMethod(this.Owner.Token(), ScopeKind.Scope0, text);
                }

                State = Dorvetec.Engine.TaskSequences.TaskState.Cancelled;
            }// CancelTask

            /// <summary>
            /// TryResume and ResumeIfSuspended split the cases: the first re-evaluates in every
            /// state except Suspended, the second only in Suspended.
            /// </summary>
            internal void TryResume()
            {
                if (_currentState != Dorvetec.Engine.TaskSequences.TaskState.Suspended)
                    Evaluate();
            }// TryResume

            internal void ResumeIfSuspended()
            {
                if (_currentState == Dorvetec.Engine.TaskSequences.TaskState.Suspended)
                    Evaluate();
            }// ResumeIfSuspended

            /// <summary>
            /// Constraints are counted, and only the change from 0 to 1 re-evaluates. With two
            /// constraints added, removing one leaves the count at 1 and does nothing.
            /// </summary>
            internal void AddConstraint()
            {
                _constrainedCount++;
                if (_constrainedCount == 1)
                    Evaluate();
            }// AddConstraint

            /// <summary>
            /// Only the change back to 0 re-evaluates, letting a constrained task return to
            /// Executing.
            /// </summary>
            internal void RemoveConstraint()
            {
                _constrainedCount--;
                if (_constrainedCount == 0)
                    Evaluate();
            }// RemoveConstraint

            /// <summary>
            /// Called when the process token of this task has completed.
            /// </summary>
            private void OnProcessFinished(object sender, RunSpaceEventArgs args)
            {
                FinishTask();
            }// OnProcessFinished

            private void OnPredecessorStateChanged(object sender, TaskStateChangedEventArgs args)
            {
                // A predecessor that returns to NotReady re-arms this task unless it is already
                // NotReady, and Arm throws if this task still has a token. Because Arm raises
                // NotReady in turn, the re-arming cascades down the network. A predecessor that
                // finishes or cancels triggers evaluation; other states are ignored.
                switch (args.NewState())
                {
                    case Dorvetec.Engine.TaskSequences.TaskState.NotReady:
                        if (this.State != Dorvetec.Engine.TaskSequences.TaskState.NotReady)
                            Arm(false);
                        break;

                    case Dorvetec.Engine.TaskSequences.TaskState.Finished:
                    case Dorvetec.Engine.TaskSequences.TaskState.Cancelled:
                        Evaluate();
                        break;
                }
            }// OnPredecessorStateChanged

            /// <summary>
            /// With no predecessors it returns false and leaves allCancelled false. For example,
            /// [Finished, Cancelled] gives true with allCancelled false, [Cancelled, Cancelled]
            /// gives true with allCancelled true, and [Executing, Cancelled] gives false.
            /// </summary>
            private bool ArePredecessorsDone(out bool allCancelled)
            {
                allCancelled = false;
                if (_immediatePredecessors.Count == 0)
                    return false;

                allCancelled = true;
                bool allDone = true;
                foreach (TaskNode predecessor in _immediatePredecessors)
                {
                    if (predecessor.State != Dorvetec.Engine.TaskSequences.TaskState.Finished
                        && predecessor.State != Dorvetec.Engine.TaskSequences.TaskState.Cancelled)
                        allDone = false;
                    if (predecessor.State != Dorvetec.Engine.TaskSequences.TaskState.Cancelled)
                        allCancelled = false;
                }
                return allDone;
            }// ArePredecessorsDone

            /// <summary>
            /// Evaluate
            /// </summary>
            internal void Evaluate()
            {
                // Tasks without predecessors skip ArePredecessorsDone, so this stays false and
                // they are never auto-cancelled.
                bool allCancelled = false;
                if (_currentState == Dorvetec.Engine.TaskSequences.TaskState.NotReady)
                {
                    if (_immediatePredecessors.Count == 0 || ArePredecessorsDone(out allCancelled))
                    {
                        // Auto-cancel applies only when every predecessor was cancelled. One
                        // finished predecessor among cancelled ones lets the branch logic run.
                        if (this.AutoCancelTrigger == Dorvetec.DorvetecEnums.TaskAutoCancelTrigger.AllPredecessorsCancelled && allCancelled)
                        {
                            if (this.Owner.Sequence().TraceFlag)
                            {
                                string text = string.Format(ResourceStrings.TraceTaskSequenceTaskAutoCancelTriggerDetected(),
                                                            this.Name,
                                                            this.Owner.Sequence().HierarchicalName,
                                                            this.Owner.OwnerName);
                                this.Owner.Sequence().traceMethod(this.Owner.Token(), ScopeKind.Scope0, text);
                            }
                            CancelTask();
                            return;
                        }

                        switch (_taskBranchType)
                        {
                            case Dorvetec.DorvetecEnums.TaskBranchType.Always:
                                StartTask();
                                return;

                            // Any result above zero counts as true, so 0.5 starts the task while
                            // 0, a negative value or NaN cancels it.
                            case Dorvetec.DorvetecEnums.TaskBranchType.Conditional:
                                if (this.Owner.Sequence().TraceFlag)
                                {
                                    string text = string.Format(ResourceStrings.TraceTaskSequenceEvaluatingConditionalBranch(),
                                                                this.Name,
                                                                this.Owner.Sequence().HierarchicalName,
                                                                this.Owner.OwnerName);
                                    this.Owner.Sequence().traceMethod(this.Owner.Token(), ScopeKind.Scope0, text);
                                }

                                using (PooledRunSpace runContext = _modelRun.GetTokenRunSpacePool().Acquire(this.Owner.Owner(),
                                                                                     (ElementRunSpace)this.Owner.Sequence().ParentRunSpace,
                                                                                     this.Owner.Sequence().ParentRunSpace,
                                                                                     this.Owner.Entrance()))
                                {
                                    double evalResult = (double)_taskConditionOrProbabilityPropertyInstance.Resolve((ExecutionContext)runContext,
                                                                                                                    this.Owner.Sequence().ParentRunSpace,
                                                                                                                    this.OrdinalIndex);
                                    if (this.Owner.Sequence().TraceFlag)
                                    {
                                        string text = string.Format(ResourceStrings.TraceTaskSequenceBranchConditionResult(),
                                                                    evalResult > 0d ? "True" : "False",
                                                                    this.Name,
                                                                    this.Owner.Sequence().HierarchicalName,
                                                                    this.Owner.OwnerName);
                                        this.Owner.Sequence().traceMethod(this.Owner.Token(), ScopeKind.Scope0, text);
                                    }

                                    if (evalResult > 0d)
                                    {
                                        StartTask();
                                        return;
                                    }// if (evalResult > 0)

                                    // A false condition cancels the task, and successors then
                                    // re-evaluate.
                                    CancelTask();
                                }
                                return;

                            // Each task of this type draws on its own. For example, probability
                            // 0.3 with a draw of 0.25 starts the task, a draw of 0.4 cancels it,
                            // and probability 0 always cancels.
                            case Dorvetec.DorvetecEnums.TaskBranchType.IndependentProbabilistic:
                                if (this.Owner.Sequence().TraceFlag)
                                {
                                    string text = string.Format(ResourceStrings.TraceTaskSequenceEvaluatingIndependentProbabilisticBranch(),
                                                                this.Name,
                                                                this.Owner.Sequence().HierarchicalName,
                                                                this.Owner.OwnerName);
                                    this.Owner.Sequence().traceMethod(this.Owner.Token(), ScopeKind.Scope0, text);
                                }

                                double probability = EvaluateCondition();
                                // The random stream is chosen by the owner's InitialCount, and the
                                // run's RandomnessDisabled setting is passed to the draw.
                                double dieRoll = _modelRun.EventRegistry().GetStream(this.Owner.InitialCount()).Uniform(0d, 1d, _modelRun.RandomnessDisabled());
                                if (probability > 0.0 && dieRoll <= probability)
                                {
                                    if (this.Owner.Sequence().TraceFlag)
                                    {
                                        string text = string.Format(ResourceStrings.TraceTaskSequenceSelectingBranch(),
                                                                    this.Name,
                                                                    this.Owner.Sequence().HierarchicalName,
                                                                    this.Owner.OwnerName);
                                        this.Owner.Sequence().traceMethod(this.Owner.Token(), ScopeKind.Scope0, text);
                                    }

                                    StartTask();
                                    return;
                                }// if (dieRoll <= probability)

                                CancelTask();
                                return;

                            // The group selector chooses one candidate, and this task starts only
                            // if that choice references it; every other task in the group cancels.
                            case Dorvetec.DorvetecEnums.TaskBranchType.Probabilistic:
                                ProbabilityBranchSelector selector = GetBranchSelector();
                                if (selector != null && selector.ChooseCandidate().ReferencesTask(this))
                                {
                                    StartTask();
                                    return;
                                }

                                CancelTask();
                                return;

                            // Any other branch type leaves the task NotReady.
                            default:
                                return;
                        }// switch (_taskBranchType)
                    }// if (_immediatePredecessors.Count == 0 || ArePredecessorsDone(out allCancelled))
                }// if (_currentState == NotReady)

                // Suspension is checked before constraint, so a token with waiters is Suspended
                // even when constraints are held.
                if (this.Token != null)
                {
                    if (this.Token.HasWaiters() || this.Token.GetOwner().IsSuspended() || this.Token.IsWaitingForSuspendedToken())
                    {
                        State = Dorvetec.Engine.TaskSequences.TaskState.Suspended;
                        return;
                    }

                    if (this._constrainedCount > 0)
                    {
                        State = Dorvetec.Engine.TaskSequences.TaskState.Constrained;
                        return;
                    }

                    State = Dorvetec.Engine.TaskSequences.TaskState.Executing;
                }
            }// Evaluate

            /// <summary>
            /// Keeps the owner's active seizures that are not bound to a slot (index -1) or are
            /// allocated to this node. The filter result is copied into a new list.
            /// </summary>
            public List<SeizeRecord> GetAvailableTokens()
            {
                if (this.Owner.Owner == null)
                    return Enumerable.ToList<SeizeRecord>(Enumerable.Empty<SeizeRecord>());

                return Enumerable.ToList<SeizeRecord>(Enumerable.Where<SeizeRecord>(this.Owner.Owner().ActiveSeizures, _seizeFilter));
            }// GetAvailableTokens

            /// <summary>
            /// Throws while a token is running. Otherwise it resets the probabilistic selection and
            /// raises NotReady. With scheduleStart, it also queues a ready event whose callback
            /// calls StartTask without re-checking predecessors.
            /// </summary>
            internal void Arm(bool scheduleStart = false)
            {
                if (this.Token != null)
                    throw new TaskSequenceException(this);

                _branchSelector?.ClearSelection();
                State = Dorvetec.Engine.TaskSequences.TaskState.NotReady;

                if (scheduleStart)
                {
                    // The rented event is kept so Reset can unschedule and return it if it has not
                    // fired yet.
                    _cancelEvent = _modelRun.GetEventPool().Rent();
                    _cancelEvent.SetCallback(_startEventHandler);
                    _modelRun.Clock().EnqueueReady(_cancelEvent);
                }
            }// Arm

            /// <summary>
            /// Returns the node to its pre-Initialize defaults and drops all links. Setting
            /// StateChanged to null removes every subscriber, including successors' handlers.
            /// </summary>
            internal void Reset()
            {
                Priority = int.MaxValue;
                Time = SequenceNumber.MaxValue();
                InstanceId = -1;
                Name = null;
                _branchSelector = null;
                _taskConditionOrProbabilityPropertyInstance = ElementHandle<NumericExpression>.Empty;
                Process = null;
                Token = null;
                OrdinalIndex = -1;
                _immediatePredecessors.Clear();
                _immediateSuccessors.Clear();
                PredecessorIndexes = null;
                SuccessorIndexes = null;
                CachedEvaluation = double.NaN;
                _constrainedCount = 0;
                StateChanged = null;
                // Inactive is written to the field directly, so no event or run update is raised.
                _currentState = Dorvetec.Engine.TaskSequences.TaskState.Inactive;

                if (_cancelEvent != null)
                {
                    // A start event that is still pending is taken off the clock and handed back
                    // to the pool, so it cannot start a reset node.
                    _modelRun.Clock().Unschedule(_cancelEvent);
                    _modelRun.Clock().Pool().Return(_cancelEvent);
                    _cancelEvent = null;
                }
            }// Reset

            #region Comparison
            /// <summary>
            /// Orders tasks by sequence number, then by ordinal index
            /// </summary>
            public static Comparer<TaskNode> ByTimeComparer { get { return _taskPredecessorComparer; } }
            /// <summary>
            /// Sorts by sequence first, then by number, then by OrdinalIndex. Two tasks with equal
            /// sequence and number at ordinals 2 and 5 sort as 2 before 5.
            /// </summary>
            private static readonly Comparer<TaskNode> _taskPredecessorComparer =
                Comparer<TaskNode>.Create(delegate (TaskNode first, TaskNode second)
                {
                    int num = first.Time.CompareSequence(second.Time);
                    if (num != 0)
                    {
                        return num;
                    }
                    num = first.Time.Number().CompareTo(second.Time.Number);
                    if (num != 0)
                    {
                        return num;
                    }
                    return first.OrdinalIndex.CompareTo(second.OrdinalIndex);
                });
            /// <summary>
            /// Orders tasks by priority, then by ordinal index
            /// </summary>
            public static Comparer<TaskNode> ByPriorityComparer { get { return _taskSuccessorComparer; } }
            /// <summary>
            /// Sorts by ascending Priority, then OrdinalIndex. For example, priority 3 sorts before
            /// 7, and a priority left at int.MaxValue sorts last.
            /// </summary>
            private static readonly Comparer<TaskNode> _taskSuccessorComparer =
                Comparer<TaskNode>.Create(delegate (TaskNode first, TaskNode second)
                {
                    int num = first.Priority.CompareTo(second.Priority);
                    if (num != 0)
                    {
                        return num;
                    }
                    return first.OrdinalIndex.CompareTo(second.OrdinalIndex);
                });

            #endregion

            #endregion Task Sequence Logic Flow

            /// <summary>
            /// A seizure counts when it is not bound to a slot or when its matching allocation is
            /// this very node, compared by reference.
            /// </summary>
            private bool IsSeizeForThisTask(SeizeRecord seize)
            {
                return seize.GetSlotIndex() == -1 || object.ReferenceEquals(seize.GetMatchingAllocation(), this);
            }// IsSeizeForThisTask

            private readonly Func<SeizeRecord, bool> _seizeFilter;
            /// <summary>
            /// Number of constraints currently held. Zero means unconstrained.
            /// </summary>
            private int _constrainedCount;
            private readonly EventHandler<TaskStateChangedEventArgs> _predecessorStateChangedHandler;
            private readonly EventHandler<RunSpaceEventArgs> _processFinishedHandler;
            private readonly TableRowHandler _startEventHandler;
            /// <summary>
            /// Pending start event between Arm(true) and its firing. It is null otherwise.
            /// </summary>
            private CalendarEvent _cancelEvent;
            /// <summary>
            /// Non-null only between a StartTask made while the owner was running and the matching
            /// FinishTask.
            /// </summary>
            private TaskRecord _taskRecord;
        }

    }
