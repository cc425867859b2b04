using System.Collections;
using System.Collections.Generic;
using Storage;

namespace Allocation
{
	/// <summary>
	/// One quant picked by a storage bin's stock selection, with the quantity taken from (or put
	/// into) it.
	/// </summary>
	internal readonly struct StockSelectionItem
	{
		private readonly ExecutionArgs stock;

		private readonly double quantity;

		public StockSelectionItem(ExecutionArgs stock, double quantity)
		{
			this.stock = stock;
			this.quantity = quantity;
		}

		public ExecutionArgs Stock()
		{
			return stock;
		}

		public double Quantity()
		{
			return quantity;
		}
	}

	/// <summary>
	/// The quants a storage bin selected for one putaway or removal, in selection order. Selections
	/// are pooled per run (<see cref="StockSelectionPool"/>); a released selection no longer names
	/// its storage bin, which lets a caller notice that a callback reused it.
	/// </summary>
	internal sealed class StockSelection : IEnumerable<StockSelectionItem>
	{
		private readonly List<StockSelectionItem> items = new List<StockSelectionItem>();

		private StorageRunSpaceBase storage;

		internal void Attach(StorageRunSpaceBase owner)
		{
			storage = owner;
			items.Clear();
		}

		internal void Detach()
		{
			storage = null;
			items.Clear();
		}

		/// <summary>
		/// The storage bin the selection was made for; null once the selection is released.
		/// </summary>
		public StorageRunSpaceBase Storage()
		{
			return storage;
		}

		public int Count => items.Count;

		public void Add(StockSelectionItem item)
		{
			items.Add(item);
		}

		public StockSelectionItem First()
		{
			return items[0];
		}

		public List<StockSelectionItem>.Enumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator<StockSelectionItem> IEnumerable<StockSelectionItem>.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	/// <summary>
	/// Keeps released stock selections of one run for reuse.
	/// </summary>
	internal sealed class StockSelectionPool
	{
		private readonly Stack<StockSelection> free = new Stack<StockSelection>();

		public StockSelection Acquire(StorageRunSpaceBase storage)
		{
			StockSelection selection = free.Count == 0 ? new StockSelection() : free.Pop();
			selection.Attach(storage);
			return selection;
		}

		public void Release(StockSelection selection)
		{
			if (selection == null || selection.Storage() == null)
				return;
			selection.Detach();
			free.Push(selection);
		}
	}
}
