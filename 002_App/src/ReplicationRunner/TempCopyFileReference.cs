/*
 * Exposes one item of a file store as streams backed by a local temporary file. Reads copy the
 * item into that file first, and writes upload the file's contents back to the store when the
 * returned stream is disposed. Each open call creates its own uniquely named temp file, held by a
 * handle opened with DeleteOnClose, so the file is removed once that handle is disposed. The other
 * handles share Delete access so they can open the file alongside it.
 */
using System;
using System.IO;
using GalteZa;
using ComponentExtensions;
using PeriodicStatistics;

namespace ReplicationRunner
{
    internal class TempCopyFileReference : IFileReference
    {
        private readonly IFileStore store;
        private readonly string itemPath;
        private readonly string location;
        private readonly string name;
        private readonly string fullPath;
        private readonly DateTime lastWriteTime;

        /// <summary>
        /// The store, item path and location are kept as given for store calls. Only Name and Path
        /// use the joined, normalized key, and Path puts the scheme in brackets in front, e.g.
        /// "[s3]/" followed by the key.
        /// </summary>
        public TempCopyFileReference(IFileStore repository, string scheme, string path, string repositoryPath)
        {
            store = repository;
            itemPath = path;
            location = repositoryPath;
            string normalizedPath = Support.StringExtensions.ToS3Key(repositoryPath + "/" + path, false, false);
            name = System.IO.Path.GetFileName(normalizedPath);
            fullPath = "[" + scheme + "]/" + normalizedPath;
        }

        private IFileStore GetStore()
        {
            return store;
        }

        private string GetItemPath()
        {
            return itemPath;
        }

        private string GetLocation()
        {
            return location;
        }

        public string Name
        {
            get { return name; }
        }

        public string Path
        {
            get { return fullPath; }
        }

        public Stream OpenRead()
        {
            string temporaryFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".tmp");
            // This handle owns the temp file's lifetime: DeleteOnClose removes the file when it is
            // disposed, which happens through the wrapper's dispose callback.
            FileStream returnStream = new FileStream(temporaryFileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.DeleteOnClose);

            // A second write handle fills the file from the store and is closed before the read
            // handle opens, so the reader sees the full copy from the start.
            using (FileStream fileStream = new FileStream(temporaryFileName, FileMode.Open, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                using (Stream repositoryStream = GetStore().OpenRead(GetItemPath(), GetLocation()))
                {
                    repositoryStream.CopyTo(fileStream);
                }
            }

            return new DisposeActionStream(new FileStream(temporaryFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete), () => returnStream.Dispose());
        }

        public Stream OpenWrite()
        {
            string temporaryFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".tmp");
            // The caller writes straight through the DeleteOnClose handle, so the file goes away
            // when that handle is disposed.
            FileStream returnStream = new FileStream(temporaryFileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.DeleteOnClose);
            return new DisposeActionStream(returnStream, () =>
            {
                // Flushing first pushes buffered bytes to disk so the separate read handle uploads
                // every written byte.
                returnStream.Flush();
                using (FileStream fileStream = new FileStream(temporaryFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    GetStore().Upload(fileStream, GetItemPath(), GetLocation());
                }
            });
        }

        public Stream OpenReadWrite()
        {
            string temporaryFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".tmp");
            FileStream returnStream = new FileStream(temporaryFileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.DeleteOnClose);

            using (FileStream fileStream = new FileStream(temporaryFileName, FileMode.Open, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                using (Stream repositoryStream = GetStore().OpenRead(GetItemPath(), GetLocation()))
                {
                    repositoryStream.CopyTo(fileStream);
                }
            }

            // The caller edits the copied content through this handle. The DeleteOnClose handle
            // stays open meanwhile, so the file exists until the upload.
            FileStream uploadStream = new FileStream(temporaryFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete);

            return new DisposeActionStream(uploadStream, () =>
            {
                uploadStream.Flush();
                using (FileStream fileStream = new FileStream(temporaryFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    GetStore().Upload(fileStream, GetItemPath(), GetLocation());
                    // The owning handle is disposed only after the upload, so the temp file is
                    // deleted once its contents are sent.
                    returnStream.Dispose();
                }
            });
        }

        public DateTime LastWriteTime
        {
            get { return lastWriteTime; }
        }
    }
}
