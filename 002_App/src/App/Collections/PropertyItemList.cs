using System;
using System.ComponentModel;

namespace App.Collections
{
    /// <summary>
    /// Binding list that raises a change notification before an item is removed
    /// </summary>
    internal class PropertyItemList : BindingList<Recording.EventDefinition>
    {
        /// <summary>
        /// Method to remove
        /// </summary>
        /// <param name="index">Index of what we are trying to remove</param>
        protected override void RemoveItem(int index)
        {
            var removing = this[index];
            // The notification is raised while the item is still in the list, so handlers can
            // still read it at its index, for example to record it for undo.
            OnListChanged(new Buffers.RowChangedArgs(removing, index));
            base.RemoveItem(index);
        }
    }
}
