namespace GalteZa
{
    /// <summary>
    /// The work period exceptions of a resource.
    /// </summary>
    public interface IWorkPeriodExceptions : IMutableDorvetecCollection<IWorkPeriodException>
    {
    }
}
