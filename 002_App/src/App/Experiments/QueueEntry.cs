#nullable disable
using Definitions;
using ModelElements;
using Routing;
using Storage;

namespace App.Experiments
{
	/// <summary>
	/// A pooled link of an EntryQueue: the queued item, its neighbours, the time it entered and the
	/// rank that ranked queues order by. Entries come from an EntryPool and go back to it on removal.
	/// </summary>
	internal class QueueEntry<T> : QueueItemLink where T : class
	{
		private T item;

		private EntryQueue<T> owner;

		private QueueEntry<T> previous;

		private QueueEntry<T> next;

		private double entryTime;

		private double rank;

		private int position;

		public QueueEntry()
		{
		}

		/// <summary>Gets the queued item.</summary>
		public T GetItem()
		{
			return item;
		}

		public void SetItem(T value)
		{
			item = value;
		}

		/// <summary>Sets the queue the entry is linked into; null once it is removed.</summary>
		public void SetQueue(EntryQueue<T> value)
		{
			owner = value;
		}

		/// <summary>Gets the previous entry, toward the head.</summary>
		public QueueEntry<T> GetPrevious()
		{
			return previous;
		}

		public void SetPrevious(QueueEntry<T> value)
		{
			previous = value;
		}

		/// <summary>Gets the next entry, toward the tail.</summary>
		public QueueEntry<T> GetNext()
		{
			return next;
		}

		public void SetNext(QueueEntry<T> value)
		{
			next = value;
		}

		/// <summary>Gets the time the entry was inserted.</summary>
		public double GetEntryTime()
		{
			return entryTime;
		}

		public void SetEntryTime(double time)
		{
			entryTime = time;
		}

		/// <summary>
		/// Gets the 1-based place in the queue that the last scan of the queue gave the entry.
		/// </summary>
		public int GetPosition()
		{
			return position;
		}

		public void SetPosition(int value)
		{
			position = value;
		}

		public override double GetRank()
		{
			return rank;
		}

		public override void SetRank(double value)
		{
			rank = value;
		}

		/// <summary>
		/// Clears everything the entry held so a pooled entry keeps no item or queue alive.
		/// </summary>
		public void Reset()
		{
			item = null;
			owner = null;
			previous = null;
			next = null;
			entryTime = 0.0;
			rank = 0.0;
			position = 0;
			AssociatedObjectQueueItemListIndex = -1;
			CostValue = 0.0;
		}

		/// <summary>
		/// The item itself when it is an object run space, otherwise the object it acts for.
		/// </summary>
		public override ObjectRunSpace AssociatedObjectRunSpace
		{
			get
			{
				return (item as ITokenRunContext)?.AssociatedObjectRunSpace;
			}
		}

		public override TokenRunSpace2 TokenRunSpace
		{
			get
			{
				return (item as ITokenRunContext)?.TokenRunSpace;
			}
		}

		public override EntityKind ParentQueueStateRunSpace
		{
			get
			{
				return owner?.Simulation;
			}
		}

		public override void RemoveFromParentQueueState(bool invokeScript)
		{
			owner?.Simulation?.RemoveItemOptionalCallback(this, invokeScript);
		}
	}
}
