/*
 * Presents a TransferNode to routing code through the node runtime-data interface and answers
 * shortest-path queries. GetShortestPathTo resolves both nodes to their ShortestPathNode on the
 * given network. It then asks the current path node for its next link toward the end, records that
 * link together with the node it leads to, and moves to that node. It returns null as soon as no
 * link or no path node is found.
 */
using System;
using System.Collections.Generic;
using Nodes;
using Properties2;
using Recording;
using Routing;
using GalteZa;

namespace ModelElements;

internal class TransferNodeRuntimeData : ElementRuntimeData, INodeRuntimeData, IIntelligentObjectRuntimeData, IElementData
{
	/// <summary>
	/// Pairs one traversed link with the node at its far end; both are converted to runtime data
	/// when the pair is built.
	/// </summary>
	private class ShortestPathInformation : IShortestPathInformation
	{
		private readonly ILinkRuntimeData link;

		private readonly INodeRuntimeData endingNode;

		public ILinkRuntimeData Link => link;

		public INodeRuntimeData EndingNode => endingNode;

		public ShortestPathInformation(LinkElement2 linkElement, TransferNode node)
		{
			link = linkElement.RuntimeData2();
			endingNode = node.GetNodeRuntimeData();
		}
	}

	private readonly TransferNode node;

	public TransferNodeRuntimeData(TransferNode node)
		: base(node)
	{
		this.node = node;
	}

	public TransferNode GetRunSpace()
	{
		return node;
	}

	/// <summary>
	/// A null network falls back to the global network of the node's facility. GetShortestPathTo
	/// never passes null here, because it has already thrown for any network that is not
	/// NetworkElementData.
	/// </summary>
	private static ShortestPathNode FindNetworkNode(TransferNode transferNode, NetworkElementData networkData)
	{
		if (networkData != null)
		{
			return transferNode.FindPathNode(networkData.GetRunSpace());
		}
		return transferNode.GetGlobalNetworkPathNode();
	}

	public IEnumerable<IShortestPathInformation> GetShortestPathTo(INodeRuntimeData otherNode, INetworkRuntimeData network)
	{
		// A null argument and an argument of the wrong type both end here as
		// ArgumentNullException.
		if (!(otherNode is TransferNodeRuntimeData otherData))
		{
			throw new ArgumentNullException("otherNode");
		}
		TransferNode targetNode = otherData.GetRunSpace();
		if (!(network is NetworkElementData networkData))
		{
			throw new ArgumentNullException("network");
		}
		ShortestPathNode start = FindNetworkNode(node, networkData);
		ShortestPathNode end = FindNetworkNode(targetNode, networkData);
		if (start == null || end == null)
		{
			throw new InvalidOperationException("One or both nodes are not on the network.");
		}
		List<IShortestPathInformation> result = new List<IShortestPathInformation>();
		ShortestPathNode current = start;
		// The comparison is by reference, so the walk ends only on the very path-node object
		// resolved for the end. When start and end are the same object, the result is an empty
		// list.
		while ((object)current != end)
		{
			LinkElement2 link = current.FindNextLink(end, null, false, null);
			if (link == null)
			{
				return null;
			}
			// Links can be crossed in either direction. When the link's end node is the node being
			// stood on, its start node is the far end instead.
			TransferNode next = link.EndNode();
			if ((object)current.GetNode() == next)
			{
				next = link.StartNode();
			}
			result.Add(new ShortestPathInformation(link, next));
			current = FindNetworkNode(next, networkData);
			if (current == null)
			{
				return null;
			}
		}
		return result;
	}
}
