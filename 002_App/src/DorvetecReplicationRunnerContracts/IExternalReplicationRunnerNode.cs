using System.ServiceModel;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// A replication runner node. It reports on each request through the client's
    /// IExternalReplicationRunnerNodeClient callback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IExternalReplicationRunnerNodeClient))]
    public interface IExternalReplicationRunnerNode
    {
        [OperationContract(IsOneWay = true)]
        void RunReplication(RunReplicationRequest request);

        [OperationContract(IsOneWay = true)]
        void CancelReplication(RunReplicationRequest request);

        /// <summary>
        /// Throws a communication exception when the node can no longer be reached.
        /// </summary>
        [OperationContract]
        bool IsStillAlive();

        [OperationContract]
        int NumberOfSimultaneousReplications();

        [OperationContract]
        ReplicationRunnerVersion GetVersion();
    }
}
