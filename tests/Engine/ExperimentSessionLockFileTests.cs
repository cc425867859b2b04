using System.IO;
using App.Experiments;
using Xunit;

namespace Tests.Engine
{
    // The saved copy of the model that an experiment run works from.
    public class ExperimentSessionLockFileTests
    {
        // Running an experiment builds its session from the experiment, which saves the model to a
        // temporary file held open for the run; ending the run disposes the session.
        [Fact]
        public void DisposingTheSessionReleasesItsModelFile()
        {
            var services = new Constraints.ServiceContainer();
            var project = new Visuals.ModelDocument(services);
            var model = new Textures.FixedObjectDefinition("Model", null, null, services);
            model.Coordinator = new ModelSession(model, services);
            project.AddModel(model.Coordinator);
            Experimentation.Experiment2 experiment = ((ModelSession)model.Coordinator).AddExperiment();

            var session = new ReplicationRunner.ExperimentSession(experiment, null, false);
            string file = session.ExperimentName;
            Assert.True(File.Exists(file));

            session.Dispose();

            Assert.False(File.Exists(file));
        }
    }
}
