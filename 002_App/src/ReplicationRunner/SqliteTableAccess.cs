/*
 * Reads and writes SQLite tables in which every row is keyed by an integer __RowIndex primary key,
 * so a row's position is its stored index rather than its insertion order. The struct holds only
 * the wrapped connection, and each method builds its own commands. Bulk writes use raw SQLitePCL
 * prepared statements inside one transaction; the other operations go through
 * Microsoft.Data.Sqlite commands. Column types come from ColumnDefinition and are mapped in
 * matching ways for schema (GetSqlType), binding (GetBinder) and reading (the Read*Column
 * helpers). Inserting or deleting a row shifts the indexes of all later rows by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Buffers;
using Constraints;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using Support;

namespace ReplicationRunner {
    internal readonly struct SqliteTableAccess {
        /// <summary>
        /// Primary key column created by CreateTable; every row lookup, range read and index shift
        /// in this struct filters on it.
        /// </summary>
        private const string RowIndexColumn = "__RowIndex";

        private SqliteConnection Connection { get; }

        private SqliteTableAccess(SqliteConnection connection) {
            Connection = connection;
        }

        public static SqliteTableAccess Wrap(SqliteConnection connection) {
            return new SqliteTableAccess(connection);
        }

        /// <summary>
        /// Writes rows from startingRow until fetchRow returns false, and replaces any row already
        /// stored at each index: every index is first deleted and then inserted with freshly bound
        /// values. fetchRow fills the values array in column order. It returns the last index
        /// written, so startingRow 5 with three fetched rows writes 5, 6 and 7 and returns 7. If no
        /// row is fetched, it returns startingRow - 1. It returns -1 without writing when the
        /// connection has no native handle.
        /// </summary>
        public int InsertRows(string tableName, ColumnDefinition[] columns, int startingRow, TableRowPredicate fetchRow) {
            if (Connection.Handle == null) {
                return -1;
            }
            // All deletes and inserts share this transaction, which is committed only after the
            // loop ends; an exception leaves the using block before Commit, so the transaction is
            // disposed uncommitted and rolled back.
            using (SqliteTransaction transaction = Connection.BeginTransaction()) {
                List<string> columnNames = columns.Select(column => $"[{(SafeIdentifier)column.GetColumnName()}]").ToList();
                // Slot 0 of both name lists is the row index, so column i of columns matches entry
                // i + 1 here and parameter $param(i+1).
                columnNames.Insert(0, "[__RowIndex]");
                int parameterCounter = 0;
                // The counter pre-increments, giving $param1 for the first column, $param2 for the
                // second, and so on.
                List<string> parameterNames = columns.Select(column => "$param" + (++parameterCounter).ToString()).ToList();
                parameterNames.Insert(0, "$__rowIndex");
                string insertSql = $"INSERT INTO [{(SafeIdentifier)tableName}] ({string.Join(", ", columnNames)}) VALUES ({string.Join(", ", parameterNames)})";
                // Both statements are prepared once and reused for every row; sqlite3_reset after
                // each step readies them for the next binding.
                using (sqlite3_stmt insertStatement = Prepare(Connection.Handle, insertSql)) {
                    string deleteSql = $"DELETE FROM [{(SafeIdentifier)tableName}] WHERE [{RowIndexColumn}] = $__rowIndex";
                    using (sqlite3_stmt deleteStatement = Prepare(Connection.Handle, deleteSql)) {
                        // Bind positions are looked up by name once, not per row.
                        int deleteRowIndexParameter = raw.sqlite3_bind_parameter_index(deleteStatement, "$__rowIndex");
                        int insertRowIndexParameter = raw.sqlite3_bind_parameter_index(insertStatement, "$__rowIndex");
                        int[] parameterIndexes = new int[columns.Length];
                        for (int i = 0; i < columns.Length; i++) {
                            string parameterName = parameterNames[i + 1];
                            parameterIndexes[i] = raw.sqlite3_bind_parameter_index(insertStatement, parameterName);
                        }
                        // Binders are picked per column by type, in the same order as values and
                        // parameterIndexes.
                        List<Action<sqlite3_stmt, int, object>> binders = columns.Select(GetBinder).ToList();
                        object[] values = new object[columns.Length];
                        int rowIndex = startingRow;
                        while (true) {
                            // Clearing makes any column that fetchRow leaves unset bind from null
                            // rather than from the previous row's value.
                            Array.Clear(values, 0, values.Length);
                            if (!fetchRow(rowIndex, values)) {
                                break;
                            }
                            // Deleting first turns the insert into an overwrite; without it, an
                            // existing index would violate the primary key and the insert step
                            // would not return SQLITE_DONE.
                            raw.sqlite3_bind_int(deleteStatement, deleteRowIndexParameter, rowIndex);
                            int deleteResult = raw.sqlite3_step(deleteStatement);
                            raw.sqlite3_reset(deleteStatement);
                            if (deleteResult != raw.SQLITE_DONE) {
                                throw new InvalidOperationException($"Sqlite error code: {deleteResult}");
                            }
                            // The row index is bound on its own because it is not part of values.
                            raw.sqlite3_bind_int(insertStatement, insertRowIndexParameter, rowIndex);
                            for (int i = 0; i < columns.Length; i++) {
                                int parameterIndex = parameterIndexes[i];
                                object value = values[i];
                                binders[i](insertStatement, parameterIndex, value);
                            }
                            int insertResult = raw.sqlite3_step(insertStatement);
                            raw.sqlite3_reset(insertStatement);
                            if (insertResult != raw.SQLITE_DONE) {
                                throw new InvalidOperationException($"Sqlite error code: {insertResult}");
                            }
                            rowIndex++;
                        }
                        transaction.Commit();
                        // rowIndex has already been advanced one past the last written row.
                        return rowIndex - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Compiles sql against the raw handle. A result of 0 (SQLITE_OK) returns the statement,
        /// which the caller must dispose; any other code throws with that code.
        /// </summary>
        private static sqlite3_stmt Prepare(sqlite3 database, string sql) {
            int result = raw.sqlite3_prepare_v2(database, sql, out sqlite3_stmt statement);
            if (result == 0) {
                return statement;
            }
            throw new InvalidOperationException($"Sqlite error code: {result}");
        }

        /// <summary>
        /// Returns the rows with __RowIndex in [startingRow, startingRow + rowCount), ordered by
        /// index, each as an object array in columns order. Missing indexes in the range become
        /// null entries, so startingRow 10, rowCount 3 and stored rows 10 and 12 give [row 10,
        /// null, row 12].
        /// </summary>
        public List<object[]> ReadRows(string tableName, int startingRow, int rowCount, ColumnDefinition[] columns) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"SELECT * FROM [{(SafeIdentifier)tableName}] WHERE [{RowIndexColumn}] >= $startingRow AND [{RowIndexColumn}] < $endRow ORDER BY [{RowIndexColumn}]";
                command.Parameters.Add(new SqliteParameter("$startingRow", startingRow));
                command.Parameters.Add(new SqliteParameter("$endRow", startingRow + rowCount));
                using (SqliteDataReader reader = command.ExecuteReader()) {
                    // SELECT * returns columns in table order, so each requested column's position
                    // is looked up by its SafeIdentifier-converted name.
                    int[] ordinals = new int[columns.Length];
                    for (int i = 0; i < ordinals.Length; i++) {
                        ordinals[i] = reader.GetOrdinal(((SafeIdentifier)columns[i].GetColumnName()).ToString());
                    }
                    int rowIndexOrdinal = reader.GetOrdinal(RowIndexColumn);
                    // Readers for the listed types read straight from the native statement handle;
                    // a null entry means the column is read through reader.GetValue instead.
                    Func<sqlite3_stmt, int, object>[] readers = new Func<sqlite3_stmt, int, object>[columns.Length];
                    for (int i = 0; i < columns.Length; i++) {
                        ColumnDefinition column = columns[i];
                        if (column.GetColumnType() == typeof(int)) {
                            readers[i] = ReadIntColumn;
                        } else if (column.GetColumnType() == typeof(double)) {
                            readers[i] = ReadDoubleColumn;
                        } else if (column.GetColumnType() == typeof(string)) {
                            readers[i] = ReadStringColumn;
                        } else if (column.GetColumnType() == typeof(bool)) {
                            readers[i] = ReadBoolColumn;
                        } else if (column.GetColumnType() == typeof(DateTime) || column.GetColumnType() == typeof(DateTime?)) {
                            readers[i] = ReadDateTimeColumn;
                        } else {
                            readers[i] = null;
                        }
                    }
                    List<object[]> rows = new List<object[]>(rowCount);
                    List<int> rowIndexes = new List<int>(rowCount);
                    while (reader.Read()) {
                        object[] row = new object[columns.Length];
                        for (int i = 0; i < columns.Length; i++) {
                            Func<sqlite3_stmt, int, object> columnReader = readers[i];
                            if (columnReader == null) {
                                row[i] = reader.GetValue(ordinals[i]);
                            } else {
                                row[i] = columnReader(reader.Handle, ordinals[i]);
                            }
                        }
                        rows.Add(row);
                        // Row indexes are kept alongside the rows only to find gaps afterward.
                        rowIndexes.Add(reader.GetFieldValue<int>(rowIndexOrdinal));
                    }
                    // Padding runs only when the count differs. A stored index larger than the
                    // expected one at a position means that index is absent, so a null row is
                    // inserted there; positions past the end of the results are appended as null.
                    if (rows.Count != rowCount) {
                        for (int i = 0; i < rowCount; i++) {
                            int expectedRowIndex = startingRow + i;
                            if (i >= rowIndexes.Count) {
                                rowIndexes.Add(i);
                                rows.Add(null);
                            } else if (rowIndexes[i] > expectedRowIndex) {
                                rowIndexes.Insert(i, i);
                                rows.Insert(i, null);
                            }
                        }
                    }
                    return rows;
                }
            }
        }

        /// <summary>
        /// Sets the column to NULL in every row and keeps the rows and their indexes.
        /// </summary>
        public void ClearColumn(string tableName, string columnName) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"UPDATE [{(SafeIdentifier)tableName}] SET [{(SafeIdentifier)columnName}] = NULL";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes every row but keeps the table and its columns.
        /// </summary>
        public void ClearTable(string tableName) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"DELETE FROM [{(SafeIdentifier)tableName}]";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes one cell by updating the row with that index. If no row matched, it inserts a new
        /// row that holds only the index and this value, so the other columns are NULL.
        /// </summary>
        public void SetCell(string tableName, string columnName, int rowIndex, object newValue) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"UPDATE [{(SafeIdentifier)tableName}] SET [{(SafeIdentifier)columnName}] = $newValue WHERE [{RowIndexColumn}] = $rowIndex";
                command.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
                command.Parameters.Add(new SqliteParameter("$newValue", newValue));
                if (command.ExecuteNonQuery() == 0) {
                    using (SqliteCommand insertCommand = Connection.CreateCommand()) {
                        insertCommand.CommandText = $"INSERT INTO [{(SafeIdentifier)tableName}] ({RowIndexColumn}, [{(SafeIdentifier)columnName}]) VALUES ($rowIndex, $newValue)";
                        insertCommand.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
                        insertCommand.Parameters.Add(new SqliteParameter("$newValue", newValue));
                        insertCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a gap at rowIndex by adding 1 to every index at or above it. The shift takes two
        /// updates, first +1000000001 and then -1000000000, so no row is ever moved onto an index
        /// still held by another row, which the primary key would reject. Example: indexes 3 and 4
        /// with rowIndex 3 become 1000000004 and 1000000005, then 4 and 5, which leaves 3 free.
        /// </summary>
        public void InsertRowAt(string tableName, int rowIndex) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"UPDATE [{(SafeIdentifier)tableName}] SET [{RowIndexColumn}] = [{RowIndexColumn}] + 1000000001 WHERE [{RowIndexColumn}] >= $rowIndex";
                command.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
                command.ExecuteNonQuery();
                using (SqliteCommand shiftCommand = Connection.CreateCommand()) {
                    // The shifted rows all lie at or above rowIndex + 1000000001, so the same
                    // filter selects exactly them again; rows below rowIndex were never touched.
                    shiftCommand.CommandText = $"UPDATE [{(SafeIdentifier)tableName}] SET [{RowIndexColumn}] = [{RowIndexColumn}] - 1000000000 WHERE [{RowIndexColumn}] >= $rowIndex";
                    shiftCommand.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
                    shiftCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes the row at rowIndex and moves every later row down by one. This is also done in
        /// two steps, +1000000000 and then -1000000001, to avoid primary key clashes partway
        /// through an update. Example: deleting 3 from 3, 4 and 5 leaves 4 and 5, which become
        /// 1000000004 and 1000000005 and then 3 and 4.
        /// </summary>
        public void DeleteRowAt(string tableName, int rowIndex) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"DELETE FROM [{(SafeIdentifier)tableName}] WHERE [{RowIndexColumn}] = $rowIndex";
                command.Parameters.Add(new SqliteParameter("rowIndex", rowIndex));
                command.ExecuteNonQuery();
                using (SqliteCommand shiftCommand = Connection.CreateCommand()) {
                    shiftCommand.CommandText = $"UPDATE [{(SafeIdentifier)tableName}] SET [{RowIndexColumn}] = [{RowIndexColumn}] + 1000000000 WHERE [{RowIndexColumn}] >= $rowIndex";
                    shiftCommand.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
                    shiftCommand.ExecuteNonQuery();
                    using (SqliteCommand restoreCommand = Connection.CreateCommand()) {
                        restoreCommand.CommandText = $"UPDATE [{(SafeIdentifier)tableName}] SET [{RowIndexColumn}] = [{RowIndexColumn}] - 1000000001 WHERE [{RowIndexColumn}] >= $rowIndex";
                        restoreCommand.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
                        restoreCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a column of the SQL type mapped from columnType and returns success, the SQLite
        /// result code (0 on success) and the error message SQLite reported.
        /// </summary>
        public (bool, int, string) AddColumn(string tableName, string columnName, Type columnType) {
            int result = raw.sqlite3_exec(Connection.Handle, $"ALTER TABLE [{(SafeIdentifier)tableName}] ADD [{(SafeIdentifier)columnName}] {GetSqlType(columnType)}", null, null, out string errorMessage);
            if (result == 0) {
                return (true, result, errorMessage);
            }
            return (false, result, errorMessage);
        }

        /// <summary>
        /// Probes with a query that matches no rows but still fails to compile if the column is
        /// absent. Only the "no such column" error becomes false; other SQLite errors, such as a
        /// missing table, propagate.
        /// </summary>
        public bool ColumnExists(string tableName, string columnName) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                try {
                    command.CommandText = $"SELECT [{(SafeIdentifier)columnName}] FROM [{(SafeIdentifier)tableName}] WHERE 1=0";
                    using (command.ExecuteReader()) {
                        return true;
                    }
                } catch (SqliteException ex) when (ex.Message.ToLower().Contains("no such column")) {
                    return false;
                }
            }
        }

        /// <summary>
        /// Errors are not caught here and surface as exceptions from ExecuteNonQuery.
        /// </summary>
        public void DropColumn(string tableName, string columnName) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"ALTER TABLE [{(SafeIdentifier)tableName}] DROP COLUMN [{(SafeIdentifier)columnName}]";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same result shape as AddColumn; returns (false, -1, null) without running SQL when the
        /// connection has no native handle.
        /// </summary>
        public (bool, int, string) RenameColumn(string tableName, string oldColumnName, string newColumnName) {
            if (Connection.Handle == null) {
                return (false, -1, null);
            }
            int result = raw.sqlite3_exec(Connection.Handle, $"ALTER TABLE [{(SafeIdentifier)tableName}] RENAME COLUMN [{(SafeIdentifier)oldColumnName}] TO [{(SafeIdentifier)newColumnName}]", null, null, out string errorMessage);
            if (result == 0) {
                return (true, result, errorMessage);
            }
            return (false, result, errorMessage);
        }

        /// <summary>
        /// Creates the table with only the __RowIndex key, stored WITHOUT ROWID so that key is the
        /// table's storage key, then adds each column. Both steps swallow errors, so an existing
        /// table still gets its missing columns added. Returns whether the table was created and
        /// whether the last column's ALTER succeeded; with no columns, the second value is false.
        /// </summary>
        public (bool, bool) CreateTable(string tableName, ColumnDefinition[] columns) {
            bool tableCreated = false;
            bool columnAdded = false;
            using (SqliteTransaction transaction = Connection.BeginTransaction()) {
                using (SqliteCommand command = Connection.CreateCommand()) {
                    command.CommandText = $"CREATE TABLE [{(SafeIdentifier)tableName}] ({RowIndexColumn} INTEGER PRIMARY KEY) WITHOUT ROWID";
                    try {
                        command.ExecuteNonQuery();
                        tableCreated = true;
                    } catch {
                        tableCreated = false;
                    }
                    foreach (ColumnDefinition column in columns) {
                        using (SqliteCommand alterCommand = Connection.CreateCommand()) {
                            alterCommand.CommandText = $"ALTER TABLE [{(SafeIdentifier)tableName}] ADD [{(SafeIdentifier)column.GetColumnName()}] {GetSqlType(column.GetColumnType())}";
                            try {
                                alterCommand.ExecuteNonQuery();
                                columnAdded = true;
                            } catch {
                                columnAdded = false;
                            }
                        }
                    }
                    // Commit runs even when some statements failed, which keeps the ones that
                    // succeeded.
                    transaction.Commit();
                    return (tableCreated, columnAdded);
                }
            }
        }

        /// <summary>
        /// Returns true when the table was dropped and false on any error, including a missing
        /// table.
        /// </summary>
        public bool DropTable(string tableName) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"DROP TABLE [{(SafeIdentifier)tableName}]";
                try {
                    command.ExecuteNonQuery();
                    return true;
                } catch {
                }
                return false;
            }
        }

        /// <summary>
        /// Returns success and an error message; identical names return (false, null) without
        /// touching the database.
        /// </summary>
        public (bool, string) RenameTable(string oldTableName, string newTableName) {
            if (oldTableName == newTableName) {
                return (false, null);
            }
            // SQLite compares table names case-insensitively, so for a case-only rename the
            // existence check below would find the old table itself and return early. Going
            // through a unique temporary name avoids this: "Data" to "DATA" becomes Data to
            // Table_<guid> to DATA.
            if (string.Compare(oldTableName, newTableName, StringComparison.OrdinalIgnoreCase) == 0) {
                string temporaryName = "Table_" + Guid.NewGuid().ToString("N");
                (bool, string) firstRename = RenameTable(oldTableName, temporaryName);
                if (!firstRename.Item1) {
                    return (false, firstRename.Item2);
                }
                (bool, string) secondRename = RenameTable(temporaryName, newTableName);
                if (!secondRename.Item1) {
                    return (false, secondRename.Item2);
                }
                return (true, null);
            }
            // Looks up the new name case-insensitively in sqlite_master.
            bool targetExists = false;
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$tableName COLLATE NOCASE";
                command.Parameters.Add(new SqliteParameter("$tableName", newTableName));
                using (SqliteDataReader reader = command.ExecuteReader()) {
                    if (reader.Read() && string.Compare(reader[0].ToString(), newTableName, StringComparison.OrdinalIgnoreCase) == 0) {
                        targetExists = true;
                    }
                }
            }
            // An existing target is reported as success, and the old table is left as it is.
            if (targetExists) {
                return (true, null);
            }
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"ALTER TABLE [{(SafeIdentifier)oldTableName}] RENAME TO [{(SafeIdentifier)newTableName}]";
                try {
                    command.ExecuteNonQuery();
                    return (true, null);
                } catch (Exception ex) {
                    return (false, ex.Message);
                }
            }
        }

        /// <summary>
        /// VACUUM INTO writes a complete copy of the database to filePath; single quotes are
        /// doubled because the path is embedded in an SQL string literal.
        /// </summary>
        public void BackupTo(string filePath) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = "VACUUM INTO '" + filePath.Replace("'", "''") + "'";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns MAX(__RowIndex) + 1, so a highest index of 7 yields 8. An empty table yields 0
        /// because MAX returns NULL, and any error, such as a missing table, yields -1.
        /// </summary>
        public int GetNextRowIndex(string tableName) {
            using (SqliteCommand command = Connection.CreateCommand()) {
                command.CommandText = $"SELECT MAX({RowIndexColumn}) FROM [{(SafeIdentifier)tableName}]";
                try {
                    using (SqliteDataReader reader = command.ExecuteReader()) {
                        if (reader.Read()) {
                            object value = reader.GetValue(0);
                            if (value == null || value == DBNull.Value) {
                                return 0;
                            }
                            return Convert.ToInt32(value) + 1;
                        }
                        return 0;
                    }
                } catch {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Maps .NET types to declared SQL column types; any type not listed, string included,
        /// becomes TEXT. GetBinder and the reader choice in ReadRows cover the same types.
        /// </summary>
        private static string GetSqlType(Type type) {
            if (type == typeof(double)) {
                return "REAL";
            }
            if (type == typeof(int)) {
                return "INTEGER";
            }
            if (type == typeof(bool)) {
                return "BOOLEAN";
            }
            if (type == typeof(DateTime?) || type == typeof(DateTime)) {
                return "DATETIME";
            }
            return "TEXT";
        }

        /// <summary>
        /// Mirrors GetSqlType: the same types get typed binders, and everything else is bound as
        /// text.
        /// </summary>
        private static Action<sqlite3_stmt, int, object> GetBinder(ColumnDefinition column) {
            if (column.GetColumnType() == typeof(double)) {
                return SqliteBinder.BindDouble;
            }
            if (column.GetColumnType() == typeof(int)) {
                return SqliteBinder.BindInteger;
            }
            if (column.GetColumnType() == typeof(bool)) {
                return SqliteBinder.BindBoolean;
            }
            if (column.GetColumnType() == typeof(DateTime) || column.GetColumnType() == typeof(DateTime?)) {
                return SqliteBinder.BindDateTime;
            }
            return SqliteBinder.BindText;
        }

        /// <summary>
        /// Reads through sqlite3_column_int, which yields 0 for a NULL value.
        /// </summary>
        private static object ReadIntColumn(sqlite3_stmt statement, int column) {
            return raw.sqlite3_column_int(statement, column);
        }

        /// <summary>
        /// A cell in a REAL column can hold text; in that case the text is returned as a string
        /// instead of the converted number.
        /// </summary>
        private static object ReadDoubleColumn(sqlite3_stmt statement, int column) {
            double value = raw.sqlite3_column_double(statement, column);
            if (raw.sqlite3_column_type(statement, column) == raw.SQLITE_TEXT) {
                return raw.sqlite3_column_text(statement, column).utf8_to_string();
            }
            return value;
        }

        private static object ReadStringColumn(sqlite3_stmt statement, int column) {
            return raw.sqlite3_column_text(statement, column).utf8_to_string();
        }

        /// <summary>
        /// Any nonzero integer reads as true.
        /// </summary>
        private static object ReadBoolColumn(sqlite3_stmt statement, int column) {
            return raw.sqlite3_column_int(statement, column) != 0;
        }

        /// <summary>
        /// Returns the stored text as a string; no DateTime parsing happens here.
        /// </summary>
        private static object ReadDateTimeColumn(sqlite3_stmt statement, int column) {
            return raw.sqlite3_column_text(statement, column).utf8_to_string();
        }
    }
}
