namespace GalteZa
{
    /// <summary>
    /// Called when an event scheduled through ICalendar comes due, with the state given when it
    /// was scheduled.
    /// </summary>
    public delegate void CalendarEventHandler(object state);
}
