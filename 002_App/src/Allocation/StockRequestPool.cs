using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using Nodes;

namespace Allocation
{
	/// <summary>
	/// Keeps released stock requirements of one run for reuse.
	/// </summary>
	internal sealed class StockRequestPool
	{
		private readonly ModelRun modelRun;

		private readonly Stack<StockRequirement> inactiveRequests = new Stack<StockRequirement>();

		public StockRequestPool(ModelRun modelRun)
		{
			this.modelRun = modelRun;
		}

		/// <summary>
		/// Reuses the most recently released requirement if there is one, otherwise creates a new
		/// one. Either way it is set up for the entity, material and quantity before it is returned.
		/// </summary>
		internal StockRequirement Acquire(TravelingEntity entity, int idNumber, InventoryRunSpace material, double quantity)
		{
			if (inactiveRequests.Count == 0)
			{
				return new StockRequirement(entity, idNumber, material, quantity);
			}
			StockRequirement request = inactiveRequests.Pop();
			request.Initialize(entity, idNumber, material, quantity);
			return request;
		}

		internal void Release(StockRequirement request)
		{
			// A released requirement can no longer be the one the stock selection functions read.
			if (modelRun.CurrentStockRequest == request)
			{
				modelRun.CurrentStockRequest = null;
			}
			request.Reset();
			inactiveRequests.Push(request);
		}
	}
}
