namespace GalteZa.Extensions
{
    /// <summary>
    /// No explicit values: FileWrite is 0, OpenConnection 1 and Snapshot 2.
    /// </summary>
    public enum GridDataExportType
    {
        FileWrite,
        OpenConnection,
        Snapshot,
    }
}
