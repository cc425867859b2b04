/*
 * Lists the values an external node property may take under one object definition. These are node
 * instance names and the names of the definition's external node properties, each group sorted
 * separately, with the null string first when one is set.
 */
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;

namespace Properties2
{
    class ExternalNodeValueProvider : AllocationModel.IValueLookup
    {
        private string nullValue;

        public ExternalNodeValueProvider(string nullString)
        {
            nullValue = nullString;
        }

        public string[] GetValuesUnder(Storage.ObjectDefinition definition)
        {
            // A null definition gives null, not an empty array.
            if (definition == null)
            {
                return null;
            }
            List<string> names = new List<string>();
            foreach (ModelElements.ExternalNodeElement externalNode in definition.Nodes)
            {
                names.Add(externalNode.InstanceName);
            }
            names.Sort();
            // Only properties whose exact type is ExternalNodeProperty qualify; subclasses do not.
            // Example: nodes B and A and property P give the null string, A, B, P.
            List<string> propertyNames = new List<string>(definition.GetPropertyNames(property => property.GetType() == typeof(ModelElements.ExternalNodeProperty)));
            propertyNames.Sort();
            names.AddRange(propertyNames);
            if (nullValue != null)
            {
                names.Insert(0, nullValue);
            }
            return names.ToArray();
        }
    }
}
