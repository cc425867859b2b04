using App.Geometry;
using Storage;
using Visuals;

namespace App.Tools
{
    /// <summary>
    /// A further drawing of a definition, kept as its tertiary context beside the view and the
    /// external drawing. It is written inside its own element, after the view, and only when it
    /// holds anything.
    /// </summary>
    internal class XmlExtension : ModelContext
    {
        public const string ElementName = "Extension";

        public XmlExtension(ObjectDefinition definition, IVisualAssigner assigner)
            : base(definition, assigner)
        {
        }

        public bool HasXMLToWrite => this.Items().Count > 0;
    }
}
