namespace GalteZa.Extensions
{
    /// <summary>
    /// Outcome of an importer's OpenData call: the records read, or why none were.
    /// </summary>
    public class OpenImportDataResult
    {
        public GridDataOperationResult Result { get; set; }
        public string Message { get; set; }
        public IGridDataRecords Records { get; set; }
        public TimeIndexedGridDataInfo TimeIndexedGridDataInfo { get; set; }
        public static OpenImportDataResult Succeeded(IGridDataRecords records) => new OpenImportDataResult { Result = GridDataOperationResult.Succeeded, Records = records };
    }
}
