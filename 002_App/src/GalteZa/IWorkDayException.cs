namespace GalteZa
{
    /// <summary>
    /// Each exception holds only a day pattern, which can be replaced after creation.
    /// </summary>
    public interface IWorkDayException
    {
        IDayPattern DayPattern { get; set; }
    }
}
