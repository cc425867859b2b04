namespace GalteZa.Extensions
{
    public interface IGridDataOpenExportReplicationContext
    {
        /// <summary>
        /// Identifies which replication of which scenario and experiment is being exported.
        /// </summary>
        int ReplicationNumber { get; }
        string ScenarioName { get; }
        string ExperimentName { get; }
    }
}
