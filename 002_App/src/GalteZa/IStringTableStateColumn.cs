namespace GalteZa
{
    /// <summary>
    /// Adds no members; a marker over ITableStateColumn.
    /// </summary>
    public interface IStringTableStateColumn : ITableStateColumn
    {
    }
}
