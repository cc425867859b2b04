/*
 * Maps the file store operations onto Azure Blob Storage. The first segment of location plus path
 * is treated as the container name and the remainder as the blob key. Each call splits its
 * arguments with SplitLocation and builds a new AzureBlobStore for that container from the stored
 * connection string.
 */
namespace Recording;

using System.Collections.Generic;
using System.IO;
using PeriodicStatistics;
using Support;

internal class AzureBlobFileStoreInstance : IFileStore
{
    private readonly string connectionString;
    public AzureBlobFileStoreInstance(string connectionString)
    {
        this.connectionString = connectionString;
    }

    private string GetConnectionString()
    {
        return connectionString;
    }

    private static void SplitLocation(string path, string location, bool isFolder, out string containerName, out string key)
    {
        // Location and path are joined and normalized as one key before splitting, so a normalized
        // 'A/B/C.txt' gives container 'A' and key 'B/C.txt'. If the key holds no '/', IndexOf
        // returns -1 and Substring throws.
        string fullKey = StringExtensions.ToS3Key(location + "/" + path, isFolder, false);
        int separatorIndex = fullKey.IndexOf('/');
        containerName = fullKey.Substring(0, separatorIndex);
        key = fullKey.Substring(separatorIndex + 1);
    }

    public void Upload(Stream stream, string path, string location)
    {
        SplitLocation(path, location, false, out var containerName, out var key);
        AzureBlobStore store = new AzureBlobStore(containerName, string.Empty, GetConnectionString());
        store.UploadBlob(stream, key);
    }

    public Stream OpenRead(string path, string location)
    {
        SplitLocation(path, location, false, out var containerName, out var key);
        AzureBlobStore store = new AzureBlobStore(containerName, string.Empty, GetConnectionString());
        return store.OpenBlob(key);
    }

    public IEnumerable<string> GetPathsForLocation(string location, bool includeSubfolders)
    {
        // The folder form of the location is split, and the part after the container becomes the
        // listing prefix. Returned keys are therefore relative to it and are produced lazily.
        SplitLocation(string.Empty, location, true, out var containerName, out var prefix);
        AzureBlobStore store = new AzureBlobStore(containerName, prefix, GetConnectionString());
        return store.ListKeys(includeSubfolders);
    }
}
