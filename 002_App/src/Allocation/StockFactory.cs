using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using Definitions;
using Dorvetec.Engine.Materials.Storage;
using Storage;

namespace Allocation
{
	/// <summary>
	/// Makes and recycles the stock quants and stock reservations of one model run. Quants share
	/// one StockQuant element, created on first use from the run's StockQuant definition.
	/// </summary>
	internal sealed class StockFactory
	{
		private readonly ModelRun modelRun;

		private readonly Stack<StockReservation> freeReservations = new Stack<StockReservation>();

		private readonly ModelRun.IdSequence quantIds = new ModelRun.IdSequence(1);

		private readonly ModelRun.IdSequence reservationIds = new ModelRun.IdSequence(1);

		private StockQuantElement element;

		public StockFactory(ModelRun modelRun)
		{
			this.modelRun = modelRun;
		}

		/// <summary>
		/// A new, empty quant of the material for the storage bin; the bin places it.
		/// </summary>
		public ExecutionArgs Create(StorageRunSpaceBase storage, InventoryRunSpace materialType)
		{
			if (element == null)
				element = StockQuantDefinition.FindDefinition("StockQuant", storage.ElementDefinition.definition.Context);
			ExecutionArgs quant = modelRun.GetStockCandidatePool().Acquire(storage.ParentRunSpace, element);
			quant.Initialize(this, storage, materialType, quantIds.Next());
			return quant;
		}

		/// <summary>
		/// An empty list of stock requirements for the entity.
		/// </summary>
		public StockRequirements CreateRequirements(Nodes.TravelingEntity entity)
		{
			return new StockRequirements(entity);
		}

		internal void Release(ExecutionArgs quant)
		{
			modelRun.GetStockCandidatePool().Release(quant);
		}

		/// <summary>
		/// A reservation of <paramref name="quantity"/> of the quant, booked at once.
		/// </summary>
		public StockReservation CreateReservation(TokenRunSpace2 owner, StockReservationType type, double quantity, StockRequirement requirement, ExecutionArgs quant)
		{
			StockReservation reservation = freeReservations.Count > 0 ? freeReservations.Pop() : new StockReservation();
			reservation.Initialize(this, modelRun, owner, type, quantity, requirement, quant, reservationIds.Next());
			return reservation;
		}

		internal void Release(StockReservation reservation)
		{
			freeReservations.Push(reservation);
		}
	}
}
