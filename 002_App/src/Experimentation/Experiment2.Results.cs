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
