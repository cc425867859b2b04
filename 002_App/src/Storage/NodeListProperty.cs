/*
 * Defines the node list kind. Its repeating item is a Node property with expansion turned off, and
 * its instances are NodeList2 objects. GetOrCreate returns the definition held in the service
 * container's Slot11, building it with the static factory delegate when needed.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace Storage
{
    class NodeListProperty : ModelElements.ListPropertyBase
    {
        public NodeListProperty(Constraints.ServiceContainer context)
            : base("NodeList", context)
        {

        }

        static readonly Func<Constraints.ServiceContainer, NodeListProperty> NewNodeListProperty = context => new NodeListProperty(context);

        protected override Properties2.PropertyDefinition CreatePropertyDefinition()
        {
            Definitions.NodePropertyDefinition property = new Definitions.NodePropertyDefinition("Node");
            property.SetSupportsExpansion(false);
            return property;
        }

        public override Bindings.ObjectInstance CreateInstance(string owningObject)
        {
            return new NodeList2(this, owningObject);
        }


        public static NodeListProperty GetOrCreate(Constraints.ServiceContainer context)
        {
            return context.GetOrCreateSlot<NodeListProperty>(Constraints.ServiceContainer.ServiceSlot.Slot11, NewNodeListProperty);
        }


    }
}
