using System;

namespace Decorations
{
    /// <summary>
    /// Provides event data that carries a single item.
    /// </summary>
    internal class SingleValueEventArgs<T0> : EventArgs
    {
        // Fields
        private T0 item;

        // Methods
        public SingleValueEventArgs(T0 value)
        {
            this.item = value;
        }

        /// <summary>
        /// Gets the item carried by the event.
        /// </summary>
        /// <returns>A T0 representing the item.</returns>
        public T0 GetItem()
        {
            return this.item;
        }
    }
    
    /// <summary>
    /// Provides event data that carries an item and a count.
    /// </summary>
    internal class ValueIndexEventArgs<T0> : EventArgs
    {
        // Fields
        private T0 item;
        /// <summary>
        /// Holds the count passed in by the raiser; the class itself gives it no meaning beyond
        /// storing it.
        /// </summary>
        private int oldCount;

        // Methods
        public ValueIndexEventArgs(T0 itemToClear, int count)
        {
            item = itemToClear;
            oldCount = count;
        }

        /// <summary>
        /// Gets the item carried by the event.
        /// </summary>
        /// <returns>A T0 representing the item.</returns>
        public T0 GetItem()
        {
            return item;
        }

        /// <summary>
        /// Gets the count carried by the event.
        /// </summary>
        /// <returns>The count carried by the event.</returns>
        public int GetOldCount()
        {
            return this.oldCount;
        }
    }
    
    /// <summary>
    /// Provides event data that carries an index and an item.
    /// </summary>
    internal class IndexValueEventArgs<T0> : EventArgs
    {
        // Fields
        private int index;
        private T0 item;

        // Methods
        public IndexValueEventArgs(int itemIndex, T0 value)
        {
            index = itemIndex;
            item = value;
        }

        /// <summary>
        /// Gets the index of the item.
        /// </summary>
        /// <returns>The index of the item.</returns>
        public int GetIndex()
        {
            return this.index;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <returns>A T0 representing the item.</returns>
        public T0 GetItem()
        {
            return item;
        }
    }
    
    /// <summary>
    /// Holds an item together with its owning <see cref="IObservableList{T0}"/> and its index.
    /// </summary>
    internal class IndexedItemRef<T0>
    {
        // Fields
        private IObservableList<T0> owner;
        private T0 item;
        /// <summary>
        /// Index where the item is being inserted in the owning list, as given by the raiser; it is
        /// not checked against the list.
        /// </summary>
        private int index;

        // Methods
        internal IndexedItemRef(IObservableList<T0> list, T0 itemBeingInserted, int atIndex)
        {
            owner = list;
            item = itemBeingInserted;
            this.index = atIndex;
        }

        /// <summary>
        /// Gets the owning collection.
        /// </summary>
        /// <returns>A <see cref="IObservableList{T0}"/> representing the owning collection.</returns>
        internal IObservableList<T0> GetOwner()
        {
            return owner;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <returns>A T0 representing the item.</returns>
        internal T0 GetItem()
        {
            return item;
        }

        /// <summary>
        /// Gets the index of the item.
        /// </summary>
        /// <returns>An Int32 representing the index of the item.</returns>
        internal int GetIndex()
        {
            return this.index;
        }
    }
}
