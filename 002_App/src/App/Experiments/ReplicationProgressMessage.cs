namespace App.Experiments
{
    /// <summary>
    /// How far a running replication has got, in percent.
    /// </summary>
    internal class ReplicationProgressMessage : ReplicationRunner.ReplicationMessage
    {
        public ReplicationProgressMessage(int runId, string experimentName, string scenarioName, int replicationNumber, double progress)
            : base(experimentName, scenarioName, replicationNumber)
        {
            RunId = runId;
            Progress = progress;
        }

        public int RunId { get; }

        public double Progress { get; }
    }
}
