namespace GalteZa.Extensions
{
    /// <summary>
    /// Exporter instance created by an exporter definition.
    /// </summary>
    public interface IGridDataExporter
    {
        string GetDataSummary(IGridDataSummaryContext context);
        OpenExportDataResult OpenData(IGridDataOpenExportDataContext context);
    }
}
