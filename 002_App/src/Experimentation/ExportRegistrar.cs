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
    /// An add-in replenishment policy type as a definition: its property group holds the policy's properties, and each instance (a ReplenishmentPolicyAdapter) holds one choice of values.
    /// </summary>
    internal class ExportRegistrar : ObjectDefinition
    {
        private readonly IReplenishmentPolicyDefinition definition;

        public ExportRegistrar(IReplenishmentPolicyDefinition definition, ServiceContainer services) : base(definition.Name, services)
        {
            this.definition = definition;
            SetDescription(definition.Description);
            // The add-in fills this definition's root property group with the properties its
            // replenishment policy reads.
            definition.DefineSchema(propertyGroup);
        }

        public IReplenishmentPolicyDefinition GetDefinition()
        {
            return definition;
        }

        public Guid GetIdentifier()
        {
            return definition.UniqueID;
        }

        /// <summary>
        /// Creates the add-in's replenishment policy over the values of one instance's property row.
        /// </summary>
        public IReplenishmentPolicy GetReplenishmentPolicy(TableRow values)
        {
            return definition.CreateReplenishmentPolicy((IPropertyReaders)values);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new Visuals.ReplenishmentPolicyAdapter(this, name);
        }

        /// <summary>
        /// Stores the replenishment policy definitions loaded from the add-in folders for these services and
        /// drops the wrappers built over the previous list.
        /// </summary>
        public static void Register(ServiceContainer services, IReplenishmentPolicyDefinitions definitions)
        {
            services.SetSlot(ServiceContainer.ServiceSlot.Slot27, new Registry(definitions));
        }

        /// <summary>
        /// One wrapper per loaded definition, in load order; empty when nothing was registered.
        /// </summary>
        public static List<ExportRegistrar> GetAll(ServiceContainer services)
        {
            var registry = services?.GetSlot<Registry>(ServiceContainer.ServiceSlot.Slot27);
            return registry == null ? new List<ExportRegistrar>() : registry.GetWrappers(services);
        }

        /// <summary>
        /// Names of the loaded replenishment policys, in load order.
        /// </summary>
        public static List<string> GetNames(ServiceContainer services)
        {
            return GetAll(services).ConvertAll(registrar => registrar.Name);
        }

        /// <summary>
        /// The first loaded replenishment policy whose name matches, ignoring case; null when the name is empty
        /// or none matches.
        /// </summary>
        public static ExportRegistrar FindByName(string name, ServiceContainer services)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return GetAll(services).Find(registrar => string.Equals(registrar.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static ExportRegistrar FindById(Guid identifier, ServiceContainer services)
        {
            return GetAll(services).Find(registrar => registrar.GetIdentifier() == identifier);
        }

        /// <summary>
        /// The registered list and the wrappers over it, built on first use and then reused so a
        /// definition keeps one wrapper (and its property group) for the life of the registration.
        /// </summary>
        private class Registry
        {
            private readonly IReplenishmentPolicyDefinitions definitions;
            private List<ExportRegistrar> wrappers;

            public Registry(IReplenishmentPolicyDefinitions definitions)
            {
                this.definitions = definitions;
            }

            public List<ExportRegistrar> GetWrappers(ServiceContainer services)
            {
                lock (this)
                {
                    if (wrappers == null)
                    {
                        var built = new List<ExportRegistrar>();
                        for (int i = 0; definitions != null && i < definitions.Count; i++)
                        {
                            var definition = definitions[i];
                            if (definition != null)
                                built.Add(new ExportRegistrar(definition, services));
                        }
                        wrappers = built;
                    }
                    return new List<ExportRegistrar>(wrappers);
                }
            }
        }
    }
}
