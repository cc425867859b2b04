using System;
using System.Collections.Generic;
using App.Collections;
using Bindings;
using Constraints;

namespace Nodes
{
	/// <summary>
	/// The entity as a body of flowing content: its volume and weight states, the inlets through
	/// which regulators fill it (FlowLinkConstraint) and the sources through which it drains into
	/// a regulator (TransferConstraint). The entity sets the supply (starving) side of its sources
	/// and the demand (constraining) side of its inlets; the net of the two gives the rates of its
	/// volume and weight states.
	/// </summary>
	internal partial class TravelingEntity
	{
		private readonly VolumeElement volumeElement;

		private readonly List<FlowLinkConstraint> inlets = new List<FlowLinkConstraint>();

		private readonly Dictionary<FlowLinkConstraint, double> inletLoads = new Dictionary<FlowLinkConstraint, double>();

		private readonly List<TransferConstraint> sources = new List<TransferConstraint>();

		private CostValues volumeState;

		private CostValues weightState;

		/// <summary>The volume rate the entity drains at through its sources.</summary>
		private double outflowRate;

		private double? volumeLimit;

		private double? weightLimit;

		private CalendarEvent volumeTimer;

		/// <summary>The volume let in through the inlets up to flowTime.</summary>
		private double flowedVolume;

		private double flowRateIn;

		private double flowTime;

		/// <summary>The entity's Volume state (a Quantity made by the Volume state definition).</summary>
		public CostValues GetVolumeState()
		{
			if (volumeState == null)
			{
				foreach (StateInstance state in StateRunSpaces)
				{
					if (state is ValueProviders.Quantity)
					{
						volumeState = (CostValues)state;
						break;
					}
				}
			}
			return volumeState;
		}

		/// <summary>The entity's Weight state (a WeightRunSpace made by the Weight state definition).</summary>
		public CostValues GetWeightState()
		{
			if (weightState == null)
			{
				foreach (StateInstance state in StateRunSpaces)
				{
					if (state is ValueProviders.WeightRunSpace)
					{
						weightState = (CostValues)state;
						break;
					}
				}
			}
			return weightState;
		}

		/// <summary>Weight per unit of volume, from the entity's definition (1 by default).</summary>
		public double GetDensity()
		{
			return volumeElement != null ? volumeElement.GetDensity() : VolumeElement.DefaultDensity;
		}

		/// <summary>The volume the entity holds now.</summary>
		public double GetVolume()
		{
			CostValues state = GetVolumeState();
			return state != null ? Math.Max(0d, state.Value) : 0d;
		}

		/// <summary>The rate the entity's volume changes at (inflow less outflow).</summary>
		public double GetVolumeRate()
		{
			CostValues state = GetVolumeState();
			return state != null ? state.StartValue : 0d;
		}

		/// <summary>The weight the entity holds now.</summary>
		public double GetWeight()
		{
			CostValues state = GetWeightState();
			return state != null ? Math.Max(0d, state.Value) : GetVolume() * GetDensity();
		}

		/// <summary>The rate the entity's weight changes at.</summary>
		public double GetWeightRate()
		{
			CostValues state = GetWeightState();
			return state != null ? state.StartValue : GetVolumeRate() * GetDensity();
		}

		/// <summary>The entity holds no content.</summary>
		public bool IsIdleEmpty()
		{
			return GetVolume() <= 0d;
		}

		/// <summary>
		/// The share of its size-derived volume the entity fills: 1 unless a volume was set by hand.
		/// The flow a link carries for the entity scales with it.
		/// </summary>
		public double GetLinkCapacityFactor()
		{
			return volumeElement != null ? volumeElement.GetNormalizedVolume() : 1d;
		}

		#region Inlets

		public void AddInlet(FlowLinkConstraint inlet)
		{
			if (!inlets.Contains(inlet))
			{
				inlets.Add(inlet);
				inletLoads[inlet] = 0d;
				ApplyInletLimits();
			}
		}

		public void RemoveInlet(FlowLinkConstraint inlet)
		{
			if (inlets.Remove(inlet))
			{
				inletLoads.Remove(inlet);
				ApplyFlowRates();
			}
		}

		public bool HasAnyInlet()
		{
			return inlets.Count > 0;
		}

		/// <summary>The entity is filled through one inlet only.</summary>
		public bool IsSingleInlet()
		{
			return inlets.Count == 1;
		}

		/// <summary>
		/// A regulator fills the entity: its first inlet has a flow set on it.
		/// </summary>
		public bool HasPrimaryInlet()
		{
			return inlets.Count > 0 && inlets[0].IsActive();
		}

		/// <summary>The first inlet (through which a regulator fills the entity), or null.</summary>
		public FlowLinkConstraint GetPrimaryInlet()
		{
			return inlets.Count > 0 ? inlets[0] : null;
		}

		/// <summary>Some inlet still brings content in.</summary>
		public bool HasPendingInput()
		{
			foreach (double load in inletLoads.Values)
			{
				if (load > 0d)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Records the volume rate an inlet brings in; true when it changed.
		/// </summary>
		public bool UpdateInletLoad(FlowLinkConstraint inlet, double rate)
		{
			double previous;
			if (inletLoads.TryGetValue(inlet, out previous) && previous == rate)
			{
				return false;
			}
			if (!inlets.Contains(inlet))
			{
				inlets.Add(inlet);
			}
			inletLoads[inlet] = rate;
			return true;
		}

		/// <summary>An inlet's rate changed: the content rates and the supply of the sources follow.</summary>
		public void OnInletAdded(FlowLinkConstraint inlet)
		{
			ApplyFlowRates();
			OnSourceUpdated(null);
		}

		/// <summary>The supply of an inlet changed: its demand is set again from the entity's limits.</summary>
		public void OnInletUpdated(FlowLinkConstraint inlet)
		{
			ApplyInletLimits();
			ApplyFlowRates();
		}

		/// <summary>The volume rate all inlets bring in.</summary>
		public double GetVolumeOfInlets()
		{
			double total = 0d;
			foreach (double load in inletLoads.Values)
			{
				total += load;
			}
			return total;
		}

		/// <summary>The weight rate all inlets bring in.</summary>
		public double GetWeightOfInlets()
		{
			return GetVolumeOfInlets() * GetDensity();
		}

		/// <summary>
		/// Caps the volume rate the inlets may bring in, handed out in inlet order.
		/// </summary>
		public void SetVolumeLimit(double limit)
		{
			volumeLimit = limit;
			ApplyInletLimits();
		}

		public void ClearVolumeLimit()
		{
			volumeLimit = null;
			ApplyInletLimits();
		}

		/// <summary>
		/// Caps the weight rate the inlets may bring in, handed out in inlet order.
		/// </summary>
		public void SetWeightLimit(double limit)
		{
			weightLimit = limit;
			ApplyInletLimits();
		}

		public void ClearWeightLimit()
		{
			weightLimit = null;
			ApplyInletLimits();
		}

		private void ApplyInletLimits()
		{
			double volumeLeft = volumeLimit ?? double.PositiveInfinity;
			double weightLeft = weightLimit ?? double.PositiveInfinity;
			foreach (FlowLinkConstraint inlet in inlets.ToArray())
			{
				if (volumeLimit == null)
				{
					inlet.GetRegulator();
				}
				else
				{
					double share = Math.Min(inlet.GetStarvingVolumeLimit(), volumeLeft);
					inlet.SetConstrainingVolumeFlow(share);
					volumeLeft = Math.Max(0d, volumeLeft - share);
				}
				if (weightLimit == null)
				{
					inlet.SetConstrainingWeightUnlimited();
				}
				else
				{
					double share = Math.Min(inlet.GetStarvingWeightLimit(), weightLeft);
					inlet.SetConstrainingWeightFlow(share);
					weightLeft = Math.Max(0d, weightLeft - share);
				}
			}
		}

		#endregion

		#region Sources

		public void AttachSource(TransferConstraint source)
		{
			if (!sources.Contains(source))
			{
				sources.Add(source);
			}
			OnSourceUpdated(source);
		}

		/// <summary>
		/// The source's new rate has been taken into the outflow rate: the content rates are set
		/// again from it, and the source keeps its place among the entity's sources.
		/// </summary>
		public void DetachSource(TransferConstraint source)
		{
			ApplyFlowRates();
			EnsureVolumeTimer();
		}

		public void OnSourceRemoved(TransferConstraint source)
		{
			sources.Remove(source);
			if (sources.Count == 0)
			{
				outflowRate = 0d;
			}
			ApplyFlowRates();
		}

		/// <summary>
		/// Sets what the entity can supply to the source (or to every source when null): all a
		/// regulator asks while it holds content, and only what its inlets bring in once empty.
		/// </summary>
		public void OnSourceUpdated(TransferConstraint source)
		{
			foreach (TransferConstraint item in sources.ToArray())
			{
				if (source != null && !ReferenceEquals(item, source))
				{
					continue;
				}
				if (IsIdleEmpty())
				{
					item.SetStarvingVolumeFlow(GetVolumeOfInlets());
				}
				else
				{
					item.SetStarvingVolumeUnlimited();
				}
			}
			ApplyFlowRates();
		}

		/// <summary>The entity drains into a regulator.</summary>
		public bool HasVolumeSource()
		{
			return sources.Count > 0;
		}

		/// <summary>The volume rate the entity drains at (its 'unit length' of flow per hour).</summary>
		public double GetUnitLength()
		{
			return outflowRate;
		}

		public void SetUnitLength(double rate)
		{
			outflowRate = rate;
		}

		/// <summary>The volume rate the entity drains at through its sources.</summary>
		public double GetVolumeOfSources()
		{
			return outflowRate;
		}

		/// <summary>The weight rate the entity drains at through its sources.</summary>
		public double GetWeightOfSources()
		{
			return outflowRate * GetDensity();
		}

		/// <summary>
		/// Takes up to the amount of volume per hour from what the entity's inlets bring in, for a
		/// regulator the entity passes its inflow to; the volume taken comes back.
		/// </summary>
		public void DrainVolume(double amount, out double volume)
		{
			volume = Math.Max(0d, Math.Min(amount, GetVolumeOfInlets()));
			outflowRate = volume;
			ApplyFlowRates();
		}

		/// <summary>As DrainVolume, for an amount of weight per hour.</summary>
		public void DrainWeight(double amount, out double weight)
		{
			double density = GetDensity();
			weight = Math.Max(0d, Math.Min(amount, GetWeightOfInlets()));
			outflowRate = density != 0d ? weight / density : 0d;
			ApplyFlowRates();
		}

		#endregion

		/// <summary>
		/// Sets the rates of the volume and weight states from inflow less outflow. An empty entity
		/// cannot drain faster than it is filled.
		/// </summary>
		private void ApplyFlowRates()
		{
			double inflow = GetVolumeOfInlets();
			double now = GetModelContext().CurrentHours();
			flowedVolume += flowRateIn * (now - flowTime);
			flowRateIn = inflow;
			flowTime = now;
			double net = inflow - outflowRate;
			if (net < 0d && IsIdleEmpty())
			{
				net = 0d;
			}
			CostValues volume = GetVolumeState();
			if (volume != null)
			{
				volume.StartValue = net;
			}
			CostValues weight = GetWeightState();
			if (weight != null)
			{
				weight.StartValue = net * GetDensity();
			}
		}

		/// <summary>
		/// The volume the inlets have let into the entity up to now; a flow line's dashes move
		/// with it.
		/// </summary>
		public double GetLastLoadAt()
		{
			return flowedVolume + flowRateIn * (GetModelContext().CurrentHours() - flowTime);
		}

		/// <summary>
		/// The volume one unit of length of the link under the entity's back holds (its width
		/// times its height), or 0 off a link.
		/// </summary>
		public double GetVolumeCapacity()
		{
			LinkElement2 link = GetTailLink();
			if (link == null)
			{
				return 0d;
			}
			return ((Storage.ObjectRunSpace)link).SizeWidth() * ((Storage.ObjectRunSpace)link).SizeHeight();
		}

		/// <summary>
		/// Keeps one event at the time the draining entity runs empty; at that time its sources are
		/// told it can only pass its inflow on. No event is kept while the volume does not fall.
		/// </summary>
		public void EnsureVolumeTimer()
		{
			Calendar calendar = GetModelContext();
			double rate = GetVolumeRate();
			double volume = GetVolume();
			if (rate >= 0d || volume <= 0d)
			{
				CancelVolumeTimer();
				return;
			}
			double due = calendar.CurrentHours() + volume / -rate;
			if (volumeTimer != null && volumeTimer.IsScheduled() && volumeTimer.Priority() == due)
			{
				return;
			}
			CancelVolumeTimer();
			volumeTimer = calendar.Pool().Rent();
			volumeTimer.SetPriority(due);
			volumeTimer.SetPayload(this);
			volumeTimer.SetCallback(new TableRowHandler(OnVolumeTimer));
			calendar.Schedule(volumeTimer);
		}

		private void CancelVolumeTimer()
		{
			if (volumeTimer != null)
			{
				if (volumeTimer.IsScheduled())
				{
					GetModelContext().Unschedule(volumeTimer);
				}
				volumeTimer = null;
			}
		}

		private void OnVolumeTimer(CalendarEvent calendarEvent)
		{
			if (!ReferenceEquals(calendarEvent, volumeTimer))
			{
				return;
			}
			volumeTimer = null;
			OnSourceUpdated(null);
		}

		/// <summary>
		/// The volume or weight state changed its value: the container holding the entity sums the
		/// content of what it holds again, and the empty time is scheduled anew.
		/// </summary>
		public void OnContentStateChanged(CostValues state, int index)
		{
			GetContainerRef()?.RefreshIfIdle();
			EnsureVolumeTimer();
		}
	}
}
