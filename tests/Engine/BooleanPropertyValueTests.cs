using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // A true or false value typed into a step's boolean property with spaces around it.
    public class BooleanPropertyValueTests
    {
        private static void Set(object item, string property, string value) => ((IPropertyObject)item).Properties[property].Value = value;

        private static Tables.ModelStep Step<T>(Definitions.ProcessElement process, string name, Tables.ModelStep after) where T : Definitions.SingletonStepDefinition<T>
        {
            Tables.ModelStep step = process.AddElementOfType<T>(name);
            process.ConnectStepExit(step, after, Dorvetec.Containers.StepExitType.Main);
            return step;
        }

        // At run start the model takes row 1 of Orders, then row 1 of Shifts with " True " for
        // UnsetAllRowsFirst, which lets go of the Orders row; setting the Orders row's Finished
        // to 7 then has no row to set.
        [Fact]
        public void ATrueValueWithSpacesAroundItIsTrue()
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
            ((Tables.BoundTable)model.Tables.Create("Shifts")).Rows.Create();
            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            Tables.ModelStep order = Step<App.Reservations.SetRowStep>(process, "SetRow1", process.GetBeginStep());
            Set(order, "TableName", "Orders");
            Set(order, "RowNumber", "1");
            Tables.ModelStep shift = Step<App.Reservations.SetRowStep>(process, "SetRow2", order);
            Set(shift, "TableName", "Shifts");
            Set(shift, "RowNumber", "1");
            Set(shift, "UnsetAllRowsFirst", " True ");
            Tables.ModelStep assign = Step<AddInLoading.AssignStep>(process, "Assign1", shift);
            Set(assign, "StateVariableName", "Orders.Finished");
            Set(assign, "NewValue", "7");

            model.Plan.RunPlan();

            Assert.Equal(0.0, model.Tables["Orders"].StateRows[0].StateValues["Finished"].PlanValue);
        }
    }
}
