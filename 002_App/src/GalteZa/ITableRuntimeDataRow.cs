namespace GalteZa
{
    /// <summary>
    /// One row of a table during a run: its property values and its states; either may be null.
    /// </summary>
    public interface ITableRuntimeDataRow
    {
        IPropertyReaders Properties { get; }

        IStates States { get; }
    }
}
