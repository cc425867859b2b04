/*
 * Adapts PeriodSplitList to items that carry their own time span: start and end times are read
 * from the item, and adjusted copies come from the item's WithStartEndTime. The parameterless
 * constructor serves data binding and uses no sort order and an empty list.
 */
using Allocation;
using Scheduling;
using Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Constraints {
    internal class ConstraintBindingList<TList, TItem> : PeriodSplitList<TList, TItem> where TList : ITypedList, IEnumerable<TItem>, new() where TItem : ITimeSpan<TItem> {
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public ConstraintBindingList() : this(SortOrder2.None, new TList()) {
        }
        public ConstraintBindingList(SortOrder2 sortOrder, TList items) : base(sortOrder, items) {
        }
        protected override DateTime GetStartTimeOf(TItem item) {
            return item.StartTime;
        }
        protected override DateTime GetEndTimeOf(TItem item) {
            return item.EndTime;
        }
        protected override TItem WithStartEndTime(TItem item, DateTime startTime, DateTime endTime) {
            return item.WithStartEndTime(startTime, endTime);
        }
    }
}
