/*
 * Coordinates how stock is allocated across the material requirements of one allocation unit.
 * AddComponent subscribes to each requirement and adds its allocated fraction to running totals.
 * The event handlers keep those totals and the required-quantity multipliers in step as
 * allocations change. TryAllocate walks the requirements, with reservation holders first when the
 * unit allows sorting, and asks each for its share of the missing fraction. It treats required
 * components as a set and optional ones as alternatives that replace them, then records
 * availability and completion flags. Release unsubscribes and resets everything so AllocationPool
 * can reuse the instance.
 */
using App.Inventory;
using Buffers;
using Definitions;
using Dorvetec.Engine.Materials.Inventory;
using Storage;
using System;
using System.Collections.Generic;

namespace Allocation
{
	internal sealed class MaterialAllocation
	{
		/// <summary>
		/// Both handlers are created once so the same instances are added in AddComponent and
		/// removed in Release.
		/// </summary>
		public MaterialAllocation()
		{
			this.quantityChangedHandler = new EventHandler<QuantityEventArgs>(this.OnQuantityAllocatedChanged);
			this.completedHandler = new EventHandler(this.OnComponentCompleted);
		}

		internal void Attach(AllocationUnit unit, string text)
		{
			this.unit = unit;
			this.SetLookupKey(text);
		}

		public TokenRunSpace2 GetExecutionContext()
		{
			return this.unit.GetOrigin();
		}

		public ObjectRunSpace GetEntity()
		{
			return this.unit.GetDestination();
		}

		public BillOfMaterialsGroupRunSpace OwningGroup
		{
			get
			{
				return this.unit.RunSpace;
			}
		}

		public BillOfMaterialsRunSpace GetComponentRunSpace()
		{
			return this.unit.GetResourceProfile();
		}

		public string GetLookupKey()
		{
			return this.lookupKey;
		}

		private void SetLookupKey(string text)
		{
			this.lookupKey = text;
		}

		public string GetOwnerKey()
		{
			return this.unit.GetKey();
		}

		/// <summary>
		/// ListIndex records the insertion position, which the comparer uses as a tie-break. The
		/// fraction added is allocated divided by quantity; for example, 4 of 10 adds 0.4.
		/// </summary>
		internal void AddComponent(IMaterialRequirement requirement)
		{
			this.requirements.Add(requirement);
			requirement.ListIndex = this.requirements.Count - 1;
			requirement.QuantityAllocatedChanged += this.quantityChangedHandler;
			requirement.Completed += this.completedHandler;
			double num = requirement.QuantityAllocated / requirement.Quantity;
			this.allocatedFraction += num;
			bool flag = requirement.BOMComponent?.GetIsRequired() ?? false;
			if (flag)
			{
				this.requiredAllocatedFraction += num;
			}
			bool isCompleted = requirement.IsCompleted;
			if (isCompleted)
			{
				this.completedCount++;
			}
			this.sortedListValid = false;
		}

		/// <summary>
		/// Returns whether any requirement received a positive allocation in this pass. It returns
		/// true at once when every requirement is complete, including when there are none.
		/// </summary>
		internal bool TryAllocate(AllocationRestrictionType allocationRestrictionType, AllowPartialAllocationType allowPartialAllocationType)
		{
			if (this.IsComplete())
			{
				return true;
			}
			List<IMaterialRequirement> list;
			if (this.requirements.Count == 1)
			{
				list = this.requirements;
			}
			else if (this.unit.CanAllocate())
			{
				if (!this.sortedListValid)
				{
					this.sortedRequirements.Clear();
					this.sortedRequirements.AddRange(this.requirements);
					this.sortedListValid = true;
				}
				// The list is re-sorted on every call because reservation state can change between
				// passes.
				this.sortedRequirements.Sort(MaterialAllocation.GetComparer());
				list = this.sortedRequirements;
			}
			else
			{
				list = this.requirements;
			}
			bool flag = false;
			AllocationRestrictionType allocationRestrictionType2 = allocationRestrictionType;
			// num is the running fraction, starting from what is already allocated. flag2 stays
			// null until the first successful allocation, then records whether the last allocated
			// requirement was required.
			double num = this.allocatedFraction;
			bool? flag2 = default(bool?);
			for (int i = 0; i < list.Count; i++)
			{
				IMaterialRequirement requirement = list[i];
				bool flag3 = requirement.BOMComponent == null || requirement.IsCompleted;
				if (!flag3)
				{
					bool flag4 = requirement.StockReservationExists();
					bool flag5 = requirement.BOMComponent.IsValid(this.GetExecutionContext(), this.GetEntity(), this.GetOwnerKey(), this.OwningGroup);
					// A requirement is unrestricted only if the caller did not restrict, it holds
					// no reservation and its component is currently valid. Otherwise it is limited
					// to reserved stock.
					allocationRestrictionType = ((!(allocationRestrictionType2 == AllocationRestrictionType.RestrictedToReserved || flag4) && flag5) ? AllocationRestrictionType.Unrestricted : AllocationRestrictionType.RestrictedToReserved);
					bool flag6 = !flag4 && allocationRestrictionType == AllocationRestrictionType.RestrictedToReserved;
					if (flag6)
					{
						requirement.StockAvailability.SetAllocated(0.0);
					}
					else
					{
						double num2 = this.ComputeRequestedQuantity(requirement, flag2, num, allowPartialAllocationType);
						double num3 = requirement.StockAvailability.Allocate(allocationRestrictionType, requirement.BOMComponent.GetIsRequired() ? AllowPartialAllocationType.Conditional : allowPartialAllocationType, num2);
						bool flag7 = !(num3 > 0.0);
						if (!flag7)
						{
							flag = true;
							// An optional alternative that succeeds after a required one replaces
							// the required set. Earlier required allocations are zeroed and num
							// restarts from the stored fraction. For example, if required A
							// reached 0.5 and optional B then gets 0.3 of its quantity, A is
							// cleared and num becomes 0.3 over the base.
							bool flag8 = !requirement.BOMComponent.GetIsRequired() && flag2.GetValueOrDefault();
							if (flag8)
							{
								for (int j = 0; j < i; j++)
								{
									IMaterialRequirement earlier = list[j];
									bool flag9 = earlier.BOMComponent == null || earlier.IsCompleted || !earlier.BOMComponent.GetIsRequired();
									if (!flag9)
									{
										earlier.StockAvailability.SetAllocated(0.0);
									}
								}
								num = this.allocatedFraction;
							}
							// For example, with num at 0.2, 4 of a quantity of 10 brings num to
							// 0.6.
							num += num3 / requirement.Quantity;
							flag2 = new bool?(requirement.BOMComponent.GetIsRequired());
							// Snapping to exactly 1.0 lets the exact equality tests below and in
							// CanComplete succeed despite rounding.
							bool flag10 = DoubleExtensions.IsApproximatelyEqual(num, 1.0, 1E-14, 1E-12);
							if (flag10)
							{
								num = 1.0;
							}
							bool flag11 = flag2 == false;
							if (flag11)
							{
								break;
							}
							bool flag12 = num != 1.0;
							if (!flag12)
							{
								break;
							}
						}
					}
				}
			}
			// In all-or-nothing mode, a short result is rolled back. SetResults with nulls zeros
			// the allocations but leaves the flags, which are set just below.
			bool flag13 = flag && num < 1.0 && allowPartialAllocationType == AllowPartialAllocationType.Never;
			if (flag13)
			{
				this.SetResults(null, null);
				num = this.allocatedFraction;
				flag = false;
			}
			foreach (IMaterialRequirement item in list)
			{
				bool flag15 = item.BOMComponent == null || item.IsCompleted;
				if (!flag15)
				{
					item.StockAvailabilityCheckResult = new bool?(flag);
					double num4 = item.StockAvailability.GetAllocated();
					// A requirement can complete if it got all it still needs. Otherwise, a
					// required one in a required set needs the total to reach 1, and any other
					// needs zero allocated.
					item.CanComplete = flag && (num4 == item.QuantityRemaining || ((item.BOMComponent.GetIsRequired() && flag2.GetValueOrDefault(true)) ? (num == 1.0) : (num4 == 0.0)));
				}
			}
			return flag;
		}

		/// <summary>
		/// A null argument keeps that requirement's current value. Allocations of unfinished
		/// requirements are always zeroed.
		/// </summary>
		internal void SetResults(bool? stockAvailable = default(bool?), bool? canComplete = default(bool?))
		{
			foreach (IMaterialRequirement requirement in this.requirements)
			{
				bool flag = !requirement.IsCompleted;
				if (flag)
				{
					requirement.StockAvailability.SetAllocated(0.0);
					bool? stockAvailabilityCheckResult = stockAvailable;
					requirement.StockAvailabilityCheckResult = ((stockAvailabilityCheckResult != null) ? stockAvailabilityCheckResult : requirement.StockAvailabilityCheckResult);
					bool? flag2 = canComplete;
					requirement.CanComplete = ((flag2 != null) ? flag2.GetValueOrDefault() : requirement.CanComplete);
				}
			}
		}

		public bool IsComplete()
		{
			return this.completedCount == this.requirements.Count;
		}

		/// <summary>
		/// This must run before the object goes back to the pool, which AllocationPool.Return does,
		/// or stale subscriptions would keep updating this instance.
		/// </summary>
		internal void Release()
		{
			this.unit = null;
			foreach (IMaterialRequirement requirement in this.requirements)
			{
				requirement.QuantityAllocatedChanged -= this.quantityChangedHandler;
				requirement.Completed -= this.completedHandler;
			}
			this.requirements.Clear();
			this.sortedRequirements.Clear();
			this.sortedListValid = false;
			this.allocatedFraction = 0.0;
			this.requiredAllocatedFraction = 0.0;
			this.completedCount = 0;
		}

		/// <summary>
		/// An optional item following a required allocation asks for nothing when partial
		/// allocation is allowed. Otherwise it asks for the gap left by the stored fraction. Any
		/// other item asks for the gap left by the running fraction, so num 0.6 with quantity 10
		/// requests 4. Rounding to 15 digits removes float noise.
		/// </summary>
		private double ComputeRequestedQuantity(IMaterialRequirement requirement, bool? previousWasRequired, double num2, AllowPartialAllocationType allowPartialAllocationType)
		{
			bool flag = requirement.BOMComponent?.GetIsRequired() == false && previousWasRequired.GetValueOrDefault();
			double result;
			if (flag)
			{
				bool flag2 = allowPartialAllocationType != AllowPartialAllocationType.Never;
				if (flag2)
				{
					result = 0.0;
				}
				else
				{
					result = Math.Round(1.0 - this.allocatedFraction, 15) * requirement.Quantity;
				}
			}
			else
			{
				result = Math.Round(1.0 - num2, 15) * requirement.Quantity;
			}
			return result;
		}

		private void OnQuantityAllocatedChanged(object sender, QuantityEventArgs e)
		{
			IMaterialRequirement requirement = (IMaterialRequirement)sender;
			// For example, a change from 2 to 5 with quantity 10 adds 0.3.
			double num = (e.SecondValue() - e.FirstValue()) / requirement.Quantity;
			this.allocatedFraction += num;
			bool flag = requirement.BOMComponent?.GetIsRequired() ?? false;
			if (flag)
			{
				this.requiredAllocatedFraction += num;
				double num2 = Math.Round(1.0 - this.requiredAllocatedFraction, 15);
				for (int i = 0; i < this.requirements.Count; i++)
				{
					bool flag2 = this.requirements[i].BOMComponent?.GetIsRequired() ?? false;
					if (flag2)
					{
						double num3 = double.IsInfinity(this.requirements[i].QuantityAllocated) ? 0.0 : DoubleExtensions.SnapToZero(this.requirements[i].Quantity - this.requirements[i].QuantityAllocated, 1E-08);
						// The multiplier is quantity × missing required fraction ÷ unallocated
						// quantity. With quantity 10, 4 allocated and a required fraction of 0.4,
						// that is 10 × 0.6 ÷ 6 = 1. It is 0 when nothing is left or the allocation
						// is infinite.
						this.requirements[i].QuantityRemainingMultiplier = ((num3 == 0.0) ? 0.0 : (this.requirements[i].Quantity * num2 / num3));
					}
				}
			}
		}

		/// <summary>
		/// The unit is told once the count of completion events equals the number of requirements.
		/// </summary>
		private void OnComponentCompleted(object sender, EventArgs e)
		{
			this.completedCount++;
			bool flag = this.IsComplete();
			if (flag)
			{
				this.unit.IncrementSatisfied();
			}
		}

		private static Comparer<IMaterialRequirement> GetComparer()
		{
			return MaterialAllocation.RequirementComparer;
		}

		/// <summary>
		/// Requirements holding a reservation sort first, because the arguments are swapped. Ties
		/// keep insertion order through ListIndex.
		/// </summary>
		private static int CompareRequirements(IMaterialRequirement first, IMaterialRequirement second)
		{
			int num = second.StockReservationExists().CompareTo(first.StockReservationExists());
			bool flag = num == 0;
			if (flag)
			{
				num = first.ListIndex.CompareTo(second.ListIndex);
			}
			return num;
		}

		private string lookupKey = string.Empty;

		private readonly List<IMaterialRequirement> requirements = new List<IMaterialRequirement>();

		private readonly EventHandler<QuantityEventArgs> quantityChangedHandler;

		private readonly List<IMaterialRequirement> sortedRequirements = new List<IMaterialRequirement>();

		private readonly EventHandler completedHandler;

		private AllocationUnit unit;

		private bool sortedListValid;

		private double allocatedFraction;

		private double requiredAllocatedFraction;

		private int completedCount;

		private static readonly Comparer<IMaterialRequirement> RequirementComparer = Comparer<IMaterialRequirement>.Create(new Comparison<IMaterialRequirement>(MaterialAllocation.CompareRequirements));
	}
}
