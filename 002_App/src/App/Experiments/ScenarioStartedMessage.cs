namespace App.Experiments
{
    /// <summary>
    /// The first replication of a scenario has started.
    /// </summary>
    internal class ScenarioStartedMessage : ReplicationRunner.ReplicationMessage
    {
        public ScenarioStartedMessage(int runId, string experimentName, string scenarioName, int replicationNumber)
            : base(experimentName, scenarioName, replicationNumber)
        {
            RunId = runId;
        }

        public int RunId { get; }
    }
}
