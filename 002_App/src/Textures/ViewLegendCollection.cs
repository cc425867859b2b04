using System.ComponentModel;
using App.Tools;
using Xml;

namespace Textures
{
    /// <summary>
    /// The view legends of a model view, written and read as one element of the view.
    /// </summary>
    internal class ViewLegendCollection : BindingList<ViewLegend>
    {
        public const string ViewLegendsElementName = "ViewLegends";

        private readonly NetworkModelView section;

        public ViewLegendCollection(NetworkModelView section)
        {
            this.section = section;
        }

        protected override object AddNewCore()
        {
            ViewLegend legend = new ViewLegend(this.section);
            this.Add(legend);
            return legend;
        }

        /// <summary>
        /// Writes nothing when there are no legends.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer, SymbolExportWriter context)
        {
            if (this.Count == 0)
            {
                return;
            }
            writer.WriteStartElement(ViewLegendsElementName);
            foreach (ViewLegend legend in this)
            {
                legend.WriteXml(writer, context);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the legends element into this collection; false when the reader is not on it.
        /// </summary>
        public bool ReadXml(System.Xml.XmlReader reader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, ViewLegendsElementName, null, (System.Xml.XmlReader legendReader) =>
            {
                ViewLegend legend = ViewLegend.FromXml(legendReader, context, this.section);
                if (legend != null)
                {
                    this.Add(legend);
                    return true;
                }
                return false;
            });
        }
    }
}
