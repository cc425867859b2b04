namespace GalteZa
{
    /// <summary>
    /// The state values of one table row, by state column name.
    /// </summary>
    public interface ITableStateValues : INamedDorvetecCollection<ITableStateValue>
    {
    }
}
