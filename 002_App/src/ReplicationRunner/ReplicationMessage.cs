namespace ReplicationRunner
{
    /// <summary>
    /// Something the replication runner reports to the code that submitted a replication: a
    /// state change, progress, a data import or export event, or the replication's result.
    /// </summary>
    internal abstract class ReplicationMessage
    {
        protected ReplicationMessage()
        {
        }

        protected ReplicationMessage(string experimentName, string scenarioName, int replicationNumber)
        {
            ExperimentName = experimentName;
            ScenarioName = scenarioName;
            ReplicationNumber = replicationNumber;
        }

        public string ExperimentName { get; }

        public string ScenarioName { get; }

        public int ReplicationNumber { get; }
    }
}
