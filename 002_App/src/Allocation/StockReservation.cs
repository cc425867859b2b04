using System;
using App.Experiments;
using App.Inventory;
using Definitions;
using Dorvetec.Engine.Materials.Storage;
using Localization;
using Storage;

namespace Allocation
{
	/// <summary>
	/// A reservation of a quantity of one stock quant in a storage bin, made by a ReserveStock step
	/// for a stock requirement: a putaway reservation books the quantity as incoming to the quant, a
	/// removal reservation holds it out of the quant's available quantity. AddStock / RemoveStock
	/// complete it (the bin's PutawayRequest / ConsumeRequest); cancelling gives the quantity back.
	/// Reservations are pooled by the run's <see cref="StockFactory"/>; the Released handlers run
	/// when a reservation is completed or cancelled, so tables and states holding it can let go.
	/// </summary>
	internal sealed class StockReservation
	{
		private StockFactory factory;

		private ModelRun modelRun;

		private TokenRunSpace2 owner;

		private int idNumber;

		private StockReservationType stockType;

		private double quantity;

		private StockRequirement stockRequirement;

		private ExecutionArgs stockQuant;

		private bool active;

		private EventHandler released;

		/// <summary>
		/// Books the reservation with its quant, storage bin and requirement.
		/// </summary>
		internal void Initialize(StockFactory factory, ModelRun run, TokenRunSpace2 token, StockReservationType type, double amount, StockRequirement requirement, ExecutionArgs quant, int id)
		{
			this.factory = factory;
			this.modelRun = run;
			this.owner = token;
			this.stockType = type;
			this.quantity = amount;
			this.stockRequirement = requirement;
			this.stockQuant = quant;
			this.idNumber = id;
			this.active = true;

			Trace(type == StockReservationType.Putaway ? ResourceStrings.StockReservationCreatingStockPutawayReservation() : ResourceStrings.StockReservationCreatingStockRemovalReservation());

			// The reservation holds the quant, so it is not handed back to the pool while the
			// reservation stands, even if it is still empty.
			quant.NotifyReferenceAdded();
			Book(1d);
			quant.StorageBin().AddRequest(this);
			requirement?.AddReservation(this);
		}

		public int GetIdNumber()
		{
			return idNumber;
		}

		/// <summary>
		/// The key that expressions show for the reservation, e.g. "StockReservation.7".
		/// </summary>
		public string GetKey()
		{
			return $"StockReservation.{idNumber}";
		}

		public StockReservationType GetStockType()
		{
			return stockType;
		}

		public double GetQuantity()
		{
			return quantity;
		}

		public ExecutionArgs GetStockQuant()
		{
			return stockQuant;
		}

		public StockRequirement GetStockRequirement()
		{
			return stockRequirement;
		}

		/// <summary>
		/// The token of the step that made the reservation.
		/// </summary>
		public TokenRunSpace2 GetOwner()
		{
			return owner;
		}

		public bool IsActive()
		{
			return active;
		}

		public void AddReleasedHandler(EventHandler handler)
		{
			released += handler;
		}

		public void RemoveReleasedHandler(EventHandler handler)
		{
			released -= handler;
		}

		/// <summary>
		/// Ends the reservation because its stock movement is being carried out: the booked
		/// quantity is taken back from the quant and the bin, so the caller can move the real stock.
		/// The requirement counts the quantity as served.
		/// </summary>
		public void Complete(TokenRunSpace2 token)
		{
			if (!active)
				return;
			Trace(stockType == StockReservationType.Putaway ? ResourceStrings.StockReservationCompletingStockPutawayReservation() : ResourceStrings.StockReservationCompletingStockRemovalReservation(), token);
			stockRequirement?.CompleteReservation(this);
			End();
		}

		/// <summary>
		/// Ends the reservation without moving stock: the quantity becomes free again, both at the
		/// quant and for the requirement. A putaway quant left empty leaves the bin.
		/// </summary>
		public void Cancel(TokenRunSpace2 token)
		{
			if (!active)
				return;
			Trace(stockType == StockReservationType.Putaway ? ResourceStrings.StockReservationCancellingStockPutawayReservation() : ResourceStrings.StockReservationCancellingStockRemovalReservation(), token);
			stockRequirement?.CancelReservation(this);
			ExecutionArgs quant = stockQuant;
			StorageRunSpaceBase storage = quant.StorageBin();
			End();
			if (storage != null && stockType == StockReservationType.Putaway)
				storage.DestroyToken(token, quant);
		}

		private void End()
		{
			active = false;
			ExecutionArgs quant = stockQuant;
			Book(-1d);
			quant.StorageBin()?.RemoveRequest(this);
			EventHandler handlers = released;
			released = null;
			handlers?.Invoke(this, EventArgs.Empty);
			quant.NotifyReferenceRemoved();
			factory.Release(this);
		}

		/// <summary>
		/// Adds (sign 1) or takes back (sign -1) the reserved quantity at the quant and its bin. A
		/// putaway adds to the incoming quantity and to the bin's pending volume, weight and total;
		/// a removal adds to the quant's reserved quantity and to the bin's outflow of the material.
		/// </summary>
		private void Book(double sign)
		{
			double amount = sign * quantity;
			StorageRunSpaceBase storage = stockQuant.StorageBin();
			InventoryRunSpace material = stockQuant.MaterialType();
			if (stockType == StockReservationType.Putaway)
			{
				stockQuant.SetIncomingQuantity(Buffers.DoubleExtensions.SnapToZero(stockQuant.IncomingQuantity() + amount, 0.00000001));
				if (storage != null)
				{
					storage.AdjustFirstPending(amount * material.GetMinimumLevel());
					storage.AdjustSecondPending(amount * material.GetReorderPoint());
					storage.AdjustThirdPending(amount * material.GetMaximumLevel());
					storage.AddPending(material, amount);
				}
			}
			else
			{
				stockQuant.SetReservedQuantity(Buffers.DoubleExtensions.SnapToZero(stockQuant.ReservedQuantity() + amount, 0.00000001));
				storage?.AddOutflow(material, amount);
			}
		}

		private void Trace(string format, TokenRunSpace2 token = null)
		{
			TokenRunSpace2 tracer = token ?? owner;
			if (!(tracer != null ? tracer.TraceFlag : modelRun.TraceFlag))
				return;
			string message = string.Format(format,
				stockRequirement?.GetEntity()?.HierarchicalName ?? "<none>",
				stockRequirement?.GetIdNumber().ToString() ?? "<unspecified>",
				idNumber,
				quantity,
				stockQuant.MaterialType()?.HierarchicalName ?? "<none>",
				stockQuant.Identifier(),
				stockQuant.StorageBin()?.HierarchicalName ?? "<none>");
			modelRun.traceMethod(tracer, ScopeKind.Scope0, message);
		}
	}
}
