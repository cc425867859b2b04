using System;
using App.Collections;
using App.Experiments;
using Constraints;
using Localization;
using Textures;

namespace Nodes
{
	/// <summary>
	/// The entity's moves that a step or a link asks for: leaving the node it is at when a
	/// transfer starts, turning around, lining up with a cell boundary of a moving link before it
	/// engages, and taking the length its content fills on a link.
	/// </summary>
	internal partial class TravelingEntity
	{
		/// <summary>The distance still to go before the entity lines up with a cell boundary.</summary>
		private double alignmentDistance;

		/// <summary>The rate the remaining distance changes at (the negated link movement rate).</summary>
		private double alignmentRate;

		/// <summary>The time (in hours) alignmentDistance was taken at.</summary>
		private double alignmentTime;

		private CalendarEvent alignmentEvent;

		/// <summary>The link the entity lines up on, or null while it lines up with none.</summary>
		private LinkElement2 alignmentLink;

		private Definitions.TokenRunSpace2 alignmentToken;

		/// <summary>
		/// A transfer out of where the entity is has begun: the entity leaves the node it occupies
		/// (the node counts it out and runs its exited process), and that node becomes the node it
		/// came from. Its current node stays set, as the link it transfers onto tells its direction
		/// by it. An entity whose content flows out through a regulator stays at the node, as does
		/// one told to remain.
		/// </summary>
		public void CompleteTraversal(Definitions.TokenRunSpace2 token, bool viaFlowRegulator, bool remainAtNode)
		{
			TransferNode node = CurrentNode;
			if (node == null || viaFlowRegulator || remainAtNode || !pendingNodes.Contains(node))
			{
				return;
			}
			previousNode = node;
			ExitNode(node);
		}

		/// <summary>
		/// Whether the entity can turn back along the link its back is on: no other entity is
		/// behind it on that link.
		/// </summary>
		public bool CanReverseOnTailLink()
		{
			LinkElement2 link = GetTailLink();
			if (link == null)
			{
				return false;
			}
			TravelingEntity behind = GetEntityBehindOnLink();
			return behind == null || !ReferenceEquals(behind.GetTailLink(), link);
		}

		/// <summary>
		/// The entity turns around where it stands: it faces the other way, and collisions are
		/// checked again for it and the entity behind.
		/// </summary>
		public void RotateInPlace()
		{
			StateRunSpace movement = ((PopulationAgent)this).ShouldReportStatistics();
			movement.SetPoint(-movement.CurrentVector());
			DetectCollisions();
			NotifyNeighbors();
		}

		/// <summary>
		/// The entity's length becomes the length its content fills on the link under its back
		/// (its volume over the link's cross-section); off a link, or on a link without a
		/// cross-section, its size stays.
		/// </summary>
		public void ResizeToCurrentLink()
		{
			double capacity = GetVolumeCapacity();
			if (capacity <= 0d)
			{
				return;
			}
			((Storage.ObjectRunSpace)this).GetSizeState().SetLength(GetVolume() / capacity);
		}

		#region Alignment with a cell boundary

		/// <summary>
		/// The entity waits on its link until a cell boundary reaches it: distance is how far the
		/// boundary is, rate how that distance changes (the negated movement rate of the link).
		/// At zero the entity's Engaged event is raised, which the waiting token goes on with.
		/// </summary>
		public void ApplyMoveRequest(double distance, double rate, Definitions.TokenRunSpace2 token)
		{
			CancelAlignment();
			alignmentLink = GetTailLink();
			alignmentToken = token;
			alignmentDistance = distance;
			alignmentRate = rate;
			alignmentTime = GetModelContext().CurrentHours();
			ScheduleAlignment();
		}

		/// <summary>Whether the entity waits for a cell boundary to reach it.</summary>
		public bool IsAligning()
		{
			return alignmentLink != null;
		}

		/// <summary>The distance still to go to the cell boundary; 0 while the entity waits for none.</summary>
		public double GetAlignmentDistance()
		{
			if (!IsAligning())
			{
				return 0d;
			}
			return alignmentDistance + alignmentRate * (GetModelContext().CurrentHours() - alignmentTime);
		}

		/// <summary>The link's movement rate changed: the distance changes at the new rate from now on.</summary>
		public void SetAlignmentRate(double rate)
		{
			if (!IsAligning())
			{
				return;
			}
			alignmentDistance = GetAlignmentDistance();
			alignmentTime = GetModelContext().CurrentHours();
			alignmentRate = rate;
			ScheduleAlignment();
		}

		/// <summary>Sets the distance still to go; at zero or below the entity is lined up now.</summary>
		public void SetAlignmentDistance(double distance)
		{
			if (!IsAligning())
			{
				return;
			}
			alignmentDistance = distance;
			alignmentTime = GetModelContext().CurrentHours();
			ScheduleAlignment();
		}

		/// <summary>
		/// Keeps one event at the time the distance reaches zero; none while the distance does not
		/// fall (a link at rest).
		/// </summary>
		private void ScheduleAlignment()
		{
			Calendar calendar = GetModelContext();
			UnscheduleAlignment();
			double distance = GetAlignmentDistance();
			if (distance <= 0d)
			{
				CompleteAlignment();
				return;
			}
			if (alignmentRate >= 0d)
			{
				return;
			}
			alignmentEvent = calendar.Pool().Rent();
			alignmentEvent.SetPriority(calendar.CurrentHours() + distance / -alignmentRate);
			alignmentEvent.SetCallback(new TableRowHandler(OnAlignmentEvent));
			calendar.Schedule(alignmentEvent);
		}

		private void UnscheduleAlignment()
		{
			if (alignmentEvent != null)
			{
				Calendar calendar = GetModelContext();
				if (alignmentEvent.IsScheduled())
				{
					calendar.Unschedule(alignmentEvent);
				}
				calendar.Pool().Return(alignmentEvent);
				alignmentEvent = null;
			}
		}

		private void OnAlignmentEvent(CalendarEvent calendarEvent)
		{
			if (!ReferenceEquals(calendarEvent, alignmentEvent))
			{
				return;
			}
			alignmentEvent = null;
			CompleteAlignment();
		}

		/// <summary>The entity is lined up with the cell boundary: its Engaged event is raised.</summary>
		private void CompleteAlignment()
		{
			LinkElement2 link = alignmentLink;
			Definitions.TokenRunSpace2 token = alignmentToken;
			alignmentLink = null;
			alignmentToken = null;
			alignmentDistance = 0d;
			alignmentRate = 0d;
			if (token != null && token.TraceFlag)
			{
				string message = string.Format(ResourceStrings.TraceEngageStepEntityEngagingWithCellBoundary(), HierarchicalName, link.HierarchicalName);
				token.traceMethod(token, ScopeKind.Scope0, message);
			}
			GetEngagedEvent().Raise(this);
		}

		/// <summary>An alignment still waited for is given up, without raising Engaged.</summary>
		private void CancelAlignment()
		{
			UnscheduleAlignment();
			alignmentLink = null;
			alignmentToken = null;
			alignmentDistance = 0d;
			alignmentRate = 0d;
		}

		#endregion
	}
}
