namespace GalteZa.Extensions
{
    public interface IExperimentationContext
    {
        IExperiment Experiment { get; }
        int NumberOfSimultaneousReplications { get; }
        void RecordReplicationResults(IReplicationResults results);
        /// <summary>
        /// percentDone is an int percentage, so whole steps from 0 to 100.
        /// </summary>
        void ReportProgress(int percentDone, object userInfo);
        void SubmitReplication(IScenario sentScenario, int replicationNumber, object waitCallbackState);
        IReplicationResults WaitForResults();
        void WriteLogMessage(string message);
    }
}
