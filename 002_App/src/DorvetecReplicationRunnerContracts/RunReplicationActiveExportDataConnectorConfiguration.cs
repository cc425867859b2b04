using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// The configuration an export data connector uses in this scenario.
    /// </summary>
    [DataContract]
    public class RunReplicationActiveExportDataConnectorConfiguration
    {
        [DataMember]
        public string ExportDataConnectorName { get; set; }

        [DataMember]
        public string ConfigurationName { get; set; }
    }
}
