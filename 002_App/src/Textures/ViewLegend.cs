using System.Collections.Generic;
using System.Linq;
using App.Tools;
using Xml;

namespace Textures
{
    /// <summary>
    /// A legend of a model view: a named list of its named views, shown when its hot key is
    /// pressed. The views are kept by name and looked up again when the view's named views change.
    /// </summary>
    internal class ViewLegend
    {
        public const string ViewLegendElementName = "ViewLegend";
        private const string EntryElementName = "View";

        private readonly NetworkModelView section;
        private readonly List<string> viewNames = new List<string>();
        private List<NamedView> views = new List<NamedView>();

        public ViewLegend(NetworkModelView section)
        {
            this.section = section;
        }

        public string Name { get; set; }

        public string HotKey { get; set; }

        public IList<string> ViewNames => this.viewNames;

        /// <summary>
        /// The named views the legend lists, in its order; names with no view are left out.
        /// </summary>
        public IList<NamedView> Views => this.views;

        /// <summary>
        /// Looks the listed names up again among the section's named views.
        /// </summary>
        public void Refresh()
        {
            IList<NamedView> available = this.section.Views();
            this.views = this.viewNames
                .Select(name => available.FirstOrDefault(view => view.Name == name))
                .Where(view => view != null)
                .ToList();
        }

        public void WriteXml(System.Xml.XmlWriter writer, SymbolExportWriter context)
        {
            writer.WriteStartElement(ViewLegendElementName);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", this.Name);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "HotKey", this.HotKey);
            foreach (string name in this.viewNames)
            {
                writer.WriteStartElement(EntryElementName);
                XmlFormatter.WriteAttribute(writer, "Name", name);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a legend written by WriteXml; null when the reader is not on one.
        /// </summary>
        public static ViewLegend FromXml(System.Xml.XmlReader reader, XmlReadContext context, NetworkModelView section)
        {
            if (reader.Name != ViewLegendElementName)
            {
                return null;
            }
            ViewLegend legend = new ViewLegend(section);
            XmlFormatter.ReadSimpleElement(reader, ViewLegendElementName, (System.Xml.XmlReader attributes) =>
            {
                XmlFormatter.ReadBoolAttribute(attributes, "Name", (string value) => legend.Name = value);
                XmlFormatter.ReadBoolAttribute(attributes, "HotKey", (string value) => legend.HotKey = value);
            }, (System.Xml.XmlReader body) => XmlFormatter.ReadSimpleElement(body, EntryElementName, (System.Xml.XmlReader entry) =>
                XmlFormatter.ReadBoolAttribute(entry, "Name", (string value) => legend.viewNames.Add(value)), null));
            legend.Refresh();
            return legend;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
