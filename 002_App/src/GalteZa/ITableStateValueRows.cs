namespace GalteZa
{
    /// <summary>
    /// The state values of a table, one row per table row.
    /// </summary>
    public interface ITableStateValueRows : IDorvetecCollection<ITableStateValueRow>
    {
    }
}
