/*
 * Builds the choice list for a policy property from all ExportRegistrar names in the given
 * services.
 */
using Experimentation;
using Storage;
using AllocationModel;
namespace Bindings
{
    internal class PolicyValueProvider : IValueLookup
    {
        private readonly string nullText;
        private readonly Constraints.ServiceContainer services;
        public PolicyValueProvider(string nullText, Constraints.ServiceContainer services)
        {
            this.nullText = nullText;
            this.services = services;
        }
        public string[] GetValuesUnder(Storage.ObjectDefinition definition)
        {
            var list = ExportRegistrar.GetNames(services);
            list.Sort();
            // When the null text is set, it goes first; with "None" and names B, A the result is
            // None, A, B.
            if (nullText != null)
            {
                list.Insert(0, nullText);
            }
            return list.ToArray();
        }
    }
}
