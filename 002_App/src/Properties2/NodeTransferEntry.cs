/*
 * Pooled record of one entity waiting to enter a transfer node, holding its token, the entity and
 * the target node. Initialize adds a constraint to the token's pending transfer and, when
 * constraint logging is on, opens a constraint record. Release removes the constraint, ends the
 * record, and gives the entry back to the run context's pool, which calls Reset.
 */
using Definitions;
using LogExpressions;
using Nodes;
using Recording;
using Routing;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Properties2;

internal class NodeTransferEntry : ITokenRunContext
{
	private ConstraintRecord record;

	private TokenRunSpace2 tokenRunSpace;

	private TravelingEntity entity;

	private TransferNode node;

	/// <summary>
	/// Link in the pool's free list; null while the entry is handed out.
	/// </summary>
	private NodeTransferEntry nextPooled;

	public NodeTransferEntry()
	{
	}

	internal void Initialize(TokenRunSpace2 token, TravelingEntity entity, TransferNode node)
	{
		tokenRunSpace = token;
		this.entity = entity;
		this.node = node;
		tokenRunSpace.GetPendingTransfer()?.AddConstraint();
		if (((ElementRunSpace)tokenRunSpace).GetRunContext().IsConstraintLogEnabled())
		{
			// When there is no pending transfer, the record is logged with instance id 0.
			record = ((ElementRunSpace)tokenRunSpace).GetRunContext().CreateConstraintRecord(this.entity, tokenRunSpace.GetPendingTransfer()?.InstanceId ?? 0, "Node Availability", this.node.HierarchicalName, ((ElementRunSpace)this.node).GetDisplayPath(), this.node.GetDescriptionOrName());
		}
	}

	public TokenRunSpace2 TokenRunSpace => tokenRunSpace;

	public TravelingEntity Entity => entity;

	public TransferNode Node => node;

	public NodeTransferEntry NextPooled
	{
		get
		{
			return nextPooled;
		}
		set
		{
			nextPooled = value;
		}
	}

	/// <summary>
	/// After Return the entry has been reset and may be handed out again, so the caller must not
	/// use it afterwards.
	/// </summary>
	public void Release()
	{
		tokenRunSpace.GetPendingTransfer()?.RemoveConstraint();
		((ElementRunSpace)tokenRunSpace).GetRunContext().EndConstraintRecord(record);
		((ElementRunSpace)tokenRunSpace).GetRunContext().GetNodeTransferEntryPool().Return(this);
	}

	internal void Reset()
	{
		tokenRunSpace = null;
		entity = null;
		node = null;
		nextPooled = null;
		record = null;
	}

	TokenRunSpace2 ITokenRunContext.TokenRunSpace => TokenRunSpace;

	/// <summary>
	/// Token run contexts see the waiting entity as the associated object.
	/// </summary>
	ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace => entity;
}
