/*
 * Builds small runnable models to check two things. The first is that a log expression on the
 * state observation log records the value it evaluates during a plan run. The second is that an
 * element reference property listing object instances names a nested instance by its parent's
 * name. The first test starts from NewModel, which registers step definitions in the services,
 * attaches a model session as Coordinator, makes it runnable and adds it to a document before any
 * element or step is added.
 */
using System.Linq;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // Log expressions recorded in a plan run, and instance names offered for object references.
    public class LogAndInstanceListTests
    {
        /// <summary>
        /// Writes the value as text through IPropertyObject, so the tests set element and step
        /// properties by name rather than through typed members.
        /// </summary>
        private static void Set(object item, string property, string value) => ((IPropertyObject)item).Properties[property].Value = value;

        /// <summary>
        /// Calls run in this order: step list into the services, session attached as Coordinator,
        /// EnsureRunnableInstance, then the session is added to the document; the returned
        /// definition is what the test edits.
        /// </summary>
        private static Textures.FixedObjectDefinition NewModel(Constraints.ServiceContainer services)
        {
            // Loads the step definitions into the same services that AddElementOfType later uses
            // for the Delay and Assign steps.
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var document = new Visuals.ModelDocument(services);
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            definition.Coordinator.EnsureRunnableInstance();
            document.AddModel(definition.Coordinator);
            return definition;
        }

        // A state statistic logs the model's state Level, which is set to 2 after an hour; the
        // state observation log has an expression Level * 10 in the default Double format.
        [Fact]
        public void ANumericLogExpressionRecordsItsValue()
        {
            var services = new Constraints.ServiceContainer();
            var definition = NewModel(services);
            // The real state Level is the variable both the statistic logs and the expression
            // reads by name.
            definition.GetStates().AddRealState("Level");
            var statistic = definition.AddElementFromType(Hosting.ElementDefinition.GetDefinition<App.Inventory.StateStatisticDefinition>(services), "Statistic1", Dorvetec.DorvetecEnums.ElementScope.Public);
            Set(statistic, "StateVariableName", "Level");
            Set(statistic, "LogObservations", "True");
            // Creates a new expression through the mutable view of the definition's resource
            // collection; the cast assumes the created item is a state observation expression.
            var expression = (LogExpressions.StateObservationExpression)((IMutableDorvetecCollection<ILogExpression>)definition.GetResourceCollection()).Create();
            expression.Expression = "Level * 10";
            expression.EvaluationType = LogExpressionEvaluationType.OnStart;
            // Replacing the OnRunInitialized interface process gives a process whose steps start
            // when the run starts.
            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            Tables.ModelStep delay = process.AddElementOfType<Steps.DelayStepDefinition>("Delay1");
            // The Delay step hangs off the Main exit of the begin step, and the Assign step hangs
            // off the Delay step, so Level changes only after the delay.
            process.ConnectStepExit(delay, process.GetBeginStep(), Dorvetec.Containers.StepExitType.Main);
            Set(delay, "DelayTime", "1");
            Tables.ModelStep assign = process.AddElementOfType<AddInLoading.AssignStep>("Assign1");
            process.ConnectStepExit(assign, delay, Dorvetec.Containers.StepExitType.Main);
            Set(assign, "StateVariableName", "Level");
            Set(assign, "NewValue", "2");

            ((IModel)definition).Plan.RunPlan();

            // Flattens the evaluated results of every observation record and converts each to the
            // expression's unit type, giving plain doubles to search.
            var values = ((System.Collections.Generic.IEnumerable<PeriodicStatistics.ObservationRecord>)definition.Coordinator.GetStatisticsCollector().GetStateObservationLog())
                .SelectMany(record => record.Expressions.EvaluatedResults).Select(result => result.Value.GetValue(null, expression.GetUnitType())).ToList();
            // Contains is used because the log may hold more than one record; only the record
            // after the assign needs to show 2 * 10 = 20.0.
            Assert.Contains(20.0, values);
        }

        // The model holds an instance of Cell, which holds an instance of Part; an element reference
        // property listing object instances offers the nested one by its dotted name.
        [Fact]
        public void NestedObjectInstancesAreListedWithTheirParentName()
        {
            var services = new Constraints.ServiceContainer();
            var definition = NewModel(services);
            // Part is added inside Cell before Cell is added to the model, so Part is only
            // reachable through Cell.
            var cell = new Textures.FixedObjectDefinition("Cell", null, null, services);
            cell.AddFacilityElement(new Textures.FixedObjectDefinition("Part", null, null, services), Dorvetec.DorvetecEnums.ElementScope.Public, Schedules.LocationData.Origin, null);
            definition.AddFacilityElement(cell, Dorvetec.DorvetecEnums.ElementScope.Public, Schedules.LocationData.Origin, null);

            // The property is not attached to any element; the object instances it offers come
            // from the definition passed to GetValuesUnder.
            var property = new LogExpressions.ElementReferenceProperty("Target") { ReferenceType = ElementReferenceType.ObjectInstance };

            // Walks the instances under the model. The nested instance must appear as "Cell.Part",
            // and the bare name "Part" must not appear.
            string[] names = property.ValueProvider.GetValuesUnder(definition);
            Assert.Contains("Cell.Part", names);
            Assert.DoesNotContain("Part", names);
        }
    }
}
