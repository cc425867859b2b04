/*
 * Defines the transporter list kind. Its repeating item is a Transporter property that may be left
 * empty, and its instances are TransporterList objects. GetOrCreate returns the definition held in
 * the service container's Slot13, using the static factory delegate to build it when needed.
 */
using System;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec;
using Definitions;

namespace Resources2
{
    class TransporterListProperty : ModelElements.ListPropertyBase
    {
        public TransporterListProperty(Constraints.ServiceContainer context)
            : base("TransporterList", context)
        {


        }

        static readonly Func<Constraints.ServiceContainer, TransporterListProperty> NewTransporterListProperty = context => new TransporterListProperty(context);

        protected override Properties2.PropertyDefinition CreatePropertyDefinition()
        {
            TransporterPropertyDefinition property = new TransporterPropertyDefinition("Transporter");
            property.RequiredValue = false;
            return property;
        }

        public override Bindings.ObjectInstance CreateInstance(string owningObject)
        {
            return new Definitions.TransporterList(this, owningObject);
        }

        public static TransporterListProperty GetOrCreate(Constraints.ServiceContainer context) 
        {
            return context.GetOrCreateSlot<TransporterListProperty>(Constraints.ServiceContainer.ServiceSlot.Slot13, NewTransporterListProperty);
        }

    }
}
