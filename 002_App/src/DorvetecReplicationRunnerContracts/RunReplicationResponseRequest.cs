using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// An experiment response for the node to evaluate at the end of the replication.
    /// </summary>
    [DataContract]
    public class RunReplicationResponseRequest
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Expression { get; set; }
    }
}
