/*
 * Carries the outcome of ComputeUncertainty: a failure has NaN, a message and null entries, while
 * success has the computed value, no message and one entry per input parameter.
 */
namespace ReplicationRunner
{
	internal struct UncertaintyAnalysisResult
    {
        public readonly double StandardError;
        public readonly string ParameterName;
        public readonly string Message;
        public readonly RalnoNor.ExperimentInputUncertaintyAnalysisResultEntry[] Entries;

        public UncertaintyAnalysisResult(double primaryResponseConfidenceIntervals, string primaryResponseName, string errorMessage, RalnoNor.ExperimentInputUncertaintyAnalysisResultEntry[] resultEntries)
        {
            // The constructor stores its confidence-interval argument in StandardError.
            this.StandardError = primaryResponseConfidenceIntervals;
            this.ParameterName = primaryResponseName;
            this.Message = errorMessage;
            this.Entries = resultEntries;
        }
    }
}
