/*
 * Recycles QueueEntry objects through a free list chained by each entry's next link, so Acquire
 * reuses the most recently released entry before allocating a new one.
 */
#nullable disable
using App.Experiments;
using Routing;

namespace Recording
{
	internal class EntryPool<T> : IEntryPool where T : class
	{
		private QueueEntry<T> freeList;

		public QueueEntry<T> Acquire(T item)
		{
			QueueEntry<T> entry;
			if (freeList == null)
			{
				entry = new QueueEntry<T>();
			}
			else
			{
				entry = freeList;
				freeList = entry.GetNext();
				// Clears the links left over from the free list so the entry comes out detached.
				entry.SetPrevious((QueueEntry<T>)null);
				entry.SetNext((QueueEntry<T>)null);
			}
			entry.SetItem(item);
			return entry;
		}

		public void Release(QueueEntry<T> entry)
		{
			entry.Reset();
			entry.SetNext(freeList);
			freeList = entry;
		}
	}
}
