using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// What a node sends when a replication ends normally. The ID members name results the
    /// client downloads from the statistics repository at StatisticsRepositoryAddress; a null
    /// address means the results were registered in the client's own process.
    /// </summary>
    [DataContract]
    public class RunReplicationResult
    {
        [DataMember]
        public string RequestID { get; set; }

        [DataMember]
        public RunReplicationResponseResult[] Responses { get; set; }

        [DataMember]
        public RunReplicationInputParameterResult[] InputParameters { get; set; }

        [DataMember]
        public RunReplicationWrittenFiles[] WrittenFiles { get; set; }

        [DataMember]
        public double EndSimulationTime { get; set; }

        [DataMember]
        public string StatisticsID { get; set; }

        [DataMember]
        public string PlanResultsID { get; set; }

        [DataMember]
        public string TableTargetResultsID { get; set; }

        [DataMember]
        public string StatisticsRepositoryAddress { get; set; }

        [DataMember]
        public int InputParameterSamplesIndex { get; set; }
    }
}
