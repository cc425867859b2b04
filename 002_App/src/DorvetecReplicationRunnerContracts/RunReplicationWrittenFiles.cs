using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// A file the replication wrote: the name the model asked for and the file actually written.
    /// </summary>
    [DataContract]
    public class RunReplicationWrittenFiles
    {
        [DataMember]
        public string OriginalFileName { get; set; }

        [DataMember]
        public string WrittenFileName { get; set; }
    }
}
