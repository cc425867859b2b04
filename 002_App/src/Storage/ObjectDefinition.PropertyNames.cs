namespace Storage
{
    using System;
    using System.Collections.Generic;
    using Properties2;

    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The names of this definition's properties (its root property group, in order) that
        /// <paramref name="match"/> accepts; all of them when it is null. Value lists offer them as
        /// references to a property of the object holding the value.
        /// </summary>
        public IEnumerable<string> GetPropertyNames(Predicate<PropertyDefinition> match)
        {
            Bindings.ContextFlags group = GetRootPropertyGroup();
            if (group == null)
                yield break;
            foreach (PropertyDefinition property in group.GetProperties())
            {
                if (property != null && (match == null || match(property)))
                    yield return property.Name;
            }
        }
    }
}
