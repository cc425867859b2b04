using System.Collections.Generic;

namespace GalteZa
{
    /// <summary>
    /// Read-only, indexed collection of API objects.
    /// </summary>
    public interface IDorvetecCollection<T> : IEnumerable<T>
    {
        int Count { get; }

        T this[int index] { get; }
    }
}
