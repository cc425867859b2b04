    /*
     * Supplies the file-level steps that TempFileObjectManager calls. Owned objects are listed
     * files ending with the configured extension, and a lock path maps to its object path by
     * swapping the extension. New paths come from the temp folder with the prefix, and objects are
     * opened and deleted as plain files.
     */
    namespace Experimentation 
    { 
        using System; 
        using System.CodeDom.Compiler; 
        using System.Collections.Generic; 
        using System.IO; 
        using System.Linq; 
        using Support; 
        internal class LockFileTempStore : TempFileObjectManager 
        { 
            private readonly string fileExtension; 
            private string FileExtension 
            { 
                get { return fileExtension; } 
            } 

            public LockFileTempStore(string y, 
                string z, 
                string tempDir = null) : base(y, tempDir) 
            { 
                fileExtension = z; 
            } 

            protected override IEnumerable<string> GetFileObjects( 
                string y, 
                string[] z) 
            { 
                // Only the path strings are filtered and the directory argument is not used; the
                // test is a plain suffix match on the whole path.
                return z.Where(d => d.EndsWith(this.FileExtension)).ToList(); 
            } 

            protected override string TransformLockFileToObjectPath(string y) 
            { 
                // Reverses the lock-path derivation in CreateTempFileObject, so a listed lock file
                // maps back to the same string the owned listing yields.
                return Path.ChangeExtension(y, this.FileExtension); 
            } 

            protected override void DeleteFileObject(string y) 
            { 
                File.Delete(y); 
            } 

            protected override string CreateTempFileObjectPath(string postfix) 
            { 
                return base.TempDirectory.GetUniquePath(this.FileExtension, 
                    this.FilePrefix, 
                    postfix); 
            } 

            protected override IDisposable CreateOpenHandleToFileObject(string y) 
            { 
                // CreateNew makes an empty file and throws if the path already exists; the handle
                // keeps the file held until released, sharing read and write but not delete.
                return new FileStream( 
                    y, 
                    FileMode.CreateNew, 
                    FileAccess.ReadWrite, 
                    FileShare.ReadWrite, 
                    bufferSize: 0x1000, 
                    FileOptions.None 
                ); 
            } 
        } 
    } 
