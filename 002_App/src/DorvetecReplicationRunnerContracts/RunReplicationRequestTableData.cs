using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// Data to import into a table before the replication runs.
    /// </summary>
    [DataContract]
    public class RunReplicationRequestTableData
    {
        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public string DataFileName { get; set; }

        [DataMember]
        public string DateFileNameID { get; set; }

        /// <summary>
        /// Text put before the error reported when the data file turns out empty.
        /// </summary>
        [DataMember]
        public string AdditionalErrorInfo { get; set; }
    }
}
