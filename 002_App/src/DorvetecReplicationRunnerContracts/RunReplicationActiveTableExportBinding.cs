using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// The export binding a table uses in this scenario.
    /// </summary>
    [DataContract]
    public class RunReplicationActiveTableExportBinding
    {
        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public string ExportBindingName { get; set; }
    }
}
