namespace GalteZa
{
    /// <summary>
    /// A data table of a model: its columns, rows and state values.
    /// </summary>
    public interface ITable
    {
        string Name { get; set; }
        ITableColumns Columns { get; }
        IRows Rows { get; }
        ITableStateColumns StateColumns { get; }
        ITableStateValueRows StateRows { get; }
    }
}
