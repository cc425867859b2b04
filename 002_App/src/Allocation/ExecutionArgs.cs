using App.Experiments;
using App.Inventory;
using LogExpressions;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Allocation
{
	/// <summary>
	/// Run space of a stock quant: a lot of one material held in one storage bin. It tracks the
	/// quantity in stock, the part of it reserved for removal and the quantity on its way in through
	/// putaway reservations. Quants are pooled by the run's <see cref="StockFactory"/>: the storage
	/// bin that holds a quant keeps a reference to it, and when the last reference is dropped the
	/// quant goes back to the pool.
	/// </summary>
	internal class ExecutionArgs : ElementRunSpace
	{
		private StockFactory factory;

		private StorageRunSpaceBase storageBin;

		private InventoryRunSpace materialType;

		private int identifier;

		private double quantity;

		private double reservedQuantity;

		private double incomingQuantity;

		private int referenceCount;

		public ExecutionArgs(ObjectRunSpace parent, ModelRun run, ModelElement element) : base(parent, run, element)
		{
		}

		/// <summary>
		/// Readies a new or pooled quant for the given storage bin and material; quantities start at
		/// zero and the states of the quant are reset.
		/// </summary>
		internal void Initialize(StockFactory owner, StorageRunSpaceBase storage, InventoryRunSpace material, int id)
		{
			this.factory = owner;
			this.storageBin = storage;
			this.materialType = material;
			this.identifier = id;
			this.quantity = 0;
			this.reservedQuantity = 0;
			this.incomingQuantity = 0;
			this.referenceCount = 0;
			Initialize(true, true);
		}

		/// <summary>
		/// The quant's ID number, unique within the run.
		/// </summary>
		public int Identifier()
		{
			return identifier;
		}

		/// <summary>
		/// The material of the quant.
		/// </summary>
		public InventoryRunSpace MaterialType()
		{
			return materialType;
		}

		/// <summary>
		/// The storage bin that holds the quant.
		/// </summary>
		public StorageRunSpaceBase StorageBin()
		{
			return storageBin;
		}

		/// <summary>
		/// Quantity in stock.
		/// </summary>
		public double Quantity()
		{
			return quantity;
		}

		internal void SetQuantity(double value)
		{
			quantity = value;
		}

		/// <summary>
		/// Part of the quantity in stock that removal reservations hold.
		/// </summary>
		public double ReservedQuantity()
		{
			return reservedQuantity;
		}

		internal void SetReservedQuantity(double value)
		{
			reservedQuantity = value;
		}

		/// <summary>
		/// Quantity that putaway reservations will still bring into the quant.
		/// </summary>
		public double IncomingQuantity()
		{
			return incomingQuantity;
		}

		internal void SetIncomingQuantity(double value)
		{
			incomingQuantity = value;
		}

		/// <summary>
		/// Quantity in stock that is not reserved. For example, 10 in stock with 4 reserved leaves
		/// 6; it never goes below zero.
		/// </summary>
		public double AvailableQuantity()
		{
			return System.Math.Max(0d, quantity - reservedQuantity);
		}

		/// <summary>
		/// A quant lives in the object that owns its storage bin.
		/// </summary>
		public override ObjectRunSpace ParentRunSpace => storageBin?.ParentRunSpace;

		/// <summary>
		/// Quants share one element, so each is named after it with its ID number, e.g.
		/// "StockQuant.12".
		/// </summary>
		public override string Name => base.Name + "." + identifier;

		public override bool IsDestroyable => true;

		public override void NotifyReferenceAdded()
		{
			referenceCount++;
		}

		/// <summary>
		/// Dropping the last reference hands the quant back to its factory, unless a storage bin
		/// still holds it.
		/// </summary>
		public override void NotifyReferenceRemoved()
		{
			if (referenceCount > 0)
				referenceCount--;
			if (referenceCount == 0 && factory != null && (storageBin == null || !storageBin.ContainsToken(this)))
			{
				StockFactory owner = factory;
				factory = null;
				storageBin = null;
				materialType = null;
				owner.Release(this);
			}
		}
	}
}
