using System;

namespace PropertyGrid2
{
    /// <summary>
    /// Two grid objects of a grid collection changed places.
    /// </summary>
    internal class RowsSwappedEventArgs : EventArgs
    {
        public RowsSwappedEventArgs(int firstIndex, int secondIndex)
        {
            FirstIndex = firstIndex;
            SecondIndex = secondIndex;
        }

        public int FirstIndex { get; }

        public int SecondIndex { get; }
    }
}
