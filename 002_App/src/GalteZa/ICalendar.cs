namespace GalteZa
{
    public interface ICalendar
    {
        double TimeNow { get; }
    }
}
