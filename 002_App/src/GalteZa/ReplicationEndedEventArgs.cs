using System;

namespace GalteZa
{
    /// <summary>
    /// Raised when a replication of a scenario ends.
    /// </summary>
    public class ReplicationEndedEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments are stored as given, with no null or range checks.
        /// </summary>
        public ReplicationEndedEventArgs(IScenario scenario, int replicationNumber, double actualRuntimeInSeconds, double simulationTimeInHours, ExperimentationStatus status, string statusMessage)
        {
            Scenario = scenario;
            ReplicationNumber = replicationNumber;
            // The runtime is in seconds and the simulation time in hours, so the two cannot be
            // compared without converting.
            ActualRuntimeInSeconds = actualRuntimeInSeconds;
            SimulationTimeInHours = simulationTimeInHours;
            Status = status;
            StatusMessage = statusMessage;
        }

        /// <summary>
        /// The setters are private, so handlers cannot change the values after construction.
        /// </summary>
        public IScenario Scenario { get; private set; }
        public int ReplicationNumber { get; private set; }
        public double ActualRuntimeInSeconds { get; private set; }
        public double SimulationTimeInHours { get; private set; }
        public ExperimentationStatus Status { get; private set; }
        public string StatusMessage { get; private set; }
    }
}
