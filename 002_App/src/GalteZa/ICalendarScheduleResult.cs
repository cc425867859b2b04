namespace GalteZa
{
    public interface ICalendarScheduleResult
    {
        /// <summary>
        /// This is the only member, so a result carries a flag and no reason or detail.
        /// </summary>
        bool WasScheduled { get; }
    }
}
