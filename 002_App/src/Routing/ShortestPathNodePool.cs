/*
 * Recycles ShortestPathNodes through a last-in-first-out free list linked by NextFree. Rent binds
 * a node to a network and registers it with both. Return unregisters it from both before resetting
 * it and pushing it back.
 */
using App.Inventory;
using Nodes;

namespace Routing
{
	internal class ShortestPathNodePool
	{
		private ShortestPathNode firstFree;

		internal ShortestPathNode Rent (NetworkRunSpace network, TransferNode node)
		{
			ShortestPathNode link;
			if (firstFree == null) {
				link = new ShortestPathNode ();
			} else {
				link = firstFree;
				firstFree = link.NextFree;
				link.NextFree = null;
			}
			link.Assign (network, node);
			node.RegisterPathNode (link);
			network.AddNode (link);
			return link;
		}

		internal void Return (ShortestPathNode pathNode)
		{
			pathNode.GetNode ()?.UnregisterPathNode (pathNode);
			pathNode.GetNetwork ()?.RemoveNode (pathNode);
			pathNode.Reset ();
			pathNode.NextFree = firstFree;
			firstFree = pathNode;
		}
	}
}
