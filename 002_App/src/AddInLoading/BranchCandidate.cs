using Dorvetec;
using Scheduling;
using Localization;
using System.Runtime.CompilerServices;

namespace AddInLoading
{
    /// <summary>
    /// This struct encapsulates a candidate branch of a probabilistic decision point.
    /// A candidate is either a loopback connector with a list of from tasks or a normal task node.
    /// </summary>
    internal readonly struct BranchCandidate
    { 
        /// <summary>
        /// The from tasks of this candidate.  These tasks are idle when they send a token into a loopback
        /// connector, so we keep track of them in subsequent batches to see if they are back and the loopback
        /// connector needs to take a different branch.
        /// </summary>
        private readonly ReadOnlyListView<TaskNode> _tasks;

        /// <summary>
        /// A normal task node for this candidate or null if we're dealing with a loopback connector.
        /// </summary>
        private readonly TaskNode _task;

        /// <summary>
        /// A loopback connector for this candidate or null
        /// </summary>
        private readonly LoopbackBranch _loopback;

        /// <summary>
        /// The value of this candidate indicating that it is an empty, uninitialized entry.
        /// </summary>
        private static readonly BranchCandidate EmptyValue = default;

        #region Constructors.
        /// <summary>
        /// Creates a new candidate with the specified task node.
        /// </summary>
        /// <param name="task">A task node, whose predecessors are the from tasks</param>
        public BranchCandidate(TaskNode task)
        {
            _task = task;
            _loopback = null;
            // For a normal task the from tasks are its predecessors, which is how it can share a
            // selector with loopbacks from the same tasks.
            _tasks = task?.Predecessors;
        }

        /// <summary>
        /// Creates a new candidate with the specified loopback connector.
        /// </summary>
        /// <param name="seqconnector">A loopback connector, which also contains all the idle from tasks</param>
        public BranchCandidate(LoopbackBranch seqconnector)
        {
            _task = null;
            _loopback = seqconnector;
            _tasks = seqconnector?.FromTasks();
        }
        #endregion

        #region Properties.
        /// <summary>
        /// A list of from tasks that caused the previous token to take an earlier branch.  These tasks are
        /// idle when they send the token into a loopback connector, so we keep track of them in subsequent 
        /// batches to see if they are back and the loopback connector needs to take a different branch or
        /// just keep the token moving.
        /// </summary>
        [SpecialName]
        public ReadOnlyListView<TaskNode> Tasks() { return _tasks; }
        #endregion

        /// <summary>
        /// determine whether this candidate is the same as the provided task node
        /// </summary>
        public bool ReferencesTask(TaskNode task)
        {
            // Reference identity is used, so an Empty candidate matches a null argument.
            return ((object)this._task == (object)task);
        }

        public bool ReferencesBranch(LoopbackBranch sequence)
        {
            // Reference identity: only the exact connector instance matches, not an equal one.
            return ((object)this._loopback == (object)sequence);
        }

        /// <summary>
        /// Indicates if this struct has not been initialized.
        /// </summary>
        [SpecialName]
        public bool IsEmpty() { return _task == null && _loopback == null; }

        /// <summary>
        /// Gets the condition or probability for this connector.
        /// </summary>
        public double GetProbability()
        {
            // A task supplies its condition value as its weight. An Empty candidate returns NaN,
            // which would make a weight sum NaN.
            if (_task != null)
                return _task.EvaluateCondition();
            else if (_loopback != null)
                return _loopback.EvaluateProbability();
            else
                return double.NaN;
        }

        /// <summary>
        /// Gets the name of this connector.
        /// </summary>
        public string GetDescription()
        {
            if (_task != null)
            {
                TaskSequenceInstance owner = _task.Owner;
                return string.Format(ResourceStrings.TraceTaskSequenceSelectingBranch(), _task.Name, owner.Sequence().HierarchicalName, owner.OwnerName());
            }
            else if (_loopback != null)
            {
                TaskSequenceInstance owner = _loopback.Owner();
                return string.Format(ResourceStrings.TraceTaskSequenceSelectingLoopbackBranch(), _loopback.Label(), owner.Sequence().HierarchicalName, owner.OwnerName());
            }
            else
                return null;
        }

        /// <summary>
        /// The uninitialized value.
        /// </summary>
        [SpecialName]
        public static BranchCandidate Empty() { return EmptyValue; }
    }
}
