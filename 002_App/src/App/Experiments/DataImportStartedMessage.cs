namespace App.Experiments
{
    /// <summary>
    /// A node has started importing data into a table; Message names the table.
    /// </summary>
    internal class DataImportStartedMessage : ReplicationRunner.ReplicationMessage
    {
        public DataImportStartedMessage(string experimentName, string scenarioName, int replicationNumber, string message)
            : base(experimentName, scenarioName, replicationNumber)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
