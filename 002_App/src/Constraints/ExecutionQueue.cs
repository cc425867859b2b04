/*
 * Runs a calendar's loop on a worker task while the owning thread processes commands. The two
 * coordinate through a pair of single-slot queues. A non-owner thread calls Send to post a command
 * and then blocks until the owner acknowledges it. ProcessCommands on the owner handles each
 * command and either acknowledges it or parks it and returns control, which happens on Suspend,
 * the first Finish, or an idle calendar. Run later releases a parked command, and Join ends the
 * loop and rethrows any fault from the worker. Start must come first; Dispose and Close do nothing
 * off the owner thread.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Support;

namespace Constraints;

internal class ExecutionQueue : IDisposable
{
    /// <summary>
    /// Capacity 1, so a second sender blocks in Add until the owner has taken the first command.
    /// </summary>
    private readonly BlockingCollection<QueueCommand> requests = new BlockingCollection<QueueCommand>(1);

    private readonly BlockingCollection<QueueCommand> acknowledgements = new BlockingCollection<QueueCommand>(1);

    private readonly Calendar calendar;

    private CancellationTokenSource cancellationSource;

    private Task workerTask;

    /// <summary>
    /// Thread that built the queue; OnOwnerThread compares against it to decide between running
    /// inline and marshalling.
    /// </summary>
    private readonly int ownerThreadId;

    private int workerThreadId = -1;

    /// <summary>
    /// Command taken off the queue but not yet acknowledged, so its sender is still blocked until
    /// Run releases it.
    /// </summary>
    private QueueCommand? pendingCommand;

    private Action onStart;

    private bool cancellationRegistered;

    private CancellationTokenRegistration cancellationRegistration;

    public ExecutionQueue(Calendar host)
    {
        calendar = host;
        ownerThreadId = Environment.CurrentManagedThreadId;
    }

    private bool OnOwnerThread()
    {
        return Environment.CurrentManagedThreadId == ownerThreadId;
    }

    public bool IsExecutingThread()
    {
        return Environment.CurrentManagedThreadId == workerThreadId;
    }

    /// <summary>
    /// Blocks the calling thread until the owner acknowledges. A source already cancelled makes
    /// this return without posting. Cancellation during the wait, or right after it, throws
    /// OperationCanceledException.
    /// </summary>
    private void Send(QueueCommand msg)
    {
        CancellationTokenSource cancellationTokenSource = cancellationSource;
        if (cancellationTokenSource != null)
        {
            CancellationToken currentToken = cancellationTokenSource.Token;
            if (currentToken.IsCancellationRequested)
            {
                return;
            }
        }

        requests.Add(msg);
        BlockingCollection<QueueCommand> blockingCollection = acknowledgements;
        CancellationToken takeToken;
        if (cancellationTokenSource == null)
        {
            takeToken = default(CancellationToken);
        }
        else
        {
            takeToken = cancellationTokenSource.Token;
        }

        blockingCollection.Take(takeToken);
        if (cancellationTokenSource != null)
        {
            CancellationToken cancelToken = cancellationTokenSource.Token;
            cancelToken.ThrowIfCancellationRequested();
        }
    }

    /// <summary>
    /// Runs until the worker's Finish command is parked, so onStart has run on the worker before
    /// this returns.
    /// </summary>
    public bool Start(Action onStart)
    {
        this.onStart = onStart;
        this.StartWorker();
        return this.ProcessCommands(initialSimRunning: true);
    }

    private void StartWorker()
    {
        CancellationTokenSource cts = new CancellationTokenSource();
        Interlocked.Exchange(ref cancellationSource, cts);
        // Keeps the worker from running onStart until workerTask has been assigned below.
        TaskCompletionSource<bool> openTcs = new TaskCompletionSource<bool>();
        Task task = TaskHelpers.StartLongRunning(delegate
        {
            try
            {
                Interlocked.Exchange(ref workerThreadId, Environment.CurrentManagedThreadId);
                openTcs.Task.Wait();
                onStart?.Invoke();
                // The first Finish is parked by the owner when initialSimRunning is set, so the
                // run loop does not start until Run acknowledges it.
                this.Send(new QueueCommand(CommandKind.Finish));
                calendar.RunLoop(cts.Token);
            }
            finally
            {
                // Join is always posted, even when the worker throws or the run is cancelled, so
                // the owner leaves ProcessCommands and the worker's fault resurfaces.
                requests.Add(new QueueCommand(CommandKind.Join));
            }
        }, cts.Token);
        Interlocked.Exchange(ref workerTask, task);
        openTcs.SetResult(result: true);
    }

    /// <summary>
    /// Loops on the owner thread until Join arrives or a command has to be parked. Returns true
    /// only when the calendar ended up idle and stopped, after shutting the worker down.
    /// </summary>
    private bool ProcessCommands(bool initialSimRunning = false)
    {
        QueueCommand msg;
        while (true)
        {
            msg = requests.Take();
            switch (msg.Kind())
            {
                case CommandKind.Join:
                    {
                        try
                        {
                            // Waits for the worker to end and rethrows its first inner exception
                            // with the original stack trace.
                            workerTask?.Wait();
                        }
                        catch (AggregateException ex2)
                        {
                            ExceptionDispatchInfo.Capture(ex2.InnerException ?? ex2).Throw();
                        }

                        break;
                    }
                // The work item's own callback runs on the owner thread with the item as its
                // argument.
                case CommandKind.Execute:
                    msg.WorkItem().Callback().Invoke(msg.WorkItem());
                    break;
                case CommandKind.Terminate:
                    calendar.Pump();
                    break;
                case CommandKind.Invoke18:
                    msg.Callback()();
                    break;
            }

            if (msg.Kind() == CommandKind.Join)
            {
                break;
            }

            // Suspend and Finish have no case above and reach this check directly. For example, a
            // Suspend posted while the calendar is busy is parked, not acknowledged, and
            // ProcessCommands returns.
            if (!calendar.IsBusy() || msg.Kind() == CommandKind.Suspend || (msg.Kind() == CommandKind.Finish && initialSimRunning))
            {
                pendingCommand = msg;
                break;
            }

            // Releases the sender blocked in Send.
            acknowledgements.Add(msg);
        }

        if (!calendar.IsBusy() && calendar.IsStopped())
        {
            this.Shutdown(null);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only the first call's token is registered; tokens passed later are ignored. A parked command
    /// is acknowledged so the worker resumes; without one, a new worker is started.
    /// </summary>
    public bool Run(CancellationToken cancelToken = default(CancellationToken))
    {
        if (!cancellationRegistered)
        {
            cancellationRegistered = true;
            cancellationRegistration = cancelToken.Register(CancelSource);
        }

        if (workerTask != null && pendingCommand.HasValue)
        {
            // Cached time is cleared before the worker resumes.
            calendar.ResetCachedTime();
            QueueCommand value = pendingCommand.Value;
            pendingCommand = null;
            acknowledgements.Add(value);
        }
        else
        {
            this.StartWorker();
        }

        return this.ProcessCommands(false);
    }

    /// <summary>
    /// Cancels the worker and waits for it. Off the owner thread, the just-cancelled token makes
    /// this throw right away. While waiting, cancellation and a fault equal to ex are swallowed;
    /// other faults propagate.
    /// </summary>
    private void Shutdown(Exception ex = null)
    {
        if (workerTask != null)
        {
            cancellationSource?.Cancel();
            if (!this.OnOwnerThread())
            {
                CancellationTokenSource cancellationTokenSource = cancellationSource;
                if (cancellationTokenSource != null)
                {
                    CancellationToken cancelToken = cancellationTokenSource.Token;
                    cancelToken.ThrowIfCancellationRequested();
                }
            }

            try
            {
                workerTask?.Wait();
            }
            catch (OperationCanceledException)
            {
            }
            catch (AggregateException ex2) when (ex2.InnerException is OperationCanceledException || ex2.InnerException == ex)
            {
            }
        }
    }

    /// <summary>
    /// Off the owner thread the owner is asked to pump the calendar and true is returned; on the
    /// owner thread nothing is done and false is returned.
    /// </summary>
    public bool Terminate()
    {
        if (!this.OnOwnerThread())
        {
            this.Send(new QueueCommand(CommandKind.Terminate));
            return true;
        }

        return false;
    }

    public void Close(Exception ex = null)
    {
        if (this.OnOwnerThread())
        {
            this.Shutdown(ex);
        }
    }

    /// <summary>
    /// On the owner the action runs inline. Otherwise it is sent, and the caller blocks inside an
    /// external tracer scope that is closed even if Send throws.
    /// </summary>
    public void InvokeOnOwner(Action action)
    {
        if (this.OnOwnerThread())
        {
            action();
            return;
        }

        NestingCounter.CounterScope? scope = calendar.Tracer?.BeginExternalScope();
        try
        {
            this.Send(new QueueCommand(CommandKind.Invoke18, action));
        }
        finally
        {
            scope?.Dispose();
        }
    }

    /// <summary>
    /// Locked commands and calls made on the owner thread are not marshalled, and false tells the
    /// caller to handle the command itself.
    /// </summary>
    public bool Execute(CalendarEvent command)
    {
        if (!command.IsLocked() && !this.OnOwnerThread())
        {
            this.Send(new QueueCommand(CommandKind.Execute, command));
            return true;
        }

        return false;
    }

    public bool IsOnOwnerThread()
    {
        return this.OnOwnerThread();
    }

    public void Suspend()
    {
        if (!this.OnOwnerThread())
        {
            NestingCounter.CounterScope? scope = calendar.Tracer?.BeginExternalScope();
            try
            {
                this.Send(new QueueCommand(CommandKind.Suspend));
            }
            finally
            {
                scope?.Dispose();
            }
        }
    }

    /// <summary>
    /// In deferred dispatch, a command is locked when the queue exists and the caller is off its
    /// owner thread, or when the host's lifetime is active. A null queue alone never causes
    /// locking.
    /// </summary>
    public static void ApplySuspendPolicy(Calendar.DispatchMode phase, ExecutionQueue support, Calendar host, CalendarEvent command)
    {
        if (phase == Calendar.DispatchMode.Deferred && ((support?.OnOwnerThread() == false) || host.Lifetime.IsActive))
        {
            command.SetLocked(true);
        }
    }

    /// <summary>
    /// Off the owner thread this does nothing, so both queues and the token source stay alive.
    /// </summary>
    public void Dispose()
    {
        if (this.OnOwnerThread())
        {
            if (cancellationRegistered)
            {
                cancellationRegistration.Dispose();
            }

            workerTask?.Dispose();
            cancellationSource?.Dispose();
            workerTask = null;
            cancellationSource = null;
            requests.Dispose();
            acknowledgements.Dispose();
        }
    }

    /// <summary>
    /// Cancels whichever source is current when the token fires, which may belong to a later worker
    /// than the one running at registration.
    /// </summary>
    private void CancelSource()
    {
        cancellationSource.Cancel();
    }

    /// <summary>
    /// Message carried through both queues. Depending on the kind, it holds a calendar event for
    /// Execute, an action for Invoke18, or nothing.
    /// </summary>
    private struct QueueCommand
    {
        private readonly CommandKind kind;

        private readonly CalendarEvent workItem;

        private readonly Action callback;

        public QueueCommand(CommandKind kind, CalendarEvent workItem = null)
        {
            this.kind = kind;
            this.workItem = workItem;
            callback = null;
        }

        public QueueCommand(CommandKind kind, Action callback)
        {
            this.kind = kind;
            workItem = null;
            this.callback = callback;
        }

        public readonly CommandKind Kind()
        {
            return kind;
        }

        public readonly CalendarEvent WorkItem()
        {
            return workItem;
        }

        public readonly Action Callback()
        {
            return callback;
        }
    }

    private enum CommandKind
    {
        Terminate = 0,
        Execute = 1,
        Suspend = 2,
        Invoke18 = 3,
        Finish = 4,
        Join = 5,
    }
}
