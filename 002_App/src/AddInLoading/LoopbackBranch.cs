using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Engine.TaskSequences;
using AllocationModel;
using Properties;
using Scheduling;
using Tables;
using ModelElements;
using Storage;
using Localization;
using PooledRunSpace = DataTable2.PooledRunSpace;

namespace AddInLoading
{
    /// <summary>
    /// Contains runtime information and the master logic for loopback/jump connectors that connect tasks within the same sequence.
    /// These connectors have special logic since they can cause backwards branching (loops) to occur.
    /// </summary>
    internal class LoopbackBranch
    {
        #region Instance Fields.

        /// <summary>
        /// Set once in the constructor and used for run space acquisition, tracing and
        /// notifications; the connector never changes parent.
        /// </summary>
        private readonly TaskSequenceInstance _parentTaskSequence;
        /// <summary>
        /// Task ID numbers used under the predecessor/successor precedence methods; -1 means not
        /// bound.
        /// </summary>
        private int _fromSequenceTaskNumber = -1, _toSequenceTaskNumber = -1;
        /// <summary>
        /// Dotted routes used under the sequence number precedence method; Invalid until bound.
        /// </summary>
        private SequenceNumber _fromTaskRoute = SequenceNumber.Invalid(), _toTaskRoute = SequenceNumber.Invalid();
        private string _connectorName;
        private readonly List<TaskNode> _fromTasksInbound = new List<TaskNode>();
        private readonly List<TaskNode> _toTasksOutbound = new List<TaskNode>();
        private LoopbackBranchType _loopbackBranchType;
        /// <summary>
        /// Lazily fetched from the owner on first probabilistic use and cached; Reset clears it so
        /// the next bind refetches.
        /// </summary>
        private ProbabilityBranchSelector _loopbackSequence;
        private ElementHandle<NumericExpression> _processWithWeightProperty;
        /// <summary>
        /// Rank of the connector's schema row; also the row index used to resolve the
        /// condition/probability expression at run time.
        /// </summary>
        private int _taskIndex = -1;
        private readonly ReadOnlyListView<TaskNode> _readOnlyFromTasksInbound;
        private readonly ReadOnlyListView<TaskNode> _readOnlyToTasksOutbound;
        private readonly EventHandler<TaskStateChangedEventArgs> _taskStateChangedEventHandler;

        #endregion
        #region Constructors.

        /// <summary>
        /// Constructor to create the connector.
        /// </summary>
        /// <param name="parentTaskSequence">The parent task sequence that this connector is part of.</param>
        public LoopbackBranch(TaskSequenceInstance parentTaskSequence)
        {
            _parentTaskSequence = parentTaskSequence;
            // The delegate is stored once so the same instance is passed to every StateChanged
            // subscription.
            _taskStateChangedEventHandler = this.OnTaskStateChanged;
            // Callers get live read-only views, so tasks added later in BindLoopback are visible
            // through them without rebuilding.
            _readOnlyFromTasksInbound = ReadOnlyListExtensions.AsReadOnly(_fromTasksInbound);
            _readOnlyToTasksOutbound = ReadOnlyListExtensions.AsReadOnly(_toTasksOutbound);
        }

        #endregion
        #region Other Methods.

        /// <summary>
        /// Loads connector properties from the TaskConnectors schema entry.
        /// </summary>
        internal void BindLoopback(ElementHandle<UnitizedNumericProperty> loopbackFromTaskIDNumberPropertyInstance,
                        ElementHandle<UnitizedNumericProperty> loopbackToTaskIDNumberPropertyInstance,
                        ElementHandle<Experimentation.SequenceNumberProperty> loopbackFromTaskSequenceNumberPropertyInstance,
                        ElementHandle<Experimentation.SequenceNumberProperty> loopbackToTaskSequenceNumberPropertyInstance,
                        ElementHandle<EnumGridProperty> loopbackBranchTypePropertyInstance,
                        ElementHandle<NumericExpression> loopbackConditionOrProbabilityPropertyInstance,
                        int loopbackObjectRank)
        {
            // The pooled run space is disposed at the end of the using block, so every property
            // resolve below must happen inside it.
            using (var context = _parentTaskSequence.Sequence().GetRunContext().GetTokenRunSpacePool().Acquire(_parentTaskSequence.Owner(), null, _parentTaskSequence.Sequence().ParentRunSpace, null))
            {
                switch (_parentTaskSequence.PrecedenceMethod())
                {
                    case TaskPrecedenceMethod.SequenceNumberMethod:
                        // Optional values: if either route is missing the connector binds no
                        // tasks, and HasTasks stays false.
                        SequenceNumber? fromPath = loopbackFromTaskSequenceNumberPropertyInstance.ResolveOptionalValue(context, context.ParentRunSpace, loopbackObjectRank);
                        SequenceNumber? toPath = loopbackToTaskSequenceNumberPropertyInstance.ResolveOptionalValue(context, context.ParentRunSpace, loopbackObjectRank);
                        if (fromPath == null || toPath == null)
                            break;
                        this.SetFromSequence(fromPath.Value);
                        this.SetToSequence(toPath.Value);

                        // Find all tasks on the "from" path, and keep track of them inbound to this connector.
                        // Loop through all tasks to see which ones have the "from" path as a prefix.
                        // Since the tasks are sorted by path, we know yet that the other tasks with the "from" path
                        // as a prefix will immediately follow in the task list.
                        int fci = _parentTaskSequence.FindTaskIndexByKey(_fromTaskRoute);
                        // A missing "from" route is reported as a notification and the connector
                        // keeps going, binding whatever "to" tasks exist.
                        if (fci > -1)
                        {
                            while (fci > -1)
                            {
                                TaskNode fromTask = _parentTaskSequence.Tasks()[fci];
                                _fromTasksInbound.Add(fromTask);

                                // Register for state change of each task.
                                fromTask.StateChanged += _taskStateChangedEventHandler;

                                // If the next task in the array has the same path, then keep processing it also.  Otherwise
                                // break out of the loop.
                                fci = fci < _parentTaskSequence.TaskCount() - 1 && _parentTaskSequence.Tasks()[fci + 1].Time.Equals(fromTask.Time) ? fci + 1 : -1;
                            }
                        }
                        else
                            _parentTaskSequence.ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceLoopbackBranchUnableToFindStartingTaskSequenceNumber(), _fromTaskRoute.ToString(), _parentTaskSequence.Sequence().HierarchicalName, _parentTaskSequence.OwnerName()));

                        // Find all tasks on the "to" path, and keep track of them outbound from this connector.
                        // Loop through all tasks to see which ones have the "to" path as a prefix.
                        // Since the tasks are sorted by path, we know yet that the other tasks with the "to" path
                        // as a prefix will immediately follow in the task list.
                        int tci = _parentTaskSequence.FindTaskIndexByKey(_toTaskRoute);
                        if (tci > -1)
                        {
                            while (tci > -1)
                            {
                                TaskNode toTask = _parentTaskSequence.Tasks()[tci];
                                _toTasksOutbound.Add(toTask);

                                // If the next task in the array has the same path, then keep processing it also.  Otherwise
                                // break out of the loop.
                                tci = tci < _parentTaskSequence.TaskCount() - 1 && _parentTaskSequence.Tasks()[tci + 1].Time.Equals(toTask.Time) ? tci + 1 : -1;
                            }
                        }
                        else
                            _parentTaskSequence.ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceLoopbackBranchUnableToFindEndingTaskSequenceNumber(), _toTaskRoute.ToString(), _parentTaskSequence.Sequence().HierarchicalName, _parentTaskSequence.OwnerName()));
                        this._connectorName = string.Format(ResourceStrings.TraceTaskSequenceLoopbackFromToTaskSequenceNumberDescription(), this._fromTaskRoute.ToString(), this._toTaskRoute.ToString());
                        break;

                    case TaskPrecedenceMethod.ImmediatePredecessorsMethod:
                    case TaskPrecedenceMethod.ImmediateSuccessorsMethod:
                        // The numeric property resolves to a double and is truncated toward zero,
                        // so 3.9 becomes task ID 3.
                        this.SetFromTaskId((int)(double)loopbackFromTaskIDNumberPropertyInstance.Resolve(context, context.ParentRunSpace, loopbackObjectRank));
                        this.SetToTaskId((int)(double)loopbackToTaskIDNumberPropertyInstance.Resolve(context, context.ParentRunSpace, loopbackObjectRank));
                        // Binding runs when both IDs are positive, or when the first task has
                        // Priority() 0. That second case lets zero or negative IDs through to
                        // FindTaskIndex. Tasks()[0] assumes the sequence has at least one task.
                        if ((_fromSequenceTaskNumber > 0 && _toSequenceTaskNumber > 0) || _parentTaskSequence.Tasks()[0].Priority == 0)
                        {
                            int fii = _parentTaskSequence.FindTaskIndex(_fromSequenceTaskNumber);
                            if (fii > -1)
                            {
                                while (fii > -1)
                                {
                                    TaskNode fromTask = _parentTaskSequence.Tasks()[fii];
                                    _fromTasksInbound.Add(fromTask);

                                    // Register for state change of each task.
                                    fromTask.StateChanged += _taskStateChangedEventHandler;

                                    // If the next task in the array has the same sequence number, then keep processing it also.  Otherwise
                                    // break out of the loop.
                                    fii = fii < _parentTaskSequence.TaskCount() - 1 && _parentTaskSequence.Tasks()[fii + 1].Priority == fromTask.Priority ? fii + 1 : -1;
                                }
                            }
                            else
                                _parentTaskSequence.ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceLoopbackBranchUnableToFindStartingTaskIDNumber(), _fromSequenceTaskNumber.ToString(), _parentTaskSequence.Sequence().HierarchicalName, _parentTaskSequence.OwnerName()));

                            // Find all tasks with the "to" number, and keep track of them outbound from this connector.
                            // Since the tasks are sorted, the other tasks with the same "to" number
                            // will immediately follow in the task list.
                            int toi = _parentTaskSequence.FindTaskIndex(_toSequenceTaskNumber);
                            if (toi > -1)
                            {
                                while (toi > -1)
                                {
                                    TaskNode toTask = _parentTaskSequence.Tasks()[toi];
                                    _toTasksOutbound.Add(toTask);

                                    // If the next task in the array has the same sequence number, then keep processing it also.  Otherwise
                                    // break out of the loop.
                                    toi = toi < _parentTaskSequence.TaskCount() - 1 && _parentTaskSequence.Tasks()[toi + 1].Priority == toTask.Priority ? toi + 1 : -1;
                                }
                            }
                            else
                                _parentTaskSequence.ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceLoopbackBranchUnableToFindEndingTaskIDNumber(), _toSequenceTaskNumber.ToString(), _parentTaskSequence.Sequence().HierarchicalName, _parentTaskSequence.OwnerName()));
                            this._connectorName = string.Format(ResourceStrings.TraceTaskSequenceLoopbackFromToTaskIDNumberDescription(), this._fromSequenceTaskNumber.ToString(), this._toSequenceTaskNumber.ToString());
                        }
                        break;
                    default:
                        break;
                }

                // Branch type, expression handle and ordinal are set for every precedence method,
                // even when no tasks were bound.
                this.SetBranchType((LoopbackBranchType)loopbackBranchTypePropertyInstance.ResolveEnum(context, context.ParentRunSpace, loopbackObjectRank));
                this._processWithWeightProperty = loopbackConditionOrProbabilityPropertyInstance;
                this.SetOrdinal(loopbackObjectRank);
            }
        }

        #endregion
        #region Properties.

        /// <summary>
        /// The parent task sequence that this connector is a part of
        /// </summary>
        [SpecialName]
        public TaskSequenceInstance Owner() { return _parentTaskSequence; }

        /// <summary>
        /// Gets the from process number.
        /// </summary>
        [SpecialName]
        public int FromTaskId() { return _fromSequenceTaskNumber; }

        /// <summary>
        /// Sets the from process number.
        /// </summary>
        /// <param name="value">The value to set.</param>
        [SpecialName]
        private void SetFromTaskId(int value) { _fromSequenceTaskNumber = value; }

        /// <summary>
        /// Gets the to process number.
        /// </summary>
        [SpecialName]
        public int ToTaskId() { return _toSequenceTaskNumber; }

        /// <summary>
        /// Sets the to process number.
        /// </summary>
        /// <param name="value">The value to set.</param>
        [SpecialName]
        private void SetToTaskId(int value) { _toSequenceTaskNumber = value; }

        /// <summary>
        /// Gets the route of the from task.
        /// </summary>
        [SpecialName]
        public SequenceNumber FromSequence() { return _fromTaskRoute; }

        /// <summary>
        /// Sets the route of the from task.
        /// </summary>
        [SpecialName]
        private void SetFromSequence(SequenceNumber value) { _fromTaskRoute = value; }

        /// <summary>
        /// Gets the route of the to task.
        /// </summary>
        [SpecialName]
        public SequenceNumber ToSequence() { return _toTaskRoute; }

        /// <summary>
        /// Sets the route of the to task.
        /// </summary>
        [SpecialName]
        private void SetToSequence(SequenceNumber value) { _toTaskRoute = value; }

        /// <summary>
        /// The name of this connector.
        /// </summary>
        [SpecialName]
        public string Label() { return _connectorName; }

        /// <summary>
        /// Sets the name of this connector.
        /// </summary>
        [SpecialName]
        private void SetLabel(string value) { _connectorName = value; }

        /// <summary>
        /// Determines the type of branching to use for this connector.
        /// </summary>
        [SpecialName]
        public LoopbackBranchType BranchType() { return _loopbackBranchType; }

        /// <summary>
        /// Sets the branching type for this connector.
        /// </summary>
        [SpecialName]
        private void SetBranchType(LoopbackBranchType value) { _loopbackBranchType = value; }

        /// <summary>
        /// Gets a value indicating if this connector is valid.
        /// </summary>
        [SpecialName]
        public bool HasTasks() { return _fromTasksInbound.Count > 0 && _toTasksOutbound.Count > 0; }

        /// <summary>
        /// Returns null for non-probabilistic connectors. EvaluateBranch only calls it in the
        /// Probabilistic case, so the null is never dereferenced there.
        /// </summary>
        private ProbabilityBranchSelector GetSelector()
        {
            if (this.BranchType() != LoopbackBranchType.Probabilistic)
            {
                // Only sequences for this branch type.
                return null;
            }

            if (_loopbackSequence == null)
            {
                // The owner groups connectors that share the same from tasks into one selector, so
                // all of them draw from a single random choice.
                _loopbackSequence = this.Owner().GetGroupOfLoopback(this);
            }
            return _loopbackSequence;
        }

        /// <summary>
        /// Evaluates the probability of taking this loopback/jump when it is part of a probabilistic decision point.
        /// </summary>
        internal double EvaluateProbability()
        {
            // NaN marks "not a probability". It will poison any sum it joins, so only
            // probabilistic connectors should be put in a selector.
            if(this.BranchType()!= LoopbackBranchType.Probabilistic)
            return double.NaN;

            using (PooledRunSpace par = this.Owner().Sequence().GetRunContext().GetTokenRunSpacePool().Acquire(this.Owner().Owner(), null, this.Owner().Sequence().ParentRunSpace, null))
            {
                // Resolved with this connector's ordinal as the row, so each connector reads its
                // own weight.
                double value = (double)_processWithWeightProperty.Resolve(par, this.Owner().Sequence().ParentRunSpace, _taskIndex);

                if (this.Owner().Sequence().TraceFlag)
                {
                    String s = string.Format(ResourceStrings.TraceTaskSequenceLoopbackBranchProbability(), value.ToString(), Label(), Owner().Sequence().HierarchicalName, Owner().OwnerName());
                    Owner().Sequence().traceMethod(this.Owner().Token(), ScopeKind.Scope0, s);
                }

                // An out-of-range value is reported but still returned, so the selector's
                // cumulative sums use it unchanged.
                if (value < 0 || value > 1)
                {
                    ErrorReporter.ReportErrorInContext((Calendars.ExecutionContext)Owner().Token() ?? Owner().Sequence(), string.Format(ResourceStrings.ErrorTaskSequenceLoopbackBranchBranchProbabilityOutOfRange(), value.ToString(), Label(), Owner().Sequence().HierarchicalName, Owner().OwnerName()));
                }
                return value;
            }
        }

        /// <summary>
        /// Index in common "Task" schema for the taskconnector entry.
        /// </summary>
        [SpecialName]
        public int Ordinal() { return _taskIndex; }


        /// <summary>
        /// Sets index in common "Task" schema for the taskconnector entry.
        /// </summary>
        [SpecialName]
        private void SetOrdinal(int value) { _taskIndex = value; }

        [SpecialName]
        public ReadOnlyListView<TaskNode> FromTasks() { return _readOnlyFromTasksInbound; }

        [SpecialName]
        public ReadOnlyListView<TaskNode> ToTasks() { return _readOnlyToTasksOutbound; }
        #endregion


        /// <summary>
        /// Handler to take action when a related task's state changes.
        /// </summary>
        private void OnTaskStateChanged(object sender, TaskStateChangedEventArgs e)
        {
            // Only three states matter. NotReady means the from tasks were re-armed, so the cached
            // random pick is dropped and the next pass draws again. Finished or Cancelled may
            // complete the from set.
            switch (e.NewState())
            {
                case TaskState.NotReady:
                    // Null when no probabilistic evaluation has happened yet.
                    _loopbackSequence?.ClearSelection();
                    return;
                case TaskState.Finished:
                case TaskState.Cancelled:
                    //some related task must have gone idle
                    break;
                default:
                    return;
            }

            this.EvaluateBranch();
        }

        /// <summary>
        /// checks the state of the from tasks
        /// </summary>
        /// <returns>Are all the from tasks idle?</returns>
        private bool AreFromTasksIdle(out bool cancelled)
        {
            // With no from tasks the method returns not idle, so an unbound connector never fires.
            cancelled = false;
            if (_fromTasksInbound.Count == 0)
            {
                return false;
            }
            // Starts true and is cleared by any non-cancelled task, so it ends true only when
            // every from task was cancelled.
            cancelled = true;
            bool idle = true;
            foreach (TaskNode task in _fromTasksInbound)
            {
                if (task.State != TaskState.Finished && task.State != TaskState.Cancelled)
                {
                    idle = false;
                }
                if (task.State != TaskState.Cancelled)
                {
                    cancelled = false;
                }
            }
            return idle;
        }

        /// <summary>
        /// Checks to see if the loopback from tasks are idle and takes appropriate action based on branch type
        /// </summary>
        internal void EvaluateBranch()
        {
            bool cancelled;
            // A branch fires only once every from task is Finished or Cancelled and at least one
            // actually finished; an all-cancelled set never loops back. This runs on each
            // from-task state change, so with three from tasks it is evaluated up to three times,
            // and it passes only on the last.
            if (this.AreFromTasksIdle(out cancelled) && !cancelled)
            {
                switch (this.BranchType())
                {
                    case LoopbackBranchType.Conditional:
                        if (this.Owner().Sequence().TraceFlag)
                        {
                            string s = string.Format(ResourceStrings.TraceTaskSequenceEvaluatingConditionalLoopbackBranch(), Label(), Owner().Sequence().HierarchicalName, Owner().OwnerName());
                            Owner().Sequence().traceMethod(this.Owner().Token(), ScopeKind.Scope0, s);
                        }

                        using (PooledRunSpace par = this.Owner().Sequence().GetRunContext().GetTokenRunSpacePool().Acquire(this.Owner().Owner(), null, this.Owner().Sequence().ParentRunSpace, null))
                        {
                            double value = (double)_processWithWeightProperty.Resolve(par, this.Owner().Sequence().ParentRunSpace, _taskIndex);

                            if (this.Owner().Sequence().TraceFlag)
                            {
                                String s = string.Format(ResourceStrings.TraceTaskSequenceLoopbackBranchConditionResult(), value > 0 ? "True" : "False", Label(), Owner().Sequence().HierarchicalName, Owner().OwnerName());
                                Owner().Sequence().traceMethod(this.Owner().Token(), ScopeKind.Scope0, s);
                            }

                            // Any positive value counts as true; zero, negative values and NaN do
                            // not loop back.
                            if (value > 0)
                            {
                                // Take the loopback.
                              this.TakeLoopback();
                            }
                        }
                        break;

                    case LoopbackBranchType.Probabilistic:
                        // Every connector in the group asks the same cached selection, so at most
                        // one of them takes its loopback for a given pick.
                        if (this.GetSelector().ChooseCandidate().ReferencesBranch(this))
                        {
                            // Restart the target tasks.
                            this.TakeLoopback();
                        }
                        break;
                }
            }
        }

        private void TakeLoopback()
        {
            try
            {
                // Before we branch back, reset the "to" tasks.  If any of these tasks are not finished or
                // cancelled, an exception will be thrown here, and then we won't branch back, which is
                // what we want to do since we can't set them to NotReady if they are not idle.
                foreach (TaskNode task in _toTasksOutbound)
                {
                    // Every target is checked before it is armed. If a later target is still busy,
                    // earlier ones in the list have already been re-armed when the throw aborts
                    // the loop.
                    if (task.State != TaskState.Finished && task.State != TaskState.Cancelled)
                    {
                        throw new TaskSequenceException(task);
                    }

                    // Arm(true) resets the target so it runs again. If it is also a from task, its
                    // NotReady change clears the selector's cached choice.
                    task.Arm(true);
                }
            }
            catch (TaskSequenceException e)
            {
                Owner().ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceLoopbackBranchUnableToResetTask(), e.Task().Name, Label(), _parentTaskSequence.Sequence().HierarchicalName, _parentTaskSequence.OwnerName()));
            }
            // Runs even after a failed reset, so the owner's pending wait is always cancelled once
            // the branch is taken.
            this.Owner().UnscheduleWait();
        }

        /// <summary>
        /// Resets all runtime properties to their defaults.
        /// </summary>
        internal void Reset()
        {
            // Also drops the cached selector reference. State-change handlers added to earlier
            // from tasks are not removed here.
            _fromSequenceTaskNumber = -1;
            _toSequenceTaskNumber = -1;
            _fromTaskRoute = SequenceNumber.Invalid();
            _toTaskRoute = SequenceNumber.Invalid();
            _connectorName = null;
            _loopbackSequence = null;
            _processWithWeightProperty = ElementHandle<NumericExpression>.Empty;
            this._taskIndex = -1;
            _fromTasksInbound.Clear();
            _toTasksOutbound.Clear();
        }
    }
}
