using System;
using System.Collections.Generic;

namespace Properties2
{
    /// <summary>
    /// Values offered for a list reference property (<see cref="ModelElements.ListTypedPropertyBase"/>):
    /// the names of the lists of the model whose kind is the property's list type, sorted.
    /// </summary>
    internal class TypedListValueProvider : AllocationModel.IValueLookup
    {
        private readonly ModelElements.ListTypedPropertyBase property;

        public TypedListValueProvider(ModelElements.ListTypedPropertyBase property)
        {
            this.property = property;
        }

        public string[] GetValuesUnder(Storage.ObjectDefinition definition)
        {
            var names = new List<string>();
            if (definition == null)
                return names.ToArray();
            foreach (ModelElements.ObjectList list in definition.GetProcessHelper())
            {
                if (list.ListType == property.ListType)
                    names.Add(list.InstanceName);
            }
            names.Sort(StringComparer.CurrentCultureIgnoreCase);
            return names.ToArray();
        }
    }
}
