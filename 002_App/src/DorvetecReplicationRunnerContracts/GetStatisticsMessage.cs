using System.ServiceModel;

namespace DorvetecReplicationRunnerContracts
{
    [MessageContract]
    public class GetStatisticsMessage
    {
        /// <summary>
        /// A receiver that cannot process this header must fault instead of ignoring it.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public string StatisticsID;
    }
}
