/*
 * Runs tokens through the steps of one process definition. On first use it numbers the steps by
 * list position (Revision), optionally creates compiled executors, and builds a per-step table of
 * primary and alternate exit targets that routes around steps with fixed routing. Tokens come from
 * a pool and are kept in a doubly linked list. They are advanced either synchronously
 * (ExecuteCore, RunStep) or through calendar events (ScheduleToken, ScheduleContinuation,
 * DeferToken). RunFromStep is the shared loop that executes steps until the token has no next
 * step, passes to another sequence, or is interrupted. Initialize must run for a simulation run
 * before tokens can be spawned, and Clear releases any tokens still alive.
 */
namespace Definitions;

/// <summary>
/// Enumerating the sequence yields its live tokens from head to tail through TokenEnumerator.
/// </summary>
internal class StepSequence : LogExpressions.ElementRunSpace, System.Collections.Generic.IEnumerable<TokenRunSpace2>, System.Collections.IEnumerable
{
    /// <summary>
    /// The step list of this definition is indexed by each step's Revision.
    /// </summary>
    private readonly ProcessElement process;
    /// <summary>
    /// Parallel to the step list. An entry is null when performance-optimized steps are off or
    /// creation failed, and ExecuteStep then calls the step's own Execute.
    /// </summary>
    private Descriptors.DefinitionExecutor[] stepExecutors;
    /// <summary>
    /// Null until EnsureExitRoutes first builds it; indexed by step Revision.
    /// </summary>
    private ExitRoute[] exitRoutes;
    /// <summary>
    /// Cached at construction; every token run starts at beginStep, which PrimaryExitStep returns,
    /// while AlternateExitStep returns endStep.
    /// </summary>
    private readonly Tables.ModelStep beginStep;
    private readonly Tables.ModelStep endStep;
    /// <summary>
    /// Built once and reused as the callback of every event rented in ScheduleToken.
    /// </summary>
    private readonly Constraints.TableRowHandler resumeHandler;
    /// <summary>
    /// Length, head and tail of the live token list, kept consistent by AppendToken and the remove
    /// methods.
    /// </summary>
    private int tokenCount;
    private TokenRunSpace2 firstToken;
    private TokenRunSpace2 lastToken;
    /// <summary>
    /// Null until Initialize runs for a simulation run; while it is null, SpawnToken reports an
    /// error and returns null.
    /// </summary>
    private ReplicationRunner.RunSpacePool tokenPool;
    /// <summary>
    /// Nesting depth of BeginSuspend and EndSuspend; only the change from 0 to 1 and back to 0
    /// touches the tokens.
    /// </summary>
    private int suspendCount;
    private bool isActiveFlag;
    private Dorvetec.DorvetecEnums.TokenProcessingAction currentAction;
    private Dorvetec.DorvetecEnums.TokenProcessingAction nextAction;
    /// <summary>
    /// Step total, summed across continuations, past which RunFromStep raises the loopback warning.
    /// </summary>
    private const int MaxLoopbackSteps = 200000;
    /// <summary>
    /// ProcessStackCount is a run-wide step counter; each time it reaches a multiple of this value
    /// the model context is asked to yield.
    /// </summary>
    private const int YieldInterval = 100;
    private readonly System.EventHandler<PeriodicStatistics.ScheduledEventArgs> eventHandler;
    /// <summary>
    /// Set in Initialize; while false, EvaluateTriggerCondition lets every fired event through.
    /// </summary>
    private bool hasTriggerCondition;
    /// <summary>
    /// The initial true is replaced when BuildExitRoutes runs, and ResolvesToAlternate builds
    /// first, so callers never read the initializer.
    /// </summary>
    private bool resolvesToAlternate = true;
    /// <summary>
    /// Sources this sequence has subscribed to, kept so that RemoveAllEvents can unsubscribe each
    /// of them.
    /// </summary>
    private readonly System.Collections.Generic.List<PeriodicStatistics.EventSource> subscribedEvents = new System.Collections.Generic.List<PeriodicStatistics.EventSource>();

    public StepSequence(Storage.ObjectRunSpace parent, App.Experiments.ModelRun run, ProcessElement definition)
        : base(parent, run, definition)
    {
        this.process = definition;
        this.beginStep = this.process.GetBeginStep();
        this.endStep = this.process.GetEndStep();
        // Both handlers are created once, so every scheduling and subscription passes the same
        // delegate instance.
        this.resumeHandler = new Constraints.TableRowHandler(this.OnTokenScheduled);
        this.eventHandler = new System.EventHandler<PeriodicStatistics.ScheduledEventArgs>(this.OnEventFired);
    }

    /// <summary>
    /// Boolean state in slot 1 that gates execution: ExecuteCore and ScheduleToken treat the
    /// process as disabled while it is false. Initialize sets it from whether the tertiary property
    /// is greater than zero.
    /// </summary>
    public Properties.BooleanColumn CycleCounter()
    {
        return (Properties.BooleanColumn)this.StateRunSpaces[1];
    }

    /// <summary>
    /// Double state in slot 2; ExecuteCore returns its value when it runs no token.
    /// </summary>
    public Properties.DoubleState TotalCounter()
    {
        return (Properties.DoubleState)this.StateRunSpaces[2];
    }

    /// <summary>
    /// Builds the tables once; every reader of exitRoutes or stepExecutors calls this first.
    /// </summary>
    private void EnsureExitRoutes()
    {
        if (this.exitRoutes == null)
        {
            this.BuildExitRoutes();
        }
    }

    /// <summary>
    /// Runs three passes, in this order: create executors; number the steps and record their exit
    /// targets; then redirect exits around steps whose routing is fixed for this parent run space.
    /// The last step decides resolvesToAlternate from the finished routes.
    /// </summary>
    private void BuildExitRoutes()
    {
        int stepCount = this.process.GetSteps().Count;
        this.exitRoutes = new ExitRoute[stepCount];
        this.stepExecutors = new Descriptors.DefinitionExecutor[stepCount];
        for (int i = 0; i < this.process.GetSteps().Count; i++)
        {
            // Checked for each step; when the option is off, every executor stays null.
            if (!this.GetRunContext().UsePerformanceOptimizedSteps())
            {
                continue;
            }

            Descriptors.DefinitionExecutor executor = null;
            using (Support.NestingCounter.CounterScope scope = this.GetRunContext().GetAllRunSpaces())
            {
                try
                {
                    executor = this.process.GetSteps()[i].CreateStepRunSpace(this);
                    // Each executor created raises the run's ProcessStackLimit by one.
                    if (executor != null)
                    {
                        App.Experiments.ModelRun run = this.GetRunContext();
                        int created = run.ProcessStackLimit();
                        run.SetProcessStackLimit(created + 1);
                    }
                }
                catch (GalteZa.DorvetecRuntimeException)
                {
                    // A step whose executor fails to build falls back to its own Execute.
                    executor = null;
                }
            }

            this.stepExecutors[i] = executor;
        }

        for (int i = 0; i < stepCount; i++)
        {
            Tables.ModelStep step = this.process.GetSteps()[i];
            // Revision becomes the step's list index; GetExitStep, ExecuteCore and RunFromStep use
            // it to index exitRoutes, stepExecutors and the step list.
            step.Revision = i;
            // A step whose container is a different object is re-pointed at this process.
            if (step.Container != this.process)
            {
                step.Container = this.process;
            }

            // End steps have no exits, so their routes stay null.
            if (step is Steps.EndInstance)
            {
                continue;
            }

            LogExpressions.EntryPointPropertyInstance entryPoint;
            if (step.PrimaryExit != null)
            {
                entryPoint = step.PrimaryExit.Target;
                if (entryPoint != null)
                {
                    // The route stores the target's entryPoint member, not the exit object itself.
                    this.exitRoutes[i].primaryExit = entryPoint.entryPoint;
                }
            }

            if (step.AlternateExit != null)
            {
                entryPoint = step.AlternateExit.Target;
                if (entryPoint != null)
                {
                    this.exitRoutes[i].alternateExit = entryPoint.entryPoint;
                }
            }
        }

        for (int i = 0; i < stepCount; i++)
        {
            Tables.ModelStep step = this.process.GetSteps()[i];
            // Defaults to None2, so a sequence with no parent, or a routing query that throws,
            // leaves the step routed locally.
            Tables.ModelStep.StaticExitRouting routing = Tables.ModelStep.StaticExitRouting.None2;
            using (Support.NestingCounter.CounterScope scope = this.GetRunContext().GetAllRunSpaces())
            {
                try
                {
                    if (this.ParentRunSpace != null)
                    {
                        routing = step.GetStaticExitRoutingFor(this.ParentRunSpace);
                    }
                }
                catch (Expressions2.ReportFailedException)
                {
                }
                catch (GalteZa.DorvetecRuntimeException)
                {
                }
            }

            this.exitRoutes[i].routesLocally = false;
            // A step with Primary2 or Alternate2 routing is bypassed: every route that points at
            // the step is redirected to the target of the chosen exit. Each redirect reads the
            // step's current target, which may already have been redirected, so chains of bypassed
            // steps collapse.
            switch (routing)
            {
                case Tables.ModelStep.StaticExitRouting.Primary2:
                    this.ReplaceExitTarget(step, this.exitRoutes[i].primaryExit);
                    break;
                case Tables.ModelStep.StaticExitRouting.Alternate2:
                    this.ReplaceExitTarget(step, this.exitRoutes[i].alternateExit);
                    break;
                case Tables.ModelStep.StaticExitRouting.None2:
                    this.exitRoutes[i].routesLocally = true;
                    break;
            }
        }

        // With more than two steps, resolvesToAlternate is true only when the begin step's
        // resolved primary exit leads somewhere other than the begin or end step. With two or
        // fewer steps it is false.
        if (stepCount > 2)
        {
            Tables.ModelStep firstStep = this.GetExitStep(this.process.GetBeginStep(), Dorvetec.ExitLocation.PrimaryExit);
            this.resolvesToAlternate = firstStep != this.process.GetBeginStep() && firstStep != this.process.GetEndStep();
            return;
        }

        this.resolvesToAlternate = false;
    }

    /// <summary>
    /// ExitRoute is a struct, so each entry is copied, changed and written back; without the
    /// write-back the change would be lost.
    /// </summary>
    private void ReplaceExitTarget(Tables.ModelStep step, Tables.ModelStep target)
    {
        for (int i = 0; i < this.exitRoutes.Length; i++)
        {
            ExitRoute route = this.exitRoutes[i];
            if (route.primaryExit == step)
            {
                route.primaryExit = target;
            }

            if (route.alternateExit == step)
            {
                route.alternateExit = target;
            }

            this.exitRoutes[i] = route;
        }
    }

    /// <summary>
    /// The step must belong to this process, because its Revision indexes exitRoutes. An exit
    /// location other than the two handled throws.
    /// </summary>
    internal Tables.ModelStep GetExitStep(Tables.ModelStep step, Dorvetec.ExitLocation exitLocation)
    {
        this.EnsureExitRoutes();
        ExitRoute route = this.exitRoutes[step.Revision];
        if (exitLocation == Dorvetec.ExitLocation.PrimaryExit)
        {
            return route.primaryExit;
        }

        if (exitLocation == Dorvetec.ExitLocation.FirstAlternate)
        {
            return route.alternateExit;
        }

        throw new System.ArgumentException("exitLocation must be either PrimaryExit or FirstAlternate but was " + exitLocation.ToString());
    }

    /// <summary>
    /// Returns the cached begin step, where ExecuteCore and OnTokenScheduled place tokens.
    /// </summary>
    public Tables.ModelStep PrimaryExitStep()
    {
        return this.beginStep;
    }

    public Tables.ModelStep AlternateExitStep()
    {
        return this.endStep;
    }

    /// <summary>
    /// False for a process without effective steps, which ExecuteCore and ScheduleToken then treat
    /// as a no-op that emits no trace.
    /// </summary>
    public bool ResolvesToAlternate()
    {
        this.EnsureExitRoutes();
        return this.resolvesToAlternate;
    }

    /// <summary>
    /// Synchronous entry points: ProcessToken runs an existing token, while ExecuteEntity spawns
    /// one for the given objects and options.
    /// </summary>
    public double ProcessToken(TokenRunSpace2 token)
    {
        return this.ExecuteCore(token, null, null, null, null, null, default(PropertyGrid.ColumnValue), false, false);
    }

    public double ExecuteEntity(Storage.ObjectRunSpace associatedObject, Storage.ObjectRunSpace contextObject = null, AddInLoading.TaskNode task = null, Allocation.LotAllocation allocation = null, Descriptors.RunSpaceTableCache tableCache = null, PropertyGrid.ColumnValue columnValue = default, bool marked = false, bool waiting = false)
    {
        return this.ExecuteCore(null, associatedObject, contextObject, task, allocation, tableCache, columnValue, marked, waiting);
    }

    /// <summary>
    /// Runs a token from the begin step synchronously through RunStep and returns the value of its
    /// row references. When the process is disabled or has no effective steps, it returns the
    /// TotalCounter value and releases any token passed in. The disabled trace appears only when
    /// the process has steps but its boolean gate is false.
    /// </summary>
    private double ExecuteCore(TokenRunSpace2 token, Storage.ObjectRunSpace associatedObject, Storage.ObjectRunSpace contextObject, AddInLoading.TaskNode task, Allocation.LotAllocation allocation, Descriptors.RunSpaceTableCache tableCache, PropertyGrid.ColumnValue columnValue, bool marked, bool waiting)
    {
        double result = this.TotalCounter().GetValue();
        if (this.ResolvesToAlternate() && this.CycleCounter().GetValue())
        {
            if (token == null)
            {
                // A missing context object defaults to the parent run space.
                token = this.SpawnToken(null, this.PrimaryExitStep(), associatedObject, contextObject ?? this.ParentRunSpace, task, allocation, tableCache);
                token.SetMarked(marked);
                token.SetWaiting(waiting);
                // Binds the token to the given table row only when the column value carries a
                // column.
                if (columnValue.GetColumnInfo() != null)
                {
                    token.tableRowReferences.FormatTable(columnValue.GetColumnInfo().GetTable(), columnValue.GetColumnInfo().GetValue(), Descriptors.FenceToken.CreateWithMarker(columnValue.GetIndex()), token);
                }
            }
            else
            {
                token.traceInfo = this.PrimaryExitStep();
            }

            // Places the token at the begin step; RunStep executes from there until the token
            // stops or passes to another sequence.
            token.StepIndex = this.PrimaryExitStep().Revision;
            this.RunStep(token, false);
            result = token.RowReferences().GetValue();
        }
        else
        {
            if (this.ResolvesToAlternate() && this.TraceFlag)
            {
                string message = string.Format(global::Localization.ResourceStrings.ProcessIgnoringAttemptToExecuteDisabledProcess(), this.HierarchicalName);
                this.traceMethod(null, global::Localization.ScopeKind.Scope0, message);
            }

            if (token != null)
            {
                result = token.RowReferences().GetValue();
                // An unused token is returned to the pool so that it does not remain in the list.
                this.ReleaseToken(token);
            }
        }

        return result;
    }

    public TokenRunSpace2 EnterToken(TokenRunSpace2 token)
    {
        return this.ScheduleToken(token, null, null);
    }

    public TokenRunSpace2 CreateToken(Storage.ObjectRunSpace associatedObject)
    {
        return this.ScheduleToken(null, associatedObject, null);
    }

    public TokenRunSpace2 CreateTokenFor(Storage.ObjectRunSpace associatedObject, Storage.ObjectRunSpace contextObject)
    {
        return this.ScheduleToken(null, associatedObject, contextObject);
    }

    /// <summary>
    /// Asynchronous form of ExecuteCore. The token is placed at the begin step, a pooled event
    /// carrying it is attached to the token and scheduled, and the token is returned before it
    /// runs. When the process is disabled or has no effective steps, any token given is released
    /// and null is returned.
    /// </summary>
    private TokenRunSpace2 ScheduleToken(TokenRunSpace2 token, Storage.ObjectRunSpace associatedObject, Storage.ObjectRunSpace contextObject)
    {
        if (!this.ResolvesToAlternate() || !this.CycleCounter().GetValue())
        {
            if (this.ResolvesToAlternate() && this.TraceFlag)
            {
                string message = string.Format(global::Localization.ResourceStrings.ProcessIgnoringAttemptToScheduleExecutionOfDisabledProcess(), this.HierarchicalName);
                this.traceMethod(null, global::Localization.ScopeKind.Scope0, message);
            }

            if (token != null)
            {
                this.ReleaseToken(token);
            }

            return null;
        }

        if (token == null)
        {
            token = this.SpawnToken(null, this.process.GetBeginStep(), associatedObject, contextObject ?? this.ParentRunSpace, null, null, null);
        }

        Constraints.CalendarEvent calendarEvent = this.GetRunContext().GetEventPool().Rent();
        calendarEvent.SetCallback(this.resumeHandler);
        calendarEvent.SetPayload(token);
        // The token keeps track of its pending event; OnTokenScheduled detaches it when it fires.
        token.AddEvent(calendarEvent);
        this.GetModelContext().ScheduleDeferredNow(calendarEvent);
        return token;
    }

    /// <summary>
    /// Callback for ScheduleToken's event; a token that has become blocked by then is released
    /// instead of run.
    /// </summary>
    private void OnTokenScheduled(Constraints.CalendarEvent calendarEvent)
    {
        TokenRunSpace2 token = calendarEvent.Payload() as TokenRunSpace2;
        token.RemoveEvent(calendarEvent);
        if (token.IsBlocked())
        {
            this.ReleaseToken(token);
            return;
        }

        // Resets the token to the begin step before running it.
        token.traceInfo = this.PrimaryExitStep();
        token.StepIndex = this.PrimaryExitStep().Revision;
        this.RunStep(token, false);
    }

    /// <summary>
    /// Runs a sequence synchronously, then reports an error if tokens are still alive afterwards.
    /// Returns true for a null sequence; otherwise returns whether the execution result is
    /// positive.
    /// </summary>
    public static bool RunAndTrace(StepSequence sequence, Storage.ObjectRunSpace associatedObject, Storage.ObjectRunSpace contextObject, Descriptors.RunSpaceTableCache tableCache = null, PropertyGrid.ColumnValue columnValue = default)
    {
        if (sequence == null)
        {
            return true;
        }

        // Tokens are marked unless the clock dispatches deferred. Marked tokens are never paused
        // by CheckForInterruption and are never handed to a continuation by RunFromStep.
        bool marked = true;
        if (sequence.GetModelContext().GetDispatchMode() == Constraints.Calendar.DispatchMode.Deferred)
        {
            marked = false;
        }

        bool executed = sequence.ExecuteEntity(associatedObject, contextObject, null, null, tableCache, columnValue, marked, true) > 0.0;
        if (sequence.TokenCount() > 0 && ((LogExpressions.ElementRunSpace)sequence).GetRunContext().ShouldContinue())
        {
            TokenRunSpace2 token = sequence.FirstToken();
            // Follows first waiters to the end of the waiter chain. The report then names that
            // token, its current step and its owning sequence.
            while (token.Waiters.Count > 0)
            {
                token = token.Waiters[0].RunSpace;
            }

            Storage.ObjectRunSpace parent = sequence.ParentRunSpace;
            string message = global::Localization.ResourceStrings.ErrorDecisionProcessDelayedTokenDetected();
            Properties.ErrorReporter.ReportErrorInContext(parent, string.Format(message, sequence.HierarchicalName, token.Name, token.traceInfo.TraceName, token.GetOwner().HierarchicalName));
        }

        return executed;
    }

    /// <summary>
    /// Appends at the list tail. In this list SetSuccessor links toward the head and SetPredecessor
    /// toward the tail, and LastToken returns the tail.
    /// </summary>
    private void AppendToken(TokenRunSpace2 token)
    {
        // The count rises first; on an empty list, head and tail are set to the token without
        // touching its links.
        this.SetTokenCount(this.TokenCount() + 1);
        if (this.FirstToken() == null)
        {
            this.SetFirstToken(token);
            this.SetLastToken(token);
            return;
        }

        token.SetSuccessor(this.LastToken());
        token.SetPredecessor(null);
        this.LastToken().SetPredecessor(token);
        this.SetLastToken(token);
    }

    /// <summary>
    /// Head and tail go through the dedicated removers, which also clear the link of the new end. A
    /// middle token's neighbours are joined, its own links are cleared, and the count drops.
    /// </summary>
    private void RemoveFromList(TokenRunSpace2 token)
    {
        if (token == this.FirstToken())
        {
            this.RemoveFirstToken();
            return;
        }

        if (token == this.LastToken())
        {
            this.RemoveLastToken();
            return;
        }

        // PreviousToken returns the neighbour toward the head and NextToken the neighbour toward
        // the tail; each is linked to the other.
        token.PreviousToken().SetPredecessor(token.NextToken());
        token.NextToken().SetSuccessor(token.PreviousToken());
        token.SetSuccessor(null);
        token.SetPredecessor(null);
        this.SetTokenCount(this.TokenCount() - 1);
    }

    /// <summary>
    /// Returns null on an empty list; removing the only token clears the tail as well.
    /// </summary>
    private TokenRunSpace2 RemoveFirstToken()
    {
        if (this.FirstToken() == null)
        {
            return null;
        }

        TokenRunSpace2 result = this.FirstToken();
        this.SetFirstToken(this.FirstToken().NextToken());
        if (this.FirstToken() != null)
        {
            this.FirstToken().SetSuccessor(null);
        }
        else
        {
            this.SetLastToken(null);
        }

        result.SetSuccessor(null);
        result.SetPredecessor(null);
        this.SetTokenCount(this.TokenCount() - 1);
        return result;
    }

    /// <summary>
    /// Mirror of RemoveFirstToken: returns null when empty, and removing the only token clears the
    /// head.
    /// </summary>
    private TokenRunSpace2 RemoveLastToken()
    {
        if (this.LastToken() == null)
        {
            return null;
        }

        TokenRunSpace2 result = this.LastToken();
        this.SetLastToken(this.LastToken().PreviousToken());
        if (this.LastToken() != null)
        {
            this.LastToken().SetPredecessor(null);
        }
        else
        {
            this.SetFirstToken(null);
        }

        result.SetSuccessor(null);
        result.SetPredecessor(null);
        this.SetTokenCount(this.TokenCount() - 1);
        return result;
    }

    /// <summary>
    /// Linear walk from the head; returns -1 when the token is not in this list.
    /// </summary>
    internal int IndexOfToken(TokenRunSpace2 token)
    {
        int index = 0;
        for (TokenRunSpace2 current = this.FirstToken(); current != null; current = current.NextToken())
        {
            if (current == token)
            {
                return index;
            }

            index++;
        }

        return -1;
    }

    public int TokenCount()
    {
        return this.tokenCount;
    }

    private void SetTokenCount(int value)
    {
        this.tokenCount = value;
    }

    internal TokenRunSpace2 FirstToken()
    {
        return this.firstToken;
    }

    private void SetFirstToken(TokenRunSpace2 value)
    {
        this.firstToken = value;
    }

    internal TokenRunSpace2 LastToken()
    {
        return this.lastToken;
    }

    private void SetLastToken(TokenRunSpace2 value)
    {
        this.lastToken = value;
    }

    /// <summary>
    /// Walks from whichever end is nearer. With 10 tokens, index 7 is above 5, so the walk starts
    /// at the tail (index 9) and steps back twice. Index 5 walks forward five times from the head.
    /// An out-of-range index gives null.
    /// </summary>
    internal TokenRunSpace2 GetTokenAt(int index)
    {
        if (index < 0 || index > this.TokenCount() - 1)
        {
            return null;
        }

        TokenRunSpace2 result;
        if (index > this.TokenCount() / 2)
        {
            result = this.LastToken();
            for (int position = this.TokenCount() - 1; position > index; position--)
            {
                result = result.PreviousToken();
            }

            return result;
        }

        result = this.FirstToken();
        for (int position = 0; position < index; position++)
        {
            result = result.NextToken();
        }

        return result;
    }

    System.Collections.Generic.IEnumerator<TokenRunSpace2> System.Collections.Generic.IEnumerable<TokenRunSpace2>.GetEnumerator()
    {
        return new TokenEnumerator(this);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return new TokenEnumerator(this);
    }

    public TokenEnumerator GetTokenEnumerator()
    {
        return new TokenEnumerator(this);
    }

    /// <summary>
    /// Takes a pooled token, appends it at the tail, places it at the given step and raises the
    /// run's token count; ReleaseToken undoes each of these.
    /// </summary>
    public TokenRunSpace2 SpawnToken(TokenRunSpace2 parentToken, Tables.ModelStep step, Storage.ObjectRunSpace associatedObject, Storage.ObjectRunSpace contextObject, AddInLoading.TaskNode task = null, Allocation.LotAllocation allocation = null, Descriptors.RunSpaceTableCache tableCache = null)
    {
        if (this.tokenPool == null)
        {
            Properties.ErrorReporter.ReportErrorInContext(parentToken, string.Format(global::Localization.ResourceStrings.ErrorUnableToExecuteProcessUsingEntityInstanceType(), this.HierarchicalName, this.ParentRunSpace.HierarchicalName));
            return null;
        }

        TokenRunSpace2 token = this.tokenPool.Acquire(parentToken, this, associatedObject, contextObject, task, allocation, tableCache);
        this.AppendToken(token);
        token.traceInfo = step;
        this.GetRunContext().IncrementTokenCount();
        return token;
    }

    public void ReleaseToken(TokenRunSpace2 token)
    {
        // Completed is raised before the token is unlinked and returned to the pool.
        token.RaiseCompleted();
        this.RemoveFromList(token);
        this.GetRunContext().DecrementTokenCount();
        // Must come last, because after Release the pool may hand the object out again.
        this.tokenPool.Release(token);
    }

    /// <summary>
    /// The suspend nesting depth.
    /// </summary>
    public int GetSuspendCount()
    {
        return this.suspendCount;
    }

    private void SetSuspendCount(int value)
    {
        this.suspendCount = value;
    }

    public bool IsSuspended()
    {
        return this.GetSuspendCount() > 0;
    }

    /// <summary>
    /// Only the first nesting level acts. For each token without waiters, it suspends every event
    /// in the token's TokenView and calls TryResume on any pending transfer. Further calls only
    /// deepen the count.
    /// </summary>
    public void BeginSuspend()
    {
        int count = this.GetSuspendCount();
        this.SetSuspendCount(count + 1);
        if (this.GetSuspendCount() == 1)
        {
            TokenEnumerator tokens = this.GetTokenEnumerator();
            try
            {
                while (tokens.MoveNext())
                {
                    TokenRunSpace2 current = tokens.Current;
                    if (current.HasWaiters())
                    {
                        continue;
                    }

                    var events = current.TokenView.GetListEnumerator();
                    try
                    {
                        while (events.MoveNext())
                        {
                            events.CurrentItem.Suspend();
                        }
                    }
                    finally
                    {
                        events.Dispose();
                    }

                    current.GetPendingTransfer()?.TryResume();
                }
            }
            finally
            {
                tokens.Dispose();
            }
        }
    }

    /// <summary>
    /// Calls at depth 0 are ignored. When the depth returns to 0, tokens without waiters get their
    /// events resumed and any suspended pending transfer resumed.
    /// </summary>
    public void EndSuspend()
    {
        if (this.GetSuspendCount() <= 0)
        {
            return;
        }

        int count = this.GetSuspendCount();
        this.SetSuspendCount(count - 1);
        if (this.GetSuspendCount() == 0)
        {
            TokenEnumerator tokens = this.GetTokenEnumerator();
            try
            {
                while (tokens.MoveNext())
                {
                    TokenRunSpace2 current = tokens.Current;
                    if (current.HasWaiters())
                    {
                        continue;
                    }

                    var events = current.TokenView.GetListEnumerator();
                    try
                    {
                        while (events.MoveNext())
                        {
                            events.CurrentItem.Resume();
                        }
                    }
                    finally
                    {
                        events.Dispose();
                    }

                    current.GetPendingTransfer()?.ResumeIfSuspended();
                }
            }
            finally
            {
                tokens.Dispose();
            }
        }
    }

    public bool IsActiveFlag()
    {
        return this.isActiveFlag;
    }

    private void SetIsActiveFlag(bool value)
    {
        this.isActiveFlag = value;
    }

    public Dorvetec.DorvetecEnums.TokenProcessingAction CurrentAction()
    {
        return this.currentAction;
    }

    private void SetCurrentAction(Dorvetec.DorvetecEnums.TokenProcessingAction value)
    {
        this.currentAction = value;
    }

    public Dorvetec.DorvetecEnums.TokenProcessingAction NextAction()
    {
        return this.nextAction;
    }

    private void SetNextAction(Dorvetec.DorvetecEnums.TokenProcessingAction value)
    {
        this.nextAction = value;
    }

    /// <summary>
    /// For each row of the first repeat group, column 0 holds the name and column 2 the argument.
    /// The argument's state is resolved on the token, and rows whose binding status is non-zero are
    /// skipped. The value comes from the first target whose Name equals the row name exactly; rows
    /// with no matching target are left unchanged.
    /// </summary>
    public void AssignAttributes(TokenRunSpace2 token, Localization.NamedTarget[] targets)
    {
        for (int i = 0; i < this.process.GetFirstRepeatGroup().Rows.Count; i++)
        {
            Bindings.TableRow row = this.process.GetFirstRepeatGroup().Rows[i];
            string name = row[0].StringValue;
            ModelElements.ConnectionArgument argument = row[2] as ModelElements.ConnectionArgument;
            Properties.VariableBinding binding = Properties.ElementResolver.ResolveStateOfType(token, argument, Properties.ElementResolver.StateValueDataType.Any);
            if (binding.GetStatus() != 0)
            {
                continue;
            }

            foreach (Localization.NamedTarget target in targets)
            {
                if (!(target.Name == name))
                {
                    continue;
                }

                Properties.StateAssignmentHelper.AssignStateVariable(token, new AllocationModel.ElementHandle<ModelElements.ConnectionArgument>(argument), binding, target.Target);
                break;
            }
        }
    }

    /// <summary>
    /// Returns null, not an empty array, when the second repeat group has no rows. Otherwise it
    /// evaluates column 2 of each row for the token in the token's parent run space, in row order.
    /// </summary>
    public Expressions2.ExpressionValue[] GetPropertyValues(TokenRunSpace2 token)
    {
        Properties2.RowBindingList rows = this.process.GetSecondRepeatGroup().Rows;
        if (rows.Count == 0)
        {
            return null;
        }

        var result = new Expressions2.ExpressionValue[rows.Count];
        for (int i = 0; i < result.Length; i++)
        {
            Expressions2.ExpressionValue value = rows[i][2].Evaluate(token, token.ParentRunSpace);
            result[i] = value;
        }

        return result;
    }

    /// <summary>
    /// Executes steps until the token has no next step (StepIndex below 0) or a step gives it to
    /// another sequence. beginExecution pushes a process frame; RunStep has already pushed one and
    /// passes false. Every exit path pops exactly one frame.
    /// </summary>
    internal void RunFromStep(TokenRunSpace2 token, int loopCount = 0, bool beginExecution = true, Tables.ModelStep resumingFromStep = null)
    {
        if (beginExecution)
        {
            this.GetRunContext().PushProcess(token, this, resumingFromStep);
        }

        this.EnsureExitRoutes();
        int executed = 0;
        while (token.StepIndex >= 0 && token.GetOwner() == this)
        {
            // The test compares before incrementing, so it first passes on the 1002nd iteration
            // and on every one after that. An unmarked token then moves to a scheduled
            // continuation that carries loopCount + executed, so the 200000 limit counts across
            // continuations; at about 1002 per hop, the warning fires after roughly 200 hops. A
            // marked token keeps running here, and once past the limit the warning is raised again
            // on each iteration.
            if (executed++ > 1000)
            {
                if (loopCount + executed > MaxLoopbackSteps)
                {
                    try
                    {
                        this.runtimeWarningHandler(this.ParentRunSpace, new Localization.RuntimeWarning($"Process_Loopback_{this.ElementDefinition.InstanceName}"), token, global::Localization.ResourceStrings.WarningProcessLoopbackHeading, string.Format(global::Localization.ResourceStrings.WarningProcessLoopbackContent, this.HierarchicalName, MaxLoopbackSteps), null);
                    }
                    catch (GalteZa.DorvetecRuntimeException)
                    {
                        // If the warning handler throws, the token is abandoned: its frame is
                        // popped and the token is released.
                        this.GetRunContext().PopProcess();
                        this.ReleaseToken(token);
                        return;
                    }
                }

                if (!token.IsMarked())
                {
                    this.ScheduleContinuation(token, loopCount + executed);
                    this.GetRunContext().PopProcess();
                    return;
                }
            }

            Tables.ModelStep step = this.process.GetSteps()[token.StepIndex];
            Descriptors.DefinitionExecutor executor = this.stepExecutors[token.StepIndex];
            // Checked before the step runs, so an interrupted token keeps its StepIndex and can
            // resume at the same step.
            if (this.CheckForInterruption(token, step))
            {
                this.GetRunContext().PopProcess();
                return;
            }

            this.ExecuteStep(token, step, executor);
            App.Experiments.ModelRun run = this.GetRunContext();
            int depth = run.ProcessStackCount();
            // The counter belongs to the whole run, so a yield comes every 100 steps run by any
            // sequence, not every 100 steps of this token.
            run.SetProcessStackCount(depth + 1);
            if (this.GetRunContext().ProcessStackCount() % YieldInterval == 0)
            {
                this.GetModelContext().Yield();
            }
        }

        // In the Stepping phase, with a busy clock and steps pending, one more check runs with no
        // next step. No step breakpoint can match, and its result is ignored.
        if (this.GetRunContext().CurrentPhase() == App.Experiments.ModelRun.ExecutionPhase.Stepping && this.GetRunContext().Clock().IsBusy() && this.GetRunContext().PendingStepCount() > 0)
        {
            this.CheckForInterruption(token, null);
        }

        this.GetRunContext().PopProcess();
    }

    /// <summary>
    /// StepIndex is set to -1 first and the step sets it to the next step, so a step that sets
    /// nothing ends RunFromStep's loop. The compiled executor is used when present, otherwise the
    /// step itself, inside a profiler scope when an observer is attached and the step is worth
    /// profiling.
    /// </summary>
    private void ExecuteStep(TokenRunSpace2 token, Tables.ModelStep step, Descriptors.DefinitionExecutor executor)
    {
        token.StepIndex = -1;
        this.GetRunContext().SetCurrentProcessStackOffset(step.InstanceId);
        if (this.GetRunContext().ExpressionObserverAccessor() != null && step.IsWorthProfiling)
        {
            // The scope name is the display name, prefixed by the parent's definition name unless
            // the parent is root, followed by the step instance name and its definition name in
            // brackets, as in P.Q.S [D].
            string text = this.DisplayName;
            if (!((LogExpressions.ElementRunSpace)this.ParentRunSpace).IsRoot())
            {
                text = this.ParentRunSpace.ElementDefinition.definition.Name + "." + text;
            }

            using (Scheduling.ProfilerHost.ProfilerScope scope = this.GetRunContext().ExpressionObserverAccessor().BeginScope(text + "." + step.InstanceName + " [" + step.DefinitionName + "]", step))
            {
                if (executor != null)
                {
                    executor.Execute(token);
                }
                else
                {
                    step.Execute(token);
                }
            }
        }
        else if (executor != null)
        {
            executor.Execute(token);
        }
        else
        {
            step.Execute(token);
        }

        // Afterwards the current offset follows the next step, or is 0 when there is none.
        if (token.StepIndex >= 0)
        {
            this.GetRunContext().SetCurrentProcessStackOffset(this.process.GetSteps()[token.StepIndex].InstanceId);
        }
        else
        {
            this.GetRunContext().SetCurrentProcessStackOffset(0);
        }
    }

    /// <summary>
    /// The payload pairs the token with its accumulated step count so that OnContinuation can carry
    /// the loopback total forward.
    /// </summary>
    private void ScheduleContinuation(TokenRunSpace2 token, int loopCount)
    {
        Constraints.CalendarEvent calendarEvent = this.GetRunContext().GetEventPool().Rent();
        calendarEvent.SetCallback(new Constraints.TableRowHandler(this.OnContinuation));
        calendarEvent.SetPayload(System.Tuple.Create(token, loopCount));
        this.GetModelContext().ScheduleFinal(calendarEvent);
    }

    private void OnContinuation(Constraints.CalendarEvent calendarEvent)
    {
        System.Tuple<TokenRunSpace2, int> continuation = calendarEvent.Payload() as System.Tuple<TokenRunSpace2, int>;
        // The earlier frame was already popped, so the resumed run pushes a new one.
        this.RunFromStep(continuation.Item1, continuation.Item2, true, null);
    }

    /// <summary>
    /// Hands the token to the run; only when the run accepts it is a final event scheduled to pick
    /// up a deferred token.
    /// </summary>
    private void DeferToken(TokenRunSpace2 token)
    {
        if (this.GetRunContext().DeferToken(token))
        {
            Constraints.CalendarEvent calendarEvent = this.GetRunContext().GetEventPool().Rent();
            calendarEvent.SetCallback(new Constraints.TableRowHandler(StepSequence.OnDeferredTokenReady));
            calendarEvent.SetPayload(this.GetRunContext());
            this.GetModelContext().ScheduleFinal(calendarEvent);
        }
    }

    /// <summary>
    /// Static because the payload carries the run. Dequeues one deferred token inside a token batch
    /// and continues it at its current step through its owning sequence.
    /// </summary>
    private static void OnDeferredTokenReady(Constraints.CalendarEvent calendarEvent)
    {
        App.Experiments.ModelRun run = calendarEvent.Payload() as App.Experiments.ModelRun;
        using (run.BeginTokenBatch())
        {
            TokenRunSpace2 token = run.DequeueDeferredToken();
            token.GetOwner().RunStep(token, false);
        }
    }

    /// <summary>
    /// Executes the token's current step, after an optional breakpoint check, then continues in
    /// RunFromStep with this frame already pushed. Does nothing when the token has no step.
    /// </summary>
    internal void RunStep(TokenRunSpace2 token, bool checkBreakpoints)
    {
        if (token.StepIndex < 0)
        {
            return;
        }

        this.EnsureExitRoutes();
        Tables.ModelStep step = this.process.GetSteps()[token.StepIndex];
        Descriptors.DefinitionExecutor executor = this.stepExecutors[token.StepIndex];
        if (checkBreakpoints && this.CheckForBreakpoint(token, step))
        {
            return;
        }

        this.GetRunContext().PushProcess(token, this, null);
        this.ExecuteStep(token, step, executor);
        App.Experiments.ModelRun run = this.GetRunContext();
        int depth = run.ProcessStackCount();
        run.SetProcessStackCount(depth + 1);
        if (this.GetRunContext().ProcessStackCount() % YieldInterval == 0)
        {
            this.GetModelContext().Yield();
        }

        this.RunFromStep(token, 0, false, null);
    }

    /// <summary>
    /// Returns false for the listed combinations of class and interfaceProcessIndex and true for
    /// every other combination; interruption pauses and halts apply only when it is true.
    /// </summary>
    private bool CanInterruptExecution()
    {
        ProcessElement definition = this.ElementDefinition as ProcessElement;
        switch (definition.objectClass)
        {
            case Dorvetec.ObjectClass.Object:
                if (definition.interfaceProcessIndex == 3)
                {
                    return false;
                }

                if (definition.interfaceProcessIndex == 4)
                {
                    return false;
                }

                break;
            case Dorvetec.ObjectClass.Transporter:
                if (definition.interfaceProcessIndex == 3)
                {
                    return false;
                }

                break;
            case Dorvetec.ObjectClass.Link:
                if (definition.interfaceProcessIndex == 3)
                {
                    return false;
                }

                break;
        }

        return true;
    }

    /// <summary>
    /// Asks the model context to complete with a callback that defers the token; state is the
    /// breakpoint that was hit, or null.
    /// </summary>
    private bool TryPause(TokenRunSpace2 token, object state)
    {
        if (this.GetModelContext().Complete(() => this.DeferToken(token), state))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true when the caller must stop running the token now. A run that should not continue
    /// always stops. In the Stepping phase, or in the Running phase with a model message pending,
    /// an unmarked interruptible token is paused if possible, which returns false; otherwise the
    /// model halts. All other cases fall through to the breakpoint check.
    /// </summary>
    private bool CheckForInterruption(TokenRunSpace2 token, Tables.ModelStep nextStep)
    {
        if (!this.GetRunContext().ShouldContinue())
        {
            return true;
        }

        if (this.GetRunContext().CurrentPhase() == App.Experiments.ModelRun.ExecutionPhase.Stepping && !token.IsMarked() && this.CanInterruptExecution())
        {
            if (this.TryPause(token, null))
            {
                return false;
            }

            this.GetModelContext().Halt(null);
            return true;
        }

        if (this.GetRunContext().CurrentPhase() == App.Experiments.ModelRun.ExecutionPhase.Running && this.GetRunContext().Model() != null && this.GetRunContext().Model().IsMessagePending() && !token.IsMarked() && this.CanInterruptExecution())
        {
            if (this.TryPause(token, null))
            {
                return false;
            }

            this.GetModelContext().Halt(null);
            // After a halt with tracing on, a non-empty pending message is cleared.
            if (this.TraceFlag && !string.IsNullOrEmpty(this.GetRunContext().Model().PendingMessage))
            {
                this.GetRunContext().Model().ClearPendingMessage();
            }

            return true;
        }

        return this.CheckForBreakpoint(token, nextStep);
    }

    /// <summary>
    /// Applies only in interactive mode while the run is not active. A pending result, or an
    /// enabled breakpoint on the next step that decides to break (for an interruptible process or
    /// under deferred dispatch), leads to a pause attempt: success returns false and failure
    /// returns true.
    /// </summary>
    private bool CheckForBreakpoint(TokenRunSpace2 token, Tables.ModelStep nextStep)
    {
        if (((LogExpressions.ElementRunSpace)token).GetRunContext().RunMode() == App.Experiments.ModelSession.RunMode.InteractiveMode && !((LogExpressions.ElementRunSpace)token).GetRunContext().IsActive())
        {
            if (this.GetModelContext().HasPendingResult())
            {
                if (this.TryPause(token, null))
                {
                    return false;
                }

                return true;
            }

            if (nextStep?.Breakpoint != null && nextStep.Breakpoint.Enabled && (this.CanInterruptExecution() || this.GetRunContext().Clock().GetDispatchMode() == Constraints.Calendar.DispatchMode.Deferred) && nextStep.Breakpoint.ShouldBreak(token, token.ParentRunSpace, null))
            {
                if (this.TraceFlag)
                {
                    string text = global::Localization.ResourceStrings.BreakpointHit;
                    // A breakpoint owned by a different project traces the external-hit message
                    // instead.
                    if (this.GetRunContext().Model().Project != nextStep.Breakpoint.Owner.GetModelSession().Project)
                    {
                        text = global::Localization.ResourceStrings.BreakpointExternalToProjectHit;
                    }

                    this.traceMethod(this.GetModelContext().CurrentHours(), token, global::Localization.ScopeKind.Scope1, text);
                }

                if (this.TryPause(token, nextStep.Breakpoint))
                {
                    return false;
                }

                return true;
            }
        }

        return false;
    }

    public void AddEvent(PeriodicStatistics.EventSource eventSource)
    {
        this.AddEventFull(eventSource, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, null, Descriptors.ItemReference.Empty, -1);
    }

    public void AddEventWithPriority(PeriodicStatistics.EventSource eventSource, Descriptors.ItemReference reference, int index)
    {
        this.AddEventFull(eventSource, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, null, reference, index);
    }

    /// <summary>
    /// Null sources are ignored. Any existing subscription of the source is removed first, so
    /// adding it again neither subscribes twice nor adds a second list entry.
    /// </summary>
    public void AddEventFull(PeriodicStatistics.EventSource eventSource, AllocationModel.ElementHandle<Storage.NumericExpression> eventConditionPropertyInstance, Storage.ObjectRunSpace runSpace, Descriptors.ItemReference reference, int index)
    {
        if (eventSource != null)
        {
            this.RemoveEvent(eventSource);
            eventSource.Subscribe(this, eventConditionPropertyInstance, runSpace, reference, index, this.eventHandler, false);
            this.subscribedEvents.Add(eventSource);
        }
    }

    public void RemoveEvent(PeriodicStatistics.EventSource eventSource)
    {
        if (eventSource != null)
        {
            eventSource.UnsubscribeFor(this);
            this.subscribedEvents.Remove(eventSource);
        }
    }

    public void RemoveAllEvents()
    {
        foreach (PeriodicStatistics.EventSource item in this.subscribedEvents)
        {
            item.UnsubscribeFor(this);
        }

        this.subscribedEvents.Clear();
    }

    /// <summary>
    /// If the trigger condition passes, a new token is scheduled for the event's objects.
    /// CreateTokenFor returns null for a disabled process, and nothing else is then done. A
    /// table-timed source and any table references carried by the event are attached to the token's
    /// row references.
    /// </summary>
    private void OnEventFired(object sender, PeriodicStatistics.ScheduledEventArgs e)
    {
        if (!this.EvaluateTriggerCondition(e.GetAssociatedRunSpace(), e.GetContextRunSpace()))
        {
            return;
        }

        TokenRunSpace2 token = this.CreateTokenFor(e.GetAssociatedRunSpace(), e.GetContextRunSpace());
        if (token == null)
        {
            return;
        }

        if (e.GetSource().GetTiming().IsTable())
        {
            token.tableRowReferences.FormatLink(e.GetSource().GetTiming(), e.GetSource().GetTiming().Parent, (Descriptors.FenceToken)e.GetSource().GetIndex(), token);
        }

        if (e.GetTableReferences() != null)
        {
            token.tableRowReferences.FormatTable(e.GetTableReferences(), e.GetParentRunSpace(), (Descriptors.FenceToken)e.GetDepth(), token);
        }
    }

    /// <summary>
    /// Without a trigger condition every event passes. Otherwise the input collection is evaluated
    /// in a pooled run space, which the using declaration releases at method end, and the result
    /// must be positive.
    /// </summary>
    private bool EvaluateTriggerCondition(Storage.ObjectRunSpace associatedObject, Storage.ObjectRunSpace contextObject)
    {
        if (!this.hasTriggerCondition)
        {
            return true;
        }

        using DataTable2.PooledRunSpace runSpace = this.GetRunContext().GetTokenRunSpacePool().Acquire(associatedObject, (LogExpressions.ElementRunSpace)contextObject, this.ParentRunSpace, this.tableRowReferences);
        return (double)this.process.GetInputCollection().Evaluate(runSpace, this.ParentRunSpace) > 0.0;
    }

    /// <summary>
    /// Setup for a simulation run only; the token pool set here is required by SpawnToken.
    /// hasTriggerCondition is true only when the input collection evaluates to exactly 1.0, and the
    /// resolved event is subscribed unless it is null.
    /// </summary>
    public override void Initialize(bool forSimulationRun, bool resetInitialPropertyValues)
    {
        base.Initialize(forSimulationRun, resetInitialPropertyValues);
        if (forSimulationRun)
        {
            TokenDefinition tokenDefinition = Properties.ElementResolver.ResolveTokenDefinition(this, this.process.GetSourceTable());
            this.tokenPool = this.GetRunContext().GetRunSpacePoolRegistry().GetPool(tokenDefinition);
            this.SetIsActiveFlag(this.process.GetPathProperty().ResolveBooleanValue(this, this.ParentRunSpace));
            this.hasTriggerCondition = this.process.GetInputCollection().Evaluate(this, this.ParentRunSpace) == 1.0;
            this.AddEvent(this.process.GetRunSpaceHost().ResolveEvent(this, this.ParentRunSpace, -1));
            this.SetCurrentAction((Dorvetec.DorvetecEnums.TokenProcessingAction)this.process.GetPrimaryProperty().GetEnumValue(this, this.ParentRunSpace));
            this.SetNextAction((Dorvetec.DorvetecEnums.TokenProcessingAction)this.process.GetSecondaryProperty().GetEnumValue(this, this.ParentRunSpace));
            this.CycleCounter().SetValue(this.process.GetTertiaryProperty().Evaluate(this, this.ParentRunSpace).GetNumber() > 0.0);
        }
    }

    /// <summary>
    /// For any mode other than 0, this unsubscribes all events, resets suspension, and releases
    /// tokens from the head until the list is empty, each release raising Completed and returning
    /// the token to the pool. Mode 0 leaves tokens in place.
    /// </summary>
    public override void Clear(Localization.DisplayMode mode)
    {
        if (mode != 0)
        {
            this.RemoveAllEvents();
            this.SetSuspendCount(0);
            while (this.FirstToken() != null)
            {
                this.ReleaseToken(this.FirstToken());
            }
        }

        base.Clear(mode);
    }

    /// <summary>
    /// Per-step exit targets, indexed by Revision. Being a value type, any change must be written
    /// back into exitRoutes.
    /// </summary>
    private struct ExitRoute
    {
        public Tables.ModelStep primaryExit;

        public Tables.ModelStep alternateExit;

        public bool routesLocally;
    }

    /// <summary>
    /// Walks the live list from head to tail. Current starts null, and MoveNext returns false once
    /// Current is the tail, so on an empty list, where both are null, it ends at once.
    /// </summary>
    public struct TokenEnumerator : System.Collections.Generic.IEnumerator<TokenRunSpace2>, System.Collections.IEnumerator, System.IDisposable
    {
        private readonly StepSequence owner;

        private TokenRunSpace2 current;

        public readonly TokenRunSpace2 Current => this.current;

        private void SetCurrent(TokenRunSpace2 value)
        {
            this.current = value;
        }

        object System.Collections.IEnumerator.Current => this.Current;

        public TokenEnumerator(StepSequence owner)
        {
            this.owner = owner;
            this.current = null;
            this.SetCurrent(null);
        }

        public bool MoveNext()
        {
            if (this.Current == this.owner.LastToken())
            {
                return false;
            }

            if (this.Current == null)
            {
                this.SetCurrent(this.owner.FirstToken());
            }
            else
            {
                this.SetCurrent(this.Current.NextToken());
            }

            return true;
        }

        public void Reset()
        {
            this.SetCurrent(null);
        }

        /// <summary>
        /// The enumerator holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
