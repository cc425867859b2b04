namespace GalteZa
{
    /// <summary>
    /// A state column of a table.
    /// </summary>
    public interface ITableStateColumn
    {
        string Name { get; }
    }
}
