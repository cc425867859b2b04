/*
 * Checks how property text is read and kept, both during a run and across a save and read of a
 * project file. Each test instance creates its own temporary folder and service container and
 * loads the step list into it. Dispose deletes the folder. NewModel and Step<T> build the model
 * and the chained run-start steps on that container.
 */
using System;
using System.IO;
using System.Linq;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // How the text typed into a step's or element's property is read and kept.
    public class PropertyValueTextTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PropertyValueTextTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Shared by both documents in the save test, so the reading document resolves the same
        /// definitions as the writing one.
        /// </summary>
        private readonly Constraints.ServiceContainer services = new Constraints.ServiceContainer();

        public PropertyValueTextTests()
        {
            Directory.CreateDirectory(folder);
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Adds a runnable model with a session to the given document and returns its definition
        /// for editing.
        /// </summary>
        private Textures.FixedObjectDefinition NewModel(Visuals.ModelDocument document)
        {
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            definition.Coordinator.EnsureRunnableInstance();
            document.AddModel(definition.Coordinator);
            return definition;
        }

        private static void Set(object item, string property, string value) => ((IPropertyObject)item).Properties[property].Value = value;

        /// <summary>
        /// Adds a step of type T and connects the Main exit of after to it.
        /// </summary>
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
            var document = new Visuals.ModelDocument(services);
            var definition = NewModel(document);
            IModel model = ((IDravoTra)document).Models[0];
            var orders = (Tables.BoundTable)model.Tables.Create("Orders");
            // The row is created before the state column is added.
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
            // The spaces around True are the point of the test; the text must be read as true for
            // the Orders row to be let go.
            Set(shift, "UnsetAllRowsFirst", " True ");
            Tables.ModelStep assign = Step<AddInLoading.AssignStep>(process, "Assign1", shift);
            Set(assign, "StateVariableName", "Orders.Finished");
            // With no Orders row held, this assignment has no row to write 7 to.
            Set(assign, "NewValue", "7");

            model.Plan.RunPlan();

            // Finished staying at 0.0 instead of 7 shows that " True " was read as true.
            Assert.Equal(0.0, model.Tables["Orders"].StateRows[0].StateValues["Finished"].PlanValue);
        }

        // A periodic statistic anchored at 1 March 2024 08:00, written as the date is shown, is
        // saved to a file and read back.
        [Fact]
        public void ADateTimeValueWrittenAsItIsShownIsSaved()
        {
            var document = new Visuals.ModelDocument(services);
            var definition = NewModel(document);
            var statistic = definition.AddElementFromType(Hosting.ElementDefinition.GetDefinition<App.Inventory.PeriodicStatisticElement>(services), "Periodic1", Dorvetec.DorvetecEnums.ElementScope.Public);
            // DateTime.ToString() uses the current culture, which gives the same text the date is
            // shown with.
            string anchor = new DateTime(2024, 3, 1, 8, 0, 0).ToString();
            // The anchor type is set before the anchor text.
            Set(statistic, "AnchorDateType", "InitialSimulationStart");
            Set(statistic, "AnchorDateTime", anchor);
            string file = Path.Combine(folder, "Model.spfx");
            var registry = App.Experiments.ContainerFormatRegistry.GetDefaultRegistry();
            using (var stream = Steps2.FileStreamOpener.CreateForWrite(file, null))
            {
                document.FileName = file;
                // Writes with the format factory picked from the .spfx file name, the same way the
                // read below picks it.
                document.Write(stream, registry.GetFactoryForFileName(file), null, null, App.Experiments.ProjectInfo.SaveMode.Default, null, true, false, null, Xml.ItemsDocumentWriter.ItemFlags.None);
            }
            var read = new Visuals.ModelDocument(services);
            using (var stream = Steps2.FileStreamOpener.OpenForRead(file))
            {
                // The read must report success before the model is inspected.
                Assert.True(read.Read(stream, registry.GetFactoryForFileName(file), null, null, false, false, true, (GalteZa.Extensions.ModelAddInEnvironment)2).IsSuccess());
            }

            // The read document's first model is cast to ObjectDefinition so its elements can be
            // found by name.
            var model = (Storage.ObjectDefinition)((IDravoTra)read).Models[0];
            // The saved text must come back exactly as it was typed.
            Assert.Equal(anchor, ((IPropertyObject)model.FindElementsByName("Periodic1").Single()).Properties["AnchorDateTime"].Value);
        }
    }
}
