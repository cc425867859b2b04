namespace App.Experiments
{
    /// <summary>
    /// A node has started exporting data; Message names what is exported.
    /// </summary>
    internal class DataExportStartedMessage : ReplicationRunner.ReplicationMessage
    {
        public DataExportStartedMessage(string experimentName, string scenarioName, int replicationNumber, string message)
            : base(experimentName, scenarioName, replicationNumber)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
