using System;
using System.Collections.Generic;

namespace Nodes
{
	/// <summary>
	/// Run space of an entity that travels over the network: the node it is at or heading for, the
	/// links its front and back are on, the station or container that holds it, and the flags the
	/// transfer and link logic set while it moves.
	/// </summary>
	internal partial class TravelingEntity : Textures.PopulationAgent
	{
		[Flags]
		private enum TravelFlags
		{
			None = 0,
			HasDestination = 1 << 0,
			Ridden = 1 << 1,
			Pinned = 1 << 2,
			Reversed = 1 << 3,
			Sealed = 1 << 4,
			Stale = 1 << 5,
			Entering = 1 << 6,
			Idle = 1 << 7,
			StandingOnLink = 1 << 8,
			Hidden = 1 << 9,
			Tracked = 1 << 10,
			Marked = 1 << 11,
		}

		private TravelFlags travelFlags;

		/// <summary>
		/// The entity's stock requirements; null until a Create step gives it one.
		/// </summary>
		public Allocation.StockRequirements ElementSlot;

		private Dorvetec.EntityLocationTransitionState transitionState;

		private TransferNode previousNode;

		private LinkElement2 headLink;

		private LinkElement2 tailLink;

		private LinkElement2 pendingLink;

		private LinkElement2 reservedLink;

		private LinkElement2 queuedLink;

		private LinkElement2 rateLink;

		private Definitions.Station2 stationRef;

		private Definitions.Station2 exitRef;

		private Definitions.Station2 queueRef;

		private Storage.ContainerRunSpace containerRef;

		private TransporterRunSpace occupiedSegment;

		private Action<TravelingEntity> arrived;

		private EventHandler<LinkEnteredEventArgs> linkEntered;

		/// <summary>The node the entity is at, or null while it is on a link or elsewhere.</summary>
		public TransferNode CurrentNode;

		/// <summary>The node the entity travels to, or null when it has no destination.</summary>
		public TransferNode DestinationNode;

		/// <summary>The path traverser that moves the entity, or null while none does.</summary>
		public Routing.PathTraverser FacilityRef;

		/// <summary>Index of the link of the current route the entity is on.</summary>
		public int linkIndex;

		/// <summary>The links the entity occupies, from its back to its front.</summary>
		public readonly List<LinkElement2> linksOnSegment = new List<LinkElement2>();

		public TravelingEntity(Storage.ObjectRunSpace parent, App.Experiments.ModelRun modelRun, VolumeElement element, Constraints.EntityPool pool)
			: base(parent, modelRun, element, pool)
		{
			this.volumeElement = element;
		}

		private bool HasTravelFlag(TravelFlags flag) => (travelFlags & flag) == flag;

		private void SetTravelFlag(TravelFlags flag, bool value)
		{
			if (value)
				travelFlags |= flag;
			else
				travelFlags &= ~flag;
		}

		public bool HasDestinationFlag() => HasTravelFlag(TravelFlags.HasDestination);
		public void SetHasDestinationFlag(bool value) => SetTravelFlag(TravelFlags.HasDestination, value);

		public bool IsRidden() => HasTravelFlag(TravelFlags.Ridden);
		public void SetRidden(bool value) => SetTravelFlag(TravelFlags.Ridden, value);

		public bool IsPinned() => HasTravelFlag(TravelFlags.Pinned);
		public void SetPinned(bool value) => SetTravelFlag(TravelFlags.Pinned, value);

		public bool IsReversed() => HasTravelFlag(TravelFlags.Reversed);
		public void SetReversed(bool value) => SetTravelFlag(TravelFlags.Reversed, value);

		public bool IsSealed() => HasTravelFlag(TravelFlags.Sealed);
		public void SetSealed(bool value) => SetTravelFlag(TravelFlags.Sealed, value);

		public bool IsStale() => HasTravelFlag(TravelFlags.Stale);
		public void SetStale(bool value) => SetTravelFlag(TravelFlags.Stale, value);

		public bool IsEntering() => HasTravelFlag(TravelFlags.Entering);
		public void SetEntering(bool value) => SetTravelFlag(TravelFlags.Entering, value);

		public bool IsIdle() => HasTravelFlag(TravelFlags.Idle);
		public void SetIdle(bool value) => SetTravelFlag(TravelFlags.Idle, value);

		public bool IsStandingOnLink() => HasTravelFlag(TravelFlags.StandingOnLink);
		public void SetStandingOnLink(bool value) => SetTravelFlag(TravelFlags.StandingOnLink, value);

		public bool IsHidden() => HasTravelFlag(TravelFlags.Hidden);
		public void SetHidden(bool value) => SetTravelFlag(TravelFlags.Hidden, value);

		/// <summary>Whether the entity's movement over links is followed (drawn and traced).</summary>
		public bool IsTracked() => HasTravelFlag(TravelFlags.Tracked);
		public void SetTracked(bool value) => SetTravelFlag(TravelFlags.Tracked, value);

		/// <summary>Whether a regulator made the entity as an output of its flow and placed it.</summary>
		public bool IsMarked() => HasTravelFlag(TravelFlags.Marked);
		public void SetMarked(bool value) => SetTravelFlag(TravelFlags.Marked, value);

		/// <summary>Suspended while any movement suspension is in force.</summary>
		public bool IsSuspended() => CurrentNumberMovementSuspensions > 0;

		public Dorvetec.EntityLocationTransitionState GetTransitionState() => transitionState;
		public void SetTransitionState(Dorvetec.EntityLocationTransitionState value) => transitionState = value;

		/// <summary>
		/// Whether the entity has begun a transfer out of where it is and waits for its next
		/// location to take it (its transition state is not None).
		/// </summary>
		public bool IsDispatched() => transitionState != Dorvetec.EntityLocationTransitionState.None;

		/// <summary>The node the entity left last, or null before it has left one.</summary>
		public TransferNode GetPreviousNode() => previousNode;

		/// <summary>The link the entity's front is on.</summary>
		public LinkElement2 GetHeadLink() => headLink;

		/// <summary>The link the entity's back is on.</summary>
		public LinkElement2 GetTailLink() => tailLink;

		/// <summary>The link the entity is waiting to enter, or null.</summary>
		public LinkElement2 GetPendingLink() => pendingLink;
		public void SetPendingLink(LinkElement2 value) => pendingLink = value;

		public LinkElement2 GetReservedLink() => reservedLink;
		public void SetReservedLink(LinkElement2 value) => reservedLink = value;

		public LinkElement2 GetQueuedLink() => queuedLink;
		public void SetQueuedLink(LinkElement2 value) => queuedLink = value;

		/// <summary>The link whose speed the entity's movement rate follows, or null.</summary>
		public LinkElement2 GetRateLink() => rateLink;
		public void SetRateLink(LinkElement2 value) => rateLink = value;

		/// <summary>The station the entity is in or transferring into, or null.</summary>
		public Definitions.Station2 GetStationRef() => stationRef;
		public void SetStationRef(Definitions.Station2 value) => stationRef = value;

		public bool IsAtStation() => stationRef != null;

		public Definitions.Station2 GetExitRef() => exitRef;
		public void SetExitRef(Definitions.Station2 value) => exitRef = value;

		public Definitions.Station2 GetQueueRef() => queueRef;
		public void SetQueueRef(Definitions.Station2 value) => queueRef = value;

		public Storage.ContainerRunSpace GetContainerRef() => containerRef;
		public void SetContainerRef(Storage.ContainerRunSpace value) => containerRef = value;

		/// <summary>
		/// The transporter the entity is reserved for or boarding (set by a pickup reservation and
		/// at boarding, cleared once it is aboard), or null.
		/// </summary>
		public TransporterRunSpace GetOccupiedSegment() => occupiedSegment;
		public void SetOccupiedSegment(TransporterRunSpace value) => occupiedSegment = value;

		/// <summary>
		/// The transporter the entity rides: the owner of the ride station it is in, or null when
		/// it is in no station or in a station of another kind of object.
		/// </summary>
		public TransporterRunSpace GetRidingTransporter() => stationRef?.ParentRunSpace as TransporterRunSpace;

		/// <summary>Handlers run when the entity enters its destination node.</summary>
		public void AddArrivedHandler(Action<TravelingEntity> handler) => arrived += handler;
		public void RemoveArrivedHandler(Action<TravelingEntity> handler) => arrived -= handler;

		/// <summary>Handlers run each time the entity's front enters a link.</summary>
		public void AddLinkEnteredHandler(EventHandler<LinkEnteredEventArgs> handler) => linkEntered += handler;
		public void RemoveLinkEnteredHandler(EventHandler<LinkEnteredEventArgs> handler) => linkEntered -= handler;

		/// <summary>
		/// The entity is now at the node; entering the destination node runs the arrived handlers.
		/// With auto-clear set, entering any other node clears the destination first.
		/// </summary>
		public void EnterNode(TransferNode node)
		{
			CurrentNode = node;
			if (node != null)
			{
				// A node charges no cost of its own; the holding cost rate carries over.
				MoveToLocation(node.ParentRunSpace, Dorvetec.EntityLocationType.Node, node.Location, 0d, GetHoldingCostRate());
			}
			if (clearDestinationAtOtherNode && node != null && DestinationNode != null && (object)node != (object)DestinationNode)
			{
				DestinationNode = null;
				clearDestinationAtOtherNode = false;
			}
			bool entered = false;
			if (node != null && !pendingNodes.Contains(node))
			{
				pendingNodes.Add(node);
				// The node counts the entity in (its idle flag was set as it was admitted).
				node.NotifyEntered(this);
				entered = true;
			}
			if (node != null && (object)node == (object)DestinationNode)
			{
				arrived?.Invoke(this);
			}
			if (entered)
			{
				node.FireEnteredProcess(this);
			}
		}

		public void LeaveNode(TransferNode node)
		{
			previousNode = node;
			ExitNode(node);
			if ((object)CurrentNode == (object)node)
			{
				CurrentNode = null;
			}
		}

		/// <summary>
		/// The entity no longer occupies the node: the node counts it out and runs its exited
		/// process. Nothing happens for a node the entity does not occupy, so an exit is never
		/// counted twice.
		/// </summary>
		private void ExitNode(TransferNode node)
		{
			if (node != null && pendingNodes.Remove(node))
			{
				node.NotifyExited(this, IsIdle());
				node.FireExitedProcess(this);
			}
		}

		/// <summary>
		/// The entity's front moves onto the link; the first link entered also holds its back.
		/// </summary>
		public void EnterLink(LinkElement2 link)
		{
			// The entity is now on the link, in the space of the link's parent; a link charges no
			// cost of its own and the holding cost rate carries over.
			MoveToLocation(link.ParentRunSpace, Dorvetec.EntityLocationType.Link, Location, 0d, GetHoldingCostRate());
			linksOnSegment.Add(link);
			headLink = link;
			if (tailLink == null)
			{
				tailLink = link;
			}
			if ((object)pendingLink == (object)link)
			{
				pendingLink = null;
			}
			linkEntered?.Invoke(this, new LinkEnteredEventArgs(link));
		}

		/// <summary>
		/// The entity's back leaves the link; the back is then on the next link it occupies.
		/// </summary>
		public void ExitLink(LinkElement2 link)
		{
			linksOnSegment.Remove(link);
			tailLink = linksOnSegment.Count > 0 ? linksOnSegment[0] : null;
			if ((object)headLink == (object)link)
			{
				headLink = linksOnSegment.Count > 0 ? linksOnSegment[linksOnSegment.Count - 1] : null;
			}
		}

		/// <summary>Tells which link the entity entered.</summary>
		internal class LinkEnteredEventArgs : EventArgs
		{
			private readonly LinkElement2 link;

			public LinkEnteredEventArgs(LinkElement2 link)
			{
				this.link = link;
			}

			public LinkElement2 GetLink()
			{
				return link;
			}
		}
	}
}
