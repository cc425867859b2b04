/*
 * Provides table storage backed by temporary SQLite database files. A service-container extension
 * builds a SqliteStoreFactory for a container slot. The factory creates SqliteDbStore instances,
 * each on its own temp file, and tracks them through weak references so it can clear their
 * connection pools when it is disposed. Each store operation opens a short-lived connection from
 * one connection string, invalidates the store's query cache for data or layout changes, and keeps
 * a per-table cache of the last row index. RowWriteBuffer collects cell writes one page at a time
 * and hands each page to a store's AddOrUpdateRows through a row callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Constraints;
using Hosting;
using Microsoft.Data.Sqlite;
using ReplicationRunner;
using Support;
using SqliteFileStore = LogExpressions.SqliteFileStore;

namespace Constraints
{
    internal static class StoreExtensions
    {
        /// <summary>
        /// Returns the factory held in the container's slot; the lambda builds it from the owner
        /// container's optional settings when the slot needs a value.
        /// </summary>
        public static ITableStoreFactory GetStore(this ServiceContainer container)
        {
            return container.GetOrCreateSlot<ITableStoreFactory>(ServiceContainer.ServiceSlot.Slot47, owner =>
            {
                string label;
                bool? enabled;
                int? limit = OptionalSettings.FromContainer(owner).GetLimit();
                // When the settings give a limit, it is used as the factory's thread id; otherwise
                // the id of the thread running this lambda is used.
                int managedThreadId = limit.HasValue ? limit.GetValueOrDefault() : Thread.CurrentThread.ManagedThreadId;
                label = OptionalSettings.FromContainer(owner).GetLabel();
                enabled = OptionalSettings.FromContainer(owner).GetEnabled();
                // The label is passed as the root folder path for the temp database files and the
                // enabled flag as the pooling setting, where null later means pooling on.
                return new Recording.SqliteStoreFactory(managedThreadId, label, enabled);
            });
        }
    }

    /// <summary>
    /// Holds cell values for one page of rows in a flat row-major array and writes the page to the
    /// store when a value lands outside it or on disposal, so callers must dispose it to write the
    /// last page.
    /// </summary>
    internal class RowWriteBuffer : IDisposable
    {
        /// <summary>
        /// Rows per page; the buffer holds PageSize times the column count values.
        /// </summary>
        private const int PageSize = 200;
        private readonly ITableStore store;
        private readonly string tableName;
        private readonly ColumnDefinition[] columns;
        /// <summary>
        /// First row index of the page now buffered; starts at 0.
        /// </summary>
        private int pageStart;
        private object[] values;
        /// <summary>
        /// Highest row index set in the current page, or -1 when nothing is pending, which makes
        /// Flush return at once.
        /// </summary>
        private int lastRow = -1;

        public RowWriteBuffer(ITableStore store, string tableName, ColumnDefinition[] columns)
        {
            this.store = store;
            this.tableName = tableName;
            this.columns = columns;
            values = new object[PageSize * this.GetColumns().Length];
        }

        private ITableStore GetStore()
        {
            return store;
        }

        private string GetTableName()
        {
            return tableName;
        }

        private ColumnDefinition[] GetColumns()
        {
            return columns;
        }

        private void Flush()
        {
            if (lastRow == -1)
            {
                return;
            }
            // Hands the store the page's first row and TryGetRow as a callback; TryGetRow reports
            // false past lastRow, which bounds the rows it can supply.
            this.GetStore().AddOrUpdateRows(this.GetTableName(), this.GetColumns(), pageStart, new TableRowPredicate(this.TryGetRow));
        }

        public void SetValue(int rowIndex, int columnIndex, object value)
        {
            // A row outside the current page writes the pending page first and then moves the
            // window.
            if (rowIndex < pageStart || rowIndex >= pageStart + PageSize)
            {
                this.Flush();
                // Rounds down to a page boundary: row 450 gives 450 / 200 * 200 = 400, so the new
                // page covers rows 400 to 599.
                pageStart = rowIndex / PageSize * PageSize;
                lastRow = -1;
                // Clearing keeps values from the previous page out of rows that this page never
                // sets.
                Array.Clear(values, 0, values.Length);
            }
            // Row-major offset: with 3 columns, row 405 column 2 in the page starting at 400 lands
            // at (405 - 400) * 3 + 2 = 17.
            int index = (rowIndex - pageStart) * this.GetColumns().Length + columnIndex;
            values[index] = value;
            // Keeps the highest row touched, so writing rows out of order still covers every row
            // up to the highest.
            lastRow = Math.Max(lastRow, rowIndex);
        }

        public void Dispose()
        {
            // Writes the last, possibly partly filled, page.
            this.Flush();
        }

        /// <summary>
        /// Copies one row's slice of the buffer into rowValues, which must hold at least the column
        /// count; rows in the page that were never set but lie below lastRow come back as nulls.
        /// </summary>
        private bool TryGetRow(int rowIndex, object[] rowValues)
        {
            if (rowIndex > lastRow)
            {
                return false;
            }
            Array.Copy(values, (rowIndex - pageStart) * this.GetColumns().Length, rowValues, 0, this.GetColumns().Length);
            return true;
        }
    }

    /// <summary>
    /// Pairs a column name with the CLR type of its values; both are fixed at construction.
    /// </summary>
    internal class ColumnDefinition
    {
        private readonly string columnName;
        private readonly Type columnType;

        public ColumnDefinition(string columnName, Type columnType)
        {
            this.columnName = columnName;
            this.columnType = columnType;
        }

        public string GetColumnName()
        {
            return columnName;
        }

        public Type GetColumnType()
        {
            return columnType;
        }
    }
}

namespace Recording
{
    /// <summary>
    /// Implements ITableStore over one SQLite file; no connection is kept between calls, as each
    /// method opens and disposes its own.
    /// </summary>
    internal class SqliteDbStore : ITableStore, IDisposable
    {
        private readonly string connectionString;
        private readonly string filePath;
        private readonly SqliteStoreFactory factory;
        private readonly Func<SqliteConnection> connectionFactory;
        /// <summary>
        /// Holds row pages read through GetValueAt; each method that changes rows, values or
        /// columns invalidates the table here before touching the database.
        /// </summary>
        private readonly QueryCache queryCache = new QueryCache();
        /// <summary>
        /// Per table, the index of the last row, filled lazily from the database and then adjusted
        /// by the row operations; -1 means an empty table.
        /// </summary>
        private readonly Dictionary<string, int> lastRowIndices = new Dictionary<string, int>();
        /// <summary>
        /// Id of the thread that constructed the store.
        /// </summary>
        private readonly int originalManagedThreadId;
        private bool isDisposed;

        private string GetConnectionString()
        {
            return connectionString;
        }

        internal string GetFilePath()
        {
            return filePath;
        }

        private SqliteStoreFactory GetFactory()
        {
            return factory;
        }

        private QueryCache GetQueryCache()
        {
            return queryCache;
        }

        private Func<SqliteConnection> GetConnectionFactory()
        {
            return connectionFactory;
        }

        private int GetOriginalManagedThreadId()
        {
            return originalManagedThreadId;
        }

        private SqliteDbStore(string filename, SqliteStoreFactory creationSettings)
        {
            originalManagedThreadId = Thread.CurrentThread.ManagedThreadId;
            // Pooling defaults to on when the factory leaves it unset.
            connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = filename,
                Pooling = creationSettings.GetPooling() ?? true,
            }.ToString();
            filePath = filename;
            factory = creationSettings;

            // Kept as a delegate so the query cache can open connections to this store's file.
            connectionFactory = this.CreateConnection;

            // Write-ahead logging is stored in the database file itself, so setting it once here
            // carries over to later connections.
            this.ExecutePragma("PRAGMA journal_mode=WAL", "wal");

            this.ExecutePragma("PRAGMA synchronous=NORMAL", null);
        }

        public static SqliteDbStore CreateStore(SqliteStoreFactory creationSettings)
        {
            return SqliteDbStore.Create(creationSettings, null);
        }

        public static SqliteDbStore CreateStoreFromStream(SqliteStoreFactory creationSettings, Stream initializationStream)
        {
            return SqliteDbStore.Create(creationSettings, delegate(string filename)
            {
                using FileStream fileStream = File.Open(filename, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                initializationStream.CopyTo(fileStream);
            });
        }

        private static SqliteDbStore Create(SqliteStoreFactory creationSettings, Action<string> initFileAction)
        {
            // The factory's file manager supplies a fresh temp file path; the factory's Unregister
            // releases it when the store is disposed.
            string filename = ((TempFileObjectManager)creationSettings.GetDatabaseFile()).CreateTempFileObject(null);
            if (initFileAction != null)
            {
                initFileAction(filename);
            }
            return new SqliteDbStore(filename, creationSettings);
        }

        /// <summary>
        /// Runs one statement on a throwaway connection; with an expected value it runs as a query
        /// and reads the first cell of the first row, otherwise as a non-query.
        /// </summary>
        private void ExecutePragma(string exec, string expectedValue)
        {
            using SqliteConnection sqliteConnection = this.CreateConnection();
            sqliteConnection.Open();
            using SqliteCommand sqliteCommand = sqliteConnection.CreateCommand();
            sqliteCommand.CommandText = exec;
            if (expectedValue != null)
            {
                using SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader();
                string text = string.Empty;
                if (sqliteDataReader.Read())
                {
                    _ = sqliteDataReader.GetString(0);
                }
                return;
            }
            _ = sqliteCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the cached last row index, or asks the database for the next row index and
        /// caches one less: a next index of 10 gives 9, and 0 gives -1. A -1 from the database is
        /// returned without caching, so the next call asks again.
        /// </summary>
        private int GetLastRowIndex(string tableName)
        {
            this.ThrowIfDisposed();
            if (lastRowIndices.TryGetValue(tableName, out int count))
            {
                return count;
            }
            count = GetTableCount(tableName);
            if (count != -1)
            {
                count--;
                lastRowIndices[tableName] = count;
                return count;
            }
            return -1;
        }

        private void SetLastRowIndex(string tableName, int newCount)
        {
            this.ThrowIfDisposed();
            lastRowIndices[tableName] = newCount;
        }

        private SqliteConnection CreateConnection()
        {
            return new SqliteConnection(this.GetConnectionString());
        }

        /// <summary>
        /// Invalidates the cache, writes rows from startRow by pulling them through onRowComplete,
        /// and raises the cached last index when the write went past it.
        /// </summary>
        public int AddOrUpdateRows(string tableName, ColumnDefinition[] columns, int startRow, TableRowPredicate onRowComplete)
        {
            this.ThrowIfDisposed();
            this.GetQueryCache().Invalidate(tableName, false);
            int currentCount = this.GetLastRowIndex(tableName);
            using SqliteConnection db = this.CreateConnection();
            db.Open();
            int lastWrittenIndex = SqliteTableAccess.Wrap(db).InsertRows(tableName, columns, startRow, onRowComplete);
            // With a last index of 9, writing rows 0 to 5 leaves 9, while writing rows 200 to 210
            // makes it 210.
            this.SetLastRowIndex(tableName, Math.Max(currentCount, lastWrittenIndex));
            return lastWrittenIndex;
        }

        /// <summary>
        /// Only values change, so the cached last row index is left alone.
        /// </summary>
        public void ClearAllColumnValues(string tableName, string columnNameToClear)
        {
            this.ThrowIfDisposed();
            this.GetQueryCache().Invalidate(tableName, false);
            using SqliteConnection db = this.CreateConnection();
            db.Open();
            SqliteTableAccess.Wrap(db).ClearColumn(tableName, columnNameToClear);
        }

        public void ClearTable(string tableName)
        {
            this.ThrowIfDisposed();
            this.GetQueryCache().Invalidate(tableName, false);
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                SqliteTableAccess.Wrap(db).ClearTable(tableName);
            }
            // An emptied table has no rows, recorded as last index -1.
            SetLastRowIndex(tableName, -1);
        }

        /// <summary>
        /// Static and given a connection factory, so reads can run without a store instance;
        /// returns one value array per row in the range, ordered as in columns.
        /// </summary>
        internal static List<object[]> ReadRows(Func<SqliteConnection> getConnection, string tableName, int startRow, int endRow, ColumnDefinition[] columns)
        {
            using SqliteConnection db = getConnection();
            db.Open();
            SqliteTableAccess tableAccess = SqliteTableAccess.Wrap(db);
            return tableAccess.ReadRows(tableName, startRow, endRow, columns);
        }

        public object GetValueAt(string tableName, int rowIndex, int columnIndex, Func<ColumnDefinition[]> getColumns)
        {
            this.ThrowIfDisposed();
            // Check cache first
            object[] values = this.GetQueryCache().GetPage(rowIndex, this.GetConnectionFactory(), tableName, getColumns);
            if (values == null)
            {
                return null;
            }
            // A column index outside the row's values also yields null rather than throwing.
            if (columnIndex < 0 || columnIndex >= values.Length)
            {
                return null;
            }
            return values[columnIndex];
        }

        /// <summary>
        /// Reads one row straight from the database, bypassing the query cache, and fills values in
        /// the order of columnNames, so values must be at least as long as columnNames. Returns
        /// false when no row has that index.
        /// </summary>
        public bool TryGetValuesAt(string tableName, int rowIndex, string[] columnNames, object[] values)
        {
            this.ThrowIfDisposed();
            using SqliteConnection db = this.CreateConnection();
            db.Open();
            using SqliteCommand sqliteCommand = db.CreateCommand();
            // Rows are matched on the __RowIndex column; the index goes in as a parameter, and the
            // table name is formatted through SafeIdentifier inside brackets.
            sqliteCommand.CommandText = $"SELECT * FROM [{(SafeIdentifier)tableName}] WHERE [{"__RowIndex"}] = $rowIndex";
            sqliteCommand.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
            using SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader();
            if (sqliteDataReader.Read())
            {
                int index = 0;
                foreach (string columnName in columnNames)
                {
                    // Each column is looked up by its SafeIdentifier form, the same formatting the
                    // table name gets in the query.
                    values[index] = sqliteDataReader[((SafeIdentifier)columnName).ToString()];
                    index++;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates one cell; the cached last row index stays as it is.
        /// </summary>
        public void SetValueAt(string tableName, string columnName, int rowIndex, object value)
        {
            this.ThrowIfDisposed();
            this.GetQueryCache().Invalidate(tableName, false);
            using SqliteConnection db = this.CreateConnection();
            db.Open();
            SqliteTableAccess.Wrap(db).SetCell(tableName, columnName, rowIndex, value);
        }

        public void InsertRowAt(string tableName, int rowIndex)
        {
            this.ThrowIfDisposed();
            this.GetQueryCache().Invalidate(tableName, false);
            int currentCount = this.GetLastRowIndex(tableName);
            // Only indexes up to the current last row are accepted: with a last index of 9,
            // inserting at 9 goes through and the index becomes 10, while 10 or higher is ignored,
            // as is any index on an empty table.
            if (rowIndex > currentCount)
            {
                return;
            }
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                SqliteTableAccess.Wrap(db).InsertRowAt(tableName, rowIndex);
            }
            SetLastRowIndex(tableName, currentCount + 1);
        }

        public void RemoveRowAt(string tableName, int rowIndex)
        {
            this.ThrowIfDisposed();
            this.GetQueryCache().Invalidate(tableName, false);
            int currentCount = this.GetLastRowIndex(tableName);
            // Same bound as InsertRowAt: with a last index of 9, removing row 9 leaves 8, and any
            // index above 9 is ignored.
            if (rowIndex > currentCount)
            {
                return;
            }
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                SqliteTableAccess.Wrap(db).DeleteRowAt(tableName, rowIndex);
            }
            SetLastRowIndex(tableName, currentCount - 1);
        }

        public bool TryAddTableColumn(string tableName, string columnName, Type columnType)
        {
            this.ThrowIfDisposed();
            // Column-layout changes pass true to Invalidate, as RemoveTableColumn,
            // TryRenameTableColumn and NotifyTableColumnOrderChanged also do; row and value
            // changes pass false.
            this.GetQueryCache().Invalidate(tableName, true);
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                // AddColumn reports success together with the SQLite result code and message,
                // which appear only in the failure trace.
                var (flag3, resultCode, lastErrorMessage) = SqliteTableAccess.Wrap(db).AddColumn(tableName, columnName, columnType);
                if (flag3)
                {
                    Trace.WriteLine($"Added column {(SafeIdentifier)columnName}' to table '{(SafeIdentifier)tableName}' in db '{this.GetConnectionString()}'");
                    return true;
                }
                Trace.WriteLine($"Failed to add column {(SafeIdentifier)columnName}' to table '{(SafeIdentifier)tableName}' in db '{this.GetConnectionString()}'. Result code: {resultCode}, Error: {lastErrorMessage}");
            }
            return false;
        }

        public void RemoveTableColumn(string tableName, string columnName)
        {
            this.ThrowIfDisposed();
            this.GetQueryCache().Invalidate(tableName, true);
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                // Dropping only when the column exists makes removing a missing column a silent
                // no-op.
                if (SqliteTableAccess.Wrap(db).ColumnExists(tableName, columnName))
                {
                    SqliteTableAccess.Wrap(db).DropColumn(tableName, columnName);
                    Trace.WriteLine($"Removed column {(SafeIdentifier)columnName}' from table '{(SafeIdentifier)tableName}' in db '{this.GetConnectionString()}'");
                }
            }
        }

        public bool TryRenameTableColumn(string tableName, string originalColumnName, string newColumnName)
        {
            this.ThrowIfDisposed();
            // The cache is invalidated before the same-name check, so even a rejected rename
            // clears it.
            this.GetQueryCache().Invalidate(tableName, true);
            if (originalColumnName == newColumnName)
            {
                return false;
            }
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                // A connection without a native handle after Open counts as a failed rename.
                if (db.Handle == null)
                {
                    return false;
                }
                var (flag3, resultCode, lastErrorMessage) = SqliteTableAccess.Wrap(db).RenameColumn(tableName, originalColumnName, newColumnName);
                if (flag3)
                {
                    Trace.WriteLine($"Renamed column {(SafeIdentifier)originalColumnName}' to '{(SafeIdentifier)newColumnName}' in table '{(SafeIdentifier)tableName}' in db '{this.GetConnectionString()}'");
                    return true;
                }
                Trace.WriteLine($"Failed to rename column {(SafeIdentifier)originalColumnName}' to '{(SafeIdentifier)newColumnName}' in table '{(SafeIdentifier)tableName}' in db '{this.GetConnectionString()}'. Result code: {resultCode}, Error: {lastErrorMessage}");
            }
            return false;
        }

        public bool TryCreateTable(string tableName, ColumnDefinition[] columns)
        {
            this.ThrowIfDisposed();
            bool flag = false;
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                // The first flag reports the table creation and the second the columns; each is
                // traced on its own.
                var (flag2, flag3) = SqliteTableAccess.Wrap(db).CreateTable(tableName, columns);
                if (flag2)
                {
                    Trace.WriteLine($"Added table '{(SafeIdentifier)tableName}' in db '{this.GetConnectionString()}'");
                }
                if (flag3)
                {
                    Trace.WriteLine($"Added {columns.Length} columns to table '{(SafeIdentifier)tableName}' in db '{this.GetConnectionString()}'");
                }
                // True only when both steps succeeded.
                flag = (flag2 & flag3);
            }
            return flag;
        }

        public bool TryRemoveTable(string tableName)
        {
            this.ThrowIfDisposed();
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                if (SqliteTableAccess.Wrap(db).DropTable(tableName))
                {
                    Trace.WriteLine($"Removed table '{(SafeIdentifier)tableName}' from db '{this.GetConnectionString()}'");
                    return true;
                }
                Trace.WriteLine($"Failed to remove table '{(SafeIdentifier)tableName}' from db '{this.GetConnectionString()}'");
            }
            return false;
        }

        public bool TryRenameTable(string oldName, string newName)
        {
            this.ThrowIfDisposed();
            if (oldName == newName)
            {
                return false;
            }
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                var (flag2, errorMessage) = SqliteTableAccess.Wrap(db).RenameTable(oldName, newName);
                // Both names are invalidated whatever the outcome, so no page stays cached under
                // either name.
                this.GetQueryCache().Invalidate(oldName, false);
                this.GetQueryCache().Invalidate(newName, false);
                if (flag2)
                {
                    Trace.WriteLine($"Renamed table '{(SafeIdentifier)oldName}' to '{(SafeIdentifier)newName}' in db '{this.GetConnectionString()}'");
                    return true;
                }
                // A failure without a message is not traced.
                if (errorMessage != null)
                {
                    Trace.WriteLine($"Failed to rename table '{(SafeIdentifier)oldName}' to '{(SafeIdentifier)newName}' in db '{this.GetConnectionString()}'. Message: {errorMessage}");
                }
            }
            return false;
        }

        /// <summary>
        /// Only the cache is touched; nothing is written to the database, and there is no disposal
        /// check.
        /// </summary>
        public void NotifyTableColumnOrderChanged(string tableName, ColumnDefinition[] newColumnOrder)
        {
            this.GetQueryCache().Invalidate(tableName, true);
        }

        /// <summary>
        /// Copies the database out by backing it up to a fresh temp file and then streaming that
        /// file; the finally block releases the temp file even when the backup or the copy fails.
        /// </summary>
        public void WriteTo(Stream stream)
        {
            this.ThrowIfDisposed();

            string text = ((TempFileObjectManager)this.GetFactory().GetDatabaseFile()).CreateTempFileObject(null);
            try
            {
                // The connection is disposed before the backup file is opened for reading.
                using (SqliteConnection db = this.CreateConnection())
                {
                    db.Open();
                    SqliteTableAccess.Wrap(db).BackupTo(text);
                }
                using FileStream stream2 = File.Open(text, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                stream2.CopyTo(stream);
            }
            finally
            {
                this.GetFactory().GetDatabaseFile().ReleaseTempFileObject(text);
            }
        }

        /// <summary>
        /// Maps raw SQLite values to CLR values for requestedType: DBNull becomes null, DateTime
        /// comes from ticks or a fixed text format, the text NaN becomes double.NaN, any long
        /// narrows to int, and an int becomes a bool when bool is requested.
        /// </summary>
        public object ConvertValueToType(object input, Type requestedType)
        {
            if (input == DBNull.Value)
            {
                return null;
            }
            if ((requestedType == typeof(DateTime)) || (requestedType == typeof(DateTime?)))
            {
                // A long is read as DateTime ticks, so 0 gives DateTime.MinValue.
                if (input is long)
                {
                    long ticks = (long)input;
                    return new DateTime(ticks);
                }
                // Text must match the format exactly, with up to seven optional fraction digits;
                // on a mismatch the string falls through and is returned as it is.
                if (input is string text && DateTime.TryParseExact(text, "yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime result3))
                {
                    return result3;
                }
            }
            // Only the exact text NaN is converted; other strings pass through for double
            // requests.
            if (requestedType == typeof(double) && input is string text2 && text2 == "NaN")
            {
                input = double.NaN;
            }
            // NOTE: Integers are returned from sqlite as long, but most things get upset by longs. 
            if (input is long)
            {
                // This narrowing runs for any requested type, including long.
                long n = (long)input;
                input = (int)n;
            }
            // NOTE: Sqlite's Boolean is 1/0 TYPE integers.
            if (requestedType == typeof(bool) && input is int)
            {
                int n2 = (int)input;
                input = (n2 != 0);
            }
            return input;
        }

        /// <summary>
        /// Returns the next row index reported by SqliteTableAccess, which GetLastRowIndex turns
        /// into a last index by subtracting one; there is no disposal check.
        /// </summary>
        public int GetTableCount(string tableName)
        {
            using (SqliteConnection db = this.CreateConnection())
            {
                db.Open();
                SqliteTableAccess tableAccess = SqliteTableAccess.Wrap(db);
                return tableAccess.GetNextRowIndex(tableName);
            }
        }

        private void ThrowIfDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("SqliteDbStore");
            }
        }

        // IDisposable Pattern Finalizer
        ~SqliteDbStore()
        {
            // The finalizer runs the same cleanup as Dispose.
            this.Dispose(false);
        }

        // IDisposable Pattern Dispose
        public void Dispose()
        {
            // Set first so any later call that checks ThrowIfDisposed throws.
            isDisposed = true;
            this.Dispose(true /* disposing */);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An unopened connection with this store's connection string is enough to pick out the
        /// pool to clear.
        /// </summary>
        internal void ClearConnectionPool()
        {
            using SqliteConnection connection = this.CreateConnection();
            SqliteConnection.ClearPool(connection);
        }

        /// <summary>
        /// The disposing flag is not read; both paths clear the pool and then unregister, which
        /// releases the temp file, so the pool is emptied before the file is released.
        /// </summary>
        private void Dispose(bool disposing)
        {
            this.ClearConnectionPool();
            GetFactory().Unregister(this);
        }
    }

    /// <summary>
    /// Creates stores that share one temp file manager and one pooling setting, and tracks them by
    /// weak reference so disposing the factory can clear the pools of stores still alive without
    /// keeping them from collection.
    /// </summary>
    internal class SqliteStoreFactory : ITableStoreFactory, IDisposable
    {
        private readonly SqliteFileStore databaseFile;
        private readonly bool? pooling;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Guarded by syncRoot; entries whose store was collected stay in the list until Dispose.
        /// </summary>
        private readonly List<WeakReference<SqliteDbStore>> stores = new List<WeakReference<SqliteDbStore>>();
        /// <summary>
        /// Thread id handed in by the creator and returned by GetOwnerThreadId.
        /// </summary>
        private readonly int ownerThreadId;

        public SqliteStoreFactory(int managedThreadIdForCheck, string externalDbStoreRootFolderPath, bool? pooling)
        {
            ownerThreadId = managedThreadIdForCheck;
            this.pooling = pooling;
            // One temp file manager per factory; each store's database file comes from it.
            databaseFile = SqliteFileStore.CreateTempFileObject(externalDbStoreRootFolderPath);
        }

        internal SqliteFileStore GetDatabaseFile()
        {
            return databaseFile;
        }

        internal bool? GetPooling()
        {
            return pooling;
        }

        public ITableStore CreateTempDbStore()
        {
            SqliteDbStore store = SqliteDbStore.CreateStore(this);
            // The store is built outside the lock; only the list update is guarded.
            lock (syncRoot)
            {
                stores.Add(new WeakReference<SqliteDbStore>(store));
            }
            return store;
        }

        public ITableStore CreateTempDbStoreFromStream(Stream stream)
        {
            SqliteDbStore store = SqliteDbStore.CreateStoreFromStream(this, stream);
            lock (syncRoot)
            {
                stores.Add(new WeakReference<SqliteDbStore>(store));
            }
            return store;
        }

        /// <summary>
        /// Removes the first entry whose live target is this store, then releases the store's file
        /// outside the lock; the file is released even when no entry matched.
        /// </summary>
        internal void Unregister(SqliteDbStore internalDbStore)
        {
            lock (syncRoot)
            {
                for (int i = 0; i < stores.Count; i++)
                {
                    if (stores[i].TryGetTarget(out SqliteDbStore target) && target == internalDbStore)
                    {
                        stores.RemoveAt(i);
                        break;
                    }
                }
            }
            this.GetDatabaseFile().ReleaseTempFileObject(internalDbStore.GetFilePath());
        }

        public string PreferredFileExtension
        {
            get
            {
                return ".sqlite";
            }
        }

        public void Dispose()
        {
            lock (syncRoot)
            {
                // Collected stores are skipped, and Clear drops their entries along with the rest.
                foreach (WeakReference<SqliteDbStore> item in stores)
                {
                    if (item.TryGetTarget(out SqliteDbStore target))
                    {
                        target.ClearConnectionPool();
                    }
                }
                stores.Clear();
            }
            // The file manager is disposed only after the pools are cleared.
            this.GetDatabaseFile().Dispose();
        }

        public int GetOwnerThreadId()
        {
            return ownerThreadId;
        }
    }
}
