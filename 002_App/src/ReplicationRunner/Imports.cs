/*
 * Wraps an experiment so callers can use it through the same interface, while changes to its
 * scenario collection can be run on a given SynchronizationContext. ExperimentProxy forwards its
 * properties and run/reset methods straight to the wrapped experiment. It re-raises the
 * experiment's seven run, replication and scenario events to its own subscribers, and hands out a
 * ScenarioCollectionProxy in place of the experiment's own scenario collection. That collection
 * proxy passes reads straight through, but routes Clear, Create and Remove through
 * SynchronizationContext.Send when a context was supplied. Small state objects carry arguments in
 * and results back out. Both proxies share the same context, and Dispose detaches the experiment's
 * event handlers.
 */
namespace ReplicationRunner
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using GalteZa;
    using GalteZa.Extensions;

    /// <summary>
    /// Implements IExperiment by delegation. Only the scenario collection is replaced by a proxy;
    /// everything else, including Run and RunAsync, acts directly on the wrapped experiment on the
    /// calling thread.
    /// </summary>
    internal class ExperimentProxy : IExperiment, IDisposable
    {
        /// <summary>
        /// The wrapped experiment. It is dereferenced in the constructor and in Dispose, so it must
        /// not be null.
        /// </summary>
        private IExperiment experiment;
        /// <summary>
        /// May be null. ScenarioCollectionProxy then runs every mutation directly on the caller's
        /// thread instead of calling Send.
        /// </summary>
        private SynchronizationContext synchronizationContext;
        /// <summary>
        /// Created once in the constructor and returned by every read of Scenarios, so all callers
        /// share one collection proxy.
        /// </summary>
        private IScenarios scenarios;
        /// <summary>
        /// Set by the first Dispose call so that handlers are detached only once.
        /// </summary>
        private bool disposed;

        public event EventHandler<RunStartedEventArgs> RunStarted;
        public event EventHandler<RunCompletedEventArgs> RunCompleted;
        public event EventHandler<RunProgressChangedEventArgs> RunProgressChanged;
        public event EventHandler<ReplicationStartedEventArgs> ReplicationStarted;
        public event EventHandler<ReplicationEndedEventArgs> ReplicationEnded;
        public event EventHandler<ScenarioStartedEventArgs> ScenarioStarted;
        public event EventHandler<ScenarioEndedEventArgs> ScenarioEnded;

        /// <summary>
        /// Subscribing to the experiment's events means its delegate lists hold references to this
        /// proxy until Dispose removes the handlers.
        /// </summary>
        public ExperimentProxy ( IExperiment experiment , SynchronizationContext synchronizationContext )
        {
            this.experiment = experiment;
            this.synchronizationContext = synchronizationContext;
            // The proxy wraps the experiment's Scenarios value as read at construction time. If
            // the experiment later returns a different collection, this proxy keeps the first one.
            this.scenarios = new ScenarioCollectionProxy( this.experiment.Scenarios , this.synchronizationContext );
            this.experiment.ReplicationStarted += new EventHandler<ReplicationStartedEventArgs>( this.OnReplicationStarted );
            this.experiment.ReplicationEnded += new EventHandler<ReplicationEndedEventArgs>( this.OnReplicationEnded );
            this.experiment.ScenarioStarted += new EventHandler<ScenarioStartedEventArgs>( this.OnScenarioStarted );
            this.experiment.ScenarioEnded += new EventHandler<ScenarioEndedEventArgs>( this.OnScenarioEnded );
            this.experiment.RunStarted += new EventHandler<RunStartedEventArgs>( this.OnRunStarted );
            this.experiment.RunCompleted += new EventHandler<RunCompletedEventArgs>( this.OnRunCompleted );
            this.experiment.RunProgressChanged += new EventHandler<RunProgressChangedEventArgs>( this.OnRunProgressChanged );
        }

        /// <summary>
        /// Each forwarding handler passes the original sender through unchanged, so subscribers see
        /// the wrapped experiment as sender, not the proxy. The handler runs on whatever thread
        /// raised the original event; events are not routed through the synchronization context.
        /// </summary>
        private void OnRunProgressChanged ( object sender , RunProgressChangedEventArgs e )
        {
            if ( this.RunProgressChanged != null )
            {
                this.RunProgressChanged( sender , e );
            }
        }

        /// <summary>
        /// Same forwarding pattern as OnRunProgressChanged: nothing is raised when this proxy has
        /// no subscribers.
        /// </summary>
        private void OnRunStarted ( object sender , RunStartedEventArgs e )
        {
            if ( this.RunStarted != null )
            {
                this.RunStarted( sender , e );
            }
        }

        private void OnRunCompleted ( object sender , RunCompletedEventArgs e )
        {
            if ( this.RunCompleted != null )
            {
                this.RunCompleted( sender , e );
            }
        }

        private void OnScenarioStarted ( object sender , ScenarioStartedEventArgs e )
        {
            if ( this.ScenarioStarted != null )
            {
                this.ScenarioStarted( sender , e );
            }
        }

        private void OnScenarioEnded ( object sender , ScenarioEndedEventArgs e )
        {
            if ( this.ScenarioEnded != null )
            {
                this.ScenarioEnded( sender , e );
            }
        }

        private void OnReplicationEnded ( object sender , ReplicationEndedEventArgs e )
        {
            if ( this.ReplicationEnded != null )
            {
                this.ReplicationEnded( sender , e );
            }
        }

        private void OnReplicationStarted ( object sender , ReplicationStartedEventArgs e )
        {
            if ( this.ReplicationStarted != null )
            {
                this.ReplicationStarted( sender , e );
            }
        }

        /// <summary>
        /// Properties below read or write the wrapped experiment directly, so a set on the proxy is
        /// immediately visible through the experiment itself.
        /// </summary>
        public string Name
        {
            get
            {
                return this.experiment.Name;
            }
        }

        public IModel Model
        {
            get
            {
                return this.experiment.Model;
            }
        }

        public IRunSetup RunSetup
        {
            get
            {
                return this.experiment.RunSetup;
            }
        }

        public int DefaultReplicationsRequired
        {
            get
            {
                return this.experiment.DefaultReplicationsRequired;
            }
            set
            {
                this.experiment.DefaultReplicationsRequired = value;
            }
        }

        public ExperimentConfidenceLevelType ConfidenceLevel
        {
            get
            {
                return this.experiment.ConfidenceLevel;
            }
            set
            {
                this.experiment.ConfidenceLevel = value;
            }
        }

        public int UpperPercentile
        {
            get
            {
                return this.experiment.UpperPercentile;
            }
            set
            {
                this.experiment.UpperPercentile = value;
            }
        }

        public int LowerPercentile
        {
            get
            {
                return this.experiment.LowerPercentile;
            }
            set
            {
                this.experiment.LowerPercentile = value;
            }
        }

        public IExperimentControls Controls
        {
            get
            {
                return this.experiment.Controls;
            }
        }

        public IExperimentResponses Responses
        {
            get
            {
                return this.experiment.Responses;
            }
        }

        public IExperimentConstraints Constraints
        {
            get
            {
                return this.experiment.Constraints;
            }
        }

        /// <summary>
        /// The only member not delegated to the experiment: it returns the collection proxy so that
        /// mutations go through the synchronization context.
        /// </summary>
        public IScenarios Scenarios
        {
            get
            {
                return this.scenarios;
            }
        }

        public IExperimentParameters Parameters
        {
            get
            {
                return this.experiment.Parameters;
            }
        }

        /// <summary>
        /// Run control is forwarded unchanged. Progress and completion arrive through the forwarded
        /// events.
        /// </summary>
        public void Run ()
        {
            this.experiment.Run();
        }

        public void RunAsync ()
        {
            this.experiment.RunAsync();
        }

        public void RunAsyncCancel ()
        {
            this.experiment.RunAsyncCancel();
        }

        public void Reset ()
        {
            this.experiment.Reset();
        }

        public bool IsBusy
        {
            get
            {
                return this.experiment.IsBusy;
            }
        }

        /// <summary>
        /// The finalizer runs the same detach path as Dispose, since Dispose(bool) does not consult
        /// its disposing argument.
        /// </summary>
        ~ExperimentProxy ()
        {
            this.Dispose(false);
        }

        public void Dispose ()
        {
            this.Dispose(true);
            // After an explicit Dispose the handlers are already detached, so finalization is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        private void Dispose ( bool disposing )
        {
            // The flag makes repeated Dispose calls no-ops.
            if ( !this.disposed )
            {
                // A newly constructed delegate removes the earlier subscription because delegates
                // with the same target and method compare equal.
                this.experiment.ReplicationStarted -= new EventHandler<ReplicationStartedEventArgs>( this.OnReplicationStarted );
                this.experiment.ReplicationEnded -= new EventHandler<ReplicationEndedEventArgs>( this.OnReplicationEnded );
                this.experiment.ScenarioStarted -= new EventHandler<ScenarioStartedEventArgs>( this.OnScenarioStarted );
                this.experiment.ScenarioEnded -= new EventHandler<ScenarioEndedEventArgs>( this.OnScenarioEnded );
                this.experiment.RunStarted -= new EventHandler<RunStartedEventArgs>( this.OnRunStarted );
                this.experiment.RunCompleted -= new EventHandler<RunCompletedEventArgs>( this.OnRunCompleted );
                this.experiment.RunProgressChanged -= new EventHandler<RunProgressChangedEventArgs>( this.OnRunProgressChanged );
                this.disposed = true;
            }
        }
    }

    /// <summary>
    /// Wraps an IScenarios collection. Reads (indexers, Count, enumeration) run on the calling
    /// thread. Clear, Create and Remove run through SynchronizationContext.Send when a context is
    /// set.
    /// </summary>
    internal class ScenarioCollectionProxy : IScenarios, INamedDorvetecCollection<IScenario>, IDorvetecCollection<IScenario>, IEnumerable<IScenario>, IEnumerable, INamedMutableDorvetecCollection<IScenario>, IMutableDorvetecCollection<IScenario>
    {
        /// <summary>
        /// The wrapped collection. Each member casts it to the specific collection interface it
        /// needs.
        /// </summary>
        private IScenarios scenarios;
        /// <summary>
        /// Null means mutations call the wrapped collection directly.
        /// </summary>
        private SynchronizationContext synchronizationContext;

        public ScenarioCollectionProxy(IScenarios scenarios, SynchronizationContext synchronizationContext)
        {
            this.scenarios = scenarios;
            this.synchronizationContext = synchronizationContext;
        }

        /// <summary>
        /// Send blocks until RunClear has run on the context's thread, so the collection is cleared
        /// when Clear returns.
        /// </summary>
        public void Clear ()
        {
            if ( this.synchronizationContext == null )
            {
                ( ( IMutableDorvetecCollection<IScenario> ) this.scenarios ).Clear();
            }
            else
            {
                this.synchronizationContext.Send( new SendOrPostCallback( this.RunClear ) , ( object ) null );
            }
        }

        /// <summary>
        /// Marked obsolete. It follows the same path as the explicit
        /// INamedMutableDorvetecCollection Create(string) below.
        /// </summary>
        [Obsolete("Use Create() or Create(string name) instead.")]
        public IScenario CreateScenario (string name)
        {
            // SendOrPostCallback takes one object and returns void, so this state instance carries
            // the name in and the created scenario back out.
            CreateScenarioState state = new CreateScenarioState();
            state.Owner = this;
            state.Name = name;
            if ( this.synchronizationContext == null )
            {
                return ( ( INamedMutableDorvetecCollection<IScenario> ) this.scenarios ).Create( state.Name );
            }
            state.Result = null;
            // The callback is the state object's own method. The object argument passed to Send is
            // null and is not used.
            this.synchronizationContext.Send( new SendOrPostCallback( state.RunCreateScenario ) , ( object ) null );
            // Send is synchronous, so Result has been written on the context's thread by the time
            // it is read here.
            return state.Result;
        }

        /// <summary>
        /// Explicit interface implementation, so callers reach it through the interface type rather
        /// than the class.
        /// </summary>
        IScenario INamedMutableDorvetecCollection<IScenario>.Create (string name)
        {
            CreateNamedScenarioState state = new CreateNamedScenarioState();
            state.Owner = this;
            state.Name = name;
            if ( this.synchronizationContext == null )
            {
                return ( ( INamedMutableDorvetecCollection<IScenario> ) this.scenarios ).Create( state.Name );
            }
            state.Result = null;
            this.synchronizationContext.Send( new SendOrPostCallback( state.RunCreateNamedScenario ) , ( object ) null );
            return state.Result;
        }

        /// <summary>
        /// Creates a scenario with no name through the parameterless Create, using the same
        /// Send-and-read-back pattern.
        /// </summary>
        IScenario IMutableDorvetecCollection<IScenario>.Create ()
        {
            CreateDefaultScenarioState state = new CreateDefaultScenarioState();
            state.Owner = this;
            if ( this.synchronizationContext == null )
            {
                return ( ( IMutableDorvetecCollection<IScenario> ) this.scenarios ).Create();
            }
            state.Result = null;
            this.synchronizationContext.Send( new SendOrPostCallback( state.RunCreateDefaultScenario ) , ( object ) null );
            return state.Result;
        }

        /// <summary>
        /// Returns the wrapped collection's Remove result. With a context, that result comes back
        /// through RemoveScenarioState.Removed.
        /// </summary>
        bool IMutableDorvetecCollection<IScenario>.Remove (IScenario scenario)
        {
            RemoveScenarioState state = new RemoveScenarioState();
            state.Owner = this;
            state.Scenario = scenario;
            if ( this.synchronizationContext == null )
            {
                return ( ( IMutableDorvetecCollection<IScenario> ) this.scenarios ).Remove( state.Scenario );
            }
            state.Removed = false;
            this.synchronizationContext.Send( new SendOrPostCallback( state.RunRemoveScenario ) , ( object ) null );
            return state.Removed;
        }

        void IMutableDorvetecCollection<IScenario>.RemoveAt (int index)
        {
        }

        void IMutableDorvetecCollection<IScenario>.RemoveRange (int index , int count)
        {
        }

        /// <summary>
        /// Lookups by name go straight to the wrapped collection without the synchronization
        /// context.
        /// </summary>
        public IScenario this[string name]
        {
            get
            {
                return ( ( INamedDorvetecCollection<IScenario> ) this.scenarios )[ name ];
            }
        }

        public int Count
        {
            get
            {
                return ( ( IDorvetecCollection<IScenario> ) this.scenarios ).Count;
            }
        }

        /// <summary>
        /// Index lookups also bypass the context. The valid range follows the wrapped collection's
        /// own Count.
        /// </summary>
        public IScenario this[int index]
        {
            get
            {
                return ( ( IDorvetecCollection<IScenario> ) this.scenarios )[ index ];
            }
        }

        /// <summary>
        /// Enumeration walks the wrapped collection itself, on the calling thread.
        /// </summary>
        public IEnumerator<IScenario> GetEnumerator ()
        {
            return ( ( IEnumerable<IScenario> ) this.scenarios ).GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator returns the same generic enumerator from the wrapped
        /// collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator ()
        {
            return ( ( IEnumerable<IScenario> ) this.scenarios ).GetEnumerator();
        }

        /// <summary>
        /// Callback target for Clear. Its parameter receives the null passed to Send and is
        /// ignored.
        /// </summary>
        private void RunClear ( object state )
        {
            ( ( IMutableDorvetecCollection<IScenario> ) this.scenarios ).Clear();
        }

        /// <summary>
        /// One-shot carrier for the obsolete CreateScenario: Owner gives access to the wrapped
        /// collection, Name is the input and Result is the output.
        /// </summary>
        private sealed class CreateScenarioState
        {
            public ScenarioCollectionProxy Owner;
            public string Name;
            public IScenario Result;
            public CreateScenarioState() { }

            /// <summary>
            /// Runs on the context's thread inside Send and stores the created scenario for the
            /// caller to read after Send returns.
            /// </summary>
            internal void RunCreateScenario (object state)
            {
                this.Result = ( ( INamedMutableDorvetecCollection<IScenario> ) this.Owner.scenarios ).Create( this.Name );
            }
        }

        /// <summary>
        /// Carrier for the explicit named Create, with the same Owner, Name and Result roles as
        /// CreateScenarioState.
        /// </summary>
        private sealed class CreateNamedScenarioState
        {
            public ScenarioCollectionProxy Owner;
            public string Name;
            public IScenario Result;
            public CreateNamedScenarioState() { }

            /// <summary>
            /// Runs on the context's thread and writes Result before Send returns to the waiting
            /// caller.
            /// </summary>
            internal void RunCreateNamedScenario (object state)
            {
                this.Result = ( ( INamedMutableDorvetecCollection<IScenario> ) this.Owner.scenarios ).Create( this.Name );
            }
        }

        /// <summary>
        /// Carrier for the parameterless Create. It has no input beyond Owner.
        /// </summary>
        private sealed class CreateDefaultScenarioState
        {
            public ScenarioCollectionProxy Owner;
            public IScenario Result;
            public CreateDefaultScenarioState() { }

            /// <summary>
            /// Calls the wrapped collection's parameterless Create on the context's thread.
            /// </summary>
            internal void RunCreateDefaultScenario (object state)
            {
                this.Result = ( ( IMutableDorvetecCollection<IScenario> ) this.Owner.scenarios ).Create();
            }
        }

        /// <summary>
        /// Carrier for Remove: Scenario is the input, and Removed holds the wrapped collection's
        /// boolean result.
        /// </summary>
        private sealed class RemoveScenarioState
        {
            public ScenarioCollectionProxy Owner;
            public IScenario Scenario;
            public bool Removed;
            public RemoveScenarioState() { }

            /// <summary>
            /// Runs on the context's thread. Its result replaces the false value preset by the
            /// caller.
            /// </summary>
            internal void RunRemoveScenario (object state)
            {
                this.Removed = ( ( IMutableDorvetecCollection<IScenario> ) this.Owner.scenarios ).Remove( this.Scenario );
            }
        }
    }
}
