using DorvetecReplicationRunnerContracts;

namespace App.Experiments
{
    /// <summary>
    /// A node has finished importing data into a table, completely or not.
    /// </summary>
    internal class DataImportCompletedMessage : ReplicationRunner.ReplicationMessage
    {
        public DataImportCompletedMessage(string experimentName, string scenarioName, int replicationNumber, string message, OperationResult result)
            : base(experimentName, scenarioName, replicationNumber)
        {
            Message = message;
            Result = result;
        }

        public string Message { get; }

        public OperationResult Result { get; }
    }
}
