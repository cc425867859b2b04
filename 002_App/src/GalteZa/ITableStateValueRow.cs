namespace GalteZa
{
    /// <summary>
    /// The state values of one table row.
    /// </summary>
    public interface ITableStateValueRow
    {
        ITableStateValues StateValues { get; }
    }
}
