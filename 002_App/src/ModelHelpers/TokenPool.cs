/*
 * Recycles TransporterToken objects through a last-in, first-out free list linked by each token's
 * own next pointer.
 */
using ValueProviders;

namespace ModelHelpers
{
	internal class TokenPool
	{
		private TransporterToken m_First;

		public TransporterToken Rent(TransporterToken.TokenState status, Definitions.TokenRunSpace2 request, Nodes.TransporterRunSpace transporter, Nodes.TravelingEntity entity, Nodes.TransferNode newPath, double travelTimeSeconds)
		{
			TransporterToken assignment;
			if (this.m_First == null)
			{
				assignment = new TransporterToken();
			}
			else
			{
				assignment = this.m_First;
				this.m_First = assignment.GetNextToken();
				// The popped token is unlinked so an assigned token never carries a pool link.
				assignment.SetNextToken(null);
			}
			assignment.Assign(status, request, transporter, entity, newPath, travelTimeSeconds);
			return assignment;
		}

		public void Return(TransporterToken assignment)
		{
			assignment.Reset();
			// Reset has already cleared the link; returning the same token twice would make it
			// point to itself.
			assignment.SetNextToken(this.m_First);
			this.m_First = assignment;
		}
	}
}
