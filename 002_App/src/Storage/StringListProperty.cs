/*
 * Defines the string list kind. Its repeating item is a plain String property definition with
 * expansion turned off, and its instances are ListObject objects. GetOrCreate returns the
 * definition held in the service container's Slot10, building it with the static factory delegate
 * when needed.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace Storage
{
    class StringListProperty : ModelElements.ListPropertyBase
    {
        public StringListProperty(Constraints.ServiceContainer context)
            : base("StringList", context)
        {

        }

        static readonly Func<Constraints.ServiceContainer, StringListProperty> NewStringListProperty = context => new StringListProperty(context);

        protected override Properties2.PropertyDefinition CreatePropertyDefinition()
        {
            Properties2.PropertyDefinition property = new Properties2.PropertyDefinition("String");
            property.SetSupportsExpansion(false);
            return property;
        }


        public override Bindings.ObjectInstance CreateInstance(string owningObject)
        {
            return new ListObject(this, owningObject);
        }


        public static StringListProperty GetOrCreate(Constraints.ServiceContainer context)
        {
            return context.GetOrCreateSlot<StringListProperty>(Constraints.ServiceContainer.ServiceSlot.Slot10, NewStringListProperty);
        }

    }
}
