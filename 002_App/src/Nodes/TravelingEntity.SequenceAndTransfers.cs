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
			foreach (TransferNode node in pendingNodes.ToArray())
			{
				ExitNode(node);
			}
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
		/// The entity this one was made a copy of (a regulator's output entity copies the entity
		/// flowing in); null for an entity made afresh.
		/// </summary>
		private TravelingEntity sourceEntity;

		public TravelingEntity GetSourceEntity()
		{
			return sourceEntity;
		}

		/// <summary>
		/// A (re)created entity starts as no copy; CopyFrom then names its source.
		/// </summary>
		internal override void NotifyCreated(Dorvetec.ObjectCreationReason reason, Storage.ObjectRunSpace creator, Descriptors.RunSpaceTableCache tableReferences)
		{
			sourceEntity = null;
			ResetLocation();
			base.NotifyCreated(reason, creator, tableReferences);
		}

		public override void CopyFrom(Textures.PopulationAgent other)
		{
			base.CopyFrom(other);
			sourceEntity = other as TravelingEntity;
		}

		/// <summary>
		/// Whether the entity can travel to the node. Travelling on its network only (travel
		/// mode 1) it needs a path there from the node it is at or, on a link, from the node the
		/// link its front is on leads to; in free space (mode 0, or mode 2 without such a path) it
		/// needs the node to be in its facility. A null node can't be reached.
		/// </summary>
		public bool CanReach(TransferNode node)
		{
			if (node == null)
			{
				return false;
			}
			TransferNode from = CurrentNode ?? (GetHeadLink() == null ? null : IsReversed() ? GetHeadLink().StartNode() : GetHeadLink().EndNode());
			if (from == node)
			{
				return true;
			}
			App.Inventory.NetworkRunSpace network = GetCurrentNetwork();
			if (network != null && from != null && network.HasPath(from, node))
			{
				return true;
			}
			Properties.IntegerCell travelMode = GetCurrentTravelModeState();
			if (travelMode != null && travelMode.ReadIntegerValue() == 1)
			{
				return false;
			}
			return !double.IsNaN(GetDistanceToObject(node));
		}

		/// <summary>
		/// Whether the object's transfer-in constraints let the entity enter it (a null object
		/// sets none).
		/// </summary>
		public bool CanTransferTo(Textures.FixedObjectRunSpace target)
		{
			if (target == null)
			{
				return true;
			}
			return MeetsTransferConstraints(target, target.GetTransferInConstraintsType(), target.GetFixedObjectInstance()?.GetTransferInCondition());
		}

		/// <summary>
		/// Whether the object's transfer-out constraints let the entity leave it (a null object
		/// sets none).
		/// </summary>
		public bool CanTransferWithConstraint(Textures.FixedObjectRunSpace source)
		{
			if (source == null)
			{
				return true;
			}
			return MeetsTransferConstraints(source, source.GetTransferOutConstraintsType(), source.GetFixedObjectInstance()?.GetTransferOutCondition());
		}

		/// <summary>
		/// Disable lets every entity through; Default only entities whose type can transfer in
		/// and out of objects; a custom condition only while it holds (evaluates above zero) for
		/// the entity, with the object as context.
		/// </summary>
		private bool MeetsTransferConstraints(Textures.FixedObjectRunSpace fixedObject, Dorvetec.DorvetecEnums.TransferConstraintsType constraints, Storage.NumericExpression condition)
		{
			switch (constraints)
			{
				case Dorvetec.DorvetecEnums.TransferConstraintsType.Disable:
					return true;
				case Dorvetec.DorvetecEnums.TransferConstraintsType.Default:
					if (GetDisplayPath() != null)
					{
						return GetDisplayPath().RequiresRouting();
					}
					return volumeElement == null || volumeElement.GetIndicator().ResolveBooleanValue(this, ParentRunSpace);
				case Dorvetec.DorvetecEnums.TransferConstraintsType.CustomCondition:
					if (condition == null)
					{
						return true;
					}
					using (DataTable2.PooledRunSpace context = ((LogExpressions.ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(this, fixedObject, fixedObject.ParentRunSpace, null))
					{
						return (double)condition.Evaluate(context, context.ParentRunSpace) > 0d;
					}
				default:
					return true;
			}
		}

		/// <summary>
		/// The entity's due date (in hours): its DueDateExpression evaluated for it; Infinity
		/// unless set.
		/// </summary>
		public double GetDueDate()
		{
			if (volumeElement == null || volumeElement.GetSecondarySource() == null)
			{
				return double.PositiveInfinity;
			}
			return volumeElement.GetSecondarySource().EvaluateAsDouble(this, ParentRunSpace);
		}

		/// <summary>
		/// The operation time the entity is still expected to need: the expected operation time
		/// (ExpectedOperationTimeFor) of the object at each remaining destination of its sequence,
		/// counting the rows from its current one, as Sequence.NumberJobStepsRemaining does.
		/// Destinations without an associated object add nothing.
		/// </summary>
		public double GetExpectedOperationTimeRemaining()
		{
			Tables.BoundTable table = tableRowReferences.PrimaryTable();
			if (table == null)
			{
				return 0d;
			}
			int count = tableRowReferences.CountRows(table, tableRowReferences.ActiveRunSpace());
			double remaining = 0d;
			for (int row = GetSequenceIndex() <= 0 ? 0 : GetSequenceIndex(); row < count; row++)
			{
				Textures.FixedObjectRunSpace fixedObject = ResolveNodeAt(row)?.GetNodeInput()?.GetContext();
				if (fixedObject != null)
				{
					remaining += fixedObject.GetOperationTime(this);
				}
			}
			return remaining;
		}

		/// <summary>
		/// The node on the given zero-based row of the entity's sequence table (the table its
		/// references hold, read in its owner's run space); null when there is no table, the row
		/// is out of range or its destination names no node.
		/// </summary>
		public TransferNode ResolveNodeAt(int index)
		{
			Tables.BoundTable table = tableRowReferences.PrimaryTable();
			Storage.ObjectRunSpace owner = tableRowReferences.ActiveRunSpace();
			if (table == null || index < 0 || index >= tableRowReferences.CountRows(table, owner))
			{
				return null;
			}
			App.Experiments.ModelRun run = ((LogExpressions.ElementRunSpace)this).GetRunContext();
			DataTable2.PooledRunSpace context = run.GetTokenRunSpacePool().Acquire(this, null, ParentRunSpace, null);
			try
			{
				using (Descriptors.RowSetFence row = run.GetFencePool().RentRowSet(context, table, owner, null, (Descriptors.FenceToken)index))
				{
					return ResolveNodeFor(context);
				}
			}
			finally
			{
				((System.IDisposable)context).Dispose();
			}
		}

		/// <summary>
		/// The node the destination column of the entity's sequence (its InitialSequence
		/// property: a table and a column) names on the row the context has open in that table;
		/// null when the entity has no sequence, no row is open or the cell names no node.
		/// </summary>
		public TransferNode ResolveNodeFor(Calendars.ExecutionContext context)
		{
			Tables.TableColumnReference sequence = volumeElement?.GetElementTable();
			if (sequence == null)
			{
				return null;
			}
			Descriptors.NodeBinding binding = sequence.ResolveValue(context as Definitions.TokenRunSpace2, ParentRunSpace);
			if (binding.Node == null || binding.Property == null)
			{
				return null;
			}
			Storage.ObjectRunSpace owner = binding.Node == tableRowReferences.PrimaryTable() ? tableRowReferences.ActiveRunSpace() : binding.Context;
			Descriptors.LookupResult row = binding.Node.ResolveRow(context, owner, this, null, false, ((LogExpressions.ElementRunSpace)this).GetRunContext(), null);
			if (row.IsMissing() || row.Target == null)
			{
				return null;
			}
			return Properties.ElementResolver.ResolveSpecificElementInRunSpace<TransferNode>(context, row.Target[binding.Property.PropertyIndex], owner, false, true);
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
