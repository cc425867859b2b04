/*
 * Lock-file temp store for .sqlite files under "SqliteFiles"; the factory clears stale file
 * objects before returning a store.
 */
using Experimentation;

namespace LogExpressions {
    internal class SqliteFileStore : LockFileTempStore {
        protected SqliteFileStore(string tempDir = null) : base("SqliteFiles", ".sqlite", tempDir) {
        }
        
        public static SqliteFileStore CreateTempFileObject(string tempDir = null) {
            SqliteFileStore store = new SqliteFileStore(tempDir);
            store.CleanupStaleFileObjects();
            return store;
        }
    }
}
