namespace GalteZa
{
    /// <summary>
    /// Collection that callers can add items to and remove items from.
    /// </summary>
    public interface IMutableDorvetecCollection<T> : IDorvetecCollection<T>
    {
        T Create();

        bool Remove(T item);

        void RemoveAt(int index);

        void RemoveRange(int index, int count);

        void Clear();
    }
}
