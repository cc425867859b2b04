using System;

namespace GalteZa
{
    /// <summary>
    /// Raised when the first replication of a scenario starts.
    /// </summary>
    public class ScenarioStartedEventArgs : EventArgs
    {
        public ScenarioStartedEventArgs(IScenario scenario)
        {
            Scenario = scenario;
        }

        public IScenario Scenario { get; private set; }
    }
}
