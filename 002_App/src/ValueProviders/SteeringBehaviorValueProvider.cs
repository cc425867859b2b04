/*
 * Builds the choices for a steering behavior property: the registered behavior names from the
 * service container, sorted, with the null string put first when one is set.
 */
using System.Collections.Generic;

using AllocationModel;
using Constraints;
using Experimentation;
using Storage;

namespace ValueProviders
{
    /// <summary>
    /// Provides the sorted names of the available steering behaviors, led by the null string.
    /// </summary>
    internal class SteeringBehaviorValueProvider : IValueLookup
    {
        private readonly string nullString;
        private readonly ServiceContainer services;

        public SteeringBehaviorValueProvider(string nullString, ServiceContainer services)
        {
            this.nullString = nullString;
            this.services = services;
        }

        public string[] GetValuesUnder(ObjectDefinition definition)
        {
            List<string> names = ImportRegistrar.GetNames(services);
            // Sorting comes before the insert so the null string stays at index 0, e.g. [B, A]
            // with "None" gives [None, A, B].
            names.Sort();
            if (nullString != null)
            {
                names.Insert(0, nullString);
            }
            return names.ToArray();
        }
    }
}
