namespace GalteZa.Extensions
{
    /// <summary>
    /// Outcome of an exporter's OpenData call.
    /// </summary>
    public class OpenExportDataResult
    {
        public GridDataOperationResult Result { get; set; }
        public string Message { get; set; }
    }
}
