namespace Experimentation
{
    using System;
    using System.Collections.Generic;
    using AddInLoading;
    using Bindings;
    using Constraints;
    using GalteZa;
    using GalteZa.Extensions;

    /// <summary>
    /// An add-in travel steering behavior type as a definition: its property group holds the behavior's properties, and each instance (a TravelSteeringAdapter) holds one choice of values.
    /// </summary>
    internal class ImportRegistrar : ObjectDefinition
    {
        private readonly ITravelSteeringBehaviorDefinition definition;

        public ImportRegistrar(ITravelSteeringBehaviorDefinition definition, ServiceContainer services) : base(definition.Name, services)
        {
            this.definition = definition;
            SetDescription(definition.Description);
            // The add-in fills this definition's root property group with the properties its
            // travel steering behavior reads.
            definition.DefineSchema(propertyGroup);
        }

        public ITravelSteeringBehaviorDefinition GetDefinition()
        {
            return definition;
        }

        public Guid GetIdentifier()
        {
            return definition.UniqueID;
        }

        /// <summary>
        /// Creates the add-in's steering behavior over the values of one instance's property row.
        /// </summary>
        public ITravelSteeringBehavior CreateSteeringBehavior(TableRow values, ITravelSteeringBehaviorCreationContext context)
        {
            return definition.CreateTravelSteeringBehavior((IPropertyReaders)values, context);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new Visuals.TravelSteeringAdapter(this, name);
        }

        /// <summary>
        /// Stores the travel steering behavior definitions loaded from the add-in folders for these services and
        /// drops the wrappers built over the previous list.
        /// </summary>
        public static void Register(ServiceContainer services, ITravelSteeringDefinitions definitions)
        {
            services.SetSlot(ServiceContainer.ServiceSlot.Slot26, new Registry(definitions));
        }

        /// <summary>
        /// One wrapper per loaded definition, in load order; empty when nothing was registered.
        /// </summary>
        public static List<ImportRegistrar> GetAll(ServiceContainer services)
        {
            var registry = services?.GetSlot<Registry>(ServiceContainer.ServiceSlot.Slot26);
            return registry == null ? new List<ImportRegistrar>() : registry.GetWrappers(services);
        }

        /// <summary>
        /// Names of the loaded travel steering behaviors, in load order.
        /// </summary>
        public static List<string> GetNames(ServiceContainer services)
        {
            return GetAll(services).ConvertAll(registrar => registrar.Name);
        }

        /// <summary>
        /// The first loaded travel steering behavior whose name matches, ignoring case; null when the name is empty
        /// or none matches.
        /// </summary>
        public static ImportRegistrar FindByName(string name, ServiceContainer services)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return GetAll(services).Find(registrar => string.Equals(registrar.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static ImportRegistrar FindById(Guid identifier, ServiceContainer services)
        {
            return GetAll(services).Find(registrar => registrar.GetIdentifier() == identifier);
        }

        /// <summary>
        /// The registered list and the wrappers over it, built on first use and then reused so a
        /// definition keeps one wrapper (and its property group) for the life of the registration.
        /// </summary>
        private class Registry
        {
            private readonly ITravelSteeringDefinitions definitions;
            private List<ImportRegistrar> wrappers;

            public Registry(ITravelSteeringDefinitions definitions)
            {
                this.definitions = definitions;
            }

            public List<ImportRegistrar> GetWrappers(ServiceContainer services)
            {
                lock (this)
                {
                    if (wrappers == null)
                    {
                        var built = new List<ImportRegistrar>();
                        for (int i = 0; definitions != null && i < definitions.Count; i++)
                        {
                            var definition = definitions[i];
                            if (definition != null)
                                built.Add(new ImportRegistrar(definition, services));
                        }
                        wrappers = built;
                    }
                    return new List<ImportRegistrar>(wrappers);
                }
            }
        }
    }
}
