namespace GalteZa
{
    /// <summary>
    /// An exception to the work schedule of a resource for a period of time.
    /// </summary>
    public interface IWorkPeriodException
    {
    }
}
