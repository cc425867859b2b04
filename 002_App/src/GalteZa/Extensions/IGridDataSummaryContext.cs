namespace GalteZa.Extensions
{
    /// <summary>
    /// Carries file services, settings and a name, but no records.
    /// </summary>
    public interface IGridDataSummaryContext
    {
        IFileServices FileServices { get; }
        IGridDataOverallSettings Settings { get; }
        string GridDataName { get; }
    }
}
