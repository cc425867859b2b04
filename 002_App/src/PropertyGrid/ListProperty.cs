using Bindings;
using Properties2;

namespace PropertyGrid
{
    /// <summary>
    /// Property whose value names a list of the given list type.
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionName("TypedListProperty")]
    internal class ListProperty : ModelElements.ListTypedPropertyBase
    {
        private Dorvetec.ListType listType;

        public ListProperty(string name, Dorvetec.ListType listType) : base(name)
        {
            this.listType = listType;
            DataFormat = Dorvetec.DataFormat.List;
        }

        /// <summary>
        /// Used when a saved model names the property; the list type is read from its attributes.
        /// </summary>
        public ListProperty(string name) : this(name, Dorvetec.ListType.Object)
        {
        }

        public override Dorvetec.ListType ListType => listType;

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new CollectionReference(this, row);
        }

        protected override void WriteXmlAttributes(System.Xml.XmlWriter writer, Xml.ItemsDocumentWriter documentWriter, ContextFlags context)
        {
            writer.WriteAttributeString("ListType", listType.ToString());
        }

        protected override void ReadXmlAttributes(System.Xml.XmlReader reader, Xml.XmlReadContext readContext, ContextFlags context)
        {
            if (System.Enum.TryParse(reader.GetAttribute("ListType"), out Dorvetec.ListType value))
                listType = value;
        }

        public override string GetGridObjectClassName() => listType + "ListProperty";

        public override string GetGridObjectDescription() => Description;
    }
}
