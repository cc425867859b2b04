using System;

namespace GalteZa
{
    /// <summary>
    /// An experiment of a model: its controls, responses, constraints and scenarios, and its runs.
    /// </summary>
    public interface IExperiment
    {
        IRunSetup RunSetup { get; }
        IExperimentControls Controls { get; }
        IExperimentResponses Responses { get; }
        IExperimentConstraints Constraints { get; }
        IScenarios Scenarios { get; }
        IExperimentParameters Parameters { get; }
        /// <summary>
        /// Run and RunAsync are separate entry points; only the asynchronous one has a cancel
        /// member, RunAsyncCancel.
        /// </summary>
        void Run();
        void RunAsync();
        ExperimentConfidenceLevelType ConfidenceLevel { get; set; }
        /// <summary>
        /// The percentiles are set independently; nothing here keeps LowerPercentile below
        /// UpperPercentile, as in 75 and 25.
        /// </summary>
        int UpperPercentile { get; set; }
        int LowerPercentile { get; set; }
        int DefaultReplicationsRequired { get; set; }
        bool IsBusy { get; }
        IModel Model { get; }
        event EventHandler<ReplicationEndedEventArgs> ReplicationEnded;
        event EventHandler<ReplicationStartedEventArgs> ReplicationStarted;
        void Reset();
        void RunAsyncCancel();
        event EventHandler<RunCompletedEventArgs> RunCompleted;
        event EventHandler<RunProgressChangedEventArgs> RunProgressChanged;
        event EventHandler<RunStartedEventArgs> RunStarted;
        event EventHandler<ScenarioEndedEventArgs> ScenarioEnded;
        event EventHandler<ScenarioStartedEventArgs> ScenarioStarted;
        string Name { get; }
    }
}
