/*
 * Serves table rows one at a time from an in-memory window of up to 256 rows for each table, and
 * reads a new page from SQLite only when the requested index falls outside that window. QueryCache
 * maps each table name to one CacheEntry in an LRU cache and creates the entry, with its column
 * definitions, on first access. CacheEntry keeps the window's first row index and its rows.
 * Invalidate empties an entry's window so the next read reloads it, and can also drop the entry.
 */
using Microsoft.Data.Sqlite;
using Scheduling;
using Recording;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Constraints {
    internal class QueryCache {
        /// <summary>
        /// Holds at most 100 table entries; the capacity is passed to the LRU cache as a literal.
        /// </summary>
        private readonly LruCache<string, CacheEntry> cache = new LruCache<string, CacheEntry>(100);
        private const int CacheCapacity = 100;
        internal const int PageSize = 256;
        private LruCache<string, CacheEntry> GetCache() {
            return this.cache;
        }
        internal object[] GetPage(int rowIndex, Func<SqliteConnection> connectionFactory, string tableName, Func<ColumnDefinition[]> columnsFactory) {
            CacheEntry entry;
            if(!this.GetCache().TryGetValue(tableName, out entry)) {
                // columnsFactory runs only when the table has no entry, so column definitions are
                // fetched once for as long as the entry stays cached.
                entry = new CacheEntry(tableName, columnsFactory());
                this.GetCache().Add(tableName, entry);
            }
            return entry.GetRow(rowIndex, connectionFactory);
        }
        internal void Invalidate(string tableName, bool remove = false) {
            CacheEntry entry;
            if(this.GetCache().TryGetValue(tableName, out entry)) {
                // Resetting keeps the entry and its columns. Passing remove also drops the
                // columns, so the next GetPage calls columnsFactory again.
                entry.Reset();
            }
            if(remove) {
                this.GetCache().Remove(tableName);
            }
        }
    }

    internal class CacheEntry {
        private readonly string tableName;
        private readonly ColumnDefinition[] columns;
        /// <summary>
        /// An offset of -1 with no rows means no window is loaded, so the range check in GetRow
        /// fails for every index and forces a read.
        /// </summary>
        private int offset = -1;
        private readonly List<object[]> rows = new List<object[]>(256);
        private string GetTableName() {
            return this.tableName;
        }
        private ColumnDefinition[] GetColumns() {
            return this.columns;
        }
        internal int GetOffset() {
            return this.offset;
        }
        private void SetOffset(int value) {
            this.offset = value;
        }
        private List<object[]> Rows {
            get {
                return this.rows;
            }
        }
        public CacheEntry(string tableName, ColumnDefinition[] columns) {
            this.tableName = tableName;
            this.columns = columns;
        }
        internal object[] GetRow(int rowIndex, Func<SqliteConnection> connectionFactory) {
            int index;
            if(rowIndex < this.GetOffset() || rowIndex >= this.GetOffset() + this.Rows.Count) {
                // Rounds the index down to a page boundary. For rowIndex 700: 700 / 256 = 2, times
                // 256 gives 512, so rows 512 to 767 are requested and index 188 is returned. A
                // negative index truncates to offset 0 and ends up returning null.
                this.SetOffset(rowIndex / 256 * 256);
                this.Rows.Clear();
                List<object[]> page = SqliteDbStore.ReadRows(connectionFactory, this.GetTableName(), this.GetOffset(), 256, this.GetColumns());
                // A null page leaves the window empty, so this call returns null and the next call
                // reads again.
                if(page != null) {
                    this.Rows.AddRange(page);
                }
            }
            index = rowIndex - this.GetOffset();
            // If ReadRows returns fewer rows than requested, indices past the short page return
            // null, and each such request triggers another read, because the range check uses
            // Rows.Count.
            if(index >= 0 && index < this.Rows.Count) {
                return this.Rows[index];
            }
            return null;
        }
        internal void Reset() {
            this.SetOffset(-1);
            this.Rows.Clear();
        }
    }
}
