namespace App.Experiments
{
    /// <summary>
    /// A replication has written a file.
    /// </summary>
    internal class ReplicationWrittenMessage : ReplicationRunner.ReplicationMessage
    {
        /// <summary>
        /// The run id goes with the experiment, scenario and replication number that the base
        /// message carries.
        /// </summary>
        public ReplicationWrittenMessage(int runId, string experimentName, string scenarioName, int replicationNumber, string filePath)
            : base(experimentName, scenarioName, replicationNumber)
        {
            RunId = runId;
            FilePath = filePath;
        }

        public int RunId { get; }

        public string FilePath { get; }
    }
}
