/*
 * Keeps a property definition of unrecognised type by storing its whole XML element as a string
 * when read and writing that string back verbatim, so the element survives a load and save without
 * being interpreted.
 */
using System.Xml;
using Bindings;
using Properties2;
using Dorvetec.Containers;
using Xml;

namespace ModelElements
{
	[PropertyDefinitionName("MissingProperty")]
	internal class RawXmlPropertyDefinition: PropertyDefinition
	{
		public RawXmlPropertyDefinition(string name): base(name)
		{
        }

		public override PropertyInstance CreateInstance(TableRow row)
		{
			return new RawXmlElement(this, row);
		}

		protected override void ReadFromXml(XmlReader reader, XmlReadContext readContext, ContextFlags flags, INameValidator nameValidator)
		{
			ReadDefinitionFromXml(reader, readContext, flags, nameValidator);
			// ReadOuterXml takes the current element with its markup and children and moves the
			// reader past it; it runs after ReadDefinitionFromXml, from wherever that call leaves
			// the reader.
			rawXml = reader.ReadOuterXml();
		}
		
		private string rawXml;
		public override void WriteToXml(XmlWriter writer, ItemsDocumentWriter documentWriter, ContextFlags flags)
		{
			writer.WriteRaw(rawXml);
		}
	}
}
