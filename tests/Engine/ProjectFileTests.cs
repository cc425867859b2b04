using System.IO;
using System.Linq;
using App.Experiments;
using Dorvetec.DorvetecEnums;
using Xunit;

namespace Tests.Engine
{
    // What SaveProject and LoadProject do behind their licence checks: write a project in the
    // default file type and read it back, with a service container of the test's own.
    public class ProjectFileTests
    {
        /// <summary>
        /// Add-in registration reports through a LoggerBase; this one only passes its messages to
        /// Trace.
        /// </summary>
        private class TraceLog : Experimentation.LoggerBase
        {
            public override void LogMessage(string message) => System.Diagnostics.Trace.WriteLine(message);
        }

        /// <summary>
        /// AddModel takes the model's session, so the session is made and set as the Coordinator
        /// first.
        /// </summary>
        private static Visuals.ModelDocument NewProject(Constraints.ServiceContainer services, string modelName)
        {
            var project = new Visuals.ModelDocument(services);
            var model = new Textures.FixedObjectDefinition(modelName, null, null, services);
            model.Coordinator = new ModelSession(model, services);
            project.AddModel(model.Coordinator);
            return project;
        }

        /// <summary>
        /// The container format is picked from the file's extension, so the name given decides the
        /// file type. Any write warning fails the test.
        /// </summary>
        private static void Save(ProjectInfo project, string file)
        {
            Assert.True(project.CanSave());
            using (var stream = Steps2.FileStreamOpener.CreateForWrite(file, null))
            {
                project.FileName = file;
                var result = project.Write(stream, ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName(file), null, null, ProjectInfo.SaveMode.Default, null, true, false, null, Xml.ItemsDocumentWriter.ItemFlags.None);
                Assert.Empty(result.Warnings);
            }
        }

        /// <summary>
        /// The project is read into a fresh document over the same service container; a warning
        /// fails it as surely as an error.
        /// </summary>
        private static Visuals.ModelDocument Read(Constraints.ServiceContainer services, string file)
        {
            var read = new Visuals.ModelDocument(services);
            ProjectInfo.DocumentReadResult result;
            using (var stream = Steps2.FileStreamOpener.OpenForRead(file))
            {
                result = read.Read(stream, ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName(file), null, null, false, false, true, (GalteZa.Extensions.ModelAddInEnvironment)2);
            }
            Assert.True(result.IsSuccess());
            Assert.Empty(result.Warnings.Concat(result.Errors));
            return read;
        }

        [Fact]
        public void SavedProjectReadsBack()
        {
            var services = new Constraints.ServiceContainer();
            // A random folder under the temp path keeps runs apart, and the finally block deletes
            // it with everything saved in it even when an assert fails.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(folder, "Plant" + ContainerFormatRegistry.SpfxExtension);
            string libraryFile = Path.Combine(folder, "Parts" + ContainerFormatRegistry.SpfxExtension);
            Directory.CreateDirectory(folder);
            try
            {
                // The step list and the add-ins go into this container before any model is built
                // from it.
                Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
                AddInLoading.AddInRegistrar.RegisterAll(new[] { Path.Combine(folder, "UserExtensions") }, new TraceLog(), services, new Support.ExperimentationAddInDefinition(services));
                // The library must be on disk before the project loads it, and the saved project
                // refers to it by that file.
                Save(NewProject(services, "Widget"), libraryFile);
                var project = NewProject(services, "Model");
                project.GetObjectLibrary().LoadFromFile(libraryFile, null);
                var table = (Tables.BoundTable)((GalteZa.IDravoTra)project).Models[0].Tables.Create("Resources");
                // Columns of kinds stored under a serialized name other than their class name
                // (DateTimeProperty) or a factory's (RealProperty), with their row values.
                table.GetModel().AddProperty(new LogExpressions.StringProperty("ResourceName"));
                table.GetModel().AddProperty(new Storage.DateTimePropertyDefinition("Due"));
                table.GetModel().AddProperty(new ModelElements.NumericProperty("Rate", NumericDataType.Real));
                foreach (var name in new[] { "Lathe", "Mill" })
                {
                    GalteZa.IRow row = ((GalteZa.ITable)table).Rows.Create();
                    row.Properties["ResourceName"].Value = name;
                    // Both values are given as text; on reading, Due must convert to the same
                    // DateTime and Rate must come back as the text "2.5".
                    row.Properties["Due"].Value = "2024-03-01 08:00:00";
                    row.Properties["Rate"].Value = "2.5";
                }

                Save(project, file);
                var read = Read(services, file);

                // The project id must survive the round trip.
                Assert.Equal(project.GetProjectId(), read.GetProjectId());
                Assert.Equal(new[] { "Model" }, read.Sessions.Select(s => s.GetObjectDefinition().Name));
                var readTable = ((GalteZa.IDravoTra)read).Models["Model"].Tables["Resources"];
                Assert.Equal(new[] { "ResourceName", "Due", "Rate" }, readTable.Columns.Select(c => c.Name));
                Assert.Equal(new[] { "Lathe", "Mill" }, readTable.Rows.Select(r => r.Properties["ResourceName"].Value));
                Assert.All(readTable.Rows, r => Assert.Equal(new System.DateTime(2024, 3, 1, 8, 0, 0), System.Convert.ToDateTime(r.Properties["Due"].Value)));
                Assert.All(readTable.Rows, r => Assert.Equal("2.5", r.Properties["Rate"].Value));
                Assert.Equal(1, read.GetObjectLibrary().Count);
                // The loaded library is known by its file name without the extension, and its
                // Widget definition stays findable by name.
                Assert.Equal("Parts", read.GetObjectLibrary()[1].Name);
                Assert.NotNull(read.GetObjectLibrary().FindObjectDefinitionByName("Widget"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // A model whose base definition has a drawing of its own stays a model of the project
        // read back.
        [Fact]
        public void DerivedModelReadsBack()
        {
            var services = new Constraints.ServiceContainer();
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(folder, "Plant" + ContainerFormatRegistry.SpfxExtension);
            string libraryFile = Path.Combine(folder, "Parts" + ContainerFormatRegistry.SpfxExtension);
            Directory.CreateDirectory(folder);
            try
            {
                Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
                AddInLoading.AddInRegistrar.RegisterAll(new[] { Path.Combine(folder, "UserExtensions") }, new TraceLog(), services, new Support.ExperimentationAddInDefinition(services));
                var parts = NewProject(services, "Widget");
                var widget = (Storage.ObjectDefinition)parts.Sessions[0].GetObjectDefinition();
                // Widget gets a drawing of its own, a triangle, before it is saved into the
                // library.
                var drawing = new Textures.ExternalInfoProvider(widget, null);
                widget.SetSecondaryContext(drawing);
                drawing.AddPolygon(new System.Collections.Generic.List<DorvetecTypes.Vector3> { new DorvetecTypes.Vector3(0, 0, 0), new DorvetecTypes.Vector3(3, 0, 0), new DorvetecTypes.Vector3(3, 0, 3) });
                Save(parts, libraryFile);
                var project = new Visuals.ModelDocument(services);
                project.GetObjectLibrary().LoadFromFile(libraryFile, null);
                // The third argument makes Widget, as found in the loaded library, the base
                // definition of Model.
                var model = new Textures.FixedObjectDefinition("Model", null, project.GetObjectLibrary().FindObjectDefinitionByName("Widget"), services);
                model.Coordinator = new ModelSession(model, services);
                project.AddModel(model.Coordinator);

                Save(project, file);
                var read = Read(services, file);

                Assert.Equal(new[] { "Model" }, read.Sessions.Select(s => s.GetObjectDefinition().Name));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // The facility view, the Extension element and the external drawing, with their items.
        [Fact]
        public void DrawingsOfAModelReadBack()
        {
            var services = new Constraints.ServiceContainer();
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ContainerFormatRegistry.SpfxExtension);
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var project = NewProject(services, "Model");
            var model = (Storage.ObjectDefinition)project.Sessions[0].GetObjectDefinition();
            var view = new Textures.NetworkModelView(model, null);
            model.SetPrimaryContext(view);
            view.Views().Add(new App.Tools.NamedView(view, "Top", new App.Tools.CameraState { Zoom = 2.5 }, "F1"));
            view.AddRectangle(new DorvetecTypes.Vector3(10, 0, 10), new DorvetecTypes.Vector3(14, 0, 12));
            var extension = new App.Tools.XmlExtension(model, null);
            model.SetTertiaryContext(extension);
            extension.CreateStatusLabel(new DorvetecTypes.Vector3(0, 0, 0), new DorvetecTypes.Vector3(1, 0, 1), false).SetExpressionText("Run.TimeNow");
            var external = new Textures.ExternalInfoProvider(model, null);
            model.SetSecondaryContext(external);
            external.AddPolygon(new System.Collections.Generic.List<DorvetecTypes.Vector3> { new DorvetecTypes.Vector3(0, 0, 0), new DorvetecTypes.Vector3(3, 0, 0), new DorvetecTypes.Vector3(3, 0, 3) });
            // Nothing is on disk before Save, so the try only needs to start here.
            try
            {
                Save(project, file);
                var read = (Storage.ObjectDefinition)Read(services, file).Sessions[0].GetObjectDefinition();

                var readView = Assert.IsType<Textures.NetworkModelView>(read.GetPrimaryContext());
                Assert.Equal(2.5, Assert.Single(readView.Views()).Settings.Zoom);
                var rectangle = Assert.IsType<Nodes.RectangleShape>(Assert.Single(readView.Items()));
                // The corners (10, 0, 10) and (14, 0, 12) put the centre at (12, 0, 11).
                Assert.Equal(new DorvetecTypes.Vector3(12, 0, 11), ((Visuals.RectangleBase)rectangle).GetCenter());
                var label = Assert.IsType<Nodes.StatusLabel>(Assert.Single(Assert.IsType<App.Tools.XmlExtension>(read.GetTertiaryContext()).Items()));
                Assert.Equal("Run.TimeNow", label.GetExpressionText());
                var polygon = Assert.IsType<Textures.PolygonElement>(Assert.Single(Assert.IsType<Textures.ExternalInfoProvider>(read.GetSecondaryContext()).Items()));
                // The triangle's three points must all come back.
                Assert.Equal(3, polygon.GetPoints().Count());
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A table read into a model keeps its stored name unless an object of the model holds it
        // (a name taken by something else, such as a property, is kept).
        [Theory]
        [InlineData("Lathe", "Lathe1")]
        [InlineData("ReportStatistics", "ReportStatistics")]
        public void ReadTableIsRenamedOnlyWhenAnObjectHasItsName(string stored, string expected)
        {
            var services = new Constraints.ServiceContainer();
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var model = (Storage.ObjectDefinition)NewProject(services, "Model").Sessions[0].GetObjectDefinition();
            // The Machine instance is renamed Lathe so that the stored table name "Lathe" collides
            // with an object of the model.
            model.AddFacilityElement(new Textures.FixedObjectDefinition("Machine", null, null, services), ElementScope.Public, Schedules.LocationData.Origin, null);
            ((GalteZa.IModel)model).Facility.IntelligentObjects[0].ObjectName = "Lathe";
            var context = new Xml.XmlReadContext(services, Xml.XmlReadContext.ImportMode.Normal);
            using (var reader = System.Xml.XmlReader.Create(new StringReader("<Table Name=\"" + stored + "\"><Properties /></Table>")))
            {
                // ReadTable is given a reader standing on the Table element itself.
                reader.MoveToContent();
                Assert.Equal(expected, Tables.BoundTable.ReadTable(reader, context, model).Name);
            }
            // A warning is given exactly when the table had to be renamed.
            Assert.Equal(stored != expected, context.Warnings.Count > 0);
        }

        [Fact]
        public void SymbolPackageReadAsProjectFails()
        {
            var services = new Constraints.ServiceContainer();
            // A container of the Symbol kind is read through the factory for .spfx project files.
            var package = new MemoryStream();
            using (var container = new ZipContainerFactory("Symbol").OpenContainerForWrite(package, Steps2.ContainerSigning.Unsigned))
            using (var writer = new StreamWriter(container.OpenMainStream()))
            {
                writer.Write("<Symbol />");
            }
            var document = new Visuals.ModelDocument(services);

            // ToArray still works if disposing the container closed the first stream, and the new
            // stream starts at position 0.
            var result = document.Read(new MemoryStream(package.ToArray()), ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName("x.spfx"), null, null, false, false, true, (GalteZa.Extensions.ModelAddInEnvironment)2);

            Assert.False(result.IsSuccess());
            Assert.Single(result.Errors);
            // A failed read must leave the document without models.
            Assert.Equal(0, document.GetModelCount());
        }
    }
}
