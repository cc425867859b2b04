/*
 * Base for step objects that keep their configuration as text rather than parsing it. The Type and
 * ReadableType attributes are stored as strings, and the Properties element is stored verbatim and
 * written back unchanged as the body. ReadableTypeName falls back to the base when its attribute
 * is blank, while TypeName has no fallback.
 */
using System;
using System.Xml;
using Constraints;
using Resources2;
using Xml;

namespace PropertyGrid
{
    abstract class StepDefinitionBase<TDefinition>: Definitions.SeededDefinitionBase<TDefinition> where TDefinition: Definitions.SingletonStepDefinition<TDefinition>
	{
        private string propertiesXml;
        private string typeName;
        private string readableTypeName;

        public StepDefinitionBase(string name, ServiceContainer model): base(name, model)
        { }

        /// <summary>
        /// Null until a Type attribute is read.
        /// </summary>
        protected override string TypeName => typeName;

        protected override string ReadableTypeName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(readableTypeName))
                    return readableTypeName;
                return base.ReadableTypeName;
            }
        }

        protected override void WriteBodyToXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
        {
            if (!String.IsNullOrWhiteSpace(propertiesXml))
                writer.WriteRaw(propertiesXml);
        }

        protected override void ReadAttributesFromXml(XmlReader reader)
        {
            // The callbacks store the attribute values as strings; these attributes are read
            // before the base reads its own.
            XmlFormatter.ReadBoolAttribute(reader, "Type", val => typeName = val);
            XmlFormatter.ReadBoolAttribute(reader, "ReadableType", val => readableTypeName = val);
            base.ReadAttributesFromXml(reader);
        }

        protected override bool ReadBodyFromXml(XmlReader reader, XmlReadContext readContext)
        {
            // Only a Properties element is consumed; any other returns false and is left for the
            // caller. If several appear, the last one read is the one kept.
            if (reader.Name == "Properties")
            {
                propertiesXml = reader.ReadOuterXml();
                return true;
            }
            return false;
        }
    }
}
