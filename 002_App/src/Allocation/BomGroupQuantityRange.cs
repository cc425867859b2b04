/*
 * Holds a time window in model hours and an optional numeric validity condition for one
 * bill-of-materials group and component pair. The constructor schedules calendar events at each
 * finite future bound, and those events raise the min or max change events. IsValid checks the
 * window first, then the condition, and traces each step when the token has tracing on. It returns
 * false at the first failing check.
 */
using AllocationModel;
using App.Inventory;
using Buffers;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using Storage;
using System;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using PooledRunSpace = DataTable2.PooledRunSpace;

namespace Allocation
{
	internal sealed class BomGroupQuantityRange
	{
		public BillOfMaterialsGroupRunSpace GetBomGroupRunSpace()
		{
			return this.bomGroupRunSpace;
		}

		public BillOfMaterialsRunSpace ComponentSpace
		{
			get
			{
				return this.componentSpace;
			}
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
		/// A bound raises its event only if it is finite and strictly later than the current hours.
		/// For example, with now = 10, minimum = 12 and maximum = +infinity, only one event is
		/// scheduled, with priority 12. A bound at or before now never fires.
		/// </summary>
		public BomGroupQuantityRange(BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace componentSpace, double minimum, double maximum, bool checksValidityCondition, ElementHandle<NumericExpression> validityConditionPropertyInstance, int conditionIndex)
		{
            this.bomGroupRunSpace = billOfMaterialsGroupRunSpace;
            this.componentSpace = componentSpace;
            this.minimum = minimum;
            this.maximum = maximum;
            // The calendar is taken from componentSpace, so that argument must be non-null, while
            // the group run space may be null.
            Calendar calendar = componentSpace.GetModelContext();
           
            double currentTime = calendar.CurrentHours();
            if (minimum > currentTime && !double.IsPositiveInfinity(minimum))
            {
                CalendarEvent calendarEvent = calendar.Pool().Rent();
                calendarEvent.SetPriority(minimum);
                calendarEvent.SetCallback(new TableRowHandler(this.OnMinimumReached));
                calendar.ScheduleDeferred(calendarEvent);
            }
            if (maximum > currentTime && !double.IsPositiveInfinity(maximum))
            {
                CalendarEvent calendarEvent = calendar.Pool().Rent();
                calendarEvent.SetPriority(maximum);
                calendarEvent.SetCallback(new TableRowHandler(this.OnMaximumReached));
                calendar.ScheduleDeferred(calendarEvent);
            }
            // The window test is skipped only when minimum is -infinity and maximum is +infinity,
            // since that window admits every time.
            this.checksDateRange = (!double.IsNegativeInfinity(this.GetMinimum()) || !double.IsPositiveInfinity(this.GetMaximum()));
            this.checksValidityCondition = checksValidityCondition;
            this.conditionIndex = conditionIndex;
            this.validityCondition = validityConditionPropertyInstance;
        }

        internal bool IsValid(TokenRunSpace2 token, ObjectRunSpace entity)
		{
			if (this.checksDateRange)
			{
				bool traceFlag = token.TraceFlag;
				if (traceFlag)
				{
					string text = string.Format(ResourceStrings.TraceAlternativeBOMCheckingValidDateRange(), entity.HierarchicalName, this.ComponentSpace.HierarchicalName, ((this.GetBomGroupRunSpace() != null) ? this.GetBomGroupRunSpace().HierarchicalName : null) ?? "<none>");
					token.traceMethod(token, ScopeKind.Scope0, text);
				}
				double currentTime = token.GetModelContext().CurrentHours();
				bool flag = !this.IsWithinDateRange(currentTime);
				if (flag)
				{
					bool traceFlag2 = token.TraceFlag;
					if (traceFlag2)
					{
						string text2 = string.Format(ResourceStrings.TraceAlternativeBOMOutsideValidDateRange(), entity.HierarchicalName, this.ComponentSpace.HierarchicalName, ((this.GetBomGroupRunSpace() != null) ? this.GetBomGroupRunSpace().HierarchicalName : null) ?? "<none>");
						token.traceMethod(token, ScopeKind.Scope0, text2);
					}
					return false;
				}
			}
			if (this.checksValidityCondition)
			{
				bool traceFlag3 = token.TraceFlag;
				if (traceFlag3)
				{
					string text3 = string.Format(ResourceStrings.TraceAlternativeBOMCheckingValidityCondition(), entity.HierarchicalName, this.ComponentSpace.HierarchicalName, ((this.GetBomGroupRunSpace() != null) ? this.GetBomGroupRunSpace().HierarchicalName : null) ?? "<none>");
					token.traceMethod(token, ScopeKind.Scope0, text3);
				}
				// The condition is evaluated in a pooled run space built for the entity at its
				// current location parent. Its parent comes from the group's parent, or from the
				// component's parent when there is no group. Dispose follows right after Resolve
				// so the run space returns to the pool before any early return.
				PooledRunSpace pooledRunSpace = ((ElementRunSpace)token).GetRunContext().GetTokenRunSpacePool().Acquire(entity, (ElementRunSpace)entity.CurrentLocationParent, ((this.GetBomGroupRunSpace() != null) ? this.GetBomGroupRunSpace().ParentRunSpace : null) ?? this.ComponentSpace.ParentRunSpace, token.GetTableRowReferences());
				// A result of zero or below counts as false, so 0.5 passes and 0 fails.
				bool flag2 = (double)this.validityCondition.Resolve(pooledRunSpace, pooledRunSpace.ParentRunSpace, this.conditionIndex) <= 0.0;
				pooledRunSpace.Dispose();
				if (flag2)
				{
					bool traceFlag4 = token.TraceFlag;
					if (traceFlag4)
					{
						string text4 = string.Format(ResourceStrings.TraceAlternativeBOMFalseValidityConditionResult(), entity.HierarchicalName, this.ComponentSpace.HierarchicalName, ((this.GetBomGroupRunSpace() != null) ? this.GetBomGroupRunSpace().HierarchicalName : null) ?? "<none>");
						token.traceMethod(token, ScopeKind.Scope0, text4);
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Both bounds are inclusive, with IsApproximatelyEqual absorbing rounding. With minimum 8
		/// and maximum 16, the times 8 and 16 pass and 16.5 fails.
		/// </summary>
		private bool IsWithinDateRange(double num)
		{
			return (num > this.GetMinimum() || DoubleExtensions.IsApproximatelyEqual(num, this.GetMinimum(), 1E-09, 1E-12)) && (num < this.GetMaximum() || DoubleExtensions.IsApproximatelyEqual(num, this.GetMaximum(), 1E-09, 1E-12));
		}

		/// <summary>
		/// The delegate is read once so that the null check and the call use the same subscriber
		/// list. The event carries no data, so subscribers read the bounds again themselves.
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

		private readonly BillOfMaterialsGroupRunSpace bomGroupRunSpace;

		private readonly BillOfMaterialsRunSpace componentSpace;

		private readonly double minimum;

		/// <summary>
		/// Raised only through the calendar event scheduled in the constructor, so it fires at most
		/// once per instance.
		/// </summary>
		private event EventHandler minChanged;

		private readonly double maximum;

		private event EventHandler maxChanged;

		private readonly bool checksDateRange;

		private readonly bool checksValidityCondition;

		private readonly ElementHandle<NumericExpression> validityCondition;

		private readonly int conditionIndex;
	}
}
