namespace GalteZa
{
    /// <summary>
    /// A property column of a table.
    /// </summary>
    public interface ITableColumn
    {
        string Name { get; }
    }
}
