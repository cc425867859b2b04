using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// The average value an input parameter took during the replication.
    /// </summary>
    [DataContract]
    public class RunReplicationInputParameterResult
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public double Value { get; set; }
    }
}
