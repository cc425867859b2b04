namespace GalteZa.Extensions
{
    public interface IGridDataOpenExportDataContext
    {
        GridDataExportType GridDataType { get; }
        IAddInDataCache Cache { get; }
        IAddInDataCache SessionCache { get; }
        IFileServices FileServices { get; }
        IGridDataExportRecords Records { get; }
        /// <summary>
        /// Gives the replication number plus the scenario and experiment names the export belongs
        /// to.
        /// </summary>
        IGridDataOpenExportReplicationContext ReplicationContext { get; }
        IGridDataOverallSettings Settings { get; }
        string GridDataName { get; }
        string ProjectFileName { get; }
        /// <summary>
        /// Reason lets an exporter tell, for example, a ScenarioReplication export from an
        /// Experiment export.
        /// </summary>
        TableExportReason Reason { get; }
    }
}
