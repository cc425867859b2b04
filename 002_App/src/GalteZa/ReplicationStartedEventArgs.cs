using System;

namespace GalteZa
{
    /// <summary>
    /// Raised when a replication of a scenario starts.
    /// </summary>
    public class ReplicationStartedEventArgs : EventArgs
    {
        public ReplicationStartedEventArgs(IScenario scenario, int replicationNumber)
        {
            Scenario = scenario;
            ReplicationNumber = replicationNumber;
        }

        public IScenario Scenario { get; private set; }
        public int ReplicationNumber { get; private set; }
    }
}
