namespace GalteZa.Extensions
{
    /// <summary>
    /// Declares no members. Field layout is described by the owning records' Columns.
    /// </summary>
    public interface IGridDataExportRecord
    {
    }
}
