namespace GalteZa.Extensions
{
    /// <summary>
    /// Why a table or log is being exported. Values 1, 2 and 7 through 10 are reasons whose script
    /// failures are reported as messages rather than thrown.
    /// </summary>
    public enum TableExportReason
    {
        /// <summary>
        /// Every member has an explicit number from 0 to 37 with no gaps. Adding after 37 leaves
        /// existing numbers unchanged.
        /// </summary>
        Replication = 0,
        UserExport = 1,
        UserExportAll = 2,
        /// <summary>
        /// ScenarioReplication and Experiment are the two reasons the experiment's table export
        /// filters test against.
        /// </summary>
        ScenarioReplication = 3,
        Experiment = 4,
        AddInRequested = 5,
        OperationalPlanningReplication = 6,
        EndOfReplication = 7,
        RecordLogValues = 8,
        Interactive = 9,
        Plan = 10,
        ScenarioOperationalPlanningReplication = 11,
        PlanRunExperiment = 12,
        PlanRunComplete = 13,
        RiskAnalysisRunComplete = 14,
        ProjectSave = 15,
        PublishPlan = 16,
        ProjectOpened = 17,
        PlanSave = 18,
        ReplicationEnding = 19,
        ReplicationPaused = 20,
        AfterLastReplicationEnding = 21,
        LastReplicationEnding = 22,
        LastRiskCaseEnding = 23,
        UserInitiatedExportFrom3DView = 24,
        UserInitiatedExportFrom3DViewReplicationStartingInitialization = 25,
        UserInitiatedExportFromPublishTab = 26,
        UserInitiatedExportFromSaveAs = 27,
        UserInitiatedExportFromProjectScenariosGrid = 28,
        AddRecordTable = 29,
        AddRecordLoad = 30,
        AddRowFromEntityObject = 31,
        ChangeRecordTable = 32,
        ChangeRecordLoad = 33,
        ChangeRowFromEntityObject = 34,
        Proxy = 35,
        IncludedIn = 36,
        ImportConfig = 37,
    }
}
