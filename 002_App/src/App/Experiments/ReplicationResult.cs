using System;
using System.Collections.Generic;
using Descriptors;
using DorvetecReplicationRunnerContracts;
using GalteZa;
using ReplicationRunner;

namespace App.Experiments
{
    /// <summary>
    /// The state and results of one replication of one scenario, as a run reports them: status,
    /// times, response and input parameter values, statistics, plan and table target results, and
    /// the files it wrote.
    /// </summary>
    internal class ReplicationResult : ReplicationMessage
    {
        private ExperimentationStatus status;
        private object userState;
        private Localization.WarningEventArgs warning;
        private DateTime startTime;
        private DateTime endTime;
        private double endSimulationTime;
        private List<RunReplicationResponseResult> responseResults = new List<RunReplicationResponseResult>();
        private List<RunReplicationInputParameterResult> inputParameterResults = new List<RunReplicationInputParameterResult>();
        private int inputParameterSamplesIndex;
        private IStatisticsArchive statistics;
        private TableStore tableStore;

        public ReplicationResult(string experimentName, string scenarioName, int replicationNumber)
            : base(experimentName, scenarioName, replicationNumber)
        {
        }

        public ExperimentationStatus Status => status;

        public void SetStatus(ExperimentationStatus value) => status = value;

        /// <summary>
        /// The object the submitter passed with the request, handed back with each report.
        /// </summary>
        public object GetUserState() => userState;

        public void SetUserState(object value) => userState = value;

        public Localization.WarningEventArgs GetWarning() => warning;

        public void SetWarning(Localization.WarningEventArgs value) => warning = value;

        public string ErrorMessage { get; set; }

        public DateTime GetStartTime() => startTime;

        public void SetStartTime(DateTime value) => startTime = value;

        public DateTime GetEndTime() => endTime;

        public void SetEndTime(DateTime value) => endTime = value;

        /// <summary>
        /// Simulation time in hours at which the replication ended.
        /// </summary>
        public double GetEndSimulationTime() => endSimulationTime;

        public void SetEndSimulationTime(double value) => endSimulationTime = value;

        public List<RunReplicationResponseResult> GetResponseResults() => responseResults;

        public void SetResponses(List<RunReplicationResponseResult> value) => responseResults = value ?? new List<RunReplicationResponseResult>();

        public List<RunReplicationInputParameterResult> GetInputParameterResults() => inputParameterResults;

        public void SetInputParameters(List<RunReplicationInputParameterResult> value) => inputParameterResults = value ?? new List<RunReplicationInputParameterResult>();

        /// <summary>
        /// One-based number of the input parameter sample set the replication used; 0 when it
        /// drew from the parameters' own distributions.
        /// </summary>
        public int GetInputParameterSamplesIndex() => inputParameterSamplesIndex;

        public void SetInputParameterSamplesIndex(int value) => inputParameterSamplesIndex = value;

        public RunReplicationWrittenFiles[] WrittenFiles { get; set; }

        /// <summary>
        /// The statistics archive of the replication; set to null once its observations have been
        /// handed on.
        /// </summary>
        public IStatisticsArchive GetStatistics() => statistics;

        public void SetStatistics(IStatisticsArchive value) => statistics = value;

        public ReportModel PlanResults { get; set; }

        public GroupStore TableTargetResults { get; set; }

        /// <summary>
        /// The result's own table store, made on first use, for table rows when no plan read
        /// model collects them.
        /// </summary>
        public TableStore GetTableStore()
        {
            if (tableStore == null)
            {
                tableStore = new TableStore();
            }
            return tableStore;
        }
    }
}
