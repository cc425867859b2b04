    /*
     * Hands out temporary file objects guarded by lock files and removes leftovers. Each object
     * gets a sibling lock file opened with DeleteOnClose, so the lock vanishes when its handle
     * closes, including when the process ends. CleanupStaleFileObjects therefore deletes owned
     * objects that have no lock. Subclasses supply listing, path creation, lock-to-object mapping,
     * opening and deletion, while open objects sit in a list guarded by syncRoot until released,
     * disposed or finalized.
     */
    namespace Support 
    { 
        using System; 
        using System.IO; 
        using System.CodeDom.Compiler; 
        using System.Collections.Generic; 
        using System.Linq; 
        using Path = System.IO.Path; 
        using Trace = System.Diagnostics.Trace; 
        internal abstract class TempFileObjectManager : IDisposable 
        { 
            private const string LockFileExtension = ".simiolock"; 
            private readonly TempFolder tempDirectory; 
            private readonly string filePrefix; 
            protected TempFileObjectManager(string y, 
                string tempDir = null) 
            { 
                filePrefix = y; 
                tempDirectory = tempDir != null 
                    ? TempFolder.Create(tempDir) 
                    : TempFolder.Default; 
            } 

            protected TempFolder TempDirectory 
            { 
                get { return tempDirectory; } 
            } 

            protected string FilePrefix 
            { 
                get { return filePrefix; } 
            } 

            private readonly object syncRoot = new(); 
            /// <summary>
            /// Each entry pairs an object's path with its open object handle and its lock stream;
            /// all access goes through syncRoot.
            /// </summary>
            private readonly List<(string path, IDisposable handle, FileStream lockHandle)> fileObjects = new(); 
            protected abstract IEnumerable<string> GetFileObjects( 
                string y, 
                string[] z); 

            protected abstract string TransformLockFileToObjectPath(string y); 
            protected abstract void DeleteFileObject(string y); 
            protected abstract string CreateTempFileObjectPath(string postfix); 
            protected abstract IDisposable CreateOpenHandleToFileObject(string y); 

            public void CleanupStaleFileObjects() 
            { 
                // Cleans only the folder TempDirectory gives for this prefix, and returns quietly
                // when that folder does not exist.
                var tempDir = this.TempDirectory.GetPath(this.FilePrefix); 
                if (!Directory.Exists(tempDir)) 
                { 
                    return; 
                } 

                var allFiles = Directory.GetFiles(tempDir); 

                var ownedFiles = GetFileObjects(tempDir, allFiles); 

                // The lock listing is taken after the owned list, so any lock present by then
                // still protects its object.
                allFiles = Directory.GetFiles(tempDir); 
                var lockFiles = allFiles. 
                    Where(f => f.EndsWith(LockFileExtension)). 
                    ToList().Select(LockFileToObjectPath).ToList(); 

                // Except compares exact strings, so the mapped lock paths must match the listing's
                // form of object paths; owned objects without a lock are deleted.
                var oldFiles = ownedFiles. 
                    Except(lockFiles). 
                    ToList(); 

                foreach (var f in oldFiles) 
                { 
                    // A failed delete is logged and skipped so the remaining objects are still
                    // tried.
                    try 
                    { 
                        Trace.WriteLine($"Deleting old file object '{f}'..."); 
                        this.DeleteFileObject(f); 
                    } 
                    catch (Exception deleteErr) 
                    { 
                        Trace.WriteLine($"Could not delete old file object '{f}'. Message: {deleteErr.Message}"); 
                        // ignored, keep cleaning up 
                    } 
                } 
            } 

            public string CreateTempFileObject(string postfix = null) 
            { 
                var f = this.CreateTempFileObjectPath(postfix); 
                // The lock shares the object's name with the lock extension, which is the form
                // CleanupStaleFileObjects maps back.
                var lockFile = Path.ChangeExtension(f, LockFileExtension); 
                lock (this.syncRoot) 
                { 
                    // The lock is created before the object handle, so cleanup never sees a newly
                    // made object without its lock; CreateNew throws if the lock already exists.
                    var handle = new FileStream( 
                        lockFile, 
                        FileMode.CreateNew, 
                        FileAccess.ReadWrite, 
                        FileShare.ReadWrite, 
                        bufferSize: 0x1000, 
                        FileOptions.DeleteOnClose 
                    ); 
                    //Write some bytes so that we don't get "The process cannot access the file" errors. 
                    handle.Write([1,2,3,4], 0, 4); 
                    handle.Flush(); 
                    var fsHandle = this.CreateOpenHandleToFileObject(f); 
                    this.fileObjects.Add((f, fsHandle, handle)); 
                } 
                return f; 
            } 

            public void ReleaseTempFileObject(string y) 
            { 
                lock (this.syncRoot) 
                { 
                    // A missing path yields the default tuple, whose null path makes the call a
                    // no-op; only the first entry with that path is released.
                    var ff = this.fileObjects.FirstOrDefault(z => z.path == y); 
                    if (ff.path != null) 
                    { 
                        this.DisposeFileObject(ff.path, ff.handle, ff.lockHandle); 
                        this.fileObjects.Remove(ff); 
                    } 
                } 
            } 

            private void DisposeFileObject(string y, 
                IDisposable fileStream, 
                FileStream z, 
                bool aa = true) 
            { 
                // The object handle closes before the delete so this process's own handle does not
                // block it.
                if (aa && fileStream != null) 
                { 
                    fileStream.Dispose(); 
                } 

                try 
                { 
                    Trace.WriteLine($"Deleting temp file object '{y}'..."); 
                    this.DeleteFileObject(y); 
                } 
                catch (Exception deleteErr) 
                { 
                    Trace.WriteLine($"Could not delete temp file object '{y}'. Message: {deleteErr.Message}"); 
                    // ignored, keep cleaning up 
                } 

                // The lock is disposed last and DeleteOnClose then removes it, so a successfully
                // deleted object is never left unlocked beforehand.
                if (aa) 
                { 
                    z.Dispose(); 
                } 
            } 

            /// <summary>
            /// The finalizer passes false, so handles are left to their own finalizers and only
            /// deletion is attempted.
            /// </summary>
            ~TempFileObjectManager() 
            { 
                this.DisposeAll(false); 
            } 

            public void Dispose() 
            { 
                this.DisposeAll(true); 
                GC.SuppressFinalize(this); 
            } 

            private void DisposeAll(bool y) 
            { 
                lock (this.syncRoot) 
                { 
                    foreach (var f in this.fileObjects) 
                    { 
                        this.DisposeFileObject(f.path, f.handle, f.lockHandle, y); 
                    } 

                    // Entries are dropped even when deletion failed; leftovers wait for a later
                    // CleanupStaleFileObjects.
                    this.fileObjects.Clear(); 
                } 
            } 

            private string LockFileToObjectPath(string y) 
            { 
                return this.TransformLockFileToObjectPath(y); 
            } 
        } 
    } 
