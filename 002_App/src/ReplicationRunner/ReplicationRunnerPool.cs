/*
 * Pools replication runner nodes found by a set of discoverers and hands out per-request slots on
 * them. The constructor builds one discoverer per factory and subscribes the pool to each
 * discoverer's node stream. Start then begins discovery and arms a 60-second timer that faults the
 * pool if no runner arrives. Each discovered node yields one queued slot per simultaneous
 * replication it reports. AcquireSlot maps a request to a free slot, and the callback client
 * returns that slot to the queue when the runner reports the request failed, cancelled or ended. A
 * runner fault removes that runner, and losing the last one faults the whole pool.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using App.Experiments;
using ComponentExtensions;
using Constraints;
using DorvetecReplicationRunnerContracts;
using Xml;

namespace ReplicationRunner
{
    internal partial class ReplicationRunnerPool : IDisposable, IObserver<RunnerNodeNotification>
    {
        /// <summary>
        /// Start, not the constructor, calls StartDiscovery on each discoverer built here.
        /// </summary>
        public ReplicationRunnerPool(
            ReplicationRunner2 replicationRunner,
            IEnumerable<IReplicationDiscovererFactory> factories,
            ReplicationState state,
            ServiceContainer services
        )
        {
            // Keyed and valued by the same handle, so the dictionary serves as a concurrent set of
            // live runners.
            this.runners = new ConcurrentDictionary<ExternalNodeHandle, ExternalNodeHandle>();
            this.freeSlots = new ConcurrentQueue<ReplicationSlot>();
            this.slotsByRequest = new ConcurrentDictionary<string, ReplicationSlot>();
            this.replicationRunner = replicationRunner;
            this.state = state;
            this.services = services;
            // ToArray materialises the discoverers once, so the loop below and Dispose work on the
            // same instances instead of re-running the lazy Select and calling the factories
            // again.
            this.discoverers = factories.Select(new Func<IReplicationDiscovererFactory, IReplicationDiscoverer>(this.CreateDiscoverer)).ToArray<IReplicationDiscoverer>();
            foreach (IReplicationDiscoverer discoverer in this.discoverers)
            {
                // The pool itself receives each discovered node through OnNext.
                discoverer.Nodes.Subscribe(this);
            }
        }

        public IReplicationDiscoverer[] Discoverers
        {
            get
            {
                return this.discoverers;
            }
        }

        /// <summary>
        /// Completion and errors from a discoverer's node stream are ignored; only OnNext changes
        /// the pool.
        /// </summary>
        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        /// <summary>
        /// Registers one discovered runner: wraps it in a handle, ties the callback client to that
        /// handle, hooks its fault events, asks how many replications it can run at once and
        /// publishes that many slots.
        /// </summary>
        public void OnNext(RunnerNodeNotification notification)
        {
            // After Dispose, nodes that are still being reported are dropped without being
            // registered.
            if (this.isDisposed)
            {
                return;
            }
            IExternalReplicationRunnerNode node = notification.Proxy;
            RunnerNodeClient client = notification.Client as RunnerNodeClient;
            ExternalNodeHandle handle = new ExternalNodeHandle(node, notification.Name);
            if (client != null)
            {
                // The client keeps the handle so it can pass this runner when it returns slots
                // after terminal callbacks.
                client.Runner = handle;
            }
            ICommunicationObject communicationObject = node as ICommunicationObject;
            if (communicationObject != null)
            {
                // Both fault sources funnel into HandleRunnerFaulted with this same handle.
                communicationObject.Faulted += delegate(object sender, EventArgs e)
                {
                    this.HandleRunnerFaulted(handle, "WCF Communication object entered Faulted state.");
                };
            }
            IFaultable faultable = node as IFaultable;
            if (faultable != null)
            {
                faultable.Faulted += delegate(object sender, EventArgs e)
                {
                    this.HandleRunnerFaulted(handle, "Replication runner entered the faulted state.");
                };
            }
            // Defaults to one slot; replaced by whatever the node reports if the call succeeds.
            int simultaneousReplications = 1;
            try
            {
                simultaneousReplications = node.NumberOfSimultaneousReplications();
            }
            catch (CommunicationException ex)
            {
                // On a communication error or timeout the node is aborted and never added, so it
                // contributes no slots and the discovery timer keeps running.
                this.replicationRunner.Emit("There was a problem communicating with the replication runner. Message: " + ex.Message);
                (node as ICommunicationObject).Abort();
                return;
            }
            catch (TimeoutException ex)
            {
                this.replicationRunner.Emit("There was a timeout communicating with the replication runner. Message: " + ex.Message);
                (node as ICommunicationObject).Abort();
                return;
            }
            handle.SetActiveReplications(simultaneousReplications);
            // Slots are created only when the handle is newly added, so a handle already present
            // gains no extra capacity.
            if (this.runners.TryAdd(handle, handle))
            {
                // The first registered runner cancels the discovery timeout, so OnDiscoveryTimeout
                // can no longer fault the pool.
                if (this.discoveryTimeout != null)
                {
                    this.discoveryTimeout.Dispose();
                    this.discoveryTimeout = null;
                }
                // Example: a node reporting 3 gets three slots sharing one handle, three
                // SlotAvailable raises, and runnerCount rises by 3.
                for (int i = 0; i < simultaneousReplications; i++)
                {
                    ReplicationSlot slot = new ReplicationSlot(handle);
                    Interlocked.Increment(ref this.runnerCount);
                    this.EnqueueSlot(slot);
                }
            }
        }

        [CallbackBehavior(
            ConcurrencyMode = ConcurrencyMode.Multiple,
            UseSynchronizationContext = false
        )]
        private partial class RunnerNodeClient : IExternalReplicationRunnerNodeClient
        {
            /// <summary>
            /// Callback endpoint for one runner node, built by CreateClient for the discoverers.
            /// The CallbackBehavior settings let WCF deliver callbacks concurrently on any thread
            /// instead of through a synchronization context. Most callbacks forward straight to the
            /// replication runner.
            /// </summary>
            public RunnerNodeClient(ReplicationRunner2 replicationRunner, ReplicationRunnerPool pool)
            {
                this.replicationRunner = replicationRunner;
                this.pool = pool;
            }

            /// <summary>
            /// Null until OnNext assigns the handle of the node this client serves.
            /// </summary>
            public ExternalNodeHandle Runner
            {
                get
                {
                    return this.runner;
                }
                set
                {
                    this.runner = value;
                }
            }

            public void ReplicationReceived(string requestId)
            {
                this.replicationRunner.ReportReplicationReceived(requestId);
            }

            public void ReplicationRunning(string requestId)
            {
                this.replicationRunner.ReportReplicationRunning(requestId);
            }

            public void ReplicationStatus(RunReplicationStatus status)
            {
                this.replicationRunner.ReportReplicationStatus(status);
            }

            public void ReplicationWarning(string requestId, string message)
            {
                this.replicationRunner.ReportReplicationWarning(requestId, message);
            }

            /// <summary>
            /// Failed, cancelled and ended are the terminal callbacks: each reports to the runner
            /// first and then returns the request's slot so it can be acquired again.
            /// </summary>
            public void ReplicationFailed(string requestId, string message)
            {
                this.replicationRunner.ReportReplicationFailed(requestId, message);
                this.pool.ReturnSlot(this.runner, requestId);
            }

            public void ReplicationCancelled(string requestId)
            {
                this.replicationRunner.ReportReplicationCancelled(requestId);
                this.pool.ReturnSlot(this.runner, requestId);
            }

            public void ReplicationEnded(RunReplicationResult result)
            {
                this.replicationRunner.ReportReplicationCompleted(result);
                this.pool.ReturnSlot(this.runner, result.RequestID);
            }

            public void DataImportStarted(string requestId, string name)
            {
                this.replicationRunner.ReportDataImportStarted(requestId, name);
            }

            public void DataImportCompleted(string requestId, string name, OperationResult result)
            {
                this.replicationRunner.ReportDataImportCompleted(requestId, name, result);
            }

            public void DataExportStarted(string requestId, string name)
            {
                this.replicationRunner.ReportDataExportStarted(requestId, name);
            }

            public void DataExportCompleted(string requestId, string name, OperationResult result)
            {
                this.replicationRunner.ReportDataExportCompleted(requestId, name, result);
            }

            public void OutputWindowExportMessage(string requestId, string message)
            {
                this.replicationRunner.ReportOutputWindowExport(requestId, message);
            }

            /// <summary>
            /// SendToRepository supplies the repository, the file name, a name identifier and a
            /// file stream; the delegate combines them with the project path and directory id into
            /// a SendModelMessage.
            /// </summary>
            public void InitiateModelRequest(
                string requestId,
                string repositoryAddress,
                string projectPath,
                string directoryId,
                string fileName
            )
            {
                this.SendToRepository(requestId, repositoryAddress, fileName, delegate(
                    IModelRepository repository,
                    string name,
                    string nameId,
                    System.IO.FileStream stream
                )
                {
                    repository.SendModel(
                        new SendModelMessage
                        {
                            FileName = name,
                            FileNameID = nameId,
                            ProjectPath = projectPath,
                            DirectoryID = directoryId,
                            FileByteStream = stream,
                        }
                    );
                });
            }

            /// <summary>
            /// Same flow as InitiateModelRequest, but builds a SendFileMessage and calls SendFile.
            /// </summary>
            public void InitiateFileRequest(
                string requestId,
                string repositoryAddress,
                string projectPath,
                string directoryId,
                string fileName
            )
            {
                this.SendToRepository(requestId, repositoryAddress, fileName, delegate(
                    IModelRepository repository,
                    string name,
                    string nameId,
                    System.IO.FileStream stream
                )
                {
                    repository.SendFile(
                        new SendFileMessage
                        {
                            FileName = name,
                            FileNameID = nameId,
                            ProjectPath = projectPath,
                            DirectoryID = directoryId,
                            FileByteStream = stream,
                        }
                    );
                });
            }

            private ReplicationRunner2 replicationRunner;

            private ExternalNodeHandle runner;

            private ReplicationRunnerPool pool;
        }

        /// <summary>
        /// The timer fires OnDiscoveryTimeout after 60 seconds unless a runner registers first and
        /// disposes it.
        /// </summary>
        public void Start()
        {
            foreach (IReplicationDiscoverer discoverer in this.discoverers)
            {
                discoverer.StartDiscovery();
            }
            this.discoveryTimeout = Scheduler.CreateTimer(
                TimeSpan.FromSeconds(60.0),
                new Action(this.OnDiscoveryTimeout)
            );
        }

        /// <summary>
        /// Incremented once per slot created rather than once per runner, so a runner reporting 3
        /// adds 3.
        /// </summary>
        public int RunnerCount
        {
            get
            {
                return this.runnerCount;
            }
        }

        /// <summary>
        /// Raised on a thread-pool task each time a slot is queued; handlers should expect
        /// AcquireSlot to return null if another caller took the slot first.
        /// </summary>
        public event EventHandler SlotAvailable;

        private void EnqueueSlot(ReplicationSlot slot)
        {
            this.freeSlots.Enqueue(slot);
            // Raising the event on a separate task keeps subscriber work out of OnNext and out of
            // the WCF callback that returned the slot.
            Task.Factory.StartNew(new Action(this.OnSlotQueued));
        }

        private void RaiseSlotAvailable()
        {
            if (this.SlotAvailable != null)
            {
                this.SlotAvailable(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns null when the pool is faulted or no usable slot is queued. Slots whose runner
        /// has been released are dequeued and dropped here, which is how a faulted runner's
        /// capacity leaves the pool.
        /// </summary>
        public ReplicationSlot AcquireSlot(string requestId)
        {
            if (this.IsFaulted)
            {
                return null;
            }
            ReplicationSlot slot = null;
            while (slot == null || slot.Runner.IsReleased())
            {
                if (!this.freeSlots.TryDequeue(out slot))
                {
                    return null;
                }
            }
            // If the request id is already mapped, the old entry is removed and the add retried,
            // so the newest slot wins.
            while (!this.slotsByRequest.TryAdd(requestId, slot))
            {
                ReplicationSlot previous = null;
                this.slotsByRequest.TryRemove(requestId, out previous);
            }
            return slot;
        }

        /// <summary>
        /// Called from either fault event of a runner. Releasing the handle first makes AcquireSlot
        /// and ReturnSlot discard its slots. Matching entries are removed by reference and their
        /// node is passed to ComReleaser; when no runners remain the pool enters the faulted state.
        /// </summary>
        public void HandleRunnerFaulted(ExternalNodeHandle runner, string message)
        {
            runner.Release();
            this.replicationRunner.Emit(
                string.Format(
                    "[{0}] Replication runner {1} has been Faulted. Message: {2}",
                    DateTime.Now.ToString("mm:ss.fff"),
                    runner.GetAddress(),
                    message
                )
            );
            ExternalNodeHandle removed = null;
            foreach (KeyValuePair<ExternalNodeHandle, ExternalNodeHandle> keyValuePair in this.runners)
            {
                if (
                    keyValuePair.Value == runner
                    && this.runners.TryRemove(keyValuePair.Key, out removed)
                )
                {
                    ComReleaser.Release(removed.GetNode());
                }
            }
            if (this.runners.Count == 0)
            {
                this.EnterFaultedState();
            }
        }

        /// <summary>
        /// Only the slot mapped to requestId is returned; an unknown id does nothing, and a slot
        /// whose runner has been released is dropped instead of re-queued.
        /// </summary>
        private void ReturnSlot(ExternalNodeHandle runner, string requestId)
        {
            ReplicationSlot slot = null;
            if (
                this.slotsByRequest.TryRemove(requestId, out slot)
                && slot != null
                && !slot.Runner.IsReleased()
            )
            {
                // Clearing Released handlers keeps subscribers of the finished request from being
                // notified during the slot's next use.
                slot.ClearSubscribers();
                this.EnqueueSlot(slot);
            }
        }

        public event EventHandler PoolFaulted;

        public bool IsFaulted
        {
            get
            {
                return this.isFaulted;
            }
        }

        /// <summary>
        /// Reached from the discovery timeout or from losing the last runner; sets the flag that
        /// makes AcquireSlot return null, then notifies PoolFaulted subscribers.
        /// </summary>
        private void EnterFaultedState()
        {
            this.isFaulted = true;
            if (this.PoolFaulted != null)
            {
                this.PoolFaulted(this, EventArgs.Empty);
            }
        }

        internal IEnumerable<ExternalNodeHandle> ActiveRunners
        {
            get
            {
                return this.runners.Values;
            }
        }

        /// <summary>
        /// The query is lazy, so it reflects the request mappings at the time it is enumerated, not
        /// when this method is called.
        /// </summary>
        internal IEnumerable<string> GetRequestIds(ExternalNodeHandle runner)
        {
            return from KeyValuePair<string, ReplicationSlot> kvp in this.slotsByRequest
            where kvp.Value.Runner == runner
            select kvp.Key;
        }

        /// <summary>
        /// Repeated calls return early. Setting isDisposed first makes later OnNext calls ignore
        /// new nodes; then the discoverers are disposed, followed by each registered node that
        /// implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }
            this.isDisposed = true;
            foreach (IReplicationDiscoverer discoverer in this.discoverers)
            {
                discoverer.Dispose();
            }
            foreach (KeyValuePair<ExternalNodeHandle, ExternalNodeHandle> keyValuePair in this.runners)
            {
                if (keyValuePair.Value != null)
                {
                    IDisposable disposable = keyValuePair.Value.GetNode() as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
        }

        private IReplicationDiscoverer CreateDiscoverer(IReplicationDiscovererFactory factory)
        {
            // Each discoverer gets CreateClient so every node it finds receives a fresh callback
            // client bound to this pool, plus the runner's Emit for log messages.
            return factory.CreateDiscoverer(this.replicationRunner, new Func<IExternalReplicationRunnerNodeClient>(this.CreateClient), new Action<string>(this.replicationRunner.Emit));
        }

        private IExternalReplicationRunnerNodeClient CreateClient()
        {
            return new RunnerNodeClient(this.replicationRunner, this);
        }

        /// <summary>
        /// Runs on the timer armed in Start and faults the pool only if no runner has registered by
        /// then.
        /// </summary>
        private void OnDiscoveryTimeout()
        {
            if (this.runners.Count == 0)
            {
                this.replicationRunner.Emit(
                    string.Format(
                        "Could not find any replication runners within {0} seconds, going into Faulted state...",
                        DiscoveryTimeoutSeconds
                    )
                );
                this.EnterFaultedState();
            }
        }

        private void OnSlotQueued()
        {
            this.RaiseSlotAvailable();
        }

        private readonly ReplicationRunner2 replicationRunner;

        private readonly IReplicationDiscoverer[] discoverers;

        private readonly ReplicationState state;

        private readonly ServiceContainer services;

        private IDisposable discoveryTimeout;

        private readonly ConcurrentDictionary<ExternalNodeHandle, ExternalNodeHandle> runners;

        private readonly ConcurrentQueue<ReplicationSlot> freeSlots;

        private ConcurrentDictionary<string, ReplicationSlot> slotsByRequest;

        private const int DiscoveryTimeoutSeconds = 60;

        private int runnerCount;

        private bool isFaulted;

        private bool isDisposed;
    }
}
