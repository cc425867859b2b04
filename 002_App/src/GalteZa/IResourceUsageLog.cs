namespace GalteZa
{
    /// <summary>
    /// Log of resource usage periods recorded by a plan run.
    /// </summary>
    public interface IResourceUsageLog : IDorvetecCollection<IResourceUsageRecord>, IExportableLog
    {
        ILogExpressions LogExpressions { get; }
    }
}
