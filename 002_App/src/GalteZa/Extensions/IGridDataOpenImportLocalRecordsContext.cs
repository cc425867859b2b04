namespace GalteZa.Extensions
{
    public interface IGridDataOpenImportLocalRecordsContext
    {
        /// <summary>
        /// Reuses the export record type, so local records carry the same Columns description.
        /// </summary>
        IGridDataExportRecords Records { get; }
    }
}
