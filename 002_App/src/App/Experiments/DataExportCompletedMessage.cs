using DorvetecReplicationRunnerContracts;

namespace App.Experiments
{
    /// <summary>
    /// A node has finished exporting data, completely or not.
    /// </summary>
    internal class DataExportCompletedMessage : ReplicationRunner.ReplicationMessage
    {
        /// <summary>
        /// The message text comes with the result, which tells whether the export was complete.
        /// </summary>
        public DataExportCompletedMessage(string experimentName, string scenarioName, int replicationNumber, string message, OperationResult result)
            : base(experimentName, scenarioName, replicationNumber)
        {
            Message = message;
            Result = result;
        }

        public string Message { get; }

        public OperationResult Result { get; }
    }
}
