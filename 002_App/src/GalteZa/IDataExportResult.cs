namespace GalteZa
{
    public interface IDataExportResult
    {
        /// <summary>
        /// Cancelled and Complete are separate flags, so a result can report neither of them.
        /// </summary>
        bool Cancelled { get; }
        bool Complete { get; }
        bool Retryable();
        string Message { get; }
    }
}
