namespace GalteZa
{
    public interface IDataImportResult
    {
        bool Cancelled { get; }
        bool Complete { get; }
        /// <summary>
        /// Success is read through a method, unlike the Cancelled and Complete flags.
        /// </summary>
        bool GetSucceeded();
        string Message { get; }
    }
}
