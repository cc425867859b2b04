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

		private Properties.IntegerCell currentTravelModeState;

		private Bindings.StateInstance currentNetworkState;

		/// <summary>The entity's CurrentNetwork state (a reference to the network it travels on).</summary>
		public Bindings.StateInstance GetCurrentNetworkState()
		{
			if (currentNetworkState == null)
			{
				foreach (Bindings.StateInstance state in StateRunSpaces)
				{
					if (state != null && state.GetStateVariable()?.Definition?.Name == "CurrentNetwork")
					{
						currentNetworkState = state;
						break;
					}
				}
			}
			return currentNetworkState;
		}

		/// <summary>The network the entity travels on, or null when it has none.</summary>
		public App.Inventory.NetworkRunSpace GetCurrentNetwork()
		{
			return GetCurrentNetworkState()?.ExpressionValue.GetElement() as App.Inventory.NetworkRunSpace;
		}

		/// <summary>Sets the network the entity travels on (null for none).</summary>
		public void SetCurrentNetwork(App.Inventory.NetworkRunSpace network)
		{
			Bindings.StateInstance state = GetCurrentNetworkState();
			if (state != null)
			{
				state.ExpressionValue = network != null ? new Expressions2.ExpressionValue(network) : Expressions2.ExpressionValue.NothingValue;
			}
		}

		/// <summary>
		/// The entity's CurrentTravelMode state (0 free space only, 1 network only, 2 network if
		/// possible, as the node outbound travel modes set it).
		/// </summary>
		public Properties.IntegerCell GetCurrentTravelModeState()
		{
			if (currentTravelModeState == null)
			{
				foreach (Bindings.StateInstance state in StateRunSpaces)
				{
					if (state is Properties.IntegerCell cell && state.GetStateVariable()?.Definition?.Name == "CurrentTravelMode")
					{
						currentTravelModeState = cell;
						break;
					}
				}
			}
			return currentTravelModeState;
		}

		private Bindings.StateInstance priorityState;

		/// <summary>
		/// The value of the entity's Priority state (set from InitialPriority when the entity is
		/// created); 0 when the entity has no such state.
		/// </summary>
		public double GetPriority()
		{
			if (priorityState == null)
			{
				foreach (Bindings.StateInstance state in StateRunSpaces)
				{
					if (state.GetStateVariable()?.Definition?.Name == "Priority")
					{
						priorityState = state;
						break;
					}
				}
			}
			return priorityState != null ? priorityState.ExpressionValue.GetNumber() : 0.0;
		}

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
