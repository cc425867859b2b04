using System;

namespace GalteZa
{
    /// <summary>
    /// Raised when all replications of a scenario have ended.
    /// </summary>
    public class ScenarioEndedEventArgs : EventArgs
    {
        public ScenarioEndedEventArgs(IScenario scenario, IScenarioResults results)
        {
            Scenario = scenario;
            Results = results;
        }

        public IScenario Scenario { get; private set; }
        public IScenarioResults Results { get; private set; }
    }
}
