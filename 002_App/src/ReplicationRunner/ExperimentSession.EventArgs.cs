using System;

namespace ReplicationRunner
{
    internal sealed partial class ExperimentSession
    {
        /// <summary>
        /// Names the run, scenario and replication a runner message is about. The session's own
        /// event arguments carry these plain values as they arrive from the runner (local or on a
        /// node), not the API's scenario objects.
        /// </summary>
        public abstract class ReplicationEventArgs : EventArgs
        {
            protected ReplicationEventArgs(int runId, string scenarioName, int replicationNumber)
            {
                RunId = runId;
                ScenarioName = scenarioName;
                ReplicationNumber = replicationNumber;
            }

            public int RunId { get; }

            public string ScenarioName { get; }

            public int ReplicationNumber { get; }
        }

        public sealed class ReplicationStartedEventArgs : ReplicationEventArgs
        {
            public ReplicationStartedEventArgs(int runId, string scenarioName, int replicationNumber)
                : base(runId, scenarioName, replicationNumber)
            {
            }
        }

        public sealed class ScenarioStartedEventArgs : ReplicationEventArgs
        {
            public ScenarioStartedEventArgs(int runId, string scenarioName, int replicationNumber)
                : base(runId, scenarioName, replicationNumber)
            {
            }
        }

        /// <summary>
        /// Progress of a running replication, as the fraction the runner reports.
        /// </summary>
        public sealed class ReplicationProgressEventArgs : ReplicationEventArgs
        {
            public ReplicationProgressEventArgs(int runId, string scenarioName, int replicationNumber, double progress)
                : base(runId, scenarioName, replicationNumber)
            {
                Progress = progress;
            }

            public double Progress { get; }
        }

        /// <summary>
        /// A file a replication has written, to be merged when the run ends.
        /// </summary>
        public sealed class ReplicationWrittenEventArgs : ReplicationEventArgs
        {
            public ReplicationWrittenEventArgs(int runId, string scenarioName, int replicationNumber, string filePath)
                : base(runId, scenarioName, replicationNumber)
            {
                FilePath = filePath;
            }

            public string FilePath { get; }
        }
    }
}
