/*
 * Wraps a bindable collection and, when enumerated, cuts each item whose time span crosses a
 * period boundary into consecutive pieces, one per period. The split type picks the boundary: the
 * next full hour for Ascending, the next midnight for Descending and the next Sunday midnight for
 * None. Subclasses supply how to read an item's start and end and how to copy it with new times.
 * The ITypedList members pass through to the wrapped collection for data binding.
 */
using System.Collections;
using System.Collections.Generic;
using Scheduling;
using System.ComponentModel;
using System;
using Support;

namespace Scheduling
{
    abstract class PeriodSplitList<T0, T1> : ITypedList, IEnumerable<T1>
        where T0 : ITypedList, IEnumerable<T1>, new()
    {
        readonly SortOrder2 splitType;
        readonly ITypedList typedList;
        readonly IEnumerable<T1> items;

        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public PeriodSplitList() : this(SortOrder2.None, new T0()) { }

        public PeriodSplitList(SortOrder2 type, T0 data)
        {
            splitType = type;
            typedList = data;
            items = data;
        }

        public string GetListName(PropertyDescriptor[] listAccessors) => typedList?.GetListName(listAccessors) ?? string.Empty;

        /// <summary>
        /// With no wrapped list, binding falls back to the public properties of T1.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) => typedList?.GetItemProperties(listAccessors) ?? TypeDescriptor.GetProperties(typeof(T1));

        protected abstract DateTime GetStartTimeOf(T1 item);
        protected abstract DateTime GetEndTimeOf(T1 item);
        protected abstract T1 WithStartEndTime(T1 item, DateTime start, DateTime end);
        DateTime GetNextBreak(DateTime k)
        {
            // MaxValue is returned unchanged, because adding an hour or a day to it would throw.
            if (DateTime.MaxValue == k) return DateTime.MaxValue;
            return splitType switch
            {
                SortOrder2.Ascending => new DateTime(k.Year, k.Month, k.Day, k.Hour, 0, 0).AddHours(1),
                SortOrder2.Descending => new DateTime(k.Year, k.Month, k.Day, 0, 0, 0).AddDays(1),
                SortOrder2.None => GetWeekEnd(k),
                _ => throw new InvalidOperationException(),
            };
        }
        public IEnumerator<T1> GetEnumerator()
        {
            if (items != null) foreach (var item in items)
                {
                    var start = GetStartTimeOf(item);
                    var end = GetEndTimeOf(item);

                    var timeToBreak = start;
                    var nextTimeToBreak = GetNextBreak(timeToBreak);
                    // Items that start or end at DateTime.MinValue or MaxValue, or that end at or
                    // before the first boundary, pass through unchanged.
                    if (
                        start < DateTime.MaxValue && start > DateTime.MinValue &&
                        end < DateTime.MaxValue && end > DateTime.MinValue &&
                        nextTimeToBreak < end
                        )
                    {
                        // With Ascending, a span from 10:30 to 12:15 yields 10:30–11:00 and
                        // 11:00–12:00 here, then 12:00–12:15 after the loop.
                        do
                        {
                            yield return WithStartEndTime(item, timeToBreak, nextTimeToBreak);
                            timeToBreak = nextTimeToBreak;
                            nextTimeToBreak = GetNextBreak(timeToBreak);
                        }
                        while (nextTimeToBreak < end);
                        yield return WithStartEndTime(item, timeToBreak, GetEndTimeOf(item));
                    }
                    else
                    {
                        yield return item;
                    }
                }
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal static DateTime GetWeekEnd(DateTime k)
        {
            DateTime _ = new DateTime(k.Year, k.Month, k.Day, 0, 0, 0);
            // DayOfWeek counts Sunday as 0, so a Wednesday adds 4 days and a Sunday adds 7, and
            // the result always lands on a later Sunday midnight.
            return _.AddDays(7 - (int)_.DayOfWeek);
        }
    }
}
