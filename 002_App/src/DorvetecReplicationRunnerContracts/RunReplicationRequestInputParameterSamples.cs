using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// The samples of one input parameter, for the node to draw from instead of its own
    /// distribution.
    /// </summary>
    [DataContract]
    public class RunReplicationRequestInputParameterSamples
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public double[] Samples { get; set; }
    }
}
