using Constraints;
using StringExtensions = ComponentExtensions.StringExtensions;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Properties2
{
    /// <summary>
    /// A lookup that knows one definition, by its name (case is ignored).
    /// </summary>
    internal class SingleDefinitionLookup : IDefinitionLookup
    {
        private readonly ObjectDefinition definition;

        public SingleDefinitionLookup(ObjectDefinition definition)
        {
            this.definition = definition;
        }

        public ObjectDefinition GetDefinitionByName(string name)
        {
            // A null definition matches no name, so every lookup returns null.
            if (definition != null && StringExtensions.IsSameIgnoreCaseAlt(definition.Name, name))
            {
                return definition;
            }
            return null;
        }

        public string GetReferenceNameForDefinition(ObjectDefinition item)
        {
            // Only the held definition yields its name; any other item gives null.
            if (definition != null && item == definition)
            {
                return definition.Name;
            }
            return null;
        }
    }
}
