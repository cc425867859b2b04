/*
 * Runs a model that has one StateStatistic watching the Level state and reads the Orders row's
 * Finished state after the plan runs. The helpers set properties by name and chain steps onto the
 * run-initialized process, each step after the one before. RunPlanStoppingOn builds a fresh model
 * on each call, so the two tests share no state.
 */
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // The stopping condition of a StateStatistic element that tracks the model's state Level.
    public class StateStatisticTests
    {
        /// <summary>
        /// Properties are set by name as text; an item that is not an IPropertyObject throws an
        /// invalid cast.
        /// </summary>
        private static void Set(object item, string property, string value) => ((IPropertyObject)item).Properties[property].Value = value;

        private static Tables.ModelStep Step<T>(Definitions.ProcessElement process, string name, Tables.ModelStep after) where T : Definitions.SingletonStepDefinition<T>
        {
            Tables.ModelStep step = process.AddElementOfType<T>(name);
            // The new step is connected to the main exit of `after`, so steps run in the order
            // they are added.
            process.ConnectStepExit(step, after, Dorvetec.Containers.StepExitType.Main);
            return step;
        }

        // At run start the model takes row 1 of Orders, sets Level to 1 after an hour, and another
        // hour later sets the row's state Finished to 7; the run's plan returns Finished.
        private static double RunPlanStoppingOn(string condition)
        {
            var services = new Constraints.ServiceContainer();
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var document = new Visuals.ModelDocument(services);
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            definition.Coordinator.EnsureRunnableInstance();
            document.AddModel(definition.Coordinator);
            IModel model = ((IDravoTra)document).Models[0];
            var orders = (Tables.BoundTable)model.Tables.Create("Orders");
            orders.Rows.Create();
            ((ITable)orders).StateColumns.AddRealColumn("Finished");
            definition.GetStates().AddRealState("Level");
            var statistic = definition.AddElementFromType(Hosting.ElementDefinition.GetDefinition<App.Inventory.StateStatisticDefinition>(services), "Statistic1", Dorvetec.DorvetecEnums.ElementScope.Public);
            Set(statistic, "StateVariableName", "Level");
            Set(statistic, "StoppingCondition", condition);
            // Steps are added to the process that ReplaceProcess returns, which runs when the run
            // initializes.
            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            Tables.ModelStep setRow = Step<App.Reservations.SetRowStep>(process, "SetRow1", process.GetBeginStep());
            Set(setRow, "TableName", "Orders");
            Set(setRow, "RowNumber", "1");
            Tables.ModelStep delay = Step<Steps.DelayStepDefinition>(process, "Delay1", setRow);
            Set(delay, "DelayTime", "1");
            Tables.ModelStep raise = Step<AddInLoading.AssignStep>(process, "Assign1", delay);
            Set(raise, "StateVariableName", "Level");
            Set(raise, "NewValue", "1");
            Tables.ModelStep wait = Step<Steps.DelayStepDefinition>(process, "Delay2", raise);
            Set(wait, "DelayTime", "1");
            Tables.ModelStep finish = Step<AddInLoading.AssignStep>(process, "Assign2", wait);
            Set(finish, "StateVariableName", "Orders.Finished");
            Set(finish, "NewValue", "7");

            model.Plan.RunPlan();

            // PlanValue is unboxed as a double, so Finished reads 0.0 when the second assignment
            // never ran.
            return (double)model.Tables["Orders"].StateRows[0].StateValues["Finished"].PlanValue;
        }

        [Fact]
        public void AConditionFalseAtRunStartStopsTheRunOnceItBecomesTrue()
        {
            // Level starts at 0, so "Level > 0" is false at run start; Assign1 sets Level to 1
            // after an hour, the condition turns true, and the run stops before Assign2, leaving
            // Finished at 0.
            Assert.Equal(0.0, RunPlanStoppingOn("Level > 0"));
        }

        [Fact]
        public void WithNoConditionTheRunGoesOn()
        {
            // An empty stopping condition never stops the run, so Assign2 runs after two hours and
            // Finished ends at 7.
            Assert.Equal(7.0, RunPlanStoppingOn(""));
        }
    }
}
