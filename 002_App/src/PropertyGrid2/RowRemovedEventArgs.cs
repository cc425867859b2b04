using System;

namespace PropertyGrid2
{
    /// <summary>
    /// A grid object was removed from a grid collection; Item is null when several went at once.
    /// </summary>
    internal class RowRemovedEventArgs : EventArgs
    {
        public RowRemovedEventArgs(IGridObject item)
        {
            Item = item;
        }

        public IGridObject Item { get; }
    }
}
