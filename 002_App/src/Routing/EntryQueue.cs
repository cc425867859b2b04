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
	/// <summary>
	/// Doubly linked list of entries ordered by the current ranking; count, head and tail must stay
	/// consistent after every insert and remove.
	/// </summary>
	internal class EntryQueue<T> : IEnumerable<QueueEntry<T>>, IEnumerable where T : class
	{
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
			// Pool comes from the run context keyed by the item type; a failed cast leaves Pool
			// null, and Drain then just drops the entries.
			Pool = state.GetRunSpace().GetRunContext().GetPool(typeof(T)) as EntryPool<T>;
		}

		public void Drain(QueueRanking newRanking)
		{
			// Ranking is switched before emptying, so entries inserted afterwards follow the new
			// rule.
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

		/// <summary>
		/// Out of range returns null rather than throwing. Walks from whichever end is nearer; with
		/// 10 entries, index 7 starts at the tail and steps back twice.
		/// </summary>
		public QueueEntry<T> GetAt(int index)
		{
			if (index < 0 || index > Count() - 1)
			{
				return null;
			}
			QueueEntry<T> entry;
			if (index > Count() / 2)
			{
				entry = tail;
				for (int i = Count() - 1; i > index; i--)
				{
					entry = entry.G();
				}
			}
			else
			{
				entry = head;
				for (int j = 0; j < index; j++)
				{
					entry = entry.g();
				}
			}
			return entry;
		}

		/// <summary>
		/// Returns the entry after which a new rank belongs, or null to put it at the head. First
		/// in first out always appends after the tail, last in first out always goes to the front.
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
			// Scanning back from the tail, the first entry whose rank is not past the new one
			// wins, so equal ranks keep arrival order.
			for (QueueEntry<T> entry = tail; entry != null; entry = entry.G())
			{
				// Direction -1 flips the comparison so larger values stay nearer the head.
				if ((rank - entry.F()) * direction >= 0d)
				{
					return entry;
				}
			}
			return null;
		}

		public void Insert(QueueEntry<T> entry, double rank)
		{
			int current = Count();
			SetCount(current + 1);
			// Count, owner and rank are set before linking, so FindPosition below reads the new
			// rank from the entry.
			entry.A(this);
			entry.a(rank);
			if (head == null)
			{
				head = entry;
				tail = entry;
				return;
			}
			QueueEntry<T> position = FindPosition(entry.F());
			if (position != null)
			{
				entry.A(position);
				entry.a(position.g());
				position.a(entry);
				if (entry.g() != null)
				{
					entry.g().A(entry);
				}
				if (position == tail)
				{
					tail = entry;
				}
			}
			else
			{
				entry.a(head);
				if (head != null)
				{
					head.A(entry);
				}
				head = entry;
			}
		}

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
					entry.a(head);
					head.A(entry);
					head = entry;
				}
				int current = Count();
				SetCount(current + 1);
				entry.A(this);
				entry.a(rank);
			}
			else
			{
				// Index 3 places the entry after the entry at index 2; InsertBefore links the new
				// entry behind its anchor.
				InsertBefore(entry, GetAt(index - 1), rank);
			}
		}

		public void InsertBefore(QueueEntry<T> entry, QueueEntry<T> anchor, double rank)
		{
			// A null anchor means the index was out of range.
			if (anchor == null)
			{
				throw new SystemException(ResourceStrings.ErrorSystemExceptionInvalidQueueInsertion());
			}
			entry.a(anchor.g());
			if (entry.g() != null)
			{
				entry.g().A(entry);
			}
			entry.A(anchor);
			anchor.a(entry);
			if (tail == anchor)
			{
				tail = entry;
			}
			int current = Count();
			SetCount(current + 1);
			entry.A(this);
			entry.a(rank);
		}

		public void InsertAfter(QueueEntry<T> entry, QueueEntry<T> anchor, double rank)
		{
			if (anchor == null)
			{
				throw new SystemException(ResourceStrings.ErrorSystemExceptionInvalidQueueInsertion());
			}
			// Mirror of InsertBefore: the new entry is linked ahead of the anchor and may become
			// the head.
			entry.A(anchor.G());
			if (entry.G() != null)
			{
				entry.G().a(entry);
			}
			entry.a(anchor);
			anchor.A(entry);
			if (head == anchor)
			{
				head = entry;
			}
			int current = Count();
			SetCount(current + 1);
			entry.A(this);
			entry.a(rank);
		}

		public QueueEntry<T> RemoveHead()
		{
			if (head == null)
			{
				return null;
			}
			QueueEntry<T> removed = head;
			head = head.g();
			if (head != null)
			{
				head.A((QueueEntry<T>)null);
			}
			else
			{
				tail = null;
			}
			int current = Count();
			SetCount(current - 1);
			removed.A((QueueEntry<T>)null);
			removed.a((QueueEntry<T>)null);
			removed.A((EntryQueue<T>)null);
			return removed;
		}

		public QueueEntry<T> RemoveTail()
		{
			if (tail == null)
			{
				return null;
			}
			QueueEntry<T> removed = tail;
			tail = tail.G();
			if (tail != null)
			{
				tail.a((QueueEntry<T>)null);
			}
			else
			{
				head = null;
			}
			int current = Count();
			SetCount(current - 1);
			removed.A((QueueEntry<T>)null);
			removed.a((QueueEntry<T>)null);
			removed.A((EntryQueue<T>)null);
			return removed;
		}

		public void Remove(QueueEntry<T> entry)
		{
			// Head and tail go through their own paths so the end pointers are updated.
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
			// A middle entry always has both neighbours, since it is neither head nor tail.
			entry.G().a(entry.g());
			entry.g().A(entry.G());
			int current = Count();
			SetCount(current - 1);
			entry.A((QueueEntry<T>)null);
			entry.a((QueueEntry<T>)null);
			entry.A((EntryQueue<T>)null);
		}

		/// <summary>
		/// Only value-ranked queues reorder. Everything is unlinked and reinserted by each entry's
		/// stored value; returns true when the order changed.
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
					Insert(entry, entry.e());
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

			/// <summary>
			/// Stops when the current entry is the tail, so an empty queue yields nothing because
			/// null equals the null tail.
			/// </summary>
			public bool MoveNext()
			{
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
					SetCurrent(Current.g());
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
