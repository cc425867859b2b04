/*
 * Adapts CalendarEvent to the generic priority queue: each event's heap index is stored in its
 * HeapPosition, and ordering is by Priority in hours, smallest first. NaN stands for an unknown
 * priority, and Math.Min combines two priorities.
 */
using System;
namespace Constraints {
    internal class EventHeapAdapter : ComponentExtensions.PriorityQueueBase<CalendarEvent, double> {
        protected override void AssignHeapIndex(CalendarEvent item, int index) {
            item.SetHeapPosition(index);
        }
        protected override int GetHeapIndex(CalendarEvent item) {
            return item.HeapPosition();
        }
        protected override double GetPriorityOf(CalendarEvent item) {
            return item.Priority();
        }
        protected override double UnknownPriority => double.NaN;
        protected override double MinimumOf(double first, double second) {
            return Math.Min(first, second);
        }
        protected override int Compare(CalendarEvent first, CalendarEvent second) {
            return first.Priority().CompareTo(second.Priority());
        }
    }
}
