/*
 * Lists the names that can be chosen under an object definition. Bound table names come first,
 * followed by repeating property definitions, then table-valued properties, then sequence
 * properties. Each block is sorted on its own before it is appended, and when a default string was
 * supplied it goes at the very front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AllocationModel;
using ModelElements;
using Properties2;
using Tables;

namespace ValueProviders
{
    internal class ColumnNameProvider : IValueLookup
    {
        readonly string useNull;
        public ColumnNameProvider(string defaultString)
        {
            this.useNull = defaultString;
        }
        public string[] GetValuesUnder(Storage.ObjectDefinition definition)
        {
            // A null definition gives null, not an empty array.
            if (definition == null)
                return null;

            List<string> allValues = new List<string>();
            foreach (BoundTable mod in definition.GetScheduleHelper())
            {
                allValues.Add(mod.Name);
            }
            // Sorting happens per block, not across the whole list. For example, tables "b" and
            // "a" with repeating property "c" give a, b, c, and a later block's "a" would still
            // come after "c".
            allValues.Sort();

            List<string> toolTables = new List<string>();
            foreach (PropertyDefinition extendedBy in definition.GetRootPropertyGroup().GetDefinitionCursor())
            {
                if (extendedBy is RepeatingPropertyDefinition)
                {
                    toolTables.Add(extendedBy.Name);
                }
            }
            toolTables.Sort();
            allValues.AddRange(toolTables);

            List<string> toolTablesWithUnits = new List<string>(definition.GetRootPropertyGroup().GetPropertyList().Where(q => q is TableDefinition2).Select(q => q.Name));
            toolTablesWithUnits.Sort();
            allValues.AddRange(toolTablesWithUnits);

            List<string> toolTablesWithUnitsAndIndex = new List<string>(definition.GetRootPropertyGroup().GetPropertyList().Where(q => q is SequencePropertyDefinition).Select(q => q.Name));
            toolTablesWithUnitsAndIndex.Sort();
            allValues.AddRange(toolTablesWithUnitsAndIndex);

            // The default string is inserted after sorting, so it always comes first. No name is
            // removed as a duplicate.
            if (useNull != null)
                allValues.Insert(0, useNull);

            return allValues.ToArray();
        }
    }
}
