using System;

namespace GalteZa.Extensions
{
    public interface ITravelSteeringBehaviorDefinition
    {
        Guid UniqueID { get; }
        ITravelSteeringBehavior CreateTravelSteeringBehavior(IPropertyReaders properties, ITravelSteeringBehaviorCreationContext context);
        string Description { get; }
        string Name { get; }
        /// <summary>
        /// Declares the property schema. Creation later receives property readers rather than raw
        /// values.
        /// </summary>
        void DefineSchema(IPropertyDefinitions propertyDefinitions);
    }
}
