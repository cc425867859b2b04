/*
 * Keeps one bound table's backing store table and a cached row count. The store table name is
 * built from the table name and an instance suffix. The store table is created lazily on first
 * need, and the cached count is kept in step with inserts, removals, writes and clears. Columns
 * come from the table model's states, ordered by SortOrder where positions matter. SetValue writes
 * straight to the store unless a batch is open; then it writes into a RowWriteBuffer that is
 * disposed when the batch counter calls OnBatchEnded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Experiments;
using Bindings;
using Constraints;
using DataTable2;
using Descriptors;
using LogExpressions;
using Support;
using ValueProviders;
using BoundTable = Tables.BoundTable;

namespace AddInLoading
{
  internal class TableCache
  {
    private readonly BoundTable table;
    /// <summary>
    /// Invoked on every Store() call rather than cached, so each operation uses whatever store it
    /// returns at that moment.
    /// </summary>
    private readonly Func<ITableStore> getStore;
    private string tableName;
    private readonly string instanceSuffix;
    /// <summary>
    /// Set only by EnsureCreated and cleared by RemoveTable. Several methods check it so they can
    /// return without creating a store table.
    /// </summary>
    private bool isCreated;
    /// <summary>
    /// Null until CreateTable reads the store count or a method assigns it. RowCount treats null as
    /// a cue to create the table first.
    /// </summary>
    private int? rowCount;
    private readonly Func<ColumnDefinition[]> columnsProvider;
    /// <summary>
    /// The constructor gives it OnBatchEnded, which releases the write buffer.
    /// </summary>
    private readonly NestingCounter batchCounter;
    /// <summary>
    /// Non-null only between the outermost BeginBatch and its release. While it is set, SetValue
    /// writes into it instead of the store.
    /// </summary>
    private RowWriteBuffer writeBuffer;

    private BoundTable Table()
    {
      return this.table;
    }

    private Func<ITableStore> StoreProvider()
    {
      return this.getStore;
    }

    private ITableStore Store()
    {
      return this.StoreProvider().Invoke();
    }

    private string TableName()
    {
      return this.tableName;
    }

    private void SetTableName(string value)
    {
      this.tableName = value;
    }

    private string InstanceSuffix()
    {
      return this.instanceSuffix;
    }

    public TableCache(BoundTable tableDefinition, string instanceSuffixGuid, Func<ITableStore> getDataAccess)
    {
      this.getStore = getDataAccess;
      this.batchCounter = new NestingCounter(new Action(this.OnBatchEnded));
      this.table = tableDefinition;
      this.instanceSuffix = instanceSuffixGuid;
      // The name is built once here. Example: a table named Orders with suffix abc gives
      // Table_Orders_States_abc.
      this.SetTableName(this.BuildTableName(tableDefinition.Name));
      this.columnsProvider = new Func<ColumnDefinition[]>(this.GetSortedColumns);
    }

    /// <summary>
    /// Store operations below call this first; once isCreated is true, later calls do nothing.
    /// </summary>
    private void EnsureCreated()
    {
      if (this.isCreated)
        return;
      this.CreateTable();
      this.isCreated = true;
    }

    private string BuildTableName(string name) => "Table_" + name + "_States_" + this.InstanceSuffix();

    private void CreateTable()
    {
      string tableNameWithoutPrefix = this.TableName();
      // Columns here follow GetStates() order, whereas GetSortedColumns sorts them by SortOrder.
      ColumnDefinition[] array = this.Table().GetModel().GetStates().Select(qt => new ColumnDefinition(qt.Name, qt.TableType)).ToArray();
      this.Store().TryCreateTable(tableNameWithoutPrefix, array);
      // The row count is read back from the store after the create call, not assumed to be zero.
      this.rowCount = new int?(this.Store().GetTableCount(this.TableName()));
    }

    public int RowCount()
    {
      // Reading the count may create the store table. If the count is still null afterwards,
      // GetValueOrDefault returns 0.
      if (!this.rowCount.HasValue)
        this.EnsureCreated();
      return this.rowCount.GetValueOrDefault();
    }

    public void ClearRows()
    {
      this.EnsureCreated();
      this.Store().ClearTable(this.TableName());
      this.rowCount = new int?(0);
    }

    public void ResetColumnValues(Tables.TableModel model, bool checkKeepOption = true)
    {
      BoundTable boundTable = model.GetOutputTable();
      // An editable model with a non-zero keep-values option keeps everything and returns. A
      // non-editable model with states that keep values clears only the columns whose option is 0,
      // and the rows stay. Every other case, including checkKeepOption false, clears the whole
      // table and resets the count to 0.
      if (checkKeepOption && boundTable.IsModelEditable() && (uint) boundTable.GetKeepValuesOption() > 0U)
        return;
      if (checkKeepOption && !boundTable.IsModelEditable() && model.HasStatesKeepingValues())
      {
        foreach (StateVariableDefinition column in model.GetStates())
        {
          if ((int) model.GetKeepValuesOption(column) == 0)
          {
            this.EnsureCreated();
            this.Store().ClearAllColumnValues(this.TableName(), column.Name);
          }
        }
      }
      else
      {
        this.EnsureCreated();
        this.Store().ClearTable(this.TableName());
        this.rowCount = new int?(0);
      }
    }

    /// <summary>
    /// Uses the store to convert a raw value to the column's TableType.
    /// </summary>
    private static object ConvertValue(ITableStore store, object value, StateVariableDefinition column) => store.ConvertValueToType(value, column.TableType);

    public IEnumerable<KeyValuePair<StateVariableDefinition, object>> GetRowValues(int row)
    {
      string[] array = this.Table().GetModel().GetStates().Select(qt => qt.Name).ToArray();
      // Returns null, not an empty list, when the store cannot read the row.
      object[] values = new object[array.Length];
      this.EnsureCreated();
      if (!this.Store().TryGetValuesAt(this.TableName(), row, array, values))
        return (IEnumerable<KeyValuePair<StateVariableDefinition, object>>) null;
      int index1 = 0;
      List<KeyValuePair<StateVariableDefinition, object>> keyValuePairList = new List<KeyValuePair<StateVariableDefinition, object>>();
      // Relies on GetStates() yielding the same columns in the same order as when the name array was
      // built, so values line up by index.
      foreach (StateVariableDefinition qt in this.Table().GetModel().GetStates())
      {
        object obj = TableCache.ConvertValue(this.Store(), values[index1], qt);
        keyValuePairList.Add(new KeyValuePair<StateVariableDefinition, object>(qt, obj));
        ++index1;
      }
      return (IEnumerable<KeyValuePair<StateVariableDefinition, object>>) keyValuePairList;
    }

    public void RemoveTable()
    {
      this.EnsureCreated();
      this.Store().TryRemoveTable(this.TableName());
      // After removal isCreated is false, so the next access builds the table again; until then
      // the count is 0.
      this.isCreated = false;
      this.rowCount = new int?(0);
    }

    public void Initialize()
    {
      if (this.isCreated)
        return;
      this.EnsureCreated();
    }

    public void InsertRow(TableRow y)
    {
      // Skips work when the table was never created and HasNoStoredStates() holds, so no store table is made just
      // for this call.
      if (!this.isCreated && this.Table().HasNoStoredStates())
        return;
      this.EnsureCreated();
      this.Store().InsertRowAt(this.TableName(), y.RowIndex);
      // RowCount() is read after EnsureCreated, so the increment starts from the store-backed
      // count. Example: 4 becomes 5.
      this.rowCount = new int?(this.RowCount() + 1);
    }

    public void RemoveRow(TableRow y)
    {
      // An empty cached count skips the store call. Note that RowCount() may itself create the
      // table first.
      if (this.RowCount() <= 0)
        return;
      this.EnsureCreated();
      this.Store().RemoveRowAt(this.TableName(), y.RowIndex);
      this.rowCount = new int?(this.RowCount() - 1);
    }

    public void AddColumn(StateVariableDefinition qt)
    {
      if (!this.isCreated && this.Table().HasNoStoredStates())
        return;
      this.EnsureCreated();
      this.Store().TryAddTableColumn(this.TableName(), qt.Name, qt.TableType);
    }

    public void RemoveColumn(StateVariableDefinition qt)
    {
      // Does nothing when this cache never created the store table, even if the table has stored
      // states.
      if (!this.isCreated)
        return;
      this.EnsureCreated();
      this.Store().RemoveTableColumn(this.TableName(), qt.Name);
    }

    public void NotifyColumnOrderChanged(StateVariableDefinition qt)
    {
      this.EnsureCreated();
      this.Store().NotifyTableColumnOrderChanged(this.TableName(), this.GetSortedColumns());
    }

    public void RenameTable(BoundTable td)
    {
      string tableNameWithoutPrefix = this.BuildTableName(td.Name);
      // The same name means nothing to do. When not yet created, only the cached name changes and
      // the store is not called.
      if (this.TableName() == tableNameWithoutPrefix)
        return;
      if (!this.isCreated)
      {
        this.SetTableName(tableNameWithoutPrefix);
        return;
      }
      this.EnsureCreated();
      // The cached name changes only if the store rename succeeds. A cached count of 0 is then
      // refreshed from the store under the current name.
      if (this.Store().TryRenameTable(this.TableName(), tableNameWithoutPrefix))
        this.SetTableName(tableNameWithoutPrefix);
      if (this.RowCount() != 0)
        return;
      this.rowCount = new int?(this.Store().GetTableCount(this.TableName()));
    }

    public void RenameColumn(StateVariableDefinition qt, string oldName)
    {
      if (qt.Name == oldName)
        return;
      if (!this.isCreated && this.Table().HasNoStoredStates())
        return;
      this.EnsureCreated();
      this.Store().TryRenameTableColumn(this.TableName(), oldName, qt.Name);
    }

    private Func<ColumnDefinition[]> ColumnsProvider() => this.columnsProvider;

    private ColumnDefinition[] GetSortedColumns()
    {
      return this.Table().GetModel().GetStates().OrderBy<StateVariableDefinition, int>(qt => qt.SortOrder).Select<StateVariableDefinition, ColumnDefinition>(qt => new ColumnDefinition(qt.Name, qt.TableType)).ToArray<ColumnDefinition>();
    }

    public object GetValue(int row, StateVariableDefinition qt)
    {
      this.EnsureCreated();
      // Reads by SortOrder position and passes the sorted-columns callback. A null result is
      // returned as null instead of being converted.
      object obj = this.Store().GetValueAt(this.TableName(), row, qt.SortOrder, this.ColumnsProvider());
      return obj == null ? (object) null : TableCache.ConvertValue(this.Store(), obj, qt);
    }

    public IDisposable BeginBatch()
    {
      // Only the outermost BeginBatch creates the buffer, with columns sorted by SortOrder; nested
      // calls just open another scope. Disposing the returned scope ends that level of the batch.
      if (!this.batchCounter.IsActive)
        this.writeBuffer = new RowWriteBuffer(this.Store(), this.TableName(), this.Table().GetModel().GetStates().OrderBy<StateVariableDefinition, int>(qt => qt.SortOrder).Select<StateVariableDefinition, ColumnDefinition>(qt => new ColumnDefinition(qt.Name, qt.TableType)).ToArray<ColumnDefinition>());
      return (IDisposable) this.batchCounter.CreateScope();
    }

    private void ReleaseWriteBuffer()
    {
      this.writeBuffer?.Dispose();
      this.writeBuffer = (RowWriteBuffer) null;
    }

    public void SetValue(int row, StateVariableDefinition qt, object value)
    {
      if (this.writeBuffer != null)
      {
        this.writeBuffer.SetValue(row, qt.SortOrder, value);
      }
      else
      {
        this.EnsureCreated();
        this.Store().SetValueAt(this.TableName(), qt.Name, row, value);
      }
      // The count grows to cover the written row. Writing row 9 into a 5-row cache makes it 10;
      // writing row 2 leaves it at 5.
      this.rowCount = new int?(Math.Max(this.RowCount(), row + 1));
    }

    public bool AddOrUpdateRows(RunSpaceCollection runSpaces, Tables.TableModel model, ModelSession session)
    {
      bool anyValueWritten = false;
      List<StateVariableDefinition> list = this.Table().GetModel().GetStates().OrderBy<StateVariableDefinition, int>(qt => qt.SortOrder).ToList<StateVariableDefinition>();
      // Returns false without writing when there are no states or the SortOrder values are not
      // dense from zero. Example: three states whose last SortOrder is 2 go ahead, but a last
      // SortOrder of 3 returns false.
      if (list.Count == 0)
        return false;
      if (list.Count != list.Last<StateVariableDefinition>().SortOrder + 1)
        return false;
      this.EnsureCreated();
      int num1 = this.Store().AddOrUpdateRows(this.TableName(), list.Select<StateVariableDefinition, ColumnDefinition>(qt => new ColumnDefinition(qt.Name, qt.TableType)).ToArray<ColumnDefinition>(), 0, new TableRowPredicate((row, values) =>
      {
        if (row >= runSpaces.GetCount())
          return false;
        ElementRunSpace runSpace = runSpaces.GetRunSpace(row);
        int index = 0;
        foreach (StateInstance state in runSpace.StateRunSpaces)
        {
          object value = state.TableValue(session);
          if (index < values.Length)
            values[index] = value ?? DBNull.Value;
          anyValueWritten = true;
          index++;
        }
        return true;
      }));
      // The cached count is raised to at least the store's returned value plus one.
      this.rowCount = new int?(Math.Max(this.RowCount(), num1 + 1));
      return anyValueWritten;
    }

    private void OnBatchEnded() => this.ReleaseWriteBuffer();
  }
}
