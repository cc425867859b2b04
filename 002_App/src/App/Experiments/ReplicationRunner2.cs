/*
 * Dispatches replication requests onto slots taken from a runner pool, queues them when no slot is
 * free, and turns callbacks from computation nodes into ReplicationResult messages for each
 * request's callback. A request goes from SubmitReplication to TryStart, which binds it to a slot,
 * records it in activeRequests and arms a 30 second acknowledgement timer. If that timer fires,
 * the slot is released or the node call throws, EndStart puts the request back on the queue. The
 * pool's SlotAvailable event pulls the next queued request, and PoolFaulted fails every queued
 * one. Node callbacks look requests up by ID; completion, failure and cancellation remove the
 * request and deliver a final result only while none has been recorded.
 */
using DorvetecReplicationRunnerContracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using static GalteZa.ExperimentationStatus;

namespace App.Experiments
{
    sealed class ReplicationRunner2 : ReplicationRunner.IReplicationRunner, IDisposable
    {
        /// <summary>
        /// Source of runner slots; its SlotAvailable and PoolFaulted events drive the queue, and
        /// its IsFaulted flag stops new requests from being queued.
        /// </summary>
        private readonly ReplicationRunner.ReplicationRunnerPool pool;
        private bool verboseLogging = false;
        /// <summary>
        /// Multicast handler list changed only through the compare-and-swap loops in
        /// AddMessageHandler and RemoveMessageHandler; messages emitted while it is null are
        /// buffered in pendingMessages.
        /// </summary>
        private Action<string> messageHandlers;
        private readonly List<string> pendingMessages = new List<string>();
        /// <summary>
        /// Guards queue; each enqueue and dequeue takes it, so the fault check and the enqueue in
        /// EnqueueRequest happen as one step.
        /// </summary>
        private readonly object queueLock = new Object();
        private readonly Queue<ReplicationRequestState> queue = new Queue<ReplicationRequestState>();
        /// <summary>
        /// Requests currently bound to a slot, keyed by request ID; node callbacks resolve their
        /// request here, and once an entry is removed EndStart no longer requeues that request.
        /// </summary>
        private ConcurrentDictionary<string, ReplicationRequestState> activeRequests = new ConcurrentDictionary<string, ReplicationRequestState>();
        /// <summary>
        /// Results registered in-process by RegisterStatistics, keyed by statistics ID and consumed
        /// once by ReportReplicationCompleted when a result arrives without a repository address.
        /// </summary>
        private ConcurrentDictionary<string, StatisticsStreams> localStatistics = new ConcurrentDictionary<string, StatisticsStreams>();
        /// <summary>
        /// completedCount and totalReplicationTime only grow in ReportReplicationCompleted and feed
        /// the average in EstimatedReplicationTime.
        /// </summary>
        private int completedCount = 0;
        /// <summary>
        /// Estimate returned before any replication has completed or recorded a start time.
        /// </summary>
        static private readonly TimeSpan DefaultReplicationTime = TimeSpan.FromSeconds(5);
        private TimeSpan totalReplicationTime = TimeSpan.Zero;

        /// <summary>
        /// Handlers are attached before pool.Start so events raised once the pool starts reach this
        /// runner; Create applies the verbose flag only after this constructor returns, so anything
        /// emitted during Start is not verbose.
        /// </summary>
        private ReplicationRunner2(IEnumerable<ReplicationRunner.IReplicationDiscovererFactory> factories, ReplicationRunner.ReplicationState initialState, Constraints.ServiceContainer services)
        {
            this.pool = new ReplicationRunner.ReplicationRunnerPool(this, factories, initialState, services);
            this.pool.SlotAvailable += new System.EventHandler(this.RunNextReplicationFromQueue);
            this.pool.PoolFaulted += new System.EventHandler(this.CancelAllFromQueue);
            this.pool.Start();
        }
        private bool IsVerbose() { return this.verboseLogging; }
        private void SetVerbose(bool value) { this.verboseLogging = value; }
        /// <summary>
        /// Struct wrapper over a heap-allocated LockedSlot, so every copy of the struct shares one
        /// slot and each Get or Set runs under that slot's lock. Instances must come from Create; a
        /// default LockedValue has no slot, and Get or Set on it throws NullReferenceException.
        /// </summary>
        internal struct LockedValue<T0>
        {
            public static LockedValue<T0> Create()
            {
                return new LockedValue<T0>(new LockedSlot<T0>());
            }

            public void Set(T0 value)
            {
                this.slot.Set(value);
            }

            public T0 Get()
            {
                return this.slot.Get();
            }

            private readonly LockedSlot<T0> slot;

            class LockedSlot<T>
            {
                private readonly Object valueLock = new Object();

                private T value = default(T);

                public void Set(T newValue)
                {
                    lock (valueLock)
                    {
                        this.value = newValue;
                    }
                }

                public T Get()
                {
                    lock (valueLock)
                    {
                        return this.value;
                    }
                }
            }

            private LockedValue(LockedSlot<T0> impl)
            {
                this.slot = impl;
            }
        }

        /// <summary>
        /// Everything tracked for one submitted request. The constructor arguments never change;
        /// the LockedValue fields are written from the submitting thread, the acknowledgement
        /// timer, the cancellation registration and node callbacks, so each is read and written
        /// under its own lock.
        /// </summary>
        internal class ReplicationRequestState
        {
            public ReplicationRequestState(RunReplicationRequest request, Object userState, CancellationToken cancellation, Action<ReplicationRunner.ReplicationMessage> callback)
            {
                this.request = request;
                this.userState = userState;
                this.cancellation = cancellation;
                this.callback = callback;
            }

            public readonly RunReplicationRequest request;

            public readonly Object userState;

            public readonly CancellationToken cancellation;

            public readonly Action<ReplicationRunner.ReplicationMessage> callback;

            /// <summary>
            /// Stays default(DateTime) until TryStart binds a slot; EstimatedReplicationTime skips
            /// entries still holding that value.
            /// </summary>
            public readonly LockedValue<DateTime> startTime = LockedValue<DateTime>.Create();

            /// <summary>
            /// Slot the request currently runs in; null while queued, and reset to null by
            /// RemoveRequestInfo.
            /// </summary>
            public readonly LockedValue<ReplicationRunner.ReplicationSlot> node = LockedValue<ReplicationRunner.ReplicationSlot>.Create();

            /// <summary>
            /// Acknowledgement timer armed by TryStart; the first node callback or EndStart
            /// disposes it and sets it back to null.
            /// </summary>
            public readonly LockedValue<ComponentExtensions.ITouchable> timeoutTimer = LockedValue<ComponentExtensions.ITouchable>.Create();

            /// <summary>
            /// Set by FailRequest, CancelRequest and a successful completion; SendCancelRequest
            /// does nothing once it is true.
            /// </summary>
            public readonly LockedValue<bool> isFinished = LockedValue<bool>.Create();

            /// <summary>
            /// The final result passed to callback; while it is non-null, the failure, cancellation
            /// and completion paths deliver no further result.
            /// </summary>
            public readonly LockedValue<ReplicationResult> outcome = LockedValue<ReplicationResult>.Create();
        }

        /// <summary>
        /// Result objects a node produced inside this process, handed over directly instead of
        /// being downloaded from a statistics repository.
        /// </summary>
        private struct StatisticsStreams
        {
            public readonly Descriptors.IStatisticsArchive statisticsSource;

            public readonly ReplicationRunner.ReportModel planResultsSource;

            public readonly ReplicationRunner.GroupStore tableResultsSource;

            public StatisticsStreams(Descriptors.IStatisticsArchive statisticsSource, ReplicationRunner.ReportModel planResultsSource, ReplicationRunner.GroupStore tableResultsSource)
            {
                this.statisticsSource = statisticsSource;
                this.planResultsSource = planResultsSource;
                this.tableResultsSource = tableResultsSource;
            }
        }

        /// <summary>
        /// Builds the discoverer factories: one for the in-process or external run type (any other
        /// value adds none), a LocalNodeFactory when local nodes are allowed and the license
        /// reports distributed runs, then any additional factories in the order given. A null
        /// additionalFactories array is skipped.
        /// </summary>
        public static ReplicationRunner2 Create(Constraints.ServiceContainer services, Experimentation.Experiment2.ReplicationRunType runType, bool allowLocalNodes, Descriptors.IStatisticsArchiveFactory archiveFactory, int maxReplications, bool showNodeWindows = false, System.IO.TextWriter log = null, ReplicationRunner.ReplicationState initialState = ReplicationRunner.ReplicationState.Idle, bool verbose = false, params ReplicationRunner.IReplicationDiscovererFactory[] additionalFactories)
        {
            IList<ReplicationRunner.IReplicationDiscovererFactory> list = new List<ReplicationRunner.IReplicationDiscovererFactory>();
            Experimentation.Experiment2.ReplicationRunType experimentRunType = runType;
            switch (experimentRunType)
            {
                case Experimentation.Experiment2.ReplicationRunType.InProcess:
                    list.Add(new InProcessNodeFactory(services, archiveFactory, maxReplications, log));
                    break;
                case Experimentation.Experiment2.ReplicationRunType.External:
                    list.Add(new ExternalNodeFactory(services, maxReplications, showNodeWindows, verbose));
                    break;
            }
            // The license is only queried when allowLocalNodes is true, because && short-circuits.
            if (allowLocalNodes && global::Schedules.LicenseManager.Create(services).CanDistributeRuns())
            {
                list.Add(new LocalNodeFactory());
            }
            if (additionalFactories != null)
            {
                foreach (ReplicationRunner.IReplicationDiscovererFactory item in additionalFactories)
                {
                    list.Add(item);
                }
            }
            ReplicationRunner2 result = new ReplicationRunner2(list, initialState, services);
            result.SetVerbose(verbose);
            return result;
        }

        /// <summary>
        /// Adding a handler replays every message buffered while no handler was attached, in
        /// emission order, to the whole handler list, then clears the buffer.
        /// </summary>
        public event Action<string> Message
        {
            add
            {
                this.AddMessageHandler(value);
                if (this.messageHandlers != null)
                {
                    foreach (string ep in this.pendingMessages)
                    {
                        this.messageHandlers(ep);
                    }
                    this.pendingMessages.Clear();
                }
            }

            remove
            {
                this.RemoveMessageHandler(value);
            }
        }

        /// <summary>
        /// Messages emitted with no subscriber are kept in pendingMessages until the next handler
        /// is added.
        /// </summary>
        internal void Emit(string message)
        {
            if (this.messageHandlers != null)
            {
                this.messageHandlers(message);
            }
            else
            {
                pendingMessages.Add(message);
            }
        }

        /// <summary>
        /// Returns true once the request is bound to a slot, even when the node call fails, because
        /// that failure path requeues it through EndStart. Returns false when the token was already
        /// cancelled (after delivering the cancel result) or no slot is free, leaving the caller to
        /// decide whether to queue it.
        /// </summary>
        private bool TryStart(ReplicationRequestState request)
        {
            if (request.cancellation.IsCancellationRequested)
            {
                this.CancelRequest(request);
                return false;
            }
            // AcquireSlot returns null when the pool has no free slot for this request.
            ReplicationRunner.ReplicationSlot cv = this.pool.AcquireSlot(request.request.ID);
            if (cv != null)
            {
                request.node.Set(cv);
                // Registering before the node call lets node callbacks, which find the request by
                // ID, resolve it even if they arrive before RunReplication returns.
                this.AddRequestInfo(request);
                request.startTime.Set(DateTime.Now);
                string scenarioName = request.request.ScenarioName;
                int replicationNumber = request.request.ReplicationNumber;
                // If no callback arrives within 30 seconds the runner is reported faulted and the
                // request is requeued; GetRequestInfoForCallback disposes this timer on the first
                // callback. Scenario name and replication number are captured for the message.
                request.timeoutTimer.Set(global::ComponentExtensions.Scheduler.CreateTimer(TimeSpan.FromSeconds(30), delegate
                {
                    this.pool.HandleRunnerFaulted(cv.Runner, string.Format("Runner failed to start replication request for scenario '{0}' replication {1} within 30 seconds.", scenarioName, replicationNumber));
                    this.EndStart(request);
                }));
                // While the request is still active, a slot release requeues it; after completion,
                // failure or cancellation the request is already gone from activeRequests and this
                // handler does nothing.
                cv.Released += delegate { this.EndStart(request); };
                if (verboseLogging)
                {
                    this.Emit($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Calling RunReplication() for scenario '{scenarioName}' replication {replicationNumber}");
                }
                try
                {
                    cv.Runner.GetNode().RunReplication(request.request);
                }
                catch (Exception ex)
                {
                    // A throwing node call faults that runner and requeues the request rather than
                    // failing it.
                    this.pool.HandleRunnerFaulted(cv.Runner, global::ReplicationRunner.ErrorInfoFactory.GetMessage(ex));
                    this.EndStart(request);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requeues a request only if it was still in activeRequests. TryRemove succeeds for one
        /// caller only, so at most one of the timer, the Released handler and a failed node call
        /// requeues a given start; removal also clears the request's node.
        /// </summary>
        private void EndStart(ReplicationRequestState request)
        {
            ReplicationRequestState removed = this.RemoveRequestInfo(request.request.ID);
            if (removed != null)
            {
                if (request.timeoutTimer.Get() != null)
                {
                    request.timeoutTimer.Get().Dispose();
                    request.timeoutTimer.Set(null);
                }
                // EnqueueRequest may instead fail the request when the pool has faulted, or cancel
                // it when its token is cancelled.
                this.EnqueueRequest(removed);
            }
        }

        /// <summary>
        /// Runs on each SlotAvailable event and takes at most one request from the queue. A request
        /// cancelled inside TryStart is dropped since its cancel result was already delivered.
        /// </summary>
        private void RunNextReplicationFromQueue(object sender, EventArgs e)
        {
            ReplicationRequestState next = null;
            // The lock is released before TryStart, so node calls are never made while holding it.
            lock (this.queueLock)
            {
                if (queue.Count > 0)
                {
                    next = queue.Dequeue();
                }
            }
            if (next != null)
            {
                if (this.TryStart(next))
                {
                    return;
                }
                if (next.cancellation.IsCancellationRequested)
                {
                    return;
                }
                // Still uncancelled with no free slot: it goes to the back of the queue, so the
                // order among waiting requests can change.
                this.EnqueueRequest(next);
            }
        }
        /// <summary>
        /// Drains the queue under queueLock on a pool fault, giving each queued request the
        /// no-capacity error result; the callbacks run while the lock is held.
        /// </summary>
        private void CancelAllFromQueue(
          object sender,
          EventArgs e)
        {
            lock (this.queueLock)
            {
                while (this.queue.Count > 0)
                {
                    var queued = this.queue.Dequeue();
                    this.SendNoCapacityError(queued);
                }
            }
        }

        /// <summary>
        /// Both checks run under queueLock: a faulted pool fails the request at once, a cancelled
        /// token cancels it, and only otherwise does it wait for a SlotAvailable event.
        /// </summary>
        private void EnqueueRequest(ReplicationRequestState request)
        {
            lock (this.queueLock)
            {
                if (pool.IsFaulted)
                {
                    this.SendNoCapacityError(request);
                    return;
                }
                if (request.cancellation.IsCancellationRequested)
                {
                    this.CancelRequest(request);
                    return;
                }
                queue.Enqueue(request);
            }
        }

        /// <summary>
        /// Delivered through FailRequest, so it is dropped if the request already has an outcome.
        /// </summary>
        private void SendNoCapacityError(ReplicationRequestState request)
        {
            this.FailRequest(request, "No computation nodes available to run replication");
        }

        /// <summary>
        /// Runs from the cancellation token registration. A request bound to a live runner in a
        /// healthy pool is cancelled on the node, and its result comes back later through
        /// ReportReplicationCancelled; an unbound request, or one whose runner was released or
        /// whose pool faulted, gets its cancel result immediately. A queued request stays queued
        /// until TryStart sees the token, and the outcome guard in CancelRequest stops a second
        /// result.
        /// </summary>
        private void SendCancelRequest(ReplicationRequestState request)
        {
            if (request.isFinished.Get())
            {
                return;
            }
            if (request.node.Get() != null)
            {
                ReplicationRunner.ReplicationSlot slot = request.node.Get();
                RunReplicationRequest replicationRequest = request.request;
                if (slot != null)
                {
                    if (!slot.Runner.IsReleased() && !this.pool.IsFaulted)
                    {
                        slot.Runner.GetNode().CancelReplication(replicationRequest);
                        return;
                    }
                    this.CancelRequest(request);
                    return;
                }
            }
            else
            {
                this.CancelRequest(request);
            }
        }

        /// <summary>
        /// Returns null for IDs not in activeRequests, which includes requests that are queued or
        /// already finished.
        /// </summary>
        internal ReplicationRequestState FindRequest(string requestId)
        {
            ReplicationRequestState result2 = null;
            if (this.activeRequests.TryGetValue(requestId, out result2))
            {
                return result2;
            }
            return null;
        }

        /// <summary>
        /// TryAdd leaves an existing entry in place, so a second request with an ID that is already
        /// active is not tracked.
        /// </summary>
        private void AddRequestInfo(ReplicationRequestState request)
        {
            this.activeRequests.TryAdd(request.request.ID, request);
        }

        /// <summary>
        /// Clearing node on removal makes SendCancelRequest treat the request as unbound
        /// afterwards.
        /// </summary>
        private ReplicationRequestState RemoveRequestInfo(string requestId)
        {
            ReplicationRequestState removed = null;
            if (this.activeRequests.TryRemove(requestId, out removed))
            {
                removed.node.Set(null);
                return removed;
            }
            return null;
        }

        /// <summary>
        /// The cancellation registration comes first, so an already cancelled token runs
        /// SendCancelRequest synchronously here and delivers the cancel result; TryStart and
        /// EnqueueRequest then see the cancellation, and the outcome guard keeps it to one result.
        /// </summary>
        public void SubmitReplication(RunReplicationRequest request, CancellationToken cancellationToken, Object userState, Action<ReplicationRunner.ReplicationMessage> callback)
        {
            ReplicationRequestState state = new ReplicationRequestState(request, userState, cancellationToken, callback);
            cancellationToken.Register(delegate
            {
                this.SendCancelRequest(state);
            });
            if (this.TryStart(state))
            {
                return;
            }
            this.EnqueueRequest(state);
        }

        /// <summary>
        /// Reports at least 1, even when the pool has no runners.
        /// </summary>
        public int NumberOfSimultaneousReplications
        {
            get
            {
                var result = Math.Max(1, this.pool != null ? this.pool.RunnerCount : 0);
                return result;
            }
        }

        public void Dispose()
        {
            this.pool.Dispose();
        }

        /// <summary>
        /// Common entry for node callbacks: any callback for an active request counts as
        /// acknowledgement and disposes the 30 second start timer. Each caller passes callerName
        /// explicitly, overriding the CallerMemberName default, and it only appears in verbose log
        /// lines.
        /// </summary>
        private ReplicationRequestState GetRequestInfoForCallback(string requestId, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            if (verboseLogging)
            {
                this.Emit($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] [{callerName}] Getting info for callback for '{requestId}'");
            }
            ReplicationRequestState info = this.FindRequest(requestId);
            if (info != null)
            {
                if (info.timeoutTimer.Get() != null)
                {
                    if (verboseLogging)
                    {
                        this.Emit($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Disposing timer waiting for replication acknowledgement for request '{requestId}', scenario '{info.request.ScenarioName}', rep {info.request.ReplicationNumber}");
                    }
                    info.timeoutTimer.Get().Dispose();
                    info.timeoutTimer.Set(null);
                }
            }
            else if (verboseLogging)
            {
                this.Emit($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Failed to find '{requestId}' when getting information for callback");
            }
            return info;
        }

        /// <summary>
        /// Only logs; its effect on request state is the timer disposal done in
        /// GetRequestInfoForCallback.
        /// </summary>
        public void ReportReplicationReceived(string requestId)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "ReplicationReceived");
            if (verboseLogging)
            {
                if (info == null)
                {
                    this.Emit($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Got Replication Received for '{requestId}', but could not resolve request info!");
                    return;
                }
                this.Emit($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Got Replication Received for '{requestId}', scenario '{info.request.ScenarioName}', rep {info.request.ReplicationNumber}");
            }
        }

        /// <summary>
        /// Forwards a Running result carrying the submitter's userState; the request stays active.
        /// </summary>
        public void ReportReplicationRunning(string requestId)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "ReplicationRunning");
            if (info == null)
            {
                return;
            }
            RunReplicationRequest request = info.request;
            ReplicationResult result = new ReplicationResult(request.ExperimentName, request.ScenarioName, request.ReplicationNumber);
            result.SetStatus(Running);
            result.SetUserState(info.userState);
            info.callback(result);
        }

        /// <summary>
        /// Pings the node with IsStillAlive, logging but otherwise ignoring any exception, then
        /// emits a progress line. Example: replication 3 at TimeNow 12.5 with EndTime 50 and 7
        /// entities reports time 12.5 hours, 0.25 formatted as percent complete, and 7 active
        /// agents; an infinite EndTime ends the sentence with a full stop instead of a percentage.
        /// </summary>
        public void ReportReplicationStatus(RunReplicationStatus status)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(status.RequestID, "ReplicationStatus");
            if (info == null)
            {
                return;
            }
            ReplicationRequestState requestState = info;
            if (requestState.node.Get() != null && requestState.node.Get().Runner != null && requestState.node.Get().Runner.GetNode() != null)
            {
                try
                {
                    requestState.node.Get().Runner.GetNode().IsStillAlive();
                }
                catch (global::System.Exception ex)
                {
                    global::System.Diagnostics.Trace.TraceError("Exception asking a run node if its still alive. Message: " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }
            string str = string.Format("Replication {0} of Scenario '{1}' is at time {2:#,0.##} hours", info.request.ReplicationNumber, info.request.ScenarioName, status.TimeNow);
            if (status.IsInitializing)
            {
                string text = str;
                // Initialization text is appended straight after the hours, before the percentage
                // or full stop.
                str = text + " running initialization processes";
            }
            if (!double.IsInfinity(status.EndTime))
            {
                str += string.Format(", {0:P} complete.", status.TimeNow / status.EndTime);
            }
            else
            {
                str += ".";
            }
            string text2 = str;
            str = text2 + string.Format(" {0} active agents in system.", status.NumberEntitiesInSystem);
            this.Emit(str);
        }

        public void ReportReplicationWarning(string requestId, string warning)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "ReplicationWarning");
            if (info == null)
            {
                return;
            }
            RunReplicationRequest request = info.request;
            ReplicationResult result = new ReplicationResult(request.ExperimentName, request.ScenarioName, request.ReplicationNumber);
            result.SetStatus(Warning);
            result.SetUserState(info.userState);
            // A warning string that Parse cannot read is wrapped whole as the message text at time
            // 0, so every warning still reaches the callback.
            global::Localization.WarningEventArgs cr = global::Localization.WarningEventArgs.Parse(warning);
            if (cr == null)
            {
                cr = new global::Localization.WarningEventArgs(0.0, null, string.Empty, warning, string.Empty);
            }
            result.SetWarning(cr);
            info.callback(result);
        }

        public void ReportReplicationFailed(string requestId, string errorMessage)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "ReplicationFailed");
            if (info == null)
            {
                return;
            }
            this.FailRequest(info, errorMessage);
        }

        /// <summary>
        /// Marks the request finished and removes it before checking outcome, so it stops being
        /// active even when a result was already delivered; only the first final result reaches the
        /// callback.
        /// </summary>
        private void FailRequest(ReplicationRequestState request, string errorMessage)
        {
            request.isFinished.Set(true);
            this.RemoveRequestInfo(request.request.ID);
            if (request.outcome.Get() == null)
            {
                RunReplicationRequest replicationRequest = request.request;
                ReplicationResult result = new ReplicationResult(replicationRequest.ExperimentName, replicationRequest.ScenarioName, replicationRequest.ReplicationNumber);
                result.SetStatus(Error);
                result.SetUserState(request.userState);
                result.ErrorMessage = errorMessage;
                request.outcome.Set(result);
                request.callback(result);
            }
        }

        public void ReportReplicationCancelled(string requestId)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "ReplicationCancelled");
            if (info == null)
            {
                return;
            }
            this.CancelRequest(info);
        }

        /// <summary>
        /// Same shape as FailRequest with status Canceled; used for cancellations reported by the
        /// node, detected before start or in the queue, and when cancelling on the node is not
        /// possible.
        /// </summary>
        private void CancelRequest(ReplicationRequestState request)
        {
            request.isFinished.Set(true);
            this.RemoveRequestInfo(request.request.ID);
            if (request.outcome.Get() == null)
            {
                RunReplicationRequest replicationRequest = request.request;
                ReplicationResult result = new ReplicationResult(replicationRequest.ExperimentName, replicationRequest.ScenarioName, replicationRequest.ReplicationNumber);
                result.SetStatus(Canceled);
                result.SetUserState(request.userState);
                request.outcome.Set(result);
                request.callback(result);
            }
        }

        /// <summary>
        /// Data import and export notifications are forwarded to the request's callback without
        /// changing any request state.
        /// </summary>
        public void ReportDataImportStarted(string requestId, string message)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "DataImportStarted");
            if (info == null)
            {
                return;
            }
            RunReplicationRequest request = info.request;
            info.callback(new DataImportStartedMessage(request.ExperimentName, request.ScenarioName, request.ReplicationNumber, message));
        }

        public void ReportDataImportCompleted(string requestId, string message, OperationResult operationResult)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "DataImportCompleted");
            if (info == null)
            {
                return;
            }
            RunReplicationRequest request = info.request;
            info.callback(new DataImportCompletedMessage(request.ExperimentName, request.ScenarioName, request.ReplicationNumber, message, operationResult));
        }

        public void ReportDataExportStarted(string requestId, string message)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "DataExportStarted");
            if (info == null)
            {
                return;
            }
            RunReplicationRequest request = info.request;
            info.callback(new DataExportStartedMessage(request.ExperimentName, request.ScenarioName, request.ReplicationNumber, message));
        }

        public void ReportDataExportCompleted(string requestId, string message, OperationResult operationResult)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "DataExportCompleted");
            if (info == null)
            {
                return;
            }
            RunReplicationRequest request = info.request;
            info.callback(new DataExportCompletedMessage(request.ExperimentName, request.ScenarioName, request.ReplicationNumber, message, operationResult));
        }

        public void ReportOutputWindowExport(string requestId, string message)
        {
            ReplicationRequestState info = this.GetRequestInfoForCallback(requestId, "OutputWindowExportMessage");
            if (info == null)
            {
                return;
            }
            // The output window message carries only the text, without experiment, scenario or
            // replication fields.
            info.callback(new OutputWindowMessage(message));
        }

        /// <summary>
        /// TryAdd keeps the first registration for a statistics ID; ReportReplicationCompleted
        /// consumes the entry when a result names this ID and has no repository address.
        /// </summary>
        public void RegisterStatistics(string statisticsId, Descriptors.IStatisticsArchive statistics, ReplicationRunner.ReportModel planResults, ReplicationRunner.GroupStore tableResults)
        {
            localStatistics.TryAdd(statisticsId, new StatisticsStreams(statistics, planResults, tableResults));
        }

        /// <summary>
        /// Returns true when there is nothing to fetch (blank ID), when the stream was loaded, or
        /// when the stream is null with a nonzero length; only a reported length of zero returns
        /// false, which DownloadResults treats as failure. If the token is cancelled during Load,
        /// the result is marked Canceled instead of receiving the statistics, and true is still
        /// returned.
        /// </summary>
        private bool DownloadStatistics(string statisticsId, IStatisticsRepository repository, ReplicationRequestState requestInfo, ReplicationResult result)
        {
            RunReplicationRequest request = requestInfo.request;
            if (!string.IsNullOrWhiteSpace(statisticsId))
            {
                RecieveStatisticsMessage recieveStatisticsMessage = repository.OpenStatisticsStream(new GetStatisticsMessage
                {
                    StatisticsID = statisticsId
                });
                if (recieveStatisticsMessage.StatisticsStream != null && recieveStatisticsMessage.StreamLength != 0L)
                {
                    Bindings.StatisticsReporter reporter = new Bindings.StatisticsReporter(request.ScenarioName, request.ReplicationNumber);
                    reporter.Load(recieveStatisticsMessage.StatisticsStream, requestInfo.cancellation);
                    if (requestInfo.cancellation.IsCancellationRequested)
                    {
                        result.SetStatus(GalteZa.ExperimentationStatus.Canceled);
                    }
                    else
                    {
                        result.SetStatistics(reporter);
                    }
                    recieveStatisticsMessage.StatisticsStream.Dispose();
                }
                else if (recieveStatisticsMessage.StreamLength == 0L)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same contract as DownloadStatistics for plan results: blank ID or loaded stream returns
        /// true, zero length returns false, cancellation during Load marks the result Canceled.
        /// </summary>
        private bool DownloadPlanResults(string planResultsID, IStatisticsRepository repository, ReplicationRequestState requestInfo, ReplicationResult result)
        {
            if (!string.IsNullOrWhiteSpace(planResultsID))
            {
                RecievePlanResultsMessage recievePlanResultsMessage = repository.OpenPlanResultsStream(new GetPlanResultsMessage
                {
                    PlanResultsID = planResultsID
                });
                if (recievePlanResultsMessage.PlanResultsStream != null && recievePlanResultsMessage.StreamLength != 0L)
                {
                    ReplicationRunner.ReportModel planResults = new ReplicationRunner.ReportModel();
                    planResults.Load(recievePlanResultsMessage.PlanResultsStream, requestInfo.cancellation);
                    if (requestInfo.cancellation.IsCancellationRequested)
                    {
                        result.SetStatus(GalteZa.ExperimentationStatus.Canceled);
                    }
                    else
                    {
                        result.PlanResults = planResults;
                    }
                    recievePlanResultsMessage.PlanResultsStream.Dispose();
                }
                else if (recievePlanResultsMessage.StreamLength == 0L)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same contract again for table target results, the last of the three parts
        /// DownloadResults fetches.
        /// </summary>
        private bool DownloadTableTargetResults(string tableTargetResultsID, IStatisticsRepository repository, ReplicationRequestState requestInfo, ReplicationResult result)
        {
            if (!string.IsNullOrWhiteSpace(tableTargetResultsID))
            {
                RecieveTableTargetResultsMessage recieveTableTargetResultsMessage = repository.OpenTableTargetResultsStream(new GetTableTargetResultsMessage
                {
                    TableTargetResultsID = tableTargetResultsID
                });
                if (recieveTableTargetResultsMessage.TableTargetResultsStream != null && recieveTableTargetResultsMessage.StreamLength != 0L)
                {
                    ReplicationRunner.GroupStore tableResults = new ReplicationRunner.GroupStore();
                    tableResults.Load(recieveTableTargetResultsMessage.TableTargetResultsStream, requestInfo.cancellation);
                    if (requestInfo.cancellation.IsCancellationRequested)
                    {
                        result.SetStatus(GalteZa.ExperimentationStatus.Canceled);
                    }
                    else
                    {
                        result.TableTargetResults = tableResults;
                    }
                    recieveTableTargetResultsMessage.TableTargetResultsStream.Dispose();
                }
                else if (recieveTableTargetResultsMessage.StreamLength == 0L)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fetches statistics, plan results and table target results in that order over one net.tcp
        /// channel, stopping at the first part that reports zero length. Any other URI scheme
        /// leaves binding null, so it returns false with exceptionMessage null and without
        /// requeueing. With requeueOnFailure, a zero-length part, CommunicationException or
        /// TimeoutException puts the request back on the queue; other exceptions propagate after
        /// the channel is released.
        /// </summary>
        private bool DownloadResults(ReplicationResult args, string repositoryAddress, string statisticsId, string planResultsID, string tableTargetResultsID, ReplicationRequestState requestInfo, bool requeueOnFailure, out string exceptionMessage)
        {
            exceptionMessage = null;
            EndpointAddress serviceEndpoint = new EndpointAddress(repositoryAddress);
            System.ServiceModel.Channels.Binding binding = null;
            if (serviceEndpoint.Uri.Scheme == global::System.Uri.UriSchemeNetTcp)
            {
                // Message size is raised to int.MaxValue so large result streams fit, and
                // transport security is turned off.
                binding = new NetTcpBinding
                {
                    MaxReceivedMessageSize = 2147483647L,
                    Security = 
                    {
                        Mode = SecurityMode.None
                    }
                };
            }
            if (null != binding)
            {
                // The channel is released in the finally block on every path out of the try.
                IStatisticsRepository statisticsRepository = new ChannelFactory<IStatisticsRepository>(binding, serviceEndpoint).CreateChannel();
                try
                {
                    if (!this.DownloadStatistics(statisticsId, statisticsRepository, requestInfo, args))
                    {
                        if (requeueOnFailure)
                        {
                            this.EnqueueRequest(requestInfo);
                        }
                        return false;
                    }
                    if (!this.DownloadPlanResults(planResultsID, statisticsRepository, requestInfo, args))
                    {
                        if (requeueOnFailure)
                        {
                            this.EnqueueRequest(requestInfo);
                        }
                        return false;
                    }
                    if (!this.DownloadTableTargetResults(tableTargetResultsID, statisticsRepository, requestInfo, args))
                    {
                        if (requeueOnFailure)
                        {
                            this.EnqueueRequest(requestInfo);
                        }
                        return false;
                    }
                    return true;
                }
                catch (global::System.ServiceModel.CommunicationException ex)
                {
                    exceptionMessage = ex.Message;
                    if (requeueOnFailure)
                    {
                        this.EnqueueRequest(requestInfo);
                    }
                    return false;
                }
                catch (global::System.TimeoutException ex2)
                {
                    exceptionMessage = ex2.Message;
                    if (requeueOnFailure)
                    {
                        this.EnqueueRequest(requestInfo);
                    }
                    return false;
                }
                finally
                {
                    global::Xml.ComReleaser.Release(statisticsRepository);
                }
            }
            return false;
        }

        public void ReportReplicationCompleted(RunReplicationResult arg)
        {
            // Removing first makes later Released or timeout handlers find nothing, so EndStart
            // cannot requeue a completed request; an unknown or already removed ID is ignored.
            ReplicationRequestState info = this.RemoveRequestInfo(arg.RequestID);
            if (info == null)
            {
                return;
            }
            ReplicationRequestState requestState = info;
            RunReplicationRequest request = requestState.request;
            // An outcome already recorded, such as a delivered cancellation, suppresses the
            // completion result.
            if (requestState.outcome.Get() == null)
            {
                ReplicationResult result = new ReplicationResult(request.ExperimentName, request.ScenarioName, request.ReplicationNumber);
                result.SetStatus(CompletedSuccessfully);
                result.SetUserState(requestState.userState);
                result.SetStartTime(requestState.startTime.Get());
                result.SetEndSimulationTime(arg.EndSimulationTime);
                // ToList copies responses and input parameters into new lists held by the result.
                result.SetResponses(arg.Responses.ToList<RunReplicationResponseResult>());
                result.SetInputParameters(arg.InputParameters.ToList<RunReplicationInputParameterResult>());
                result.SetInputParameterSamplesIndex(arg.InputParameterSamplesIndex);
                result.WrittenFiles = arg.WrittenFiles;
                // Results are taken from localStatistics only when a statistics ID is present and
                // no repository address is given; with an address they are downloaded.
                if (arg.StatisticsID != null)
                {
                    if (arg.StatisticsRepositoryAddress == null)
                    {
                        StatisticsStreams streams;
                        // TryRemove consumes the registered streams so they go to one result only;
                        // null parts are left unset.
                        if (localStatistics.TryRemove(arg.StatisticsID, out streams))
                        {
                            if (streams.statisticsSource != null)
                            {
                                result.SetStatistics(streams.statisticsSource);
                            }
                            if (streams.planResultsSource != null)
                            {
                                result.PlanResults = streams.planResultsSource;
                            }
                            if (streams.tableResultsSource != null)
                            {
                                result.TableTargetResults = streams.tableResultsSource;
                            }
                        }
                    }
                    else if (arg.StatisticsRepositoryAddress != null)
                    {
                        string text = null;
                        bool requeueOnFailure = true;
                        // A failed download returns without a result and without marking the
                        // request finished; with requeueOnFailure true, DownloadResults puts it
                        // back on the queue in the failure cases it handles, and the exception
                        // text is not used here.
                        if (!this.DownloadResults(result, arg.StatisticsRepositoryAddress, arg.StatisticsID, arg.PlanResultsID, arg.TableTargetResultsID, requestState, requeueOnFailure, out text))
                        {
                            return;
                        }
                    }
                }
                requestState.isFinished.Set(true);
                // End time is stamped after any download, so download time counts toward the
                // replication time.
                result.SetEndTime(DateTime.Now);
                this.completedCount++;
                // Example: a start at 10:00:00 and end at 10:00:30 add 30 seconds to
                // totalReplicationTime.
                this.totalReplicationTime += result.GetEndTime() - result.GetStartTime();
                requestState.outcome.Set(result);
                requestState.callback(result);
            }
        }

        /// <summary>
        /// After completions it is the mean: 3 completions totalling 90 seconds give 30 seconds.
        /// Before any completion it is the time elapsed since the earliest recorded start among
        /// active requests, or 5 seconds when none has a start time.
        /// </summary>
        public TimeSpan EstimatedReplicationTime
        {
            get
            {
                if (this.completedCount == 0)
                {
                    var array = this.activeRequests.ToArray();
                    if (array.Length != 0)
                    {
                        DateTime dateTime = (from started in (from entry in array select entry.Value.startTime.Get()).Where<DateTime>(delegate (DateTime time)
                        {
                            // Entries added by TryStart before their start time is set still hold
                            // default(DateTime) and are skipped.
                            return time != default(DateTime);
                        })
                                             orderby started
                                             select started).FirstOrDefault<DateTime>();
                        if (dateTime != default(DateTime))
                        {
                            TimeSpan result2 = DateTime.Now - dateTime;
                            return result2;
                        }
                    }
                    TimeSpan defaultTime = ReplicationRunner2.DefaultReplicationTime;
                    return defaultTime;
                }
                else
                {
                    TimeSpan result3 = TimeSpan.FromSeconds(this.totalReplicationTime.TotalSeconds / this.completedCount);
                    return result3;
                }
            }
        }

        public int CompletedCount
        {
            get
            {
                var result = this.completedCount;
                return result;
            }
        }

        /// <summary>
        /// Counts only queued requests, not those running on a slot.
        /// </summary>
        public int PendingCount
        {
            get
            {
                var result = this.queue.Count;
                return result;
            }
        }

        /// <summary>
        /// Lock-free subscribe: combines onto the value last read and retries when CompareExchange
        /// shows another thread changed the field in between.
        /// </summary>
        private void AddMessageHandler(Action<string> handler)
        {
            Action<string> action = this.messageHandlers;
            Action<string> action2;
            do
            {
                action2 = action;
                Action<string> value = (Action<string>)global::System.Delegate.Combine(action2, handler);
                action = global::System.Threading.Interlocked.CompareExchange<Action<string>>(ref this.messageHandlers, value, action2);
            }
            while (action != action2);
        }

        /// <summary>
        /// Same retry loop using Delegate.Remove; removing a handler that is not subscribed leaves
        /// the list unchanged.
        /// </summary>
        private void RemoveMessageHandler(Action<string> handler)
        {
            Action<string> action = this.messageHandlers;
            Action<string> action2;
            do
            {
                action2 = action;
                Action<string> value = (Action<string>)global::System.Delegate.Remove(action2, handler);
                action = global::System.Threading.Interlocked.CompareExchange<Action<string>>(ref this.messageHandlers, value, action2);
            }
            while (action != action2);
        }
    }
}
