using System;

namespace Experimentation
{
    internal sealed partial class Experiment2
    {
        // Identity and time of the current result set; a new run stamps both, and a loaded
        // project restores them from its statistics summary.
        private Guid resultSetId;
        private DateTime resultSetTimeStampUtc;

        public Guid GetResultSetId()
        {
            return resultSetId;
        }

        public void SetResultSetId(Guid value)
        {
            resultSetId = value;
        }

        public DateTime GetResultSetTimeStampUtc()
        {
            return resultSetTimeStampUtc;
        }

        public void SetResultSetTimeStampUtc(DateTime value)
        {
            resultSetTimeStampUtc = value;
        }

        /// <summary>
        /// Local time the current (or last) run started; set when the run begins.
        /// </summary>
        public DateTime GetRunStartTime()
        {
            return runStartTime;
        }

        /// <summary>
        /// Identity of the model the experiment runs; empty when it has no model session.
        /// </summary>
        public Guid GetModelId()
        {
            return GetModelSession()?.GetObjectDefinition()?.GetModelId() ?? Guid.Empty;
        }

        private bool IsStatisticsCollectionActive()
        {
            return GetStatisticsCollector().IsCalculating;
        }

        private void EndStatisticsCollection()
        {
            GetStatisticsCollector().EndCalculations();
        }
    }
}
