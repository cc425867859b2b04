using System.ServiceModel;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// A node's store for the model and files a client sends it on request.
    /// </summary>
    [ServiceContract]
    public interface IModelRepository
    {
        [OperationContract]
        void SendModel(SendModelMessage message);

        [OperationContract]
        void SendFile(SendFileMessage message);
    }
}
