/*
 * Keeps a property's XML element verbatim: reading stores the reader's whole current element as a
 * string, and writing emits that string unchanged, so the content is never parsed.
 */
using System.Collections.Generic;

namespace ModelElements
{
    internal class RawXmlElement : Properties2.PropertyInstance
    {
        private string _sourceXml;

        #region Constructors
        public RawXmlElement(RawXmlPropertyDefinition xmlNode, Bindings.TableRow descriptor) : base(xmlNode, descriptor)
        {
        }
        #endregion

        #region Methods
        public override void ReadFromXml(System.Xml.XmlReader xmlReader, Xml.XmlReadContext parent)
        {
            // ReadOuterXml also moves the reader past this element, so the caller resumes at
            // whatever follows it.
            _sourceXml = xmlReader.ReadOuterXml();
        }

        public override void WriteToXml(System.Xml.XmlWriter writer, Xml.ItemsDocumentWriter parent, System.Collections.Generic.HashSet<string> elementswitoutXmlns)
        {
            writer.WriteRaw(_sourceXml);
        }

        public override bool ShouldWriteOutToXMLUnder(Bindings.ContextFlags subelementPropertyName, Xml.ItemsDocumentWriter parent)
        {
            // Returns true for every flag and writer, so this element is always written.
            return true;
        }
        #endregion
    }
}
