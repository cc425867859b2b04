namespace App.Experiments
{
    /// <summary>
    /// Carries the result of a finished run for its results to be recorded.
    /// </summary>
    internal class RunCompletedMessage : ReplicationRunner.ReplicationMessage
    {
        public RunCompletedMessage(ReplicationResult result)
            : base(result.ExperimentName, result.ScenarioName, result.ReplicationNumber)
        {
            Result = result;
        }

        public ReplicationResult Result { get; }
    }
}
