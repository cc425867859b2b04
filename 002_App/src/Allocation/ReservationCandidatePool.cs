/*
 * Recycles StockSelector objects through a stack. Acquire pops one, or creates one when the stack
 * is empty, and configures it for a request, phase and starting area. Release resets a selector
 * and pushes it back.
 */
using Storage;
using System.Collections.Generic;

namespace Allocation
{
	/// <summary>
	/// Keeps released stock selectors for reuse.
	/// </summary>
	internal class ReservationCandidatePool
	{
		private readonly Stack<StockSelector> inactivePools = new Stack<StockSelector>();

		public ReservationCandidatePool()
		{
		}

		internal StockSelector Acquire(StockReservationRequest parentRequest, int phaseNumber, StorageGroup startingStorageAreaRunSpace)
		{
			StockSelector stockSelectorPool;

			if (inactivePools.Count == 0)
			{
				stockSelectorPool = new StockSelector();
			}
			else
			{
				stockSelectorPool = inactivePools.Pop();
			}

			stockSelectorPool.Configure(parentRequest, phaseNumber, startingStorageAreaRunSpace);

			return stockSelectorPool;
		}

		internal void Release(StockSelector stockSelectorPool)
		{
			// The reset comes before the push so a pooled selector carries nothing from its last
			// request.
			stockSelectorPool.Reset();

			inactivePools.Push(stockSelectorPool);
		}
	}
}
