/*
 * Keeps QueueEntry items in a doubly linked list with head, tail and a running count, and places
 * new entries according to the queue's ranking rule. Insert finds the slot with FindPosition,
 * while InsertAt, InsertBefore and InsertAfter link next to an explicit anchor. Every insert and
 * removal adjusts the count and sets or clears the entry's owning queue. Drain installs a new
 * ranking and returns every entry to the shared EntryPool, and it is the only way the ranking
 * changes.
 */
#nullable disable
using App.Experiments;
using Definitions;
using Localization;
using Recording;
using Dorvetec.DorvetecEnums;
using Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	internal class EntryQueue<T> : IEnumerable<QueueEntry<T>>, IEnumerable where T : class
	{
		/// <summary>
		/// Set only by the state-based constructor; it stays null when the queue is built from a
		/// pool alone.
		/// </summary>
		public readonly QueueState<T> Simulation;

		internal readonly EntryPool<T> Pool;

		private QueueRanking ranking;

		private int count;

		private QueueEntry<T> head;

		private QueueEntry<T> tail;

		public EntryQueue(EntryPool<T> pool)
		{
			Pool = pool;
		}

		public EntryQueue(QueueState<T> state)
		{
			Simulation = state;
			// The pool is looked up by item type from the run context, and the as cast leaves Pool
			// null if that pool is not an EntryPool<T>, which is why Drain releases with a null
			// check.
			Pool = state.GetRunSpace().GetRunContext().GetPool(typeof(T)) as EntryPool<T>;
		}

		public void Drain(QueueRanking newRanking)
		{
			// The ranking only changes here, and the queue is emptied right afterwards, so no
			// entry is ever left ordered under an old rule.
			SetRanking(newRanking);
			while (head != null)
			{
				QueueEntry<T> entry = RemoveHead();
				Pool?.Release(entry);
			}
		}

		public QueueRanking Ranking()
		{
			return ranking;
		}

		private void SetRanking(QueueRanking value)
		{
			ranking = value;
		}

		public int Count()
		{
			return count;
		}

		private void SetCount(int value)
		{
			count = value;
		}

		public QueueEntry<T> Head()
		{
			return head;
		}

		public QueueEntry<T> Tail()
		{
			return tail;
		}

		public QueueEntry<T> FindByRunSpace(ObjectRunSpace runSpace)
		{
			if (head == null)
			{
				return null;
			}
			using (EntryEnumerator enumerator = CreateEnumerator())
			{
				while (enumerator.MoveNext())
				{
					QueueEntry<T> entry = enumerator.Current;
					if (entry.AssociatedObjectRunSpace == runSpace)
					{
						return entry;
					}
				}
			}
			return null;
		}

		public QueueEntry<T> GetAt(int index)
		{
			// An out-of-range index returns null instead of throwing, and so does any index on an
			// empty queue.
			if (index < 0 || index > Count() - 1)
			{
				return null;
			}
			QueueEntry<T> entry;
			// Walks from whichever end is nearer. With 10 entries, index 7 exceeds 5, so the walk
			// starts at the tail and steps back twice (9 to 7).
			if (index > Count() / 2)
			{
				entry = tail;
				for (int i = Count() - 1; i > index; i--)
				{
					entry = entry.GetPrevious();
				}
			}
			else
			{
				entry = head;
				for (int j = 0; j < index; j++)
				{
					entry = entry.GetNext();
				}
			}
			return entry;
		}

		/// <summary>
		/// Returns the entry the new one should follow, or null to put it at the head. FIFO appends
		/// after the tail and LIFO prepends, while value rankings scan backward from the tail.
		/// </summary>
		public QueueEntry<T> FindPosition(double rank)
		{
			if (head == null)
			{
				return null;
			}
			double direction = 1d;
			switch (Ranking())
			{
			case QueueRanking.FirstInFirstOut:
				return tail;
			case QueueRanking.LastInFirstOut:
				return null;
			case QueueRanking.LargestValueFirst:
				direction = -1d;
				break;
			}
			// With smallest-first ranks 1,3,5 and a new rank 3, the scan passes 5 (3-5 < 0) and
			// stops at the existing 3, so equal ranks keep arrival order. Largest-first flips the
			// sign, so rank 4 among 5,3,1 lands after 5.
			for (QueueEntry<T> entry = tail; entry != null; entry = entry.GetPrevious())
			{
				if ((rank - entry.GetRank()) * direction >= 0d)
				{
					return entry;
				}
			}
			// Reached when every entry must come after the new one, so Insert makes it the new
			// head.
			return null;
		}

		public void Insert(QueueEntry<T> entry, double rank)
		{
			int current = Count();
			SetCount(current + 1);
			entry.SetQueue(this);
			// The rank argument is stored as the entry time; placement below uses the entry's own
			// GetRank value instead.
			entry.SetEntryTime(rank);
			if (head == null)
			{
				head = entry;
				tail = entry;
				return;
			}
			QueueEntry<T> position = FindPosition(entry.GetRank());
			if (position != null)
			{
				entry.SetPrevious(position);
				entry.SetNext(position.GetNext());
				position.SetNext(entry);
				if (entry.GetNext() != null)
				{
					entry.GetNext().SetPrevious(entry);
				}
				if (position == tail)
				{
					tail = entry;
				}
			}
			else
			{
				entry.SetNext(head);
				if (head != null)
				{
					head.SetPrevious(entry);
				}
				head = entry;
			}
		}

		/// <summary>
		/// Index 0 links the entry at the head. Any other index links it directly after the entry
		/// at index-1, so it ends up at position index. An index past the end makes GetAt return
		/// null and InsertBefore throw.
		/// </summary>
		public void InsertAt(QueueEntry<T> entry, int index, double rank)
		{
			if (index == 0)
			{
				if (head == null)
				{
					head = entry;
					tail = entry;
				}
				else
				{
					entry.SetNext(head);
					head.SetPrevious(entry);
					head = entry;
				}
				int current = Count();
				SetCount(current + 1);
				entry.SetQueue(this);
				entry.SetEntryTime(rank);
			}
			else
			{
				InsertBefore(entry, GetAt(index - 1), rank);
			}
		}

		/// <summary>
		/// Links the entry immediately after the anchor and makes it the new tail when the anchor
		/// was the tail; a null anchor throws.
		/// </summary>
		public void InsertBefore(QueueEntry<T> entry, QueueEntry<T> anchor, double rank)
		{
			if (anchor == null)
			{
				throw new SystemException(ResourceStrings.ErrorSystemExceptionInvalidQueueInsertion());
			}
			entry.SetNext(anchor.GetNext());
			if (entry.GetNext() != null)
			{
				entry.GetNext().SetPrevious(entry);
			}
			entry.SetPrevious(anchor);
			anchor.SetNext(entry);
			if (tail == anchor)
			{
				tail = entry;
			}
			int current = Count();
			SetCount(current + 1);
			entry.SetQueue(this);
			entry.SetEntryTime(rank);
		}

		/// <summary>
		/// Links the entry immediately before the anchor and makes it the new head when the anchor
		/// was the head; a null anchor throws.
		/// </summary>
		public void InsertAfter(QueueEntry<T> entry, QueueEntry<T> anchor, double rank)
		{
			if (anchor == null)
			{
				throw new SystemException(ResourceStrings.ErrorSystemExceptionInvalidQueueInsertion());
			}
			entry.SetPrevious(anchor.GetPrevious());
			if (entry.GetPrevious() != null)
			{
				entry.GetPrevious().SetNext(entry);
			}
			entry.SetNext(anchor);
			anchor.SetPrevious(entry);
			if (head == anchor)
			{
				head = entry;
			}
			int current = Count();
			SetCount(current + 1);
			entry.SetQueue(this);
			entry.SetEntryTime(rank);
		}

		/// <summary>
		/// Returns null on an empty queue; removing the last entry also clears tail.
		/// </summary>
		public QueueEntry<T> RemoveHead()
		{
			if (head == null)
			{
				return null;
			}
			QueueEntry<T> removed = head;
			head = head.GetNext();
			if (head != null)
			{
				head.SetPrevious((QueueEntry<T>)null);
			}
			else
			{
				tail = null;
			}
			int current = Count();
			SetCount(current - 1);
			// Clearing the links and the owner leaves the removed entry ready to be reinserted or
			// released to the pool.
			removed.SetPrevious((QueueEntry<T>)null);
			removed.SetNext((QueueEntry<T>)null);
			removed.SetQueue((EntryQueue<T>)null);
			return removed;
		}

		public QueueEntry<T> RemoveTail()
		{
			if (tail == null)
			{
				return null;
			}
			QueueEntry<T> removed = tail;
			tail = tail.GetPrevious();
			if (tail != null)
			{
				tail.SetNext((QueueEntry<T>)null);
			}
			else
			{
				head = null;
			}
			int current = Count();
			SetCount(current - 1);
			removed.SetPrevious((QueueEntry<T>)null);
			removed.SetNext((QueueEntry<T>)null);
			removed.SetQueue((EntryQueue<T>)null);
			return removed;
		}

		/// <summary>
		/// The entry must belong to this queue, because a middle entry is unlinked through both
		/// neighbours, which exist only when it is neither head nor tail.
		/// </summary>
		public void Remove(QueueEntry<T> entry)
		{
			if (entry == head)
			{
				RemoveHead();
				return;
			}
			if (entry == tail)
			{
				RemoveTail();
				return;
			}
			entry.GetPrevious().SetNext(entry.GetNext());
			entry.GetNext().SetPrevious(entry.GetPrevious());
			int current = Count();
			SetCount(current - 1);
			entry.SetPrevious((QueueEntry<T>)null);
			entry.SetNext((QueueEntry<T>)null);
			entry.SetQueue((EntryQueue<T>)null);
		}

		/// <summary>
		/// Only value-ranked queues are reordered: every entry is removed in its current order and
		/// reinserted with its stored entry time. The result is true when the new order differs
		/// from the old one.
		/// </summary>
		public bool Resort()
		{
			if (Ranking() == QueueRanking.LargestValueFirst || Ranking() == QueueRanking.SmallestValueFirst)
			{
				QueueEntry<T>[] array = new QueueEntry<T>[Count()];
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = RemoveHead();
				}
				for (int j = 0; j < array.Length; j++)
				{
					QueueEntry<T> entry = array[j];
					Insert(entry, entry.GetEntryTime());
				}
				return !Enumerable.SequenceEqual(this, array);
			}
			return false;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new EntryEnumerator(this);
		}

		IEnumerator<QueueEntry<T>> IEnumerable<QueueEntry<T>>.GetEnumerator()
		{
			return new EntryEnumerator(this);
		}

		public EntryEnumerator CreateEnumerator()
		{
			return new EntryEnumerator(this);
		}

		/// <summary>
		/// Starts before the head with Current null and reads the queue's links live, so any change
		/// made while enumerating affects what comes next.
		/// </summary>
		public struct EntryEnumerator : IEnumerator<QueueEntry<T>>, IEnumerator, IDisposable
		{
			private readonly EntryQueue<T> queue;

			private QueueEntry<T> current;

			public EntryEnumerator(EntryQueue<T> owner)
			{
				queue = owner;
				SetCurrent(null);
			}

			public readonly QueueEntry<T> Current => current;

			private void SetCurrent(QueueEntry<T> value)
			{
				current = value;
			}

			object IEnumerator.Current => Current;

			public bool MoveNext()
			{
				// Ends once the tail has been visited; on an empty queue tail and current are both
				// null, so the first call already returns false.
				if (Current == queue.tail)
				{
					return false;
				}
				if (Current == null)
				{
					SetCurrent(queue.head);
				}
				else
				{
					SetCurrent(Current.GetNext());
				}
				return true;
			}

			public void Reset()
			{
				SetCurrent(null);
			}

			public void Dispose()
			{
			}
		}
	}
}
