/*
 * Element instance that keeps its body as unparsed XML: each child node read is appended to a
 * string, and that string is written back verbatim as the body. Non-blank Type and ReadableType
 * attributes override the XML type names, which otherwise fall back to the base.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using App.Experiments;
using LogExpressions;
using Dorvetec.DorvetecEnums;
using Storage;
using Xml;

namespace Resources2
{
	internal class ElementInstance2: ModelElement
	{
		private string xmlQType;
		private string xmlReadableQType;

		public ElementInstance2(ElementDefinition2 controller, string name, ElementScope elementScope): base(controller, name, elementScope)
		{ }

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace model, ModelRun parent)
		{
			return new ElementRunSpace2(model, parent, this);
		}
		public override int IconIndex => -1;
	
		private string rawXml;
		protected override bool ReadWholeBodyFromXml(XmlReader reader, XmlReadContext readContext, string elementSelector)
		{
			// Reaching the end element named by the selector returns false and stops reading; any
			// other node is consumed by ReadOuterXml and appended, so several children are kept in
			// their original order.
			if (reader.Name == elementSelector && reader.NodeType == XmlNodeType.EndElement)
				return false;
			var newXml = reader.ReadOuterXml();
			if (rawXml == null)
				rawXml = newXml;
			else rawXml += newXml;
			return true;
		}
	
		protected override void WriteWholeBodyToXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
		{
			if (!String.IsNullOrWhiteSpace(rawXml))
				writer.WriteRaw(rawXml);
		}

		protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext readContext, Dictionary<string, string> attsDict)
		{
			// This class's attributes are read before the base reads its own.
			XmlFormatter.ReadBoolAttribute(reader, "Type", (val) => xmlQType = val);
			XmlFormatter.ReadBoolAttribute(reader, "ReadableType", (val) => xmlReadableQType = val);
			base.ReadAttributesFromXml(reader, readContext, attsDict);
		}

		protected override string XmlType
		{
			get
			{
				// A missing or whitespace-only Type attribute falls back to the base XmlType.
				if (!String.IsNullOrWhiteSpace(xmlQType))
					return xmlQType;
				return base.XmlType;
			}
		}

		protected override string ReadableXmlType
		{
			get
			{
				if (!String.IsNullOrWhiteSpace(xmlReadableQType))
					return xmlReadableQType;
                return base.ReadableXmlType;
			}
		}
    }
}
