using System.Collections.Generic;

namespace App.Collections
{
    /// <summary>
    /// This class holds a flattened list of object definitions.
    /// </summary>
    internal class NamedItemList : List<Bindings.ObjectDefinition>
    {
        /// <summary>
        /// This method returns the item with the given name.
        /// </summary>
        /// <param name="Name">The name to look for</param>
        /// <returns>The object in question</returns>
        public Bindings.ObjectDefinition FindByName(string Name)
        {
            // The first match wins, so duplicate names are resolved by list order; null comes back
            // when nothing matches.
            foreach (Bindings.ObjectDefinition item in this)
            {
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(Name, item.Name))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// This method accepts an item without storing it.
        /// </summary>
        /// <param name="pin">The item</param>
#pragma warning disable CA1822 // Mark members as static
        public void AddItem(Bindings.ObjectDefinition pin)
        {
        }
    }
}
