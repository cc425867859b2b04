#nullable disable
using Definitions;
using ModelElements;
using Storage;

namespace Routing
{
	/// <summary>
	/// An item's place in a queue state. The associated object lists its queue items and stamps
	/// each with its list index and the cost reading at entry.
	/// </summary>
	internal abstract class QueueItemLink : ITokenRunContext
	{
		/// <summary>
		/// Position in the associated object's queue item list; -1 while it is not listed.
		/// </summary>
		public int AssociatedObjectQueueItemListIndex = -1;

		/// <summary>
		/// The associated object's cost reading when the item entered, used for the cost accrued
		/// while it waited.
		/// </summary>
		public double CostValue;

		public abstract ObjectRunSpace AssociatedObjectRunSpace { get; }

		public abstract TokenRunSpace2 TokenRunSpace { get; }

		/// <summary>The queue state holding the item, or null when it is in none.</summary>
		public abstract EntityKind ParentQueueStateRunSpace { get; }

		public Dorvetec.Containers.QueueStateType ParentQueueStateType
		{
			get
			{
				return ParentQueueStateRunSpace.QueueStateType;
			}
		}

		/// <summary>
		/// Takes the item out of its queue state; invokeScript lets the state's removal logic run
		/// instead of a plain removal.
		/// </summary>
		public abstract void RemoveFromParentQueueState(bool invokeScript);

		public abstract double GetRank();

		public abstract void SetRank(double rank);

		/// <summary>
		/// The associated object is being destroyed and clears its queue item list: the item is
		/// no longer listed there, so a later RemoveQueueItem leaves that list untouched.
		/// </summary>
		public virtual void NotifyAssociatedObjectDestroying()
		{
			AssociatedObjectQueueItemListIndex = -1;
		}
	}
}
