using System.Collections.Generic;
using App.Inventory;
using Dorvetec.Engine.Materials.Storage;
using Nodes;
using Storage;

namespace Allocation
{
	/// <summary>
	/// A quantity of one material that an entity needs from (or brings to) storage. ReserveStock
	/// steps reserve stock against it until nothing is left unreserved; each stock reservation
	/// names the requirement it serves.
	/// </summary>
	internal sealed class StockRequirement
	{
		private readonly List<StockReservation> reservations = new List<StockReservation>();

		private readonly List<(StockReservationType Type, StorageRunSpaceBase Storage)> hits = new List<(StockReservationType, StorageRunSpaceBase)>();

		private TravelingEntity entity;

		private InventoryRunSpace material;

		private int idNumber;

		private double quantity;

		private double reservedQuantity;

		private double servedQuantity;

		public StockRequirement(TravelingEntity entity, int idNumber, InventoryRunSpace material, double quantity)
		{
			this.entity = entity;
			this.idNumber = idNumber;
			this.material = material;
			this.quantity = quantity;
		}

		/// <summary>
		/// Readies a pooled requirement (see <see cref="StockRequestPool"/>) for another entity.
		/// </summary>
		internal void Initialize(TravelingEntity entity, int idNumber, InventoryRunSpace material, double quantity)
		{
			this.entity = entity;
			this.idNumber = idNumber;
			this.material = material;
			this.quantity = quantity;
			this.reservedQuantity = 0d;
			this.servedQuantity = 0d;
		}

		/// <summary>
		/// Forgets the entity, material, quantities and reservations before the requirement goes
		/// back to its pool.
		/// </summary>
		internal void Reset()
		{
			reservations.Clear();
			hits.Clear();
			entity = null;
			material = null;
			idNumber = 0;
			quantity = 0d;
			reservedQuantity = 0d;
			servedQuantity = 0d;
		}

		public int GetIdNumber()
		{
			return idNumber;
		}

		/// <summary>
		/// The name that expressions show for the requirement, e.g. "StockRequirement.3".
		/// </summary>
		public string GetName()
		{
			return $"StockRequirement.{idNumber}";
		}

		/// <summary>
		/// The entity that has the requirement.
		/// </summary>
		public TravelingEntity GetEntity()
		{
			return entity;
		}

		public InventoryRunSpace GetMaterial()
		{
			return material;
		}

		/// <summary>
		/// The required quantity.
		/// </summary>
		public double GetQuantity()
		{
			return quantity;
		}

		/// <summary>
		/// The part of the required quantity that no standing or completed reservation covers. For
		/// example, 10 required with 4 reserved and 3 already moved leaves 3.
		/// </summary>
		public double GetUnreservedQuantity()
		{
			return System.Math.Max(0d, Buffers.DoubleExtensions.SnapToZero(quantity - reservedQuantity - servedQuantity, 0.00000001));
		}

		/// <summary>
		/// The reservations that currently stand for the requirement.
		/// </summary>
		public IReadOnlyList<StockReservation> Reservations()
		{
			return reservations;
		}

		/// <summary>
		/// Number of reservations of the given type made for the requirement in the storage bin.
		/// </summary>
		public int HitCount(StockReservationType type, StorageRunSpaceBase storage)
		{
			int count = 0;
			foreach (var hit in hits)
			{
				if (hit.Type == type && ReferenceEquals(hit.Storage, storage))
					count++;
			}
			return count;
		}

		/// <summary>
		/// Number of reservations of the given type made for the requirement in the bins of the
		/// storage area.
		/// </summary>
		public int HitCount(StockReservationType type, StorageGroup area)
		{
			int count = 0;
			foreach (var hit in hits)
			{
				if (hit.Type == type && hit.Storage != null && area.IsLinkedUnit(hit.Storage))
					count++;
			}
			return count;
		}

		internal void AddReservation(StockReservation reservation)
		{
			reservations.Add(reservation);
			hits.Add((reservation.GetStockType(), reservation.GetStockQuant().StorageBin()));
			reservedQuantity += reservation.GetQuantity();
		}

		internal void CompleteReservation(StockReservation reservation)
		{
			if (reservations.Remove(reservation))
			{
				reservedQuantity = Buffers.DoubleExtensions.SnapToZero(reservedQuantity - reservation.GetQuantity(), 0.00000001);
				servedQuantity += reservation.GetQuantity();
			}
		}

		internal void CancelReservation(StockReservation reservation)
		{
			if (reservations.Remove(reservation))
				reservedQuantity = Buffers.DoubleExtensions.SnapToZero(reservedQuantity - reservation.GetQuantity(), 0.00000001);
		}

		/// <summary>
		/// Cancels every standing reservation, e.g. when the entity is destroyed.
		/// </summary>
		internal void CancelReservations(Definitions.TokenRunSpace2 token)
		{
			for (int i = reservations.Count - 1; i >= 0; i--)
			{
				if (i < reservations.Count)
					reservations[i].Cancel(token);
			}
		}
	}
}
