/*
 * Passes every IGridObject query through to a wrapped object unchanged, except that each item in
 * the tree list it produces is marked hidden before being returned. Inner() gives callers the
 * wrapped object itself.
 */
using PropertyGrid;
using PropertyGrid2;
using Bindings;

namespace Properties2
{
    internal class GridObjectWrapper : IGridObject
    {
        private readonly IGridObject inner;

        public GridObjectWrapper(IGridObject inner)
        {
            this.inner = inner;
        }

        public IGridObject Inner()
        {
            return this.inner;
        }

        public string GetGridObjectClassName()
        {
            return this.inner.GetGridObjectClassName();
        }

        public string GetGridObjectDescription()
        {
            return this.inner.GetGridObjectDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return this.inner.GetGridObjectInstanceName();
        }

        public TreeItemList GetGridPropertyItemList(TreeItemList items, ObjectDefinition definition)
        {
            // The inner object builds the list first; SetHidden(true) is then applied to every
            // item it returned.
            TreeItemList result = this.inner.GetGridPropertyItemList(items, definition);
            foreach (TreeItem item in result)
                item.SetHidden(true);
            return result;
        }
    }
}
