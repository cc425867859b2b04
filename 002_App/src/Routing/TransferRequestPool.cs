/*
 * Keeps returned TransferRequests in a singly linked free list threaded through NextPooled; Rent
 * reuses the head or allocates, then always calls Enter, while Return resets first.
 */
using App.Experiments;
using Steps2;
using Tables;

namespace Routing
{
	internal class TransferRequestPool
	{
		private TransferRequest pooled;

		public TransferRequest Rent(NodeSelector selector, RepeatGroup firstGroup, RepeatGroup secondGroup)
		{
			TransferRequest request;
			if (pooled == null)
			{
				request = new TransferRequest();
			}
			else
			{
				request = pooled;
				pooled = request.NextPooled();
				request.SetNextPooled(null);
			}
			request.Enter(selector, firstGroup, secondGroup);
			return request;
		}

		public void Return(TransferRequest request)
		{
			request.Reset();
			request.SetNextPooled(pooled);
			pooled = request;
		}
	}
}
