/*
 * Recycles StockReservationRequest objects through a stack. Acquire pops one, or makes a new one,
 * and initializes it from a source, token and rule repeat group. Release resets a request before
 * pushing it back.
 */
using Definitions;
using Nodes;
using Tables;
using System.Collections.Generic;

namespace Allocation
{
	/// <summary>
	/// Keeps released stock reservation requests for reuse.
	/// </summary>
	internal class StockReservationRequestPool
	{
		private readonly Stack<StockReservationRequest> inactiveStockSelectors = new Stack<StockReservationRequest>();

		public StockReservationRequestPool()
		{
		}

		internal StockReservationRequest Acquire(TravelingEntity source, TokenRunSpace2 token, RepeatGroup selectionRuleRepeatGroup)
		{
			StockReservationRequest stockSelector;

			if (inactiveStockSelectors.Count == 0)
			{
				stockSelector = new StockReservationRequest();
			}
			else
			{
				stockSelector = inactiveStockSelectors.Pop();
			}

			stockSelector.Initialize(source, token, selectionRuleRepeatGroup);

			return stockSelector;
		}

		internal void Release(StockReservationRequest stockSelector)
		{
			// The reset must come before the push, since Initialize appends rules without clearing
			// them.
			stockSelector.Reset();

			inactiveStockSelectors.Push(stockSelector);
		}
	}
}
