/*
 * Serves as the common base for list-kind object definitions. The constructor attaches a hidden,
 * optional repeating "ListData" property, and each subclass's CreatePropertyDefinition supplies
 * that property's single item definition. ReadList picks the list kind from the current XML
 * element's name and asks the owning definition to create a list of that kind. The new list then
 * loads itself from the element.
 */
using System.Xml;
using GalteZa;
using GalteZa.Extensions;

namespace ModelElements
{
    abstract class ListPropertyBase : Bindings.ObjectDefinition
    {
        public ListPropertyBase(string name, Constraints.ServiceContainer context)
            : base(name, context)
        {
            // CreatePropertyDefinition is abstract and is called from this constructor. A subclass
            // override therefore runs before the subclass's own constructor body, so it must not
            // rely on anything that body sets up.
            RepeatingPropertyDefinition property = new RepeatingPropertyDefinition("ListData", this);
            property.Definitions.Add(this.CreatePropertyDefinition());
            base.GetRootPropertyGroup().Add(property);
            property.RequiredValue = false;
            property.SetLocalVisible(false, base.GetRootPropertyGroup());
        }

        protected abstract Properties2.PropertyDefinition CreatePropertyDefinition();

        public override bool IsJustAFactory
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// For example, an element named "NodeList" creates a list through CreateNodeList(null) and
        /// loads it. An unrecognised or null name leaves the list null, skips LoadFromXml, logs a
        /// localized warning that includes the name, and returns null.
        /// </summary>
        public static ObjectList ReadList(XmlReader reader, Xml.XmlReadContext context, Storage.ObjectDefinition definition)
        {
            ObjectList list = null;
            string name = reader.Name;
            string str = name;
            if (str != null)
            {
                if (!(str == "StringList"))
                {
                    if (str == "NodeList")
                    {
                        list = definition.CreateNodeList(null);
                    }
                    else if (str == "ObjectList")
                    {
                        list = definition.CreateObjectList(null);
                    }
                    else if (str == "TransporterList")
                    {
                        list = definition.CreateTransporterList(null);
                    }
                }
                else
                {
                    list = definition.CreateStringList(null);
                }
            }
            if (list != null)
            {
                list.LoadFromXml(reader, context, definition);
            }
            if (list == null)
            {
                context.AddWarning(string.Format(Localization.ResourceStrings.LoadWarningCouldNotLoadListType(), name), null);
            }
            return list;
        }
    }
}
