using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// Progress of a running replication. Times are simulation hours; EndTime is infinite when
    /// the run has no end.
    /// </summary>
    [DataContract]
    public class RunReplicationStatus
    {
        [DataMember]
        public string RequestID { get; set; }

        [DataMember]
        public double TimeNow { get; set; }

        [DataMember]
        public double EndTime { get; set; }

        [DataMember]
        public bool IsInitializing { get; set; }

        [DataMember]
        public int NumberEntitiesInSystem { get; set; }
    }
}
