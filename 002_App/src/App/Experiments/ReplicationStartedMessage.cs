namespace App.Experiments
{
    /// <summary>
    /// A replication of a scenario has started.
    /// </summary>
    internal class ReplicationStartedMessage : ReplicationRunner.ReplicationMessage
    {
        public ReplicationStartedMessage(int runId, string experimentName, string scenarioName, int replicationNumber)
            : base(experimentName, scenarioName, replicationNumber)
        {
            RunId = runId;
        }

        public int RunId { get; }
    }
}
