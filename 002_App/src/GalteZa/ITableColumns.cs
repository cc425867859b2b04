namespace GalteZa
{
    /// <summary>
    /// The property columns of a table.
    /// </summary>
    public interface ITableColumns : INamedDorvetecCollection<ITableColumn>
    {
    }
}
