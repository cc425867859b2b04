namespace GalteZa
{
    /// <summary>
    /// Unlike the other logs, this is only exportable and is not a record collection.
    /// </summary>
    public interface ITaskStateLog : IExportableLog
    {
    }
}
