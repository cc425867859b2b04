using Constraints;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Properties2
{
    /// <summary>
    /// Looks definitions up in several lookups in turn; the first lookup that knows a name or a
    /// definition answers, so earlier lookups shadow later ones.
    /// </summary>
    internal class CompositeDefinitionLookup : IDefinitionLookup
    {
        private readonly IDefinitionLookup[] lookups;

        public CompositeDefinitionLookup(IDefinitionLookup[] lookups)
        {
            this.lookups = lookups ?? new IDefinitionLookup[0];
        }

        public ObjectDefinition GetDefinitionByName(string name)
        {
            foreach (IDefinitionLookup lookup in lookups)
            {
                ObjectDefinition definition = lookup?.GetDefinitionByName(name);
                if (definition != null)
                {
                    return definition;
                }
            }
            return null;
        }

        public string GetReferenceNameForDefinition(ObjectDefinition definition)
        {
            foreach (IDefinitionLookup lookup in lookups)
            {
                string name = lookup?.GetReferenceNameForDefinition(definition);
                if (name != null)
                {
                    return name;
                }
            }
            return null;
        }
    }
}
