using System.ServiceModel;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// The callbacks a node makes to its client about a request. Each request ends with exactly
    /// one of ReplicationEnded, ReplicationFailed or ReplicationCancelled.
    /// </summary>
    [ServiceContract]
    public interface IExternalReplicationRunnerNodeClient
    {
        [OperationContract(IsOneWay = true)]
        void ReplicationReceived(string requestID);

        [OperationContract(IsOneWay = true)]
        void ReplicationRunning(string requestID);

        [OperationContract(IsOneWay = true)]
        void ReplicationStatus(RunReplicationStatus runReplicationStatus);

        /// <summary>
        /// The warning is sent as XML text.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReplicationWarning(string requestID, string warning);

        [OperationContract(IsOneWay = true)]
        void ReplicationFailed(string requestID, string error);

        [OperationContract(IsOneWay = true)]
        void ReplicationCancelled(string requestID);

        [OperationContract(IsOneWay = true)]
        void ReplicationEnded(RunReplicationResult runReplicationResult);

        /// <summary>
        /// Asks the client to send the model file to the model repository at repositoryAddress.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InitiateModelRequest(string requestID, string repositoryAddress, string projectPath, string directoryID, string fileName);

        /// <summary>
        /// Asks the client to send a support or data file to the model repository at
        /// repositoryAddress.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InitiateFileRequest(string requestID, string repositoryAddress, string projectPath, string directoryID, string fileName);

        [OperationContract(IsOneWay = true)]
        void DataImportStarted(string requestID, string tableName);

        [OperationContract(IsOneWay = true)]
        void DataImportCompleted(string requestID, string tableName, OperationResult operationResult);

        [OperationContract(IsOneWay = true)]
        void DataExportStarted(string requestID, string tableName);

        [OperationContract(IsOneWay = true)]
        void DataExportCompleted(string requestID, string tableName, OperationResult operationResult);

        [OperationContract(IsOneWay = true)]
        void OutputWindowExportMessage(string requestID, string message);
    }
}
