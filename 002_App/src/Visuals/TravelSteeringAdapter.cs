/*
 * Lets an import registrar build a travel steering behavior from the edited property group and a
 * creation context from the caller, and report its identifier.
 */
using Experimentation;
using GalteZa.Extensions;
using System;
using Tables;
using Storage;

namespace Visuals
{
    internal class TravelSteeringAdapter : RulePropertyEditor
    {
        internal TravelSteeringAdapter(ImportRegistrar registrar, string name) : base(registrar, name)
        {
        }

        public ITravelSteeringBehavior CreateSteeringBehavior(ITravelSteeringBehaviorCreationContext context)
        {
            // The same cast rule applies: definition must be an ImportRegistrar.
            return ((object)definition as ImportRegistrar).CreateSteeringBehavior(propertyGroup, context);
        }

        public Guid GetBehaviorId()
        {
            return ((object)definition as ImportRegistrar).GetIdentifier();
        }
    }
}
