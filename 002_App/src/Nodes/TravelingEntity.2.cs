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

		/// <summary>
		/// Whether the destination node is cleared once the entity enters any other node (a Set
		/// Node step's auto-clear option); EnterNode applies it.
		/// </summary>
		public void SetLocked(bool value)
		{
			clearDestinationAtOtherNode = value;
		}

		public bool IsLocked()
		{
			return clearDestinationAtOtherNode;
		}

		private bool clearDestinationAtOtherNode;

		/// <summary>
		/// The zero-based row of the entity's sequence table it was last routed to; -1 before
		/// the first.
		/// </summary>
		private int sequenceIndex = -1;

		public int GetSequenceIndex()
		{
			return sequenceIndex;
		}

		/// <summary>Routing by sequence moves the entity on to the given row.</summary>
		public void SetSequenceIndex(int value)
		{
			sequenceIndex = value;
		}

		/// <summary>
		/// The entity crosses the link straight to the node (an ending link, or a transfer along
		/// a link): it leaves the node it is at, the link becomes the last link it used, and it is
		/// placed at the node. Entering the node is left to the node.
		/// </summary>
		public void AdvanceToNode(LinkElement2 link, TransferNode node)
		{
			if (CurrentNode != null)
			{
				LeaveNode(CurrentNode);
			}
			SetQueuedLink(link);
			((Textures.PopulationAgent)this).ShouldReportStatistics().SetBoundary(node.Location);
		}
	}
}
