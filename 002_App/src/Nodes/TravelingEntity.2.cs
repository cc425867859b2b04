using System.Collections.Generic;

namespace Nodes
{
	internal partial class TravelingEntity
	{
		/// <summary>The nodes the entity occupies (entered and not yet left), in the order it entered them.</summary>
		public readonly List<TransferNode> pendingNodes = new List<TransferNode>();

		private AllocationModel.RunTracker travelerState;

		/// <summary>
		/// The entity no longer occupies any node, e.g. once it is in a station or a container.
		/// </summary>
		public void ClearPendingNodes()
		{
			pendingNodes.Clear();
		}

		/// <summary>
		/// The tracker of the operation (task sequence of a seize) the entity is performing, or
		/// null when it performs none.
		/// </summary>
		public AllocationModel.RunTracker GetTravelerState()
		{
			return travelerState;
		}

		public void SetTravelerState(AllocationModel.RunTracker value)
		{
			travelerState = value;
		}
	}
}
