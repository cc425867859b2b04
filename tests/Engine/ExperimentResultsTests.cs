/*
 * Checks that ranking an experiment's responses marks the scenario with the worse mean as bad
 * under each objective direction, and leaves the other scenario unmarked. A fresh model with its
 * own session supplies the experiment. Two scenarios each get six observations of one response
 * before RankResponses runs.
 */
using System.ComponentModel;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // Ranking of an experiment's scenarios by their response results.
    public class ExperimentResultsTests
    {
        private static Experimentation.Experiment2 NewExperiment()
        {
            var services = new Constraints.ServiceContainer();
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            // The coordinator is set to a session over this definition before AddExperiment is
            // called on it, and the cast reads back that same session.
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            return ((App.Experiments.ModelSession)definition.Coordinator).AddExperiment();
        }

        // Scenario Low scores about 10 and scenario High about 20 over six replications each.
        [Theory]
        [InlineData(ResponseObjective.Maximize, true, false)]
        [InlineData(ResponseObjective.Minimize, false, true)]
        public void RankingFlagsTheClearlyWorseScenarioAsBad(ResponseObjective objective, bool lowIsBad, bool highIsBad)
        {
            Experimentation.Experiment2 experiment = NewExperiment();
            App.Experiments.ExperimentResponse response = experiment.AddResponse();
            response.Objective = objective;
            var low = (Experimentation.ScenarioInstance)((IBindingList)experiment).AddNew();
            var high = (Experimentation.ScenarioInstance)((IBindingList)experiment).AddNew();
            for (int replication = 1; replication <= 6; ++replication)
            {
                // replication % 2 alternates 1,0,1,0,1,0, so Low records 11,10,11,10,11,10 (mean
                // 10.5) and High records 21,20,21,20,21,20 (mean 20.5), far apart compared with
                // their spread.
                experiment.GetOrAddResponse(low, response.Name).AddObservation(10 + replication % 2, replication);
                experiment.GetOrAddResponse(high, response.Name).AddObservation(20 + replication % 2, replication);
            }

            experiment.RankResponses();

            Assert.Equal(lowIsBad, experiment.GetOrAddResponse(low, response.Name).IsBadResponse);
            Assert.Equal(highIsBad, experiment.GetOrAddResponse(high, response.Name).IsBadResponse);
        }
    }
}
