namespace GalteZa.Extensions
{
    /// <summary>
    /// Importer instance created by an importer definition.
    /// </summary>
    public interface IGridDataImporter
    {
        string GetDataSummary(IGridDataSummaryContext context);
        OpenImportDataResult OpenData(IGridDataOpenImportDataContext context);
    }
}
