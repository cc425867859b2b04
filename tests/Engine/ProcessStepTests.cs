/*
 * Builds a model whose run-start process holds one Notify step with a false condition. It runs the
 * plan and checks that the runtime error handler receives no message. NewModel sets up the
 * services, document and session, and hands back both the definition to edit and the IModel used
 * to run the plan.
 */
using System.Collections.Generic;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // Steps of the run-start process: when a Notify step reports and when it keeps quiet.
    public class ProcessStepTests
    {
        private static void Set(Tables.ModelStep step, string property, string value) => ((IPropertyObject)step).Properties[property].Value = value;

        /// <summary>
        /// Returns the edited definition and, through the out parameter, the document's first
        /// model, which is the one added here.
        /// </summary>
        private static Textures.FixedObjectDefinition NewModel(out IModel model)
        {
            var services = new Constraints.ServiceContainer();
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var document = new Visuals.ModelDocument(services);
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            definition.Coordinator.EnsureRunnableInstance();
            document.AddModel(definition.Coordinator);
            model = ((IDravoTra)document).Models[0];
            return definition;
        }

        // At run start a Notify step would report the error "Stop", but only if 1 > 2.
        [Fact]
        public void NotifyWithAFalseConditionReportsNothing()
        {
            IModel model;
            Textures.FixedObjectDefinition definition = NewModel(out model);
            // Replacing the OnRunInitialized interface process gives a process that runs when the
            // plan run starts.
            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            Tables.ModelStep notify = process.AddElementOfType<Steps.NotifyDefinition>("Notify1");
            // Notify hangs off the Main exit of the begin step, so it is the first step run.
            process.ConnectStepExit(notify, process.GetBeginStep(), Dorvetec.Containers.StepExitType.Main);
            Set(notify, "NotificationType", "Error");
            // The heading is written with quotes as a string literal in the expression text.
            Set(notify, "MessageHeading", "\"Stop\"");
            // 1 > 2 is always false, so the Notify step must not report.
            Set(notify, "NotifyCondition", "1 > 2");
            var errors = new List<string>();
            // Collects only the message of each runtime error; the other handler arguments are
            // ignored.
            definition.Coordinator.AddRuntimeErrorHandler((time, context, instance, property, message, foreign) => errors.Add(message));

            model.Plan.RunPlan();

            Assert.Empty(errors);
        }
    }
}
