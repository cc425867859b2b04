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
    /// An add-in selection rule type as a definition: its property group holds the rule's properties, and each instance (a SelectionRuleAdapter) holds one choice of values.
    /// </summary>
    internal class ScheduleRegistrar : ObjectDefinition
    {
        private readonly ISelectionRuleDefinition definition;

        public ScheduleRegistrar(ISelectionRuleDefinition definition, ServiceContainer services) : base(definition.Name, services)
        {
            this.definition = definition;
            SetDescription(definition.Description);
            // The add-in fills this definition's root property group with the properties its
            // selection rule reads.
            definition.DefineSchema(propertyGroup);
        }

        public ISelectionRuleDefinition GetDefinition()
        {
            return definition;
        }

        public Guid GetIdentifier()
        {
            return definition.UniqueID;
        }

        /// <summary>
        /// Creates the add-in's rule over the values of one instance's property row.
        /// </summary>
        public ISelectionRule CreateSelectionRule(TableRow values)
        {
            return definition.CreateRule((IPropertyReaders)values);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new Visuals.SelectionRuleAdapter(this, name);
        }

        /// <summary>
        /// Stores the selection rule definitions loaded from the add-in folders for these services and
        /// drops the wrappers built over the previous list.
        /// </summary>
        public static void Register(ServiceContainer services, ISelectionRuleDefinitions definitions)
        {
            services.SetSlot(ServiceContainer.ServiceSlot.Slot25, new Registry(definitions));
        }

        /// <summary>
        /// One wrapper per loaded definition, in load order; empty when nothing was registered.
        /// </summary>
        public static List<ScheduleRegistrar> GetAll(ServiceContainer services)
        {
            var registry = services?.GetSlot<Registry>(ServiceContainer.ServiceSlot.Slot25);
            return registry == null ? new List<ScheduleRegistrar>() : registry.GetWrappers(services);
        }

        /// <summary>
        /// Names of the loaded selection rules, in load order.
        /// </summary>
        public static List<string> GetNames(ServiceContainer services)
        {
            return GetAll(services).ConvertAll(registrar => registrar.Name);
        }

        /// <summary>
        /// The first loaded selection rule whose name matches, ignoring case; null when the name is empty
        /// or none matches.
        /// </summary>
        public static ScheduleRegistrar FindByName(string name, ServiceContainer services)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return GetAll(services).Find(registrar => string.Equals(registrar.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static ScheduleRegistrar FindById(Guid identifier, ServiceContainer services)
        {
            return GetAll(services).Find(registrar => registrar.GetIdentifier() == identifier);
        }

        /// <summary>
        /// Selection rules are looked up in the services of the model that owns the property.
        /// </summary>
        public static ScheduleRegistrar Find(string name, Storage.ObjectDefinition model)
        {
            return FindByName(name, model?.Context);
        }

        /// <summary>
        /// The registered list and the wrappers over it, built on first use and then reused so a
        /// definition keeps one wrapper (and its property group) for the life of the registration.
        /// </summary>
        private class Registry
        {
            private readonly ISelectionRuleDefinitions definitions;
            private List<ScheduleRegistrar> wrappers;

            public Registry(ISelectionRuleDefinitions definitions)
            {
                this.definitions = definitions;
            }

            public List<ScheduleRegistrar> GetWrappers(ServiceContainer services)
            {
                lock (this)
                {
                    if (wrappers == null)
                    {
                        var built = new List<ScheduleRegistrar>();
                        for (int i = 0; definitions != null && i < definitions.Count; i++)
                        {
                            var definition = definitions[i];
                            if (definition != null)
                                built.Add(new ScheduleRegistrar(definition, services));
                        }
                        wrappers = built;
                    }
                    return new List<ScheduleRegistrar>(wrappers);
                }
            }
        }
    }
}
