using Expressions2;
using Schedules;
using Storage;

namespace Nodes
{
	/// <summary>
	/// Where the entity is: the kind of place (free space, node, station, link, end of link,
	/// container...) and the object whose space holds it, and the costs a location charges: a cost
	/// per use on entering and a holding cost rate while the entity stays.
	/// </summary>
	internal partial class TravelingEntity
	{
		private Dorvetec.EntityLocationType locationType;

		private ObjectRunSpace locationParent;

		/// <summary>The holding cost rate of the location the entity is in, part of its cost rate.</summary>
		private double holdingCostRate;

		public override Dorvetec.EntityLocationType CurrentLocationType
		{
			get { return locationType; }
		}

		public override ObjectRunSpace CurrentLocationParent
		{
			get { return locationParent ?? base.CurrentLocationParent; }
		}

		public override string CurrentLocationDescriptionString
		{
			get { return "[" + locationType.ToString() + "] " + CurrentLocationParent?.HierarchicalName; }
		}

		/// <summary>The holding cost rate the entity's current location charges it.</summary>
		public double GetHoldingCostRate()
		{
			return holdingCostRate;
		}

		/// <summary>
		/// Places the entity and records where it is. It is attached to its new parent as an
		/// agent placed there, and leaves the parent it was attached to before.
		/// </summary>
		public override void SetNewLocation(ObjectRunSpace runSpace, Dorvetec.EntityLocationType entityLocationType, LocationData location)
		{
			if (locationParent != null && !ReferenceEquals(locationParent, runSpace) && locationParent.AttachedTokens.Contains(this))
			{
				locationParent.DetachToken(this);
			}
			locationType = entityLocationType;
			locationParent = runSpace;
			base.SetNewLocation(runSpace, entityLocationType, location);
		}

		/// <summary>
		/// Moves the entity to a location and charges it that location's costs: the cost per use
		/// once, and the holding cost rate from now on in place of the previous location's.
		/// </summary>
		public void MoveToLocation(ObjectRunSpace parent, Dorvetec.EntityLocationType entityLocationType, LocationData location, double costPerUse, double locationHoldingCostRate)
		{
			SetNewLocation(parent, entityLocationType, location);
			UpdateCost(costPerUse, locationHoldingCostRate, parent);
		}

		/// <summary>
		/// As MoveToLocation, but an entity already at that place (same parent, kind and point) is
		/// neither moved nor charged again unless force is set.
		/// </summary>
		public void MoveToLocationChecked(ObjectRunSpace parent, Dorvetec.EntityLocationType entityLocationType, LocationData location, double costPerUse, double locationHoldingCostRate, bool force)
		{
			if (!force && locationType == entityLocationType && ReferenceEquals(locationParent, parent) && Location.Equals(location))
			{
				return;
			}
			MoveToLocation(parent, entityLocationType, location, costPerUse, locationHoldingCostRate);
		}

		/// <summary>
		/// Charges the entity for its new location: the cost per use is added to its cost and its
		/// cost rate takes the new holding cost rate in place of the old one. An entity whose cost
		/// center is its default one rolls its costs up through the new location's parent from now
		/// on: its whole cost rate leaves the cost centers above the old parent and joins those
		/// above the new one.
		/// </summary>
		public void UpdateCost(double costPerUse, double locationHoldingCostRate, ObjectRunSpace parent)
		{
			ICostCenter previous = ParentCostCenter;
			if (parent != null && UsesDefaultCostCenter() && !RefreshesCostCenter() && !ReferenceEquals(previous, parent))
			{
				double rate = Cost.GetCostRate();
				MoveCostRate(-rate);
				CachedParentCostCenter = parent;
				MoveCostRate(rate);
			}
			double rateChange = locationHoldingCostRate - holdingCostRate;
			holdingCostRate = locationHoldingCostRate;
			if (costPerUse != 0d || rateChange != 0d)
			{
				UpdateCostStateAndRate(costPerUse, rateChange);
			}
		}

		private void MoveCostRate(double rate)
		{
			if (rate == 0d)
			{
				return;
			}
			using (CostCenterEnumerator ancestors = CostCenterExtensions.EnumerateAncestors(this).CreateEnumerator())
			{
				while (ancestors.MoveToParent())
				{
					ancestors.GetCurrentCostCenter().UpdateCostStateAndRate(0d, rate);
				}
			}
		}

		/// <summary>A destroyed entity stops lining up with a cell and leaves the parent it was placed in.</summary>
		internal override void Destroy()
		{
			base.Destroy();
			CancelAlignment();
			ResetLocation();
		}

		/// <summary>A (re)created entity is nowhere yet and is charged no holding cost.</summary>
		private void ResetLocation()
		{
			if (locationParent != null && locationParent.AttachedTokens.Contains(this))
			{
				locationParent.DetachToken(this);
			}
			locationType = Dorvetec.EntityLocationType.None;
			locationParent = null;
			holdingCostRate = 0d;
		}
	}
}
