using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// A scenario's value for one experiment control, as text.
    /// </summary>
    [DataContract]
    public class RunReplicationRequestControl
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
