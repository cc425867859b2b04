/*
 * Recycles NodeTransferEntry objects through a free list linked by each entry's NextPooled field.
 * Acquire reuses the most recently returned entry before it allocates a new one, and Return resets
 * an entry and pushes it back onto the list.
 */
using Definitions;
using Nodes;
using Properties2;

namespace AllocationModel;

internal class NodeTransferEntryPool
{
	private NodeTransferEntry freeEntries;

	public NodeTransferEntryPool()
	{
	}

	public NodeTransferEntry Acquire(TokenRunSpace2 token, TravelingEntity entity, TransferNode node)
	{
		NodeTransferEntry entry;
		if (freeEntries == null)
		{
			entry = new NodeTransferEntry();
		}
		else
		{
			entry = freeEntries;
			freeEntries = entry.NextPooled;
			entry.NextPooled = null;
		}
		entry.Initialize(token, entity, node);
		return entry;
	}

	public void Return(NodeTransferEntry entry)
	{
		entry.Reset();
		entry.NextPooled = freeEntries;
		freeEntries = entry;
	}
}
