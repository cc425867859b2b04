/*
 * Runs one pooled task sequence for an owning object. TaskSequenceInstancePool.Acquire hands out
 * an instance, either reused from a free list or new, and calls Initialize. BuildTaskSequence then
 * reads the task and branch tables of the sequence definition into pooled TaskNode, LoopbackBranch
 * and ProbabilityBranchSelector objects and links the tasks by one of three precedence methods,
 * and StartTasks evaluates the tasks that have no predecessors. Each task state change updates the
 * executing, finished and cancelled counters and schedules one shared wait event, whose callback
 * releases the sequence once nothing is executing. Releasing lets a blocking token leave the step
 * and returns the instance to the pool, where ResetForPool resets the nodes, maps and counts but
 * keeps the node objects for the next use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.DorvetecEnums;
using Dorvetec.Engine.TaskSequences;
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
using Nodes;
using Properties;
using Properties2;
using Scheduling;
using Storage;
using Tables;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ErrorReporter = Properties.ErrorReporter;
using PooledRunSpace = DataTable2.PooledRunSpace;

namespace AddInLoading
{
    /// <summary>
    /// Exception that carries the TaskNode it was created with, read back through Task().
    /// </summary>
    internal class TaskSequenceException : Exception
    {
        public TaskSequenceException(TaskNode objectsWithErrorArgs)
        {
            task = objectsWithErrorArgs;
        }

        private readonly TaskNode task;

        public TaskNode Task()
        {
            return task;
        }
    }

    /// <summary>
    /// One run of a task sequence for one owner, built from the sequence definition and pooled for
    /// reuse. Call Initialize, then BuildTaskSequence, then StartTasks, in that order. After
    /// ReleaseSequence the instance belongs to the pool again and the caller must not use it.
    /// </summary>
    internal sealed class TaskSequenceInstance : IDisposable
    {
        /// <summary>
        /// The delegates are created once, so the same instances can be added to and removed from
        /// owner and task events across pooled reuses. The read-only views are built once over the
        /// lists for the life of the instance.
        /// </summary>
        public TaskSequenceInstance()
        {
            taskStateChangedHandler = new EventHandler<TaskStateChangedEventArgs>(OnTaskStateChanged);
            ownerDestroyedHandler = new EventHandler(OnOwnerDestroyed);
            ownerReleasedHandler = new EventHandler(OnOwnerReleased);
            waitEventCallback = new TableRowHandler(OnWaitEventFired);
            tasksView = ReadOnlyListExtensions.AsReadOnly<TaskNode>(tasks);
            loopbacksView = ReadOnlyListExtensions.AsReadOnly<LoopbackBranch>(loopbacks);
            taskGroupsView = ReadOnlyListExtensions.AsReadOnly<ProbabilityBranchSelector>(taskGroups);
        }

        /// <summary>
        /// Run context of the current use. Initialize sets it and ResetForPool clears it, so every
        /// member that reaches the clock or the pools needs an initialized instance.
        /// </summary>
        private ModelRun modelRun;

        /// <summary>
        /// Holds every TaskNode this instance has created. AddTask fills entries up to TaskCount
        /// and reuses entries past it that were left by earlier runs, so the list can be longer
        /// than the current task count.
        /// </summary>
        private readonly List<TaskNode> tasks = new List<TaskNode>();

        /// <summary>
        /// Binds the instance to a token, sequence and owner, and rents the wait event. The owner
        /// name is cached so messages still have a name after the owner goes away. Population
        /// agents and traveling entities also get handlers that clear the owner or mark it gone.
        /// </summary>
        internal void Initialize(TokenRunSpace2 token, IModelScope sequence, ObjectRunSpace owner, int initialCount)
        {
            modelRun = sequence.GetRunContext();
            SetToken(token);
            SetSequence(sequence);
            SetOwner(owner);
            // A null owner, or an owner with a null HierarchicalName, falls back to the
            // "<destroyed object>" placeholder.
            string name = owner != null ? owner.HierarchicalName : null;
            if (name == null)
            {
                name = "<destroyed object>";
            }
            SetOwnerName(name);
            PopulationAgent agent = Owner() as PopulationAgent;
            if (agent != null)
            {
                // A size change of the agent is handled as destruction: OnOwnerDestroyed drops the
                // owner reference and swaps in the placeholder name.
                agent.AddSizeChangedHandler(ownerDestroyedHandler);
            }
            TravelingEntity entity = Owner() as TravelingEntity;
            if (entity != null)
            {
                entity.AddInitializedHandler(ownerReleasedHandler);
            }
            SetInitialCount(initialCount);
            // The event starts inactive, with OnWaitEventFired as its callback. It is put on the
            // clock only by StartTasks and OnTaskStateChanged.
            waitEvent = modelRun.GetEventPool().Rent();
            waitEvent.SetActive(false);
            waitEvent.SetCallback(waitEventCallback);
        }

        private TokenRunSpace2 token;

        public TokenRunSpace2 Token()
        {
            return token;
        }

        private void SetToken(TokenRunSpace2 value)
        {
            token = value;
        }

        private IModelScope sequence;

        public IModelScope Sequence()
        {
            return sequence;
        }

        private void SetSequence(IModelScope value)
        {
            sequence = value;
        }

        private ObjectRunSpace owner;

        public ObjectRunSpace Owner()
        {
            return owner;
        }

        private void SetOwner(ObjectRunSpace value)
        {
            owner = value;
        }

        private string ownerName;

        public string OwnerName()
        {
            return ownerName;
        }

        private void SetOwnerName(string value)
        {
            ownerName = value;
        }

        /// <summary>
        /// Set only by OnOwnerReleased and cleared by ResetForPool. The owner reference itself
        /// stays set.
        /// </summary>
        private bool isOwnerGone;

        public bool IsOwnerGone()
        {
            return isOwnerGone;
        }

        private void SetIsOwnerGone(bool value)
        {
            isOwnerGone = value;
        }

        private TaskPrecedenceMethod precedenceMethod;

        public TaskPrecedenceMethod PrecedenceMethod()
        {
            return precedenceMethod;
        }

        private void SetPrecedenceMethod(TaskPrecedenceMethod value)
        {
            precedenceMethod = value;
        }

        private ItemReference anchor;

        public ItemReference Anchor()
        {
            return anchor;
        }

        private void SetAnchor(ItemReference value)
        {
            anchor = value;
        }

        /// <summary>
        /// Table references that FenceLookup finds for the anchor. When no fence is found, the
        /// owner's own table references are used instead.
        /// </summary>
        private RunSpaceTableCache entrance;

        public RunSpaceTableCache Entrance()
        {
            return entrance;
        }

        private void SetEntrance(RunSpaceTableCache value)
        {
            entrance = value;
        }

        private bool isRunning;

        public bool IsRunning()
        {
            return isRunning;
        }

        private void SetIsRunning(bool value)
        {
            isRunning = value;
        }

        private int initialCount;

        public int InitialCount()
        {
            return initialCount;
        }

        private void SetInitialCount(int value)
        {
            initialCount = value;
        }

        private NotificationType notificationMode;

        public NotificationType NotificationMode()
        {
            return notificationMode;
        }

        private void SetNotificationMode(NotificationType value)
        {
            notificationMode = value;
        }

        /// <summary>
        /// Reads the sequence definition in a pooled run space: precedence method, anchor,
        /// entrance, running flag and notification mode, then one TaskNode per task row and one
        /// LoopbackBranch per branch row. Branch rows are read only after the task list is sorted,
        /// and LinkTasks runs after the run space has been returned.
        /// </summary>
        public void BuildTaskSequence()
        {
            // The run space is scoped to the owner, its current location parent and the sequence's
            // parent run space, so the owner must still be set here. The using block returns the
            // run space before LinkTasks runs.
            using (PooledRunSpace runSpace = modelRun.GetTokenRunSpacePool().Acquire(Owner(), (ElementRunSpace)Owner().CurrentLocationParent, Sequence().ParentRunSpace, Token().tableRowReferences))
            {
                // The definition must be a TaskSequenceElement. The cast yields null otherwise,
                // and the property reads below depend on it.
                TaskSequenceElement definition = Sequence().ElementDefinition as TaskSequenceElement;
                SetPrecedenceMethod((TaskPrecedenceMethod)definition.UnitsProperty.GetEnumValue((ExecutionContext)runSpace, Sequence().ParentRunSpace));
                SetAnchor(ElementResolver.ResolveAssignmentInElement((ExecutionContext)runSpace, definition.TasksTable, (ElementRunSpace)Sequence()));
                RunSpaceTableCache fence = FenceLookup.FindFenceOut(Anchor().Group, Anchor().Parent, (ExecutionContext)Owner(), Anchor().Context, modelRun, StatisticsLevel.Level0, "BuildTaskSequence");
                SetEntrance(fence ?? Owner().tableRowReferences);
                SetIsRunning(definition.StartScopeProperty.ResolveBooleanValue((ExecutionContext)runSpace, Sequence().ParentRunSpace));
                SetNotificationMode((NotificationType)definition.EntryUnitsProperty.GetEnumValue((ExecutionContext)runSpace, Sequence().ParentRunSpace));
                // Every table read passes the same run space, parent run space and sequence, so
                // row counts and cells are resolved in one consistent context.
                int rowCount = definition.TasksTable.GetRowCount((ExecutionContext)runSpace, Sequence().ParentRunSpace, (ElementRunSpace)Sequence());
                for (int i = 0; i < rowCount; i++)
                {
                    // Each row scope exposes the row's cells by column position. As the handle
                    // names label them, these are 0 task ID, 1 sequence number, 2 name, 3 branch
                    // type, 4 condition or probability, 5 process name, 6 and 7 predecessor and
                    // successor lists, and 8 auto-cancel trigger. AddTask receives the handles
                    // before the scope is disposed.
                    using (ResolutionScope row = definition.TasksTable.CreateRowScope(i, (ExecutionContext)runSpace, Sequence().ParentRunSpace, (ElementRunSpace)Sequence(), StatisticsOption.Option0))
                    {
                        ElementHandle<UnitizedNumericProperty> taskIDNumberPropertyInstance = row.CreateHandle<UnitizedNumericProperty>(0);
                        ElementHandle<Experimentation.SequenceNumberProperty> taskSequenceNumberPropertyInstance = row.CreateHandle<SequenceNumberProperty>(1);
                        ElementHandle<PropertyInstance> taskNamePropertyInstance = row.CreateHandle<PropertyInstance>(2);
                        ElementHandle<EnumGridProperty> taskBranchTypePropertyInstance = row.CreateHandle<EnumGridProperty>(3);
                        ElementHandle<NumericExpression> taskConditionOrProbabilityPropertyInstance = row.CreateHandle<NumericExpression>(4);
                        ElementHandle<ElementPropertyInstance> taskProcessNamePropertyInstance = row.CreateHandle<ElementPropertyInstance>(5);
                        ElementHandle<Experimentation.IntListSetting> taskImmediatePredecessorsPropertyInstance = row.CreateHandle<Experimentation.IntListSetting>(6);
                        ElementHandle<Experimentation.IntListSetting> taskImmediateSuccessorsPropertyInstance = row.CreateHandle<Experimentation.IntListSetting>(7);
                        ElementHandle<EnumGridProperty> taskAutoCancelTriggerPropertyInstance = row.CreateHandle<EnumGridProperty>(8);
                        AddTask(taskIDNumberPropertyInstance, taskSequenceNumberPropertyInstance, taskNamePropertyInstance, taskBranchTypePropertyInstance, taskConditionOrProbabilityPropertyInstance, taskProcessNamePropertyInstance, taskImmediatePredecessorsPropertyInstance, taskImmediateSuccessorsPropertyInstance, taskAutoCancelTriggerPropertyInstance, i);
                    }
                }
                // ByTaskID sorts by Time, which LinkTasks compares between neighbouring tasks. The
                // other methods sort with ByPriorityComparer, and the list-linking loops rely on
                // tasks with equal Priority sitting next to each other.
                if (PrecedenceMethod() == TaskPrecedenceMethod.ByTaskID)
                {
                    tasks.Sort(TaskNode.ByTimeComparer);
                }
                else
                {
                    tasks.Sort(TaskNode.ByPriorityComparer);
                }
                rowCount = definition.BranchesTable.GetRowCount((ExecutionContext)runSpace, Sequence().ParentRunSpace, (ElementRunSpace)Sequence());
                for (int j = 0; j < rowCount; j++)
                {
                    // Branch columns by position: 0 and 1 are the from and to task IDs, 2 and 3
                    // the from and to sequence numbers, 4 the branch type and 5 the condition or
                    // probability.
                    using (ResolutionScope row = definition.BranchesTable.CreateRowScope(j, (ExecutionContext)runSpace, Sequence().ParentRunSpace, (ElementRunSpace)Sequence(), StatisticsOption.Option0))
                    {
                        ElementHandle<UnitizedNumericProperty> loopbackFromTaskIDNumberPropertyInstance = row.CreateHandle<UnitizedNumericProperty>(0);
                        ElementHandle<UnitizedNumericProperty> loopbackToTaskIDNumberPropertyInstance = row.CreateHandle<UnitizedNumericProperty>(1);
                        ElementHandle<Experimentation.SequenceNumberProperty> loopbackFromTaskSequenceNumberPropertyInstance = row.CreateHandle<SequenceNumberProperty>(2);
                        ElementHandle<Experimentation.SequenceNumberProperty> loopbackToTaskSequenceNumberPropertyInstance = row.CreateHandle<SequenceNumberProperty>(3);
                        ElementHandle<EnumGridProperty> loopbackBranchTypePropertyInstance = row.CreateHandle<EnumGridProperty>(4);
                        ElementHandle<NumericExpression> loopbackConditionOrProbabilityPropertyInstance = row.CreateHandle<NumericExpression>(5);
                        AddLoopback(loopbackFromTaskIDNumberPropertyInstance, loopbackToTaskIDNumberPropertyInstance, loopbackFromTaskSequenceNumberPropertyInstance, loopbackToTaskSequenceNumberPropertyInstance, loopbackBranchTypePropertyInstance, loopbackConditionOrProbabilityPropertyInstance, j);
                    }
                }
            }
            // Runs after both tables are read, so every task of this run exists before any
            // predecessor or successor is resolved.
            LinkTasks();
        }

        /// <summary>
        /// Reuses the node at index TaskCount when an earlier run left one there, and creates one
        /// otherwise. Either way the count grows by one, and the node is re-initialized from the
        /// row and subscribed to state changes. Example: with five pooled nodes and TaskCount 2,
        /// the third row reuses tasks[2] and TaskCount becomes 3.
        /// </summary>
        private void AddTask(ElementHandle<UnitizedNumericProperty> taskIDNumberPropertyInstance, ElementHandle<Experimentation.SequenceNumberProperty> taskSequenceNumberPropertyInstance, ElementHandle<PropertyInstance> taskNamePropertyInstance, ElementHandle<EnumGridProperty> taskBranchTypePropertyInstance, ElementHandle<NumericExpression> taskConditionOrProbabilityPropertyInstance, ElementHandle<ElementPropertyInstance> taskProcessNamePropertyInstance, ElementHandle<Experimentation.IntListSetting> taskImmediatePredecessorsPropertyInstance, ElementHandle<Experimentation.IntListSetting> taskImmediateSuccessorsPropertyInstance, ElementHandle<EnumGridProperty> taskAutoCancelTriggerPropertyInstance, int rowIndex)
        {
            TaskNode task;
            if (TaskCount() < tasks.Count)
            {
                task = tasks[TaskCount()];
            }
            else
            {
                task = new TaskNode(this);
                tasks.Add(task);
            }
            int num = TaskCount();
            SetTaskCount(num + 1);
            task.Initialize(taskIDNumberPropertyInstance, taskSequenceNumberPropertyInstance, taskNamePropertyInstance, taskBranchTypePropertyInstance, taskConditionOrProbabilityPropertyInstance, taskProcessNamePropertyInstance, taskImmediatePredecessorsPropertyInstance, taskImmediateSuccessorsPropertyInstance, taskAutoCancelTriggerPropertyInstance, rowIndex);
            // This subscription feeds the counters in OnTaskStateChanged and schedules the
            // completion check.
            task.StateChanged += taskStateChangedHandler;
        }

        private readonly ReadOnlyListView<TaskNode> tasksView;

        public ReadOnlyListView<TaskNode> Tasks()
        {
            return tasksView;
        }

        /// <summary>
        /// Number of tasks in the current run. Members loop up to this count rather than up to the
        /// list length.
        /// </summary>
        private int taskCount;

        public int TaskCount()
        {
            return taskCount;
        }

        private void SetTaskCount(int value)
        {
            taskCount = value;
        }

        private readonly List<LoopbackBranch> loopbacks = new List<LoopbackBranch>();

        /// <summary>
        /// Binds the next pooled or new LoopbackBranch to a branch row. Only a branch that HasTasks
        /// is counted. Otherwise it is reset and its slot stays at index LoopbackCount, so the next
        /// row binds into the same object. A counted backtrack branch also joins a
        /// ProbabilityBranchSelector group.
        /// </summary>
        private void AddLoopback(ElementHandle<UnitizedNumericProperty> loopbackFromTaskIDNumberPropertyInstance, ElementHandle<UnitizedNumericProperty> loopbackToTaskIDNumberPropertyInstance, ElementHandle<Experimentation.SequenceNumberProperty> loopbackFromTaskSequenceNumberPropertyInstance, ElementHandle<Experimentation.SequenceNumberProperty> loopbackToTaskSequenceNumberPropertyInstance, ElementHandle<EnumGridProperty> loopbackBranchTypePropertyInstance, ElementHandle<NumericExpression> loopbackConditionOrProbabilityPropertyInstance, int rowIndex)
        {
            LoopbackBranch loopback;
            if (LoopbackCount() < loopbacks.Count)
            {
                loopback = loopbacks[LoopbackCount()];
            }
            else
            {
                loopback = new LoopbackBranch(this);
                loopbacks.Add(loopback);
            }
            loopback.BindLoopback(loopbackFromTaskIDNumberPropertyInstance, loopbackToTaskIDNumberPropertyInstance, loopbackFromTaskSequenceNumberPropertyInstance, loopbackToTaskSequenceNumberPropertyInstance, loopbackBranchTypePropertyInstance, loopbackConditionOrProbabilityPropertyInstance, rowIndex);
            if (loopback.HasTasks())
            {
                int num = LoopbackCount();
                SetLoopbackCount(num + 1);
                if (loopback.BranchType() == LoopbackBranchType.Backtrack)
                {
                    AddBacktrackGroup(loopback);
                }
            }
            else
            {
                loopback.Reset();
            }
        }

        /// <summary>
        /// Pooled selectors. The first TaskGroupCount entries are the groups of the current run,
        /// and the rest are kept for reuse.
        /// </summary>
        private readonly List<ProbabilityBranchSelector> taskGroups = new List<ProbabilityBranchSelector>();

        private int loopbackCount;

        public int LoopbackCount()
        {
            return loopbackCount;
        }

        private void SetLoopbackCount(int value)
        {
            loopbackCount = value;
        }

        private readonly ReadOnlyListView<LoopbackBranch> loopbacksView;

        public ReadOnlyListView<LoopbackBranch> Loopbacks()
        {
            return loopbacksView;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each task can be given a backtrack group
        /// only once per run. ResetForPool clears the map.
        /// </summary>
        private readonly Dictionary<TaskNode, ProbabilityBranchSelector> groupsByTask = new Dictionary<TaskNode, ProbabilityBranchSelector>();

        private void AddBacktrackGroup(TaskNode task)
        {
            ProbabilityBranchSelector group = FindOrCreateGroup(new BranchCandidate(task));
            groupsByTask.Add(task, group);
        }

        private readonly Dictionary<LoopbackBranch, ProbabilityBranchSelector> groupsByLoopback = new Dictionary<LoopbackBranch, ProbabilityBranchSelector>();

        private void AddBacktrackGroup(LoopbackBranch loopback)
        {
            ProbabilityBranchSelector group = FindOrCreateGroup(new BranchCandidate(loopback));
            groupsByLoopback.Add(loopback, group);
        }

        /// <summary>
        /// Offers the candidate to each active group in order and returns the first group that
        /// accepts it. If none does, the next pooled selector, or a new one, becomes an active
        /// group seeded with the candidate. Example: with two groups where the first rejects and
        /// the second accepts, the second is returned and TaskGroupCount stays 2.
        /// </summary>
        private ProbabilityBranchSelector FindOrCreateGroup(BranchCandidate candidate)
        {
            for (int i = 0; i < TaskGroupCount(); i++)
            {
                if (taskGroups[i].AddCandidate(candidate))
                {
                    return taskGroups[i];
                }
            }
            ProbabilityBranchSelector group;
            if (TaskGroupCount() < taskGroups.Count)
            {
                group = taskGroups[TaskGroupCount()];
            }
            else
            {
                group = new ProbabilityBranchSelector(this);
                taskGroups.Add(group);
            }
            int num = TaskGroupCount();
            SetTaskGroupCount(num + 1);
            group.AddCandidate(candidate);
            return group;
        }

        private readonly ReadOnlyListView<ProbabilityBranchSelector> taskGroupsView;

        public ReadOnlyListView<ProbabilityBranchSelector> TaskGroups()
        {
            return taskGroupsView;
        }

        private int taskGroupCount;

        public int TaskGroupCount()
        {
            return taskGroupCount;
        }

        private void SetTaskGroupCount(int value)
        {
            taskGroupCount = value;
        }

        /// <summary>
        /// Returns the group recorded for a backtrack task, or the default value when the task has
        /// none. GetGroupOfLoopback does the same for branches.
        /// </summary>
        internal ProbabilityBranchSelector GetGroupOfTask(TaskNode task)
        {
            groupsByTask.TryGetValue(task, out var value);
            return value;
        }

        internal ProbabilityBranchSelector GetGroupOfLoopback(LoopbackBranch loopback)
        {
            groupsByLoopback.TryGetValue(loopback, out var value);
            return value;
        }

        /// <summary>
        /// Tasks with no predecessors at the moment they were linked; StartTasks evaluates them.
        /// ResetForPool clears the list.
        /// </summary>
        private readonly List<TaskNode> startTasks = new List<TaskNode>();

        /// <summary>
        /// Builds precedence links among the first TaskCount tasks by the precedence method, gives
        /// backtrack tasks a group, and collects tasks left without predecessors as start tasks. A
        /// method value outside the three cases links nothing and leaves no start tasks.
        /// </summary>
        private void LinkTasks()
        {
            switch (PrecedenceMethod())
            {
                case TaskPrecedenceMethod.ByTaskID:
                    {
                        for (int j = 0; j < TaskCount(); j++)
                        {
                            TaskNode task = tasks[j];
                            // A task whose Time equals the previous task's copies that task's
                            // predecessors instead of repeating the scan below.
                            if (j > 0 && task.Time.Equals(tasks[j - 1].Time))
                            {
                                using (ReadOnlyListView<TaskNode>.ListViewEnumerator enumerator = tasks[j - 1].Predecessors.GetListEnumerator())
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        TaskNode current = enumerator.CurrentItem;
                                        task.AddPredecessor(current);
                                    }
                                }
                            }
                            else
                            {
                                // Scans the sorted tasks from the start for immediate
                                // predecessors. The scan stops at the first task with the same
                                // Number, provided that task has segments or the current task has
                                // none.
                                for (int k = 0; k < TaskCount(); k++)
                                {
                                    if (tasks[k].Time.Number() == task.Time.Number() && (tasks[k].Time.Segments().Length != 0 || task.Time.Segments().Length == 0))
                                    {
                                        break;
                                    }
                                    // A task whose Time compares below this one is a candidate. It
                                    // is kept only if no task between the two positions lies
                                    // strictly between them in sequence order.
                                    if (tasks[k].Time.CompareSequence(task.Time) < 0)
                                    {
                                        TaskNode predecessor = tasks[k];
                                        // Example: for times A < B < C with distinct Numbers and
                                        // no segments, task C first tries A. With l at B, B < C
                                        // and A < B, so A is dropped. C then tries B, has nothing
                                        // in between, and adds B; at C itself the outer scan
                                        // breaks. So C links only to B.
                                        for (int l = j - 1; l > k; l--)
                                        {
                                            // Reaching a task that shares the candidate's Number,
                                            // under the same segments rule, ends the check and
                                            // leaves the candidate kept.
                                            if (predecessor.Time.Number() == tasks[l].Time.Number() && (predecessor.Time.Segments().Length != 0 || tasks[l].Time.Segments().Length == 0))
                                            {
                                                break;
                                            }
                                            if (tasks[l].Time.CompareSequence(task.Time) < 0 && predecessor.Time.CompareSequence(tasks[l].Time) < 0)
                                            {
                                                predecessor = null;
                                                break;
                                            }
                                        }
                                        if (predecessor != null)
                                        {
                                            task.AddPredecessor(predecessor);
                                        }
                                    }
                                }
                            }
                            // Backtrack tasks join a probability group here, after their links are
                            // set.
                            if (task.BranchType == TaskBranchType.Backtrack)
                            {
                                AddBacktrackGroup(task);
                            }
                            if (task.Predecessors.Count == 0)
                            {
                                startTasks.Add(task);
                            }
                        }
                        break;
                    }
                case TaskPrecedenceMethod.ByPredecessorList:
                    {
                        for (int m = 0; m < TaskCount(); m++)
                        {
                            TaskNode task = tasks[m];
                            // A null list is skipped, so the task gets no links from this case.
                            if (task.PredecessorIndexes != null)
                            {
                                for (int n = 0; n < task.PredecessorIndexes.Length; n++)
                                {
                                    // Each listed ID is matched against Priority. An unknown ID is
                                    // reported through ReportNotification and skipped, and the
                                    // rest of the list is still processed.
                                    int num = FindTaskIndex(task.PredecessorIndexes[n]);
                                    if (num <= -1)
                                    {
                                        ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceTaskUnableToFindPredecessorTaskIDNumber(), task.PredecessorIndexes[n], task.Name, Sequence().HierarchicalName, OwnerName()));
                                        continue;
                                    }
                                    // FindTaskIndex gives the first task with the ID. The loop
                                    // then walks forward while the next task has the same
                                    // Priority, so every task sharing the ID is linked. Example:
                                    // if tasks[3] and tasks[4] have Priority 7 and tasks[5] has 8,
                                    // listing 7 links tasks 3 and 4.
                                    while (num > -1)
                                    {
                                        TaskNode item = tasks[num];
                                        // A repeated predecessor is reported, and AddPredecessor
                                        // is still called for it.
                                        if (task.Predecessors.Contains(item))
                                        {
                                            ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceTaskDuplicatePredecessorTaskIDNumbers(), item.Priority, task.Name, Sequence().HierarchicalName, OwnerName()));
                                        }
                                        task.AddPredecessor(item);
                                        num = ((num >= TaskCount() - 1 || tasks[num + 1].Priority != item.Priority) ? (-1) : (num + 1));
                                    }
                                }
                            }
                            if (task.BranchType == TaskBranchType.Backtrack)
                            {
                                AddBacktrackGroup(task);
                            }
                            if (task.Predecessors.Count == 0)
                            {
                                startTasks.Add(task);
                            }
                        }
                        break;
                    }
                case TaskPrecedenceMethod.BySuccessorList:
                    {
                        for (int num2 = 0; num2 < TaskCount(); num2++)
                        {
                            // Mirrors the predecessor case, using successor lists and
                            // AddSuccessor. Start tasks are still chosen by Predecessors.Count at
                            // the moment each task is visited.
                            TaskNode task = tasks[num2];
                            if (task.SuccessorIndexes != null)
                            {
                                for (int num3 = 0; num3 < task.SuccessorIndexes.Length; num3++)
                                {
                                    int num4 = FindTaskIndex(task.SuccessorIndexes[num3]);
                                    if (num4 <= -1)
                                    {
                                        ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceTaskUnableToFindSuccessorTaskIDNumber(), task.SuccessorIndexes[num3], task.Name, Sequence().HierarchicalName, OwnerName()));
                                        continue;
                                    }
                                    while (num4 > -1)
                                    {
                                        TaskNode item = tasks[num4];
                                        if (task.Successors.Contains(item))
                                        {
                                            ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceTaskDuplicateSuccessorTaskIDNumbers(), item.Priority, task.Name, Sequence().HierarchicalName, OwnerName()));
                                        }
                                        task.AddSuccessor(item);
                                        num4 = ((num4 >= TaskCount() - 1 || tasks[num4 + 1].Priority != item.Priority) ? (-1) : (num4 + 1));
                                    }
                                }
                            }
                            if (task.BranchType == TaskBranchType.Backtrack)
                            {
                                AddBacktrackGroup(task);
                            }
                            if (task.Predecessors.Count == 0)
                            {
                                startTasks.Add(task);
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Evaluates every start task, then makes sure the wait event is scheduled so
        /// CheckCompletion runs even if no task changes state. With no tasks the sequence is
        /// released at once. A None wait action drops the token here, so later code sees Token() as
        /// null.
        /// </summary>
        internal void StartTasks(StartTasksTokenWaitAction waitAction)
        {
            // Recorded before anything can release the sequence, so ReleaseSequence knows whether
            // the token still waits in the step.
            tokenWaitAction = waitAction;
            if (Token().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceTaskSequenceStartingTaskSequence(), Sequence().HierarchicalName, OwnerName());
                Token().traceMethod(Token(), ScopeKind.Scope0, message);
            }
            if (TaskCount() == 0)
            {
                ReleaseSequence();
                return;
            }
            for (int i = 0; i < startTasks.Count; i++)
            {
                startTasks[i].Evaluate();
            }
            if (waitAction == StartTasksTokenWaitAction.None)
            {
                // Only None drops the token. Block and Continue keep it so ReleaseSequence and
                // ReportNotification can still use it.
                SetToken(null);
            }
            if (!waitEvent.IsScheduled())
            {
                modelRun.Clock().Schedule(waitEvent);
            }
        }

        /// <summary>
        /// Traces the finish, lets a blocking token leave the step through its primary exit, and
        /// hands the instance back to the pool through Dispose. After this call the instance is
        /// reset and may be returned by the next Acquire.
        /// </summary>
        internal void ReleaseSequence()
        {
            if (Sequence().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceTaskSequenceFinishedTaskSequence(), Sequence().HierarchicalName, OwnerName());
                Sequence().traceMethod(Token(), ScopeKind.Scope0, message);
            }
            // Only a Block token still waits in the Start Tasks step: a Continue token has left
            // it already and a None token was dropped at the start.
            if (Token() != null && Token().traceInfo != null && tokenWaitAction == StartTasksTokenWaitAction.Block)
            {
                // The exit uses the token's own traceInfo, so the token goes on from the step that
                // started the sequence.
                Token().traceInfo.PrimaryExit.Execute(Token());
            }
            Dispose();
        }

        /// <summary>
        /// The token wait action StartTasks was called with: whether the token waits in the step
        /// until the sequence is released.
        /// </summary>
        private StartTasksTokenWaitAction tokenWaitAction;

        /// <summary>
        /// Tasks that entered Executing from NotReady and have not yet finished. CheckCompletion
        /// waits for this count to reach zero.
        /// </summary>
        private int executingCount;

        public int ExecutingCount()
        {
            return executingCount;
        }

        private void SetExecutingCount(int value)
        {
            executingCount = value;
        }

        private int finishedCount;

        public int FinishedCount()
        {
            return finishedCount;
        }

        private void SetFinishedCount(int value)
        {
            finishedCount = value;
        }

        private int cancelledCount;

        public int CancelledCount()
        {
            return cancelledCount;
        }

        private void SetCancelledCount(int value)
        {
            cancelledCount = value;
        }

        /// <summary>
        /// Caches hits of FindTaskIndex; misses are not cached. ResetForPool clears the map.
        /// </summary>
        private readonly Dictionary<int, int> taskIndexById = new Dictionary<int, int>();

        /// <summary>
        /// Returns the index of the first current task whose Priority equals the ID, or -1 when
        /// none matches. On a cache miss it scans linearly and caches the hit. A cached index stays
        /// right only while the task order does not change.
        /// </summary>
        public int FindTaskIndex(int taskId)
        {
            if (taskIndexById.TryGetValue(taskId, out var value))
            {
                return value;
            }
            value = 0;
            while (value < TaskCount())
            {
                if (tasks[value].Priority == taskId)
                {
                    taskIndexById.Add(taskId, value);
                    return value;
                }
                value++;
            }
            return -1;
        }

        private readonly Dictionary<SequenceNumber, int> taskIndexByKey = new Dictionary<SequenceNumber, int>();

        /// <summary>
        /// Works like FindTaskIndex, but matches tasks whose Time equals the key. The cache relies
        /// on SequenceNumber's equality and hash code.
        /// </summary>
        public int FindTaskIndexByKey(SequenceNumber key)
        {
            if (taskIndexByKey.TryGetValue(key, out var value))
            {
                return value;
            }
            value = 0;
            while (value < TaskCount())
            {
                if (tasks[value].Time.Equals(key))
                {
                    taskIndexByKey.Add(key, value);
                    return value;
                }
                value++;
            }
            return -1;
        }

        private readonly EventHandler<TaskStateChangedEventArgs> taskStateChangedHandler;

        /// <summary>
        /// Keeps the counters in step with each task's state. Leaving Cancelled or Finished undoes
        /// that count, and entering one adds to it. Executing counts only on the move from
        /// NotReady, and Finished moves one task from executing to finished. Example: NotReady to
        /// Executing to Finished leaves executing at 0 and finished at 1.
        /// </summary>
        private void OnTaskStateChanged(object sender, TaskStateChangedEventArgs e)
        {
            switch (e.PreviousState())
            {
                case TaskState.Cancelled:
                    SetCancelledCount(CancelledCount() - 1);
                    break;
                case TaskState.Finished:
                    SetFinishedCount(FinishedCount() - 1);
                    break;
            }
            TaskState state = e.NewState();
            switch (state)
            {
                case TaskState.Executing:
                    if (e.PreviousState() == TaskState.NotReady)
                    {
                        SetExecutingCount(ExecutingCount() + 1);
                    }
                    break;
                case TaskState.Cancelled:
                    SetCancelledCount(CancelledCount() + 1);
                    break;
                case TaskState.Finished:
                    SetExecutingCount(ExecutingCount() - 1);
                    SetFinishedCount(FinishedCount() + 1);
                    break;
            }
            // The IsScheduled check keeps at most one wait event pending, so several state changes
            // share one completion check.
            if (!waitEvent.IsScheduled())
            {
                modelRun.Clock().Schedule(waitEvent);
            }
        }

        private readonly EventHandler ownerDestroyedHandler;

        private readonly EventHandler ownerReleasedHandler;

        /// <summary>
        /// Ends the sequence once nothing is executing. If fewer tasks are cancelled or finished
        /// than exist, the first NotReady task, if any, is reported as a circular dependency. The
        /// sequence is released either way.
        /// </summary>
        private void CheckCompletion()
        {
            if (ExecutingCount() == 0)
            {
                if (CancelledCount() + FinishedCount() < TaskCount())
                {
                    TaskNode task = tasks.FirstOrDefault((TaskNode z) => z.State == TaskState.NotReady);
                    if (task != null)
                    {
                        ReportNotification(string.Format(ResourceStrings.ErrorTaskSequenceCircularDependencyBetweenTasksDetected(), task.Name, Sequence().HierarchicalName, Owner().HierarchicalName));
                    }
                }
                ReleaseSequence();
            }
        }

        /// <summary>
        /// Callback of the wait event; every completion check goes through here.
        /// </summary>
        private void OnWaitEventFired(CalendarEvent calendarEvent)
        {
            CheckCompletion();
        }

        private readonly TableRowHandler waitEventCallback;

        private CalendarEvent waitEvent;

        /// <summary>
        /// Takes the wait event off the clock only while it is scheduled.
        /// </summary>
        internal void UnscheduleWait()
        {
            if (waitEvent.IsScheduled())
            {
                modelRun.Clock().Unschedule(waitEvent);
            }
        }

        /// <summary>
        /// Drops the owner reference and replaces the cached name, so later messages use the
        /// placeholder.
        /// </summary>
        private void OnOwnerDestroyed(object sender, EventArgs e)
        {
            SetOwner(null);
            SetOwnerName("<destroyed object>");
        }

        private void OnOwnerReleased(object sender, EventArgs e)
        {
            SetIsOwnerGone(true);
        }

        /// <summary>
        /// Routes a message by the notification mode read in BuildTaskSequence. Error reports in
        /// the token's context, or in the sequence's once the token is dropped. Warning raises a
        /// runtime warning named after the sequence plus ".InvalidTaskDependency". DebugTrace
        /// traces through the token. Any other mode drops the message.
        /// </summary>
        internal void ReportNotification(string message)
        {
            switch (NotificationMode())
            {
                case NotificationType.Error:
                    {
                        ExecutionContext context = Token();
                        ErrorReporter.ReportErrorInContext(context ?? (ExecutionContext)Sequence(), message);
                        break;
                    }
                case NotificationType.Warning:
                    {
                        Sequence().runtimeWarningHandler((ObjectRunSpace)((ElementRunSpace)Token()).GetRunContext().SiteObjectsRunSpace(), new RuntimeWarning(string.Concat(Sequence().HierarchicalName, ".InvalidTaskDependency")), Token(), string.Empty, message, null);
                        break;
                    }
                case NotificationType.DebugTrace:
                    {
                        Token().traceMethod(Token(), ScopeKind.Scope0, message);
                        break;
                    }
            }
        }

        /// <summary>
        /// Link in the pool's free list; null while the instance is in use.
        /// </summary>
        internal TaskSequenceInstance NextPooled()
        {
            return nextPooled;
        }

        internal void SetNextPooled(TaskSequenceInstance value)
        {
            nextPooled = value;
        }

        /// <summary>
        /// Returns the wait event and resets the current tasks, branches and groups while keeping
        /// their objects in the lists for reuse. It also clears the lookup maps, zeroes the counts
        /// and drops the run, sequence, token and owner. Owner handlers are removed only while an
        /// owner is still set.
        /// </summary>
        internal void ResetForPool()
        {
            // Unscheduling comes before the event goes back to the pool, so a returned event is
            // not left on the clock.
            modelRun.Clock().Unschedule(waitEvent);
            modelRun.Clock().Pool().Return(waitEvent);
            waitEvent = null;
            for (int i = 0; i < TaskCount(); i++)
            {
                tasks[i].Reset();
            }
            startTasks.Clear();
            taskIndexById.Clear();
            taskIndexByKey.Clear();
            for (int j = 0; j < LoopbackCount(); j++)
            {
                loopbacks[j].Reset();
            }
            for (int m = 0; m < TaskGroupCount(); m++)
            {
                taskGroups[m].ClearAll();
            }
            groupsByTask.Clear();
            groupsByLoopback.Clear();
            SetTaskCount(0);
            SetFinishedCount(0);
            SetCancelledCount(0);
            SetLoopbackCount(0);
            SetTaskGroupCount(0);
            SetSequence(null);
            tokenWaitAction = StartTasksTokenWaitAction.None;
            modelRun = null;
            SetAnchor(ItemReference.Empty);
            SetToken(null);
            if (Owner() != null)
            {
                PopulationAgent agent = Owner() as PopulationAgent;
                if (agent != null)
                {
                    agent.RemoveSizeChangedHandler(ownerDestroyedHandler);
                }
                TravelingEntity entity = Owner() as TravelingEntity;
                if (entity != null)
                {
                    entity.RemoveInitializedHandler(ownerReleasedHandler);
                }
                SetOwner(null);
            }
            SetIsOwnerGone(false);
            SetEntrance(null);
            SetInitialCount(0);
            SetNextPooled(null);
        }

        /// <summary>
        /// Hands the instance to the run's pool, which resets it. Call it once per Acquire, since
        /// the reset clears modelRun.
        /// </summary>
        public void Dispose()
        {
            modelRun.GetTaskSequenceInstancePool().Release(this);
        }

        private TaskSequenceInstance nextPooled;
    }

    /// <summary>
    /// Keeps released instances in a list linked through NextPooled, with the most recently
    /// released first.
    /// </summary>
    internal class TaskSequenceInstancePool
    {
        public TaskSequenceInstancePool()
        {
        }

        private TaskSequenceInstance firstFree;

        /// <summary>
        /// Pops the most recently released instance, or creates one when the list is empty, and
        /// initializes it for the new token, sequence and owner.
        /// </summary>
        public TaskSequenceInstance Acquire(TokenRunSpace2 token, IModelScope sequence, ObjectRunSpace owner, int initialCount)
        {
            TaskSequenceInstance instance;
            if (firstFree == null)
            {
                instance = new TaskSequenceInstance();
            }
            else
            {
                instance = firstFree;
                firstFree = instance.NextPooled();
                instance.SetNextPooled(null);
            }
            instance.Initialize(token, sequence, owner, initialCount);
            return instance;
        }

        /// <summary>
        /// Resets the instance before pushing it, so an entry in the free list holds no run state.
        /// </summary>
        public void Release(TaskSequenceInstance instance)
        {
            instance.ResetForPool();
            instance.SetNextPooled(firstFree);
            firstFree = instance;
        }
    }

    /// <summary>
    /// Event data with a task's state before and after a change; OnTaskStateChanged uses both to
    /// adjust the counters.
    /// </summary>
    internal class TaskStateChangedEventArgs : EventArgs
    {
        public TaskStateChangedEventArgs(TaskState previousState, TaskState newState)
        {
            this.previousState = previousState;
            this.newState = newState;
        }

        private readonly TaskState previousState;

        public TaskState PreviousState()
        {
            return previousState;
        }

        private readonly TaskState newState;

        public TaskState NewState()
        {
            return newState;
        }
    }
}
