namespace GalteZa
{
    /// <summary>
    /// Adds no members to ITableStateColumn; it is useful only as a type to test or cast against.
    /// </summary>
    public interface IBooleanTableStateColumn : ITableStateColumn
    {
    }
}
