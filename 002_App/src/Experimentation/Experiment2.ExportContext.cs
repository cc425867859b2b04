using System.Xml;

namespace Experimentation
{
    internal sealed partial class Experiment2
    {
        /// <summary>
        /// What WriteXml hands to the writers of its parts: the XML writer and the document writer
        /// of the project being saved.
        /// </summary>
        private sealed class ExportContext
        {
            public XmlWriter Writer;

            public Xml.ItemsDocumentWriter DocumentWriter;

            /// <summary>
            /// Writes one experiment parameter; parameters that are not the engine's own carry
            /// nothing to save and are skipped.
            /// </summary>
            public void Write(GalteZa.IExperimentParameter parameter)
            {
                (parameter as Localization.ExperimentParameterBase)?.WriteXml(Writer);
            }

            /// <summary>
            /// Writes one scenario with its values; instances that are not scenarios are skipped.
            /// </summary>
            public void Write(Bindings.ObjectInstance instance)
            {
                (instance as ScenarioInstance)?.WriteScenario(Writer, DocumentWriter);
            }
        }
    }
}
