/*
 * Keeps a section informed of list edits: new views are created tied to it, inserts report the
 * item and position, removals report the removed item.
 */
namespace Decorations
{
    using App.Tools;
    using System.ComponentModel;
    using Textures;

    class NamedViewBindingList : BindingList<NamedView>
    {
        private readonly NetworkModelView section;

        public NamedViewBindingList(NetworkModelView section)
        {
            this.section = section;
        }

        protected override object AddNewCore()
        {
            // Add goes through InsertItem, so a view made by AddNew is also reported with
            // OnViewAdded.
            var newItem = new NamedView(section);
            this.Add(newItem);
            return newItem;
        }

        protected override void InsertItem(int position, NamedView value)
        {
            base.InsertItem(position, value);
            section.OnViewAdded(value, position);
        }

        protected override void RemoveItem(int itemIndex)
        {
            // The item is taken before removal because afterwards the index holds the next item or
            // is out of range.
            NamedView victim = this[itemIndex];
            base.RemoveItem(itemIndex);
            section.OnViewChanged(victim);
        }
    }
}
