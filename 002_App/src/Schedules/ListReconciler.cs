using System;
using System.Collections.Generic;

namespace Schedules
{
    /// <summary>
    /// This is not the traditional Matching algorithm. It tries to match as many items as possible going 
    /// and if there are mismatches, it will consume as new and remove the unused. This algorithm will eliminate 
    /// the need to refresh every object that is contained in the collection when something changes.
    /// </summary>
    internal class ListReconciler
    {
        public delegate bool MatchPredicate<TItem, TData>(TItem item, TData data);
        public delegate void ItemUpdater<TItem, TData>(TItem item, TData data);
        public delegate TItem ItemFactory<TItem, TData>(TData data);

        /// <typeparam name="T">Associated Data Type</typeparam>
        /// <typeparam name="D">Native Type</typeparam>
        public static void Reconcile<T, D>(IList<T> instanceList, IList<D> dataList, MatchPredicate<T, D> matches, ItemFactory<T, D> create, ItemUpdater<T, D> update)
        {
            // For each data item, the index of the first not yet taken instance that matches it, or -1.
            // Each instance is matched to at most one data item.
            int[] matchIndexes = new int[dataList.Count];
            bool[] taken = new bool[instanceList.Count];
            for (int dataIndex = 0; dataIndex < dataList.Count; dataIndex++)
            {
                matchIndexes[dataIndex] = -1;
                for (int instanceIndex = 0; instanceIndex < instanceList.Count; instanceIndex++)
                {
                    T candidate = instanceList[instanceIndex];
                    if (!taken[instanceIndex] && candidate is T item && matches(item, dataList[dataIndex]))
                    {
                        matchIndexes[dataIndex] = instanceIndex;
                        taken[instanceIndex] = true;
                        break;
                    }
                }
            }

            // Taken as a snapshot before writing, because writing into instanceList in place would
            // overwrite items that later positions still need.
            List<T> originalItems = new List<T>(instanceList);

            for (int index = 0; index < dataList.Count; index++)
            {
                // The list grows one slot at a time so that the index assignment below is always
                // in range.
                if (index >= instanceList.Count)
                    instanceList.Add(default(T));
                if (matchIndexes[index] != -1)
                {
                    instanceList[index] = originalItems[matchIndexes[index]];
                    T current = instanceList[index];
                    if (current is T item)
                        update(item, dataList[index]);
                }
                else
                    instanceList[index] = create(dataList[index]);
            }

            // Instances beyond the data count are removed from the end; unmatched originals that
            // are shifted there are dropped without any callback.
            while (instanceList.Count > dataList.Count)
                instanceList.RemoveAt(instanceList.Count - 1);
        }
    }
}
