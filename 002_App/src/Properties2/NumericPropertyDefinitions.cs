/*
 * Registers two numeric property factories, "RealProperty" and "IntegerProperty", each creating a
 * NumericProperty with the matching data type. The getter builds a new list on every access.
 */
namespace Properties2
{
    using AllocationModel;
    using ModelElements;
    using Dorvetec.DorvetecEnums;
    using System.Collections.Generic;

    internal class NumericPropertyDefinitions : IFactoryList
    {
        /// <summary>
        /// The interface member returns the same freshly built list as the public property.
        /// </summary>
        List<FactoryEntry> IFactoryList.Factories => PropertyDefinitions;

        #region PropertyDefinitions
        public List<FactoryEntry> PropertyDefinitions
        {
            get
            {
                var items = new List<FactoryEntry>();

                var item = new FactoryEntry();
                item.EntryName = "RealProperty";
                item.EntryCreator = name => new NumericProperty(name, NumericDataType.Real); // Real
                items.Add(item);

                item = new FactoryEntry();
                item.EntryName = "IntegerProperty";
                item.EntryCreator = name => new NumericProperty(name, NumericDataType.Integer); // Integer
                items.Add(item);

                return items;
            }
        }
        #endregion
    }
}
