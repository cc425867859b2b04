/*
 * Checks what the RemoveRows step does when it may not remove the rows asked for. In each case the
 * step must report exactly one runtime error. In the first test the rows of the input table Orders
 * survive, so a later SetRow and Assign still write to row 1. In the second test, removing the
 * active row of the output table Results with none held must not trace a removed row. Both tests
 * build the same runnable model and add their steps to the replaced OnRunInitialized process.
 */
using System.Collections.Generic;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // The RemoveRows step when it may not remove the rows asked for.
    public class RemoveRowsTests
    {
        private static void Set(Tables.ModelStep step, string property, string value) => ((IPropertyObject)step).Properties[property].Value = value;

        // At run start the model removes all rows of its input table Orders, then takes row 1 and
        // sets its state Finished to 7.
        [Fact]
        public void RemovingRowsOfAnInputTableIsAnErrorAndKeepsItsRows()
        {
            var services = new Constraints.ServiceContainer();
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var document = new Visuals.ModelDocument(services);
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            definition.Coordinator.EnsureRunnableInstance();
            document.AddModel(definition.Coordinator);
            IModel model = ((IDravoTra)document).Models[0];
            // Tables.Create makes Orders, which the test treats as an input table, unlike Results
            // below, which comes from CreateOutputTable.
            var orders = (Tables.BoundTable)model.Tables.Create("Orders");
            // One row is created, so row 1 exists for SetRow after the removal attempt.
            orders.Rows.Create();
            ((ITable)orders).StateColumns.AddRealColumn("Finished");
            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            Tables.ModelStep remove = process.AddElementOfType<App.Reservations.RemoveRowsStep>("RemoveRows1");
            process.ConnectStepExit(remove, process.GetBeginStep(), Dorvetec.Containers.StepExitType.Main);
            Set(remove, "TableName", "Orders");
            // Asks for every row of Orders to be removed.
            Set(remove, "RemovalType", "AllRows");
            // SetRow and Assign run after the removal, so they can only succeed if the row
            // survived it.
            Tables.ModelStep setRow = process.AddElementOfType<App.Reservations.SetRowStep>("SetRow1");
            process.ConnectStepExit(setRow, remove, Dorvetec.Containers.StepExitType.Main);
            Set(setRow, "TableName", "Orders");
            Set(setRow, "RowNumber", "1");
            Tables.ModelStep assign = process.AddElementOfType<AddInLoading.AssignStep>("Assign1");
            process.ConnectStepExit(assign, setRow, Dorvetec.Containers.StepExitType.Main);
            Set(assign, "StateVariableName", "Orders.Finished");
            Set(assign, "NewValue", "7");
            var errors = new List<string>();
            // Collects each runtime error message so the test can count them.
            definition.Coordinator.AddRuntimeErrorHandler((time, context, instance, property, message, foreign) => errors.Add(message));

            model.Plan.RunPlan();

            // Exactly one error, raised by the refused removal.
            Assert.Single(errors);
            // Finished is 7.0, so row 1 was still there for SetRow and Assign.
            Assert.Equal(7.0, model.Tables["Orders"].StateRows[0].StateValues["Finished"].PlanValue);
        }

        // At run start the model removes the active row of its output table Results, but the
        // token holds no row of Results.
        [Fact]
        public void RemovingTheActiveRowWhenThereIsNoneIsAnErrorAndTracesNoRemovedRow()
        {
            var services = new Constraints.ServiceContainer();
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var document = new Visuals.ModelDocument(services);
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            definition.Coordinator.EnsureRunnableInstance();
            document.AddModel(definition.Coordinator);
            IModel model = ((IDravoTra)document).Models[0];
            ((Descriptors.TableCollection)model.Tables).CreateOutputTable("Results");
            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            Tables.ModelStep remove = process.AddElementOfType<App.Reservations.RemoveRowsStep>("RemoveRows1");
            process.ConnectStepExit(remove, process.GetBeginStep(), Dorvetec.Containers.StepExitType.Main);
            Set(remove, "TableName", "Results");
            // SingleRow with ObjectType ThisObject asks to remove the row that this object's token
            // holds.
            Set(remove, "RemovalType", "SingleRow");
            Set(remove, "ObjectType", "ThisObject");
            var errors = new List<string>();
            definition.Coordinator.AddRuntimeErrorHandler((time, context, instance, property, message, foreign) => errors.Add(message));
            var trace = new List<string>();
            // Tracing is turned on so the trace handler receives the step's messages.
            definition.Coordinator.SetTraceEnabled(true);
            definition.Coordinator.AddTraceHandler((time, token, scope, message) => trace.Add(message));

            model.Plan.RunPlan();

            // The missing active row is reported as one runtime error.
            Assert.Single(errors);
            // Builds the text the step traces when it removes an active row, with the same
            // arguments, and checks that it never appears.
            Assert.DoesNotContain(string.Format(Localization.ResourceStrings.RemoveRowsStepRemovedActiveRow(), 0, "Results"), trace);
        }
    }
}
