using System;
using System.Runtime.Serialization;

namespace DorvetecReplicationRunnerContracts
{
    /// <summary>
    /// Asks a runner node to run one replication of one scenario. ID identifies the request in
    /// every callback the node makes about it.
    /// </summary>
    [DataContract]
    public class RunReplicationRequest
    {
        /// <summary>
        /// Data members are optional on the wire: a member missing from the message deserializes to
        /// its type's default.
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string ProjectPath { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        /// <summary>
        /// The model file; a node without access to it asks the client for a copy.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string FileNameID { get; set; }

        [DataMember]
        public string ModelName { get; set; }

        [DataMember]
        public string ExperimentName { get; set; }

        [DataMember]
        public string ScenarioName { get; set; }

        [DataMember]
        public int ReplicationNumber { get; set; }

        [DataMember]
        public int ReplicationsRequired { get; set; }

        [DataMember]
        public Guid ResultSetId { get; set; }

        [DataMember]
        public DateTime ResultSetTimeStampUtc { get; set; }

        /// <summary>
        /// Confidence level in percent, such as 95.
        /// </summary>
        [DataMember]
        public double ConfidenceInterval { get; set; }

        /// <summary>
        /// Percentiles are whole numbers, unlike the confidence level above, which is a double.
        /// </summary>
        [DataMember]
        public int UpperPercentile { get; set; }

        [DataMember]
        public int LowerPercentile { get; set; }

        [DataMember]
        public DateTime StartingTime { get; set; }

        /// <summary>
        /// This and the next two times are in hours as doubles, while StartingTime is a DateTime.
        /// </summary>
        [DataMember]
        public double EndingTimeHours { get; set; }

        [DataMember]
        public double WarmupTimeInHours { get; set; }

        [DataMember]
        public double UpdateIntervalInHours { get; set; }

        /// <summary>
        /// Arrays can arrive null as well as empty, because the data contract serializer keeps the
        /// difference.
        /// </summary>
        [DataMember]
        public RunReplicationRequestControl[] Controls { get; set; }

        [DataMember]
        public RunReplicationResponseRequest[] Responses { get; set; }

        [DataMember]
        public RunReplicationRequestTableData[] TableData { get; set; }

        [DataMember]
        public RunReplicationSupportFile[] SupportFiles { get; set; }

        [DataMember]
        public RunReplicationRequestInputParameterSamples[] InputParameterSamples { get; set; }

        [DataMember]
        public int InputParameterSamplesIndex { get; set; }

        [DataMember]
        public bool DisableRandomness { get; set; }

        [DataMember]
        public bool SendWarnings { get; set; }

        [DataMember]
        public bool GenerateStandardData { get; set; }

        [DataMember]
        public bool GeneratePlanData { get; set; }

        [DataMember]
        public bool GenerateTableTargetData { get; set; }

        [DataMember]
        public bool AllowExportAtEndOfReplicationForRiskAnalysis { get; set; }

        [DataMember]
        public RunReplicationActiveTableExportBinding[] ActiveTableExportBindings { get; set; }

        [DataMember]
        public RunReplicationActiveExportDataConnectorConfiguration[] ActiveExportDataConnectorConfigurations { get; set; }

        [DataMember]
        public string ExportScriptDataFolder { get; set; }
    }
}
