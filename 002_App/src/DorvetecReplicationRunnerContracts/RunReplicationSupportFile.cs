using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// Holds one path per support file; the request carries these as an array.
    /// </summary>
    [DataContract]
    public class RunReplicationSupportFile
    {
        [DataMember]
        public string SupportFilePath { get; set; }
    }
}
