using System;
using App.Collections;
using App.Experiments;
using Constraints;
using Textures;

namespace Nodes
{
	/// <summary>
	/// The entity on links: the two queue entries its front and back take in a link's traveler
	/// queue, the entities ahead of and behind it, and the collision watch that makes a faster
	/// entity take the speed of the one it catches up with.
	/// </summary>
	internal partial class TravelingEntity
	{
		private QueueEntry<TravelerEdgeNode> leadingEdgeEntry;

		private QueueEntry<TravelerEdgeNode> trailingEdgeEntry;

		private CalendarEvent collisionEvent;

		/// <summary>The entity ahead that holds this one back, or null.</summary>
		private TravelingEntity blockingLeader;

		// Fixed slots of the entity's events: the object's own event (0) and the agent's
		// Destroyed event (1) come first, then the entity definition's Engaged, Transferring and
		// Transferred events in the order EntityDefinition adds them.

		/// <summary>Fired when the entity engages with a link.</summary>
		public PeriodicStatistics.EventSource GetEngagedEvent()
		{
			return (PeriodicStatistics.EventSource)EventRunSpaces[2];
		}

		/// <summary>Fired when the entity starts a transfer out of where it is.</summary>
		public PeriodicStatistics.EventSource GetTransferringEvent()
		{
			return (PeriodicStatistics.EventSource)EventRunSpaces[3];
		}

		/// <summary>Fired when the entity has finished a transfer into where it goes.</summary>
		public PeriodicStatistics.EventSource GetTransferredEvent()
		{
			return (PeriodicStatistics.EventSource)EventRunSpaces[4];
		}

		/// <summary>
		/// The queue entry of the entity's front edge; the same entry every time, so a link can
		/// insert and remove it.
		/// </summary>
		public QueueEntry<TravelerEdgeNode> GetLeadingEdgeEntry()
		{
			if (leadingEdgeEntry == null)
			{
				leadingEdgeEntry = CreateEdgeEntry(Dorvetec.TravelerEdgeType.LeadingEdge);
			}
			return leadingEdgeEntry;
		}

		/// <summary>The queue entry of the entity's back edge.</summary>
		public QueueEntry<TravelerEdgeNode> GetTrailingEdgeEntry()
		{
			if (trailingEdgeEntry == null)
			{
				trailingEdgeEntry = CreateEdgeEntry(Dorvetec.TravelerEdgeType.TrailingEdge);
			}
			return trailingEdgeEntry;
		}

		private QueueEntry<TravelerEdgeNode> CreateEdgeEntry(Dorvetec.TravelerEdgeType edgeType)
		{
			TravelerEdgeNode node = new TravelerEdgeNode();
			node.Set(this, edgeType);
			QueueEntry<TravelerEdgeNode> entry = new QueueEntry<TravelerEdgeNode>();
			entry.SetItem(node);
			return entry;
		}

		/// <summary>
		/// The nearest other entity ahead on the link the entity's back is on, or null.
		/// </summary>
		public TravelingEntity GetEntityAheadOnLink()
		{
			QueueEntry<TravelerEdgeNode> entry = leadingEdgeEntry?.GetPrevious();
			while (entry != null)
			{
				TravelingEntity other = entry.GetItem()?.Entity;
				if (other != null && !ReferenceEquals(other, this))
				{
					return other;
				}
				entry = entry.GetPrevious();
			}
			return null;
		}

		/// <summary>
		/// The nearest other entity behind on the link the entity's back is on, or null.
		/// </summary>
		public TravelingEntity GetEntityBehindOnLink()
		{
			QueueEntry<TravelerEdgeNode> entry = (trailingEdgeEntry ?? leadingEdgeEntry)?.GetNext();
			while (entry != null)
			{
				TravelingEntity other = entry.GetItem()?.Entity;
				if (other != null && !ReferenceEquals(other, this))
				{
					return other;
				}
				entry = entry.GetNext();
			}
			return null;
		}

		/// <summary>
		/// The free distance from the entity's front to the back of the entity ahead on the same
		/// link; NaN when there is none.
		/// </summary>
		public double GetTrailingGap()
		{
			TravelingEntity ahead = GetEntityAheadOnLink();
			if (ahead == null || !ReferenceEquals(ahead.GetTailLink(), GetTailLink()))
			{
				return double.NaN;
			}
			return Math.Max(0d, ((PopulationAgent)ahead).ShouldReportStatistics().Position() - ((Storage.ObjectRunSpace)ahead).SizeLength() - ((PopulationAgent)this).ShouldReportStatistics().Position());
		}

		/// <summary>
		/// The free distance from the entity's back to the front of the entity behind on the same
		/// link; NaN when there is none.
		/// </summary>
		public double GetLeadingGap()
		{
			TravelingEntity behind = GetEntityBehindOnLink();
			if (behind == null || !ReferenceEquals(behind.GetTailLink(), GetTailLink()))
			{
				return double.NaN;
			}
			return Math.Max(0d, ((PopulationAgent)this).ShouldReportStatistics().Position() - SizeLength() - ((PopulationAgent)behind).ShouldReportStatistics().Position());
		}

		/// <summary>
		/// The distance the given edge has left to the end of the link the entity's back is on.
		/// </summary>
		public double GetEdgeDistance(Dorvetec.TravelerEdgeType edgeType)
		{
			LinkElement2 link = GetTailLink();
			if (link == null)
			{
				return 0d;
			}
			double front = ((Storage.ObjectRunSpace)link).SizeLength() - ((PopulationAgent)this).ShouldReportStatistics().Position();
			return edgeType == Dorvetec.TravelerEdgeType.LeadingEdge ? front : front + SizeLength();
		}

		/// <summary>The length of the links the entity takes up besides the one its back is on.</summary>
		public double GetLinkLengthSum()
		{
			double sum = 0d;
			foreach (LinkElement2 link in linksOnSegment)
			{
				if (!ReferenceEquals(link, GetTailLink()))
				{
					sum += ((Storage.ObjectRunSpace)link).SizeLength();
				}
			}
			return sum;
		}

		/// <summary>
		/// The time (in hours) the draining entity is empty at: now when it holds nothing or does
		/// not drain, else now plus its volume over its outflow rate.
		/// </summary>
		public double GetProfileDuration()
		{
			double now = GetModelContext().CurrentHours();
			double volume = GetVolume();
			if (volume <= 0d || outflowRate <= 0d)
			{
				return now;
			}
			return now + volume / outflowRate;
		}

		/// <summary>A collision with the entity ahead is due.</summary>
		public bool IsScheduled()
		{
			return collisionEvent != null && collisionEvent.IsScheduled();
		}

		/// <summary>
		/// The entity is held back on its link: it has caught up with the entity ahead and travels
		/// at its speed, or it waits for a cell boundary of the moving link to reach it.
		/// </summary>
		public bool IsPaused()
		{
			return blockingLeader != null || IsAligning();
		}

		/// <summary>Neither a collision nor a suspension holds the entity's front back.</summary>
		public bool AllLeadingEdgesIdle()
		{
			return !IsPaused() && !IsSuspended();
		}

		/// <summary>
		/// Watches for the entity catching up with the entity ahead on its link: a collision event
		/// is kept at the time the gap closes, and a leader that got away releases the entity.
		/// </summary>
		public void DetectCollisions()
		{
			CancelCollision();
			TravelingEntity ahead = GetEntityAheadOnLink();
			if (ahead == null || !ReferenceEquals(ahead.GetTailLink(), GetTailLink()))
			{
				ReleaseFromLeader();
				return;
			}
			StateRunSpace own = ((PopulationAgent)this).ShouldReportStatistics();
			StateRunSpace other = ((PopulationAgent)ahead).ShouldReportStatistics();
			if (blockingLeader != null && other.Speed() > own.Speed())
			{
				ReleaseFromLeader();
			}
			double speed = own.Speed();
			if (speed <= 0d || speed <= other.Speed())
			{
				return;
			}
			double distance = own.ComputeTimeTo(other, -((Storage.ObjectRunSpace)ahead).SizeLength());
			if (distance < 0d)
			{
				return;
			}
			Calendar calendar = GetModelContext();
			collisionEvent = calendar.Pool().Rent();
			collisionEvent.SetPriority(calendar.CurrentHours() + distance / speed);
			collisionEvent.SetPayload(ahead);
			collisionEvent.SetCallback(new TableRowHandler(OnCollision));
			calendar.Schedule(collisionEvent);
		}

		private void CancelCollision()
		{
			if (collisionEvent != null)
			{
				if (collisionEvent.IsScheduled())
				{
					GetModelContext().Unschedule(collisionEvent);
				}
				collisionEvent = null;
			}
		}

		private void OnCollision(CalendarEvent calendarEvent)
		{
			if (!ReferenceEquals(calendarEvent, collisionEvent))
			{
				return;
			}
			collisionEvent = null;
			TravelingEntity ahead = calendarEvent.Payload() as TravelingEntity;
			if (ahead == null || !ReferenceEquals(ahead.GetTailLink(), GetTailLink()))
			{
				return;
			}
			blockingLeader = ahead;
			((PopulationAgent)this).ShouldReportStatistics().SetSpeed(((PopulationAgent)ahead).ShouldReportStatistics().Speed());
			NotifyNeighbors();
		}

		/// <summary>The entity no longer follows a leader: it takes its desired speed again.</summary>
		private void ReleaseFromLeader()
		{
			if (blockingLeader == null)
			{
				return;
			}
			blockingLeader = null;
			UpdateMaxRate();
		}

		/// <summary>The entity behind checks its collisions again against this one.</summary>
		public void NotifyNeighbors()
		{
			TravelingEntity behind = GetEntityBehindOnLink();
			if (behind != null && !ReferenceEquals(behind, this))
			{
				behind.DetectCollisions();
			}
		}

		/// <summary>
		/// The entity standing at the end of the link is let go: it no longer stands, and its
		/// collisions are checked again.
		/// </summary>
		public void ReleaseFromLink(LinkElement2 link)
		{
			SetStandingOnLink(false);
			if (ReferenceEquals(blockingLeader?.GetTailLink(), link) || blockingLeader == null)
			{
				ReleaseFromLeader();
			}
			DetectCollisions();
		}

		/// <summary>
		/// The entity's back has moved on to the next link it occupies: the link-entered handlers
		/// are told and collisions are checked against the traffic there.
		/// </summary>
		public void EnterNewLink()
		{
			LinkElement2 link = GetTailLink();
			if (link != null)
			{
				linkEntered?.Invoke(this, new LinkEnteredEventArgs(link));
			}
			DetectCollisions();
		}

		/// <summary>
		/// Sets the entity's speed to its desired speed, held to the speed limit of the link its
		/// rate follows and to the speed of a leader it has caught up with.
		/// </summary>
		public void UpdateMaxRate()
		{
			double speed = GetDesiredSpeedState().GetValue();
			LinkElement2 link = GetRateLink() ?? GetTailLink();
			if (link != null)
			{
				// GetSpeedLimit() gives the link's speed limit (infinite when none is set).
				speed = Math.Min(speed, link.GetSpeedLimit());
			}
			if (blockingLeader != null)
			{
				speed = Math.Min(speed, ((PopulationAgent)blockingLeader).ShouldReportStatistics().Speed());
			}
			((PopulationAgent)this).ShouldReportStatistics().SetSpeed(speed);
		}

		/// <summary>
		/// A draining entity at the end of a link moves with the link (or, for null, with nothing):
		/// its rate follows that link, and its speed is set again from it.
		/// </summary>
		public void UpdateLinkMovement(LinkElement2 link)
		{
			SetRateLink(link);
			UpdateMaxRate();
		}

		/// <summary>
		/// The entity turns around on its link: it travels the other way, back to the node it
		/// came from.
		/// </summary>
		public void ReverseTraversal()
		{
			SetReversed(!IsReversed());
			if (previousNode != null)
			{
				DestinationNode = previousNode;
			}
			DetectCollisions();
			NotifyNeighbors();
		}

		/// <summary>
		/// The entity's outline along the links it takes up: its back edge, the link vertices it
		/// covers and its front edge, from back to front, each shifted by offset; empty while it
		/// is on no link.
		/// </summary>
		public Schedules.LocationData[] GetSegmentVertices(Expressions2.Direction3D offset)
		{
			System.Collections.Generic.List<Schedules.LocationData> vertices = new System.Collections.Generic.List<Schedules.LocationData>();
			AddSegmentVertices(vertices, offset);
			return vertices.ToArray();
		}

		/// <summary>
		/// Adds the entity's outline along its links (back to front) to the list; nothing while it
		/// is on no link.
		/// </summary>
		public void AddSegmentVertices(System.Collections.Generic.List<Schedules.LocationData> vertices)
		{
			AddSegmentVertices(vertices, Expressions2.Direction3D.Zero);
		}

		/// <summary>
		/// The front is at the travel position measured from the start of the link the back is
		/// on; the back is the entity's length behind it. Each further link starts where the one
		/// before it ends.
		/// </summary>
		private void AddSegmentVertices(System.Collections.Generic.List<Schedules.LocationData> vertices, Expressions2.Direction3D offset)
		{
			if (linksOnSegment.Count == 0)
			{
				return;
			}
			double front = ((PopulationAgent)this).ShouldReportStatistics().Position();
			double before = 0d;
			for (int index = 0; index < linksOnSegment.Count; index++)
			{
				LinkElement2 link = linksOnSegment[index];
				double length = ((Storage.ObjectRunSpace)link).SizeLength();
				double start = index == 0 ? Math.Min(Math.Max(0d, front - SizeLength()), length) : 0d;
				double end = index == linksOnSegment.Count - 1 ? Math.Max(start, Math.Min(front - before, length)) : length;
				if (index == 0)
				{
					vertices.Add(link.GetLocationAtDistance(AlongLink(link, start)) + offset);
				}
				vertices.AddRange(link.LocationsInRange(AlongLink(link, start), AlongLink(link, end), offset));
				vertices.Add(link.GetLocationAtDistance(AlongLink(link, end)) + offset);
				before += length;
			}
		}

		/// <summary>
		/// A travelled distance as a distance from the link's start: a reversed entity travels
		/// from the link's end.
		/// </summary>
		private double AlongLink(LinkElement2 link, double distance)
		{
			return IsReversed() ? ((Storage.ObjectRunSpace)link).SizeLength() - distance : distance;
		}
	}
}
