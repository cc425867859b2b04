/*
 * Defines an object-reference property, registered as "LinkProperty", that accepts only link
 * objects. References resolve against the link element definition obtained from the services.
 * Instances are OutboundLinkProperty objects, and the property grid shows a localized class name
 * and description.
 */
using Dorvetec.Containers;
using GalteZa;
using GalteZa.Extensions;

namespace Storage
{
    [PropertyDefinitionName("LinkProperty")]
    class LinkPropertyDefinition : ModelElements.ObjectReferenceProperty
    {
        public LinkPropertyDefinition(string name)
            : base(name, Dorvetec.DorvetecEnums.ValidObjectType.Link)
        {

        }

        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow owningObject)
        {
            return new OutboundLinkProperty(this, owningObject);
        }

        protected override Hosting.ElementDefinition ElementReferenceValueTypeCore
        {

            get { return Nodes.LinkElement.GetOrCreate(Services); }
        }

        public override string GetGridObjectClassName()
        {

            return Localization.ResourceStrings.LinkPropertyClassName();

        }

        public override string GetGridObjectDescription()
        {

            return Localization.ResourceStrings.LinkPropertyClassDescription();

        }
    }
}
