/*
 * Builds a sorted list of the rate table names held by a definition's behavior helper, for use as
 * a choice list, with an optional placeholder entry first.
 */
namespace Calendars
{
    using AllocationModel;
    using System;
    using System.Collections.Generic;

    internal class RateTableNameValues : IValueLookup
    {
        public RateTableNameValues(string nullString)
        {
            this.nullString = nullString;
        }

        /// <summary>
        /// Returns null for a null definition. Names are sorted before the placeholder is inserted,
        /// so the placeholder comes first whatever its text.
        /// </summary>
        public string[] GetValuesUnder(Storage.ObjectDefinition definition)
        {
            if (definition == null)
            {
                return null;
            }
            List<string> values = new List<string>();
            foreach (RateTable table in definition.GetBehaviorHelper())
            {
                values.Add(table.Name);
            }
            values.Sort();
            if (this.nullString != null)
            {
                values.Insert(0, this.nullString);
            }
            return values.ToArray();
        }

        private string nullString;
    }
}
