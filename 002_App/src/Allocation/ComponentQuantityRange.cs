/*
 * Describes one component of a bill of materials. It holds its group name, anchor inventory, site,
 * base quantity, quantity type and required flag, together with a validity window in model hours
 * and an optional numeric condition. The constructor schedules calendar callbacks at the finite
 * future bounds, and these raise the min or max change events. IsValid, which MaterialAllocation
 * calls for each unfinished requirement, rejects a component outside its window or whose condition
 * resolves to zero or less. It traces each step with up to seven names.
 */
using AllocationModel;
using App.Inventory;
using Buffers;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using Dorvetec.DorvetecEnums;
using Storage;
using System;
using Tables;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using PooledRunSpace = DataTable2.PooledRunSpace;

namespace Allocation
{
	internal sealed class ComponentQuantityRange
	{
		public BillOfMaterialsRunSpace GetParentRunSpace()
		{
			return this.parentRunSpace;
		}

		public string GetGroupName()
		{
			return this.groupName;
		}

		public InventoryRunSpace GetAnchorRunSpace()
		{
			return this.anchorRunSpace;
		}

		public FixedObjectRunSpace SiteSpace
		{
			get
			{
				return this.siteSpace;
			}
		}

		public double GetBaseQuantity()
		{
			return this.baseQuantity;
		}

		public ComponentQuantityType GetQuantityType()
		{
			return this.quantityType;
		}

		public bool GetIsRequired()
		{
			return this.isRequired;
		}

		public double GetMinimum()
		{
			return this.minimum;
		}

		public void AddMinChanged(EventHandler handler)
		{
			this.minChanged += handler;
		}

		public void RemoveMinChanged(EventHandler handler)
		{
			this.minChanged -= handler;
		}

		public double GetMaximum()
		{
			return this.maximum;
		}

		public void AddMaxChanged(EventHandler handler)
		{
			this.maxChanged += handler;
		}

		public void RemoveMaxChanged(EventHandler handler)
		{
			this.maxChanged -= handler;
		}

		/// <summary>
		/// Bounds use the same hours as CurrentHours on the parent's calendar. An event is
		/// scheduled only for a finite bound strictly after now. For example, with now = 5, minimum
		/// = -infinity and maximum = 20, one event is scheduled at priority 20, and
		/// OnMaximumReached fires when the calendar reaches it.
		/// </summary>
		public ComponentQuantityRange(BillOfMaterialsRunSpace parentRunSpace, string groupName, InventoryRunSpace anchorRunSpace, FixedObjectRunSpace siteObjectRunSpace, double baseQuantity, ComponentQuantityType quantityType, bool isRequired, double minimum, double maximum, bool checksValidityCondition, ElementHandle<NumericExpression> validityConditionPropertyInstance, int conditionIndex)
		{
            this.parentRunSpace = parentRunSpace;
            this.groupName = groupName;
            this.anchorRunSpace = anchorRunSpace;
            this.siteSpace = siteObjectRunSpace;
            this.baseQuantity = baseQuantity;
            this.quantityType = quantityType;
            this.isRequired = isRequired;
            this.minimum = minimum;
            this.maximum = maximum;
            // The calendar comes from parentRunSpace, so that argument must be non-null. The
            // anchor, site and group name may be null, and the trace output replaces them.
            Calendar calendar = this.GetParentRunSpace().GetModelContext();

			double currentTime = calendar.CurrentHours();
			if (minimum > currentTime && !double.IsPositiveInfinity(minimum))
			{
				CalendarEvent eventToken = calendar.Pool().Rent();
				eventToken.SetPriority(minimum);
				eventToken.SetCallback(new TableRowHandler(this.OnMinimumReached));
				calendar.ScheduleDeferred(eventToken);
			}
			if (maximum > currentTime && !double.IsPositiveInfinity(maximum))
			{
				CalendarEvent eventToken = calendar.Pool().Rent();
				eventToken.SetPriority(maximum);
				eventToken.SetCallback(new TableRowHandler(this.OnMaximumReached));
				calendar.ScheduleDeferred(eventToken);
			}
            // This is false only for the window (-infinity, +infinity), and then IsValid never
            // reads the clock.
            this.checksDateRange = (!double.IsNegativeInfinity(this.GetMinimum()) || !double.IsPositiveInfinity(this.GetMaximum()));
            this.checksValidityCondition = checksValidityCondition;
            this.conditionIndex = conditionIndex;
            this.validityCondition = validityConditionPropertyInstance;
        }

        /// <summary>
        /// The text and group arguments feed only the trace messages. The validity condition always
        /// runs against the parent's run space, whatever group is passed. The method returns true
        /// when neither check is enabled.
        /// </summary>
        internal bool IsValid(TokenRunSpace2 token, ObjectRunSpace entity, string text, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace = null)
		{
			if (this.checksDateRange)
			{
				bool traceFlag = token.TraceFlag;
				if (traceFlag)
				{
					string format = ResourceStrings.TraceBOMComponentCheckingValidDateRange();
					object[] array = new object[7];
					array[0] = entity.HierarchicalName;
					array[1] = ((this.GetAnchorRunSpace() != null) ? this.GetAnchorRunSpace().HierarchicalName : null) ?? "<none>";
					array[2] = (string.IsNullOrEmpty(text) ? "<unspecified>" : text);
					array[3] = ((this.SiteSpace != null) ? this.SiteSpace.HierarchicalName : null) ?? "<none>";
					array[4] = (string.IsNullOrEmpty(this.GetGroupName()) ? "<unspecified>" : this.GetGroupName());
					array[5] = this.GetParentRunSpace().HierarchicalName;
					int num = 6;
					object obj;
					if (billOfMaterialsGroupRunSpace == null)
					{
						obj = null;
					}
					else
					{
						BillOfMaterialsGroupRunSpace groupSpace = billOfMaterialsGroupRunSpace;
						obj = ((groupSpace != null) ? groupSpace.HierarchicalName : null);
					}
					array[num] = (obj ?? "<none>");
					string text2 = string.Format(format, array);
					token.traceMethod(token, ScopeKind.Scope0, text2);
				}
				// The current time is read from the token's model context at call time, not from
				// the calendar used in the constructor.
				double currentTime = token.GetModelContext().CurrentHours();
				bool flag = !this.IsWithinDateRange(currentTime);
				if (flag)
				{
					bool traceFlag2 = token.TraceFlag;
					if (traceFlag2)
					{
						string format2 = ResourceStrings.TraceBOMComponentOutsideValidDateRange();
						object[] array2 = new object[7];
						array2[0] = entity.HierarchicalName;
						array2[1] = ((this.GetAnchorRunSpace() != null) ? this.GetAnchorRunSpace().HierarchicalName : null) ?? "<none>";
						array2[2] = (string.IsNullOrEmpty(text) ? "<unspecified>" : text);
						array2[3] = ((this.SiteSpace != null) ? this.SiteSpace.HierarchicalName : null) ?? "<none>";
						array2[4] = (string.IsNullOrEmpty(this.GetGroupName()) ? "<unspecified>" : this.GetGroupName());
						array2[5] = this.GetParentRunSpace().HierarchicalName;
						int num2 = 6;
						object obj2;
						if (billOfMaterialsGroupRunSpace == null)
						{
							obj2 = null;
						}
						else
						{
							BillOfMaterialsGroupRunSpace groupSpace2 = billOfMaterialsGroupRunSpace;
							obj2 = ((groupSpace2 != null) ? groupSpace2.HierarchicalName : null);
						}
						array2[num2] = (obj2 ?? "<none>");
						string text3 = string.Format(format2, array2);
						token.traceMethod(token, ScopeKind.Scope0, text3);
					}
					return false;
				}
			}
			if (this.checksValidityCondition)
			{
				bool traceFlag3 = token.TraceFlag;
				if (traceFlag3)
				{
					string format3 = ResourceStrings.TraceBOMComponentCheckingValidityCondition();
					object[] array3 = new object[7];
					array3[0] = entity.HierarchicalName;
					array3[1] = ((this.GetAnchorRunSpace() != null) ? this.GetAnchorRunSpace().HierarchicalName : null) ?? "<none>";
					array3[2] = (string.IsNullOrEmpty(text) ? "<unspecified>" : text);
					array3[3] = ((this.SiteSpace != null) ? this.SiteSpace.HierarchicalName : null) ?? "<none>";
					array3[4] = (string.IsNullOrEmpty(this.GetGroupName()) ? "<unspecified>" : this.GetGroupName());
					array3[5] = this.GetParentRunSpace().HierarchicalName;
					int num3 = 6;
					object obj3;
					if (billOfMaterialsGroupRunSpace == null)
					{
						obj3 = null;
					}
					else
					{
						BillOfMaterialsGroupRunSpace groupSpace3 = billOfMaterialsGroupRunSpace;
						obj3 = ((groupSpace3 != null) ? groupSpace3.HierarchicalName : null);
					}
					array3[num3] = (obj3 ?? "<none>");
					string text4 = string.Format(format3, array3);
					token.traceMethod(token, ScopeKind.Scope0, text4);
				}
				// The run space is acquired per call and disposed immediately after the condition
				// is resolved, before the result is acted on. This keeps the pool balanced on both
				// outcomes.
				PooledRunSpace pooledRunSpace = ((ElementRunSpace)token).GetRunContext().GetTokenRunSpacePool().Acquire(entity, (ElementRunSpace)entity.CurrentLocationParent, this.GetParentRunSpace().ParentRunSpace, token.GetTableRowReferences());
				// A resolved value of zero or below means invalid. For example, 1 passes and -0.2
				// fails.
				bool flag2 = (double)this.validityCondition.Resolve(pooledRunSpace, pooledRunSpace.ParentRunSpace, this.conditionIndex) <= 0.0;
				pooledRunSpace.Dispose();
				if (flag2)
				{
					bool traceFlag4 = token.TraceFlag;
					if (traceFlag4)
					{
						string format4 = ResourceStrings.TraceBOMComponentFalseValidityConditionResult();
						object[] array4 = new object[7];
						array4[0] = entity.HierarchicalName;
						array4[1] = ((this.GetAnchorRunSpace() != null) ? this.GetAnchorRunSpace().HierarchicalName : null) ?? "<none>";
						array4[2] = (string.IsNullOrEmpty(text) ? "<unspecified>" : text);
						array4[3] = ((this.SiteSpace != null) ? this.SiteSpace.HierarchicalName : null) ?? "<none>";
						array4[4] = (string.IsNullOrEmpty(this.GetGroupName()) ? "<unspecified>" : this.GetGroupName());
						array4[5] = this.GetParentRunSpace().HierarchicalName;
						int num4 = 6;
						object obj4;
						if (billOfMaterialsGroupRunSpace == null)
						{
							obj4 = null;
						}
						else
						{
							BillOfMaterialsGroupRunSpace groupSpace4 = billOfMaterialsGroupRunSpace;
							obj4 = ((groupSpace4 != null) ? groupSpace4.HierarchicalName : null);
						}
						array4[num4] = (obj4 ?? "<none>");
						string text5 = string.Format(format4, array4);
						token.traceMethod(token, ScopeKind.Scope0, text5);
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Both ends are inclusive within the tolerance of IsApproximatelyEqual. With window [0,
		/// 24], times 0 and 24 are valid and 24.1 is not.
		/// </summary>
		private bool IsWithinDateRange(double num)
		{
			return (num > this.GetMinimum() || DoubleExtensions.IsApproximatelyEqual(num, this.GetMinimum(), 1E-09, 1E-12)) && (num < this.GetMaximum() || DoubleExtensions.IsApproximatelyEqual(num, this.GetMaximum(), 1E-09, 1E-12));
		}

		/// <summary>
		/// The callback argument is ignored; the handler only signals that the minimum has passed,
		/// using empty event args.
		/// </summary>
		private void OnMinimumReached(CalendarEvent calendarEvent)
		{
			EventHandler eventHandler = this.minChanged;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, EventArgs.Empty);
		}

		private void OnMaximumReached(CalendarEvent calendarEvent)
		{
			EventHandler eventHandler = this.maxChanged;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, EventArgs.Empty);
		}

		private readonly BillOfMaterialsRunSpace parentRunSpace;

		private readonly string groupName;

		private readonly InventoryRunSpace anchorRunSpace;

		private readonly FixedObjectRunSpace siteSpace;

		private readonly double baseQuantity;

		private readonly ComponentQuantityType quantityType;

		/// <summary>
		/// MaterialAllocation reads this flag to treat required components as one set that must
		/// reach the full fraction together, and optional ones as alternatives.
		/// </summary>
		private readonly bool isRequired;

		private readonly double minimum;

		private event EventHandler minChanged;

		private readonly double maximum;

		private event EventHandler maxChanged;

		private readonly bool checksDateRange;

		private readonly bool checksValidityCondition;

		private readonly ElementHandle<NumericExpression> validityCondition;

		private readonly int conditionIndex;
	}
}
