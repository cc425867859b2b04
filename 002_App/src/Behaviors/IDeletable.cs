using System.Xml;
using App.Geometry;
using App.Tools;

namespace Behaviors
{
    /// <summary>
    /// An item of a drawing that can be deleted, copied and cut: it deletes itself through a change
    /// tracker and writes and reads itself as XML.
    /// </summary>
    internal interface IDeletable
    {
        void Delete(ChangeTracker context);
        void WriteToXml(XmlWriter writer, SymbolExportWriter context);
        void ReadFromXml(XmlReader reader, Xml.XmlReadContext context);
    }
}
