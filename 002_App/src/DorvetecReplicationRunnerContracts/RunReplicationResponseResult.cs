using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// The value of one response; Error holds the reason when it could not be evaluated.
    /// </summary>
    [DataContract]
    public class RunReplicationResponseResult
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public string Error { get; set; }
    }
}
