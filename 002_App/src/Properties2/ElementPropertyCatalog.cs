/*
 * Registers two factories named ElementProperty and NetworkProperty. Both create
 * ElementReferenceProperty, and the second restricts it to NetworkElement. The list is rebuilt on
 * every access.
 */
using System.Collections.Generic;
using AllocationModel;
using App.Inventory;
using LogExpressions;

namespace Properties2
{
    class ElementPropertyCatalog : IFactoryList
    {
        #region Implementation of IFactoryList
        List<FactoryEntry> IFactoryList.Factories => ElementProperties;

        public List<FactoryEntry> ElementProperties
        {
            get
            {
                var values = new List<FactoryEntry>();
                values.Add(new FactoryEntry { EntryName = "ElementProperty", EntryCreator = a => new ElementReferenceProperty(a) });
                values.Add(new FactoryEntry { EntryName = "NetworkProperty", EntryCreator = a => new ElementReferenceProperty(a , typeof(NetworkElement)) });
                return values;
            }
        }
        #endregion
    }
}
