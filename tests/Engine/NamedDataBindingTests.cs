/*
 * Reads a NamedDataBinding back from hand-written XML and checks that per-column exporter settings
 * reach the right table column. Each test builds a document with one model whose table Orders has
 * the real state column Finished. It then creates a GridDataExporter named Exp1 and passes it to
 * ReadBinding in the importer item list. The two tests pass Orders in different argument positions
 * of ReadBinding and check the same Header value on Finished.
 */
using System.IO;
using GalteZa;
using Xunit;

namespace Tests.Engine
{
    // Saved data bindings read back.
    public class NamedDataBindingTests
    {
        // An export binding read with only a binding manager (no table) whose XML holds settings
        // for a state column loads, and the state column gets its settings.
        [Fact]
        public void BindingReadWithOnlyAManagerLoadsStateColumnSettings()
        {
            var services = new Constraints.ServiceContainer();
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var document = new Visuals.ModelDocument(services);
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            document.AddModel(definition.Coordinator);
            // Models[0] is the model just added to the document, seen through IModel so that
            // tables can be created on it.
            IModel model = ((IDravoTra)document).Models[0];
            // The column name Finished must match the ColumnName attribute in the XML for the
            // settings to land on it.
            var orders = (Tables.BoundTable)model.Tables.Create("Orders");
            ((ITable)orders).StateColumns.AddRealColumn("Finished");
            var exporter = new ModelElements.GridDataExporter(System.Guid.NewGuid(), definition.Coordinator.GetObjectDefinition(), services);
            // The exporter's name is the same text as the XML's ExporterName attribute.
            exporter.Name = "Exp1";
            string xml = "<NamedDataBinding ExporterName=\"Exp1\"><ExporterStateColumnSettings ColumnName=\"Finished\">"
                + "<AddInPropertyValues><AddInPropertyValue Name=\"Header\" Value=\"Done\" Type=\"String\" /></AddInPropertyValues>"
                + "</ExporterStateColumnSettings></NamedDataBinding>";
            Descriptors.NamedDataBinding binding;
            using (var reader = System.Xml.XmlReader.Create(new StringReader(xml)))
            {
                // MoveToContent skips any declaration or whitespace and leaves the reader on the
                // NamedDataBinding element before ReadBinding starts.
                reader.MoveToContent();
                // Orders goes in the fifth argument with null in the fourth. "Exporter" and the
                // one-item exporter array are passed along, and both out values are discarded.
                binding = Descriptors.NamedDataBinding.ReadBinding(reader, new Xml.XmlReadContext(services), null, orders, "Exporter", new[] { (Properties2.ImporterItem)exporter }, out _, out _);
            }

            // Looks up the binding of the Finished column and reads its Header setting, which the
            // XML set to "Done".
            Assert.Equal("Done", binding.GetColumnBinding(orders.GetColumnByName("Finished")).ColumnSettings.GetValues()["Header"]);
        }

        // A general column whose name is empty (a log expression renamed to nothing) is saved
        // without a ColumnName; the binding still loads, with the settings of its other columns.
        [Fact]
        public void BindingWithSettingsForAnUnnamedGeneralColumnLoads()
        {
            var services = new Constraints.ServiceContainer();
            Definitions.SingletonStepDefinition<Steps.DelayStepDefinition>.LoadStepList(services);
            var document = new Visuals.ModelDocument(services);
            var definition = new Textures.FixedObjectDefinition("Model", null, null, services);
            definition.Coordinator = new App.Experiments.ModelSession(definition, services);
            document.AddModel(definition.Coordinator);
            IModel model = ((IDravoTra)document).Models[0];
            var orders = (Tables.BoundTable)model.Tables.Create("Orders");
            ((ITable)orders).StateColumns.AddRealColumn("Finished");
            var exporter = new ModelElements.GridDataExporter(System.Guid.NewGuid(), definition.Coordinator.GetObjectDefinition(), services);
            exporter.Name = "Exp1";
            // The general column element has no ColumnName attribute and comes before the state
            // column element, so reading must get past it to reach Finished.
            string xml = "<NamedDataBinding ExporterName=\"Exp1\"><ExporterGeneralColumnSettings>"
                + "<AddInPropertyValues><AddInPropertyValue Name=\"Header\" Value=\"Other\" Type=\"String\" /></AddInPropertyValues>"
                + "</ExporterGeneralColumnSettings><ExporterStateColumnSettings ColumnName=\"Finished\">"
                + "<AddInPropertyValues><AddInPropertyValue Name=\"Header\" Value=\"Done\" Type=\"String\" /></AddInPropertyValues>"
                + "</ExporterStateColumnSettings></NamedDataBinding>";
            Descriptors.NamedDataBinding binding;
            using (var reader = System.Xml.XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                // Here Orders goes in the fourth argument and null in the fifth, the reverse of
                // the previous test.
                binding = Descriptors.NamedDataBinding.ReadBinding(reader, new Xml.XmlReadContext(services), orders, null, "Exporter", new[] { (Properties2.ImporterItem)exporter }, out _, out _);
            }

            // Finished still gets "Done", so the unnamed general column did not stop the settings
            // after it from loading.
            Assert.Equal("Done", binding.GetColumnBinding(orders.GetColumnByName("Finished")).ColumnSettings.GetValues()["Header"]);
        }
    }
}
