using System.Linq;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The object definition of that name among the libraries of the project this model
        /// belongs to (the same list the object type choices are offered from), or null when the
        /// model has no project or no library holds the name. Libraries still loading are searched
        /// only with includePartiallyLoaded. The caller attaches the result to the model
        /// (GetQueryHelper().ResolveDefinition) or looks up the model's own reference to it
        /// (FindDefinitionFor).
        /// </summary>
        public ObjectDefinition FindLibraryDefinition(string name, bool includePartiallyLoaded)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            global::Recording.LibraryCollection libraries = Coordinator?.Project?.GetObjectLibrary();
            if (libraries == null)
            {
                return null;
            }
            return libraries.ListOfAll<ObjectDefinition>(false, includePartiallyLoaded).FirstOrDefault(definition => definition.Name == name);
        }
    }
}
