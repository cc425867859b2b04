namespace GalteZa
{
    /// <summary>
    /// A marker over ITableStateColumn with no members of its own.
    /// </summary>
    public interface IDateTimeTableStateColumn : ITableStateColumn
    {
    }
}
