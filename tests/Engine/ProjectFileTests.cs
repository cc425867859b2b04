using System.IO;
using System.Linq;
using App.Experiments;
using Xunit;

namespace Tests.Engine
{
    // What SaveProject and LoadProject do behind their licence checks: write a project in the
    // default file type and read it back, with a service container of the test's own.
    public class ProjectFileTests
    {
        private class TraceLog : Experimentation.LoggerBase
        {
            public override void LogMessage(string message) => System.Diagnostics.Trace.WriteLine(message);
        }

        private static Visuals.ModelDocument NewProject(Constraints.ServiceContainer services, string modelName)
        {
            var project = new Visuals.ModelDocument(services);
            var model = new Textures.FixedObjectDefinition(modelName, null, null, services);
            model.Coordinator = new ModelSession(model, services);
            project.AddModel(model.Coordinator);
            return project;
        }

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

        [Fact]
        public void SavedProjectReadsBack()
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
                Save(NewProject(services, "Widget"), libraryFile);
                var project = NewProject(services, "Model");
                project.GetObjectLibrary().LoadFromFile(libraryFile, null);
                var table = (Tables.BoundTable)((GalteZa.IDravoTra)project).Models[0].Tables.Create("Resources");
                table.GetModel().AddProperty(new LogExpressions.StringProperty("ResourceName"));
                foreach (var name in new[] { "Lathe", "Mill" })
                {
                    ((GalteZa.ITable)table).Rows.Create().Properties["ResourceName"].Value = name;
                }

                Save(project, file);
                var read = new Visuals.ModelDocument(services);
                ProjectInfo.DocumentReadResult result;
                using (var stream = Steps2.FileStreamOpener.OpenForRead(file))
                {
                    result = read.Read(stream, ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName(file), null, null, false, false, true, (GalteZa.Extensions.ModelAddInEnvironment)2);
                }

                Assert.True(result.IsSuccess());
                Assert.Empty(result.Warnings.Concat(result.Errors));
                Assert.Equal(project.GetProjectId(), read.GetProjectId());
                Assert.Equal(new[] { "Model" }, read.Sessions.Select(s => s.GetObjectDefinition().Name));
                var readTable = ((GalteZa.IDravoTra)read).Models["Model"].Tables["Resources"];
                Assert.Equal(new[] { "Lathe", "Mill" }, readTable.Rows.Select(r => r.Properties["ResourceName"].Value));
                Assert.Equal(1, read.GetObjectLibrary().Count);
                Assert.Equal("Parts", read.GetObjectLibrary()[1].Name);
                Assert.NotNull(read.GetObjectLibrary().FindObjectDefinitionByName("Widget"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SymbolPackageReadAsProjectFails()
        {
            var services = new Constraints.ServiceContainer();
            var package = new MemoryStream();
            using (var container = new ZipContainerFactory("Symbol").OpenContainerForWrite(package, Steps2.ContainerSigning.Unsigned))
            using (var writer = new StreamWriter(container.OpenMainStream()))
            {
                writer.Write("<Symbol />");
            }
            var document = new Visuals.ModelDocument(services);

            var result = document.Read(new MemoryStream(package.ToArray()), ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName("x.spfx"), null, null, false, false, true, (GalteZa.Extensions.ModelAddInEnvironment)2);

            Assert.False(result.IsSuccess());
            Assert.Single(result.Errors);
            Assert.Equal(0, document.GetModelCount());
        }
    }
}
