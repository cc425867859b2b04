/*
 * Keeps a stack of reusable CalendarEvent instances for one calendar. Rent reuses the top instance
 * or allocates a new one and activates it. Return resets an event to defaults before pushing it.
 */
using System.Collections.Generic;
namespace Constraints {
    internal class EventPool {
        private readonly Calendar calendar;
        private readonly Stack<CalendarEvent> pool;
        public EventPool(Calendar owner) {
            calendar = owner;
            pool = new Stack<CalendarEvent>();
        }
        public CalendarEvent Rent() {
            CalendarEvent item;
            // A new instance is allocated when the stack is empty or its top is the event whose
            // callback is running right now, so that event is never handed out again while it
            // fires.
            if (pool.Count == 0 || pool.Peek() == calendar.FiringEvent) {
                item = new CalendarEvent(calendar);
            } else {
                item = pool.Pop();
            }
            item.Activate();
            return item;
        }
        public void Return(CalendarEvent item) {
            item.Reset();
            pool.Push(item);
        }
    }
}
