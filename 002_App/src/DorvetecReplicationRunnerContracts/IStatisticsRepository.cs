using System.ServiceModel;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// Where a node keeps the results of finished replications for clients to download by ID.
    /// </summary>
    [ServiceContract]
    public interface IStatisticsRepository
    {
        [OperationContract]
        RecieveStatisticsMessage OpenStatisticsStream(GetStatisticsMessage request);

        [OperationContract]
        RecievePlanResultsMessage OpenPlanResultsStream(GetPlanResultsMessage request);

        [OperationContract]
        RecieveTableTargetResultsMessage OpenTableTargetResultsStream(GetTableTargetResultsMessage request);
    }
}
