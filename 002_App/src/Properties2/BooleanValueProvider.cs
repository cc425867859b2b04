/*
 * Supplies the fixed choice list for boolean properties: GetValuesUnder ignores both the stored
 * definition and its argument and returns a new array of "False" and "True" on every call.
 */
using System;
using System.Collections.Generic;

namespace Properties2
{
    class BooleanValueProvider : global::AllocationModel.IValueLookup
    {
        private readonly global::Storage.BooleanPropertyDefinition definition;

        public BooleanValueProvider(global::Storage.BooleanPropertyDefinition propertyDefinition)
        {
            definition = propertyDefinition;
        }

        public string[] GetValuesUnder(global::Storage.ObjectDefinition objectDefinition)
        {
            return new List<String>()
            {
                "False",
                "True"
            }.ToArray();
        }
    }
}
