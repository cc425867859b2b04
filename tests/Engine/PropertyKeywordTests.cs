/*
 * Checks that the HasValue keyword on a table property reads as 1 during a run when the property
 * holds a value. The test builds a model with table Orders that has a numeric property Rate and a
 * state column Finished. Its run-start process then takes row 1 and assigns Orders.Rate.HasValue
 * to Finished. Step<T> adds each step and chains it after the previous one.
 */
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // The HasValue keyword on a property read in an expression during a run.
    public class PropertyKeywordTests
    {
        private static void Set(object item, string property, string value) => ((IPropertyObject)item).Properties[property].Value = value;

        /// <summary>
        /// Adds a step of type T and connects the Main exit of after to it; the constraint limits T
        /// to singleton step definitions.
        /// </summary>
        private static Tables.ModelStep Step<T>(Definitions.ProcessElement process, string name, Tables.ModelStep after) where T : Definitions.SingletonStepDefinition<T>
        {
            Tables.ModelStep step = process.AddElementOfType<T>(name);
            process.ConnectStepExit(step, after, Dorvetec.Containers.StepExitType.Main);
            return step;
        }

        // At run start the model takes row 1 of Orders, whose Rate is 2.5, and sets that row's
        // Finished to Orders.Rate.HasValue.
        [Fact]
        public void HasValueOfAPlainPropertyIsOneWhenItHasAValue()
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
            // Rate is a property of the table's model, so each row carries its own value for it.
            orders.GetModel().AddProperty(new ModelElements.NumericProperty("Rate", Dorvetec.DorvetecEnums.NumericDataType.Real));
            ((ITable)orders).StateColumns.AddRealColumn("Finished");
            ((ITable)orders).Rows.Create().Properties["Rate"].Value = "2.5";
            Definitions.ProcessElement process = definition.ReplaceProcess(definition.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized));
            // SetRow takes row 1 of Orders; RowNumber counts from one, as the later check reads
            // StateRows[0].
            Tables.ModelStep row = Step<App.Reservations.SetRowStep>(process, "SetRow1", process.GetBeginStep());
            Set(row, "TableName", "Orders");
            Set(row, "RowNumber", "1");
            Tables.ModelStep assign = Step<AddInLoading.AssignStep>(process, "Assign1", row);
            Set(assign, "StateVariableName", "Orders.Finished");
            // The new value is an expression, so HasValue is evaluated on the row taken by SetRow.
            Set(assign, "NewValue", "Orders.Rate.HasValue");

            model.Plan.RunPlan();

            // A Rate of 2.5 has a value, so Finished is 1.0.
            Assert.Equal(1.0, model.Tables["Orders"].StateRows[0].StateValues["Finished"].PlanValue);
        }
    }
}
