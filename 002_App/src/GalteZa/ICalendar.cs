namespace GalteZa
{
    public interface ICalendar
    {
        double TimeNow { get; }

        /// <summary>
        /// Schedules the handler to run at the given time (hours, not before TimeNow), with state.
        /// </summary>
        void ScheduleEvent(double time, object state, CalendarEventHandler handler);

        /// <summary>
        /// Schedules the handler to run at the current time; from another thread the request is
        /// handed to the model's thread, and the result tells whether it was accepted.
        /// </summary>
        ICalendarScheduleResult ScheduleCurrentEvent(object state, CalendarEventHandler handler);
    }
}
