/*
 * Defines the object list kind. Its repeating item is an Object reference with expansion turned
 * off, and its instances are ObjectList2 objects. GetOrCreate returns the definition held in the
 * service container's Slot12, building it with the static factory delegate when needed.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace Storage
{
    class ObjectListProperty : ModelElements.ListPropertyBase
    {
        public ObjectListProperty(Constraints.ServiceContainer context)
            : base("ObjectList", context)
        {

        }

        static readonly Func<Constraints.ServiceContainer, ObjectListProperty> NewObjectListProperty = context => new ObjectListProperty(context);

        protected override Properties2.PropertyDefinition CreatePropertyDefinition()
        {
            ModelElements.ObjectReferenceProperty property = new ModelElements.ObjectReferenceProperty("Object");
            property.SetSupportsExpansion(false);
            // This is the only list kind here that marks its item required. The transporter list
            // sets the item to not required, and the node and string lists leave the default.
            property.RequiredValue = true;
            return property;
        }

        public override Bindings.ObjectInstance CreateInstance(string owningObject)
        {
            return new ObjectList2(this, owningObject);
        }


        public static ObjectListProperty GetOrCreate(Constraints.ServiceContainer context)
        {
            return context.GetOrCreateSlot<ObjectListProperty>(Constraints.ServiceContainer.ServiceSlot.Slot12, NewObjectListProperty);
        }


    }
}
