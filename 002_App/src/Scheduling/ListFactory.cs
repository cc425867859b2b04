/*
 * Creates a ChunkedList while the static UseChunkedList flag is set, otherwise a plain List; only
 * later calls see a change.
 */
using System.Collections.Generic;

namespace Scheduling
{
    static class ListFactory
    {
        public static bool UseChunkedList = false;
        public static IList<T> CreateList<T>()
        {
            if (UseChunkedList)
            {
                return new ChunkedList<T>();
            }
            else
            {
                return new List<T>();
            }
        }
    }
}
