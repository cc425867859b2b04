/*
 * Stores items in a list of fixed-capacity chunks, so no single backing array grows past the size
 * set by MaxChunkBytes. Every chunk except the last is kept full, which lets the indexer, Insert
 * and RemoveAt find an element by dividing its index by chunkSize: the quotient picks the chunk
 * and the remainder picks the slot. Add fills the last chunk and opens a new one when it is full,
 * Insert pushes each full chunk's last element into the next chunk, and RemoveAt pulls the first
 * element of each later chunk back. The element total is kept in count instead of being summed
 * over the chunks.
 */
using Scheduling;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Scheduling
{
    class ChunkedList<T> : IList<T>
    {
        int count;
        readonly int chunkSize;
        const int MaxChunkBytes = 84936; // Large object heap starts from 85,000 bytes

        readonly List<List<T>> chunks;

        public ChunkedList(int sizePerList = 0)
        {
            // Calculate maximum size based on struct size if not explicitly set 
            if (sizePerList < 1)
            {
                int structSize = GetElementSize(typeof(T));
                // With the default sizing, an int element measures 4 bytes, so a chunk holds 84936
                // / 4 - 1 = 21233 items; the Max keeps at least one item per chunk for very large
                // elements.
                sizePerList = Math.Max(1, MaxChunkBytes / structSize - 1);
            }
            chunkSize = sizePerList;
            // The first chunk is created up front so Add can always read chunks[^1] without
            // checking for an empty chunk list.
            chunks = new List<List<T>>() { new List<T>(chunkSize) };
        }

        static int GetElementSize(Type type)
        {
            // A nullable counts as twice its underlying type, DateTime as the size of a ulong and
            // string as one pointer; other types go to Marshal.SizeOf.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                return GetElementSize(type.GetGenericArguments()[0]) * 2;
            if (type == typeof(DateTime))
                return Marshal.SizeOf(typeof(ulong));
            if (type == typeof(string))
                return IntPtr.Size;
            return Marshal.SizeOf(type);
        }

        public IEnumerator<T> GetEnumerator() => chunks.SelectMany(_ => _).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Add(T item)
        {
            var last = chunks[^1];
            if (last.Count == chunkSize)
            {
                last = new List<T>(chunkSize);
                chunks.Add(last);
            }
            last.Add(item);
            Count++;
        }
        public void Clear()
        {
            // All chunks but the first are dropped and the first is emptied, which restores the
            // one-chunk starting state that Add relies on.
            while (chunks.Count > 1)
                chunks.RemoveAt(1);

            chunks[0].Clear();
            Count = 0;
        }
        public bool Contains(T item) => chunks.Any(_ => _.Contains(item));
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies min(Count, array.Length - arrayIndex) items through the indexer; with Count
            // 5, array length 4 and arrayIndex 1, three items land at positions 1 to 3.
            for (int i = Count, j = arrayIndex; j < array.Length && j - arrayIndex < i; j++)
                array[j] = this[j - arrayIndex];
        }
        public bool Remove(T item)
        {
            int offset = 0;
            foreach (var list in chunks)
            {
                // The removal goes through RemoveAt so the following chunks are shifted back and
                // every chunk but the last stays full.
                int itemIndex = list.IndexOf(item);
                if (itemIndex != -1)
                {
                    RemoveAt(offset + itemIndex);
                    return true;
                }
                // Adding a whole chunkSize for each chunk gives the right offset only because the
                // chunks before a match are full.
                offset += chunkSize;
            }
            return false;
        }

        public int Count
        {
            get => count;
            private set => count = value;
        }

        public bool IsReadOnly => false;

        public int IndexOf(T item)
        {
            // Each chunk reports its first match as a global position or -1, and Max keeps the
            // largest, so the result comes from the highest-numbered chunk that holds the item.
            int index = chunks.Select((_, i) =>
            {
                var listIndex = _.IndexOf(item);
                if (listIndex != -1)
                    return listIndex + i * chunkSize;

                return listIndex;
            }).Max();
            if (0 > index)
                return -1;
            return index;
        }

        bool Insert(List<T> list, int index, T item, out T remainder)
        {
            // When the chunk is full, its last element is taken out before the insert and handed
            // back in remainder, and the method returns true so the caller carries it on.
            remainder = list.Count > 0 ? list[^1] : default;
            bool carry = false;
            if (list.Count == chunkSize)
            {
                list.RemoveAt(list.Count - 1);
                carry = true;
            }
            list.Insert(index, item);
            return carry;
        }
        public void Insert(int index, T item)
        {
            int listIndex = index / chunkSize;
            int itemIndex = index % chunkSize;
            // Appending at Count when every chunk is full needs a fresh chunk, because listIndex
            // then equals chunks.Count.
            if (index == Count && listIndex == chunks.Count)
                chunks.Add(new List<T>(chunkSize));
            var list = chunks[listIndex];

            var carry = Insert(list, itemIndex, item, out var remainder);
            listIndex++;

            // The carried element moves into position 0 of each following full chunk; if the last
            // chunk also overflows, the element starts a new chunk.
            while (listIndex < chunks.Count && carry)
            {
                list = chunks[listIndex];
                carry = Insert(list, 0, remainder, out remainder);
                listIndex++;
            }

            if (carry)
                chunks.Add(new List<T>() { remainder });

            Count++;
        }
        public void RemoveAt(int index)
        {
            if (index >= Count)
                throw new IndexOutOfRangeException();
            int listIndex = index / chunkSize;
            chunks[listIndex].RemoveAt(index % chunkSize);
            // Moving the head of each later chunk back restores the rule that only the last chunk
            // can be partly filled; an emptied last chunk is removed, but the first chunk is
            // always kept.
            for (int i = listIndex + 1; i < chunks.Count; i++)
            {
                chunks[i - 1].Add(chunks[i][0]);
                chunks[i].RemoveAt(0);
            }
            if (chunks.Count > 1 && chunks[^1].Count == 0)
                chunks.RemoveAt(chunks.Count - 1);
            Count--;
        }

        public T this[int index]
        {
            get
            {
                // Only the upper bound is checked here; a negative index reaches the List<T>
                // indexer, which throws its own exception.
                if (index >= Count)
                    throw new IndexOutOfRangeException();
                return chunks[index / chunkSize][index % chunkSize];
            }
            set
            {
                if (index >= Count)
                    throw new IndexOutOfRangeException();
                chunks[index / chunkSize][index % chunkSize] = value;
            }
        }
    }
}
