/*
 * Saves a project whose model holds an ONNX network with braces in its name to a file in a
 * temporary folder, and expects the write to report no warnings.
 */
using System.IO;
using App.Experiments;
using Xunit;

namespace Tests.Engine
{
    // Saving a project whose model holds an ONNX neural network model.
    public class NeuralNetworkModelSaveTests
    {
        [Fact]
        public void OnnxModelWithBracesInItsNameSaves()
        {
            var services = new Constraints.ServiceContainer();
            var project = new Visuals.ModelDocument(services);
            var model = new Textures.FixedObjectDefinition("Model", null, null, services);
            model.Coordinator = new ModelSession(model, services);
            project.AddModel(model.Coordinator);
            // An empty ModelProto with an empty GraphProto is enough to build the network element.
            var network = new Experimentation.OnnxNeuralNetworkModel(model, new Onnx.ModelProto { Graph = new Onnx.GraphProto() });
            // Braces are part of the name under test.
            network.Name = "Demand{1}";
            model.GetFacilityHelper().Add(network);

            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The file extension comes from the registry, so GetFactoryForFileName can pick the
            // matching format factory.
            string file = Path.Combine(folder, "Plant" + ContainerFormatRegistry.SpfxExtension);
            Directory.CreateDirectory(folder);
            try
            {
                using (var stream = Steps2.FileStreamOpener.CreateForWrite(file, null))
                {
                    project.FileName = file;
                    var result = project.Write(stream, ContainerFormatRegistry.GetDefaultRegistry().GetFactoryForFileName(file), null, null, ProjectInfo.SaveMode.Default, null, true, false, null, Xml.ItemsDocumentWriter.ItemFlags.None);
                    // Any warning raised while writing the network would make this fail.
                    Assert.Empty(result.Warnings);
                }
            }
            finally
            {
                // The finally block removes the folder even when the write throws or the assertion
                // fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
