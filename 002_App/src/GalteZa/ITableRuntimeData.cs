namespace GalteZa
{
    /// <summary>
    /// A table's rows during a run, as seen from an execution context: add-ins read, add and
    /// remove rows through it.
    /// </summary>
    public interface ITableRuntimeData
    {
        ITable Table { get; }

        ITableRuntimeDataRow AddRow(IExecutionContext context);

        /// <summary>
        /// Adds a row with the given key (int, double or string) to a table with a key column.
        /// </summary>
        ITableRuntimeDataRow AddRow(IExecutionContext context, object key);

        int GetCount(IExecutionContext context);

        ITableRuntimeDataRow GetRow(int index, IExecutionContext context);

        void RemoveAllRows(IExecutionContext context);

        void RemoveRow(int index, IExecutionContext context);
    }
}
