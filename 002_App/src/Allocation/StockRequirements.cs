using System.Collections.Generic;
using App.Inventory;
using Dorvetec.Engine.Materials.Storage;
using Nodes;
using Storage;

namespace Allocation
{
	/// <summary>
	/// The stock requirements of one entity, in the order a Create step added them. Expressions
	/// read them through the entity's StockRequirements functions.
	/// </summary>
	internal sealed class StockRequirements
	{
		private readonly TravelingEntity entity;

		private readonly List<StockRequirement> requirements = new List<StockRequirement>();

		public StockRequirements(TravelingEntity entity)
		{
			this.entity = entity;
		}

		public List<StockRequirement> Requirements()
		{
			return requirements;
		}

		/// <summary>
		/// Adds a requirement for <paramref name="quantity"/> of the material.
		/// </summary>
		public StockRequirement AddRequiredMaterial(int requirementId, InventoryRunSpace material, double quantity)
		{
			StockRequirement requirement = entity.GetRunContext().GetStockRequestPool().Acquire(entity, requirementId, material, quantity);
			requirements.Add(requirement);
			return requirement;
		}

		/// <summary>
		/// Total required quantity over all requirements.
		/// </summary>
		public double RequiredQuantity()
		{
			double total = 0d;
			foreach (StockRequirement requirement in requirements)
				total += requirement.GetQuantity();
			return total;
		}

		/// <summary>
		/// Total quantity that no reservation covers yet.
		/// </summary>
		public double UnreservedQuantity()
		{
			double total = 0d;
			foreach (StockRequirement requirement in requirements)
				total += requirement.GetUnreservedQuantity();
			return total;
		}

		/// <summary>
		/// True when there are requirements and every one of them is fully covered.
		/// </summary>
		public bool IsReserved()
		{
			return requirements.Count > 0 && UnreservedQuantity() <= 0d;
		}

		public int HitCount(StockReservationType type, StorageGroup area)
		{
			int count = 0;
			foreach (StockRequirement requirement in requirements)
				count += requirement.HitCount(type, area);
			return count;
		}

		public int HitCount(StockReservationType type, StorageRunSpaceBase storage)
		{
			int count = 0;
			foreach (StockRequirement requirement in requirements)
				count += requirement.HitCount(type, storage);
			return count;
		}

		/// <summary>
		/// Cancels the standing reservations of every requirement, e.g. when the entity leaves the
		/// run.
		/// </summary>
		internal void CancelReservations(Definitions.TokenRunSpace2 token)
		{
			foreach (StockRequirement requirement in requirements)
				requirement.CancelReservations(token);
		}
	}
}
