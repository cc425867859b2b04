using System;
using System.Collections.Generic;
using System.Diagnostics;
using Support;

namespace Scheduling {
    /// <summary>
    /// Profiler of one run. Code that wants to be timed opens a scope (BeginScope) and disposes it
    /// when done; the scope's wall-clock time goes to the model's ProfileData. Time spent outside
    /// the model, e.g. while the calendar waits for the owner thread, is marked with an external
    /// scope and left out of every timing.
    /// </summary>
    internal class ProfilerHost {
        /// <summary>
        /// Starts the names of scopes timing the engine's own bookkeeping rather than a model
        /// element or user code (bracketed like "[Calendar Event]" and "[User Code (IStep.Execute)]").
        /// </summary>
        public const string InternalScopePrefix = "[Internal]";

        private readonly ProfileData data;
        private readonly Func<double> simulationHours;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly Stack<ProfilerScope> openScopes = new Stack<ProfilerScope>();
        private readonly NestingCounter externalCounter;
        private TimeSpan externalStart;
        private TimeSpan externalTotal;

        public ProfilerHost(ProfileData data, Func<double> simulationHours) {
            this.data = data;
            this.simulationHours = simulationHours;
            externalCounter = new NestingCounter(OnExternalEnded);
        }

        /// <summary>The run's clock in hours, as it is now.</summary>
        public double SimulationHours() => simulationHours != null ? simulationHours() : 0d;

        /// <summary>Wall-clock time since the profiler started, less the time spent in external scopes.</summary>
        public TimeSpan Elapsed() {
            TimeSpan elapsed = stopwatch.Elapsed - externalTotal;
            if (externalCounter.IsActive) {
                elapsed -= stopwatch.Elapsed - externalStart;
            }
            return elapsed;
        }

        /// <summary>
        /// Marks time spent outside the model until the returned scope is disposed; nested
        /// external scopes count once.
        /// </summary>
        public NestingCounter.CounterScope BeginExternalScope() {
            if (!externalCounter.IsActive) {
                externalStart = stopwatch.Elapsed;
            }
            return externalCounter.CreateScope();
        }

        private void OnExternalEnded() {
            externalTotal += stopwatch.Elapsed - externalStart;
        }

        /// <summary>Opens a timed scope with the name, for the owner (an element definition, a step...) or none.</summary>
        public ProfilerScope BeginScope(string name, object owner = null) {
            ProfilerScope scope = new ProfilerScope(this, name, owner, Elapsed());
            openScopes.Push(scope);
            return scope;
        }

        private void EndScope(ProfilerScope scope) {
            // Scopes normally close in reverse order; one closed out of order still closes the
            // scopes opened after it.
            if (!openScopes.Contains(scope)) {
                return;
            }
            TimeSpan now = Elapsed();
            while (openScopes.Count > 0) {
                ProfilerScope top = openScopes.Pop();
                TimeSpan total = now - top.start;
                data?.Record(top.name, top.owner, total, total - top.nestedTime);
                if (openScopes.Count > 0) {
                    openScopes.Peek().nestedTime += total;
                }
                if (ReferenceEquals(top, scope)) {
                    break;
                }
            }
        }

        /// <summary>A timed scope; disposing it records its time once.</summary>
        internal sealed class ProfilerScope : IDisposable {
            private readonly ProfilerHost host;
            internal readonly string name;
            internal readonly object owner;
            internal readonly TimeSpan start;
            internal TimeSpan nestedTime;
            private bool disposed;

            internal ProfilerScope(ProfilerHost host, string name, object owner, TimeSpan start) {
                this.host = host;
                this.name = name;
                this.owner = owner;
                this.start = start;
            }

            public string Name => name;

            public void Dispose() {
                if (disposed) {
                    return;
                }
                disposed = true;
                host.EndScope(this);
            }
        }
    }
}
