using System.ServiceModel;

namespace DorvetecReplicationRunnerContracts
{
    [MessageContract]
    public class GetPlanResultsMessage
    {
        /// <summary>
        /// A receiver that cannot process this header must fault instead of ignoring it.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string PlanResultsID;
    }
}
