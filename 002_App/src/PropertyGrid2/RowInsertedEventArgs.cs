using System;

namespace PropertyGrid2
{
    /// <summary>
    /// A grid object was inserted into a grid collection at Index.
    /// </summary>
    internal class RowInsertedEventArgs : EventArgs
    {
        public RowInsertedEventArgs(IGridObject item, int index)
        {
            Item = item;
            Index = index;
        }

        public IGridObject Item { get; }

        public int Index { get; }
    }
}
