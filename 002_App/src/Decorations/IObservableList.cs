/*
 * Disposable list that raises events on insert, move and remove. Remove returns an indexed item
 * reference, and Restore accepts such a reference.
 */
namespace Decorations
{
    internal interface IObservableList<T> : System.IDisposable
    {
        event System.EventHandler<IndexValueEventArgs<T>> Inserted;
        event System.EventHandler<ValueIndexEventArgs<T>> Moved;
        event System.EventHandler<SingleValueEventArgs<T>> Removed;
        /// <summary>
        /// Item count, used with GetAt for access by position.
        /// </summary>
        int Number { get; }
        T GetAt(int pos);
        void Move(T item, int newIndex);
        IndexedItemRef<T> Remove(T instance);
        void Restore(IndexedItemRef<T> instance);
    }
}
