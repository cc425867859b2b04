/*
 * Reads, writes and lists blobs in one Azure Blob Storage container, with every key placed under a
 * fixed prefix. The container name, prefix and connection string are fixed at construction and
 * shared by all calls. Each of the three storage operations builds its own BlobServiceClient from
 * them with the same client options, so no client is kept between calls. Single blobs are
 * addressed through ResolveKey, and listing uses a folder-form prefix.
 */
namespace PeriodicStatistics;

using System.Collections.Generic;
using System.IO;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Support;

internal class AzureBlobStore
{
    private BlobClientOptions clientOptions;
    private readonly string containerName;
    private readonly string prefix;
    private readonly string connectionString;
    public AzureBlobStore(string containerName, string prefix, string connectionString)
    {
        this.containerName = containerName;
        this.prefix = prefix;
        this.connectionString = connectionString;
        // The options pin one fixed Blob service version for every client this instance creates.
        clientOptions = new BlobClientOptions(BlobClientOptions.ServiceVersion.V2025_11_05);
    }

    private string GetContainerName()
    {
        return containerName;
    }

    private string GetPrefix()
    {
        return prefix;
    }

    private string GetConnectionString()
    {
        return connectionString;
    }

    internal Stream OpenBlob(string key)
    {
        // Passing false for allowModifications ties the stream to the blob as it was when opened,
        // so a change made during the read causes an error instead of streaming the new content.
        return new BlobServiceClient(GetConnectionString(), clientOptions).GetBlobContainerClient(GetContainerName()).GetBlobClient(ResolveKey(key)).OpenRead(new BlobOpenReadOptions(false));
    }

    internal string ResolveKey(string key)
    {
        // The prefix and key are joined with a slash before ToS3Key normalizes them, so callers
        // pass keys relative to the prefix.
        return StringExtensions.ToS3Key(GetPrefix() + "/" + key, false, false);
    }

    internal void UploadBlob(Stream stream, string key)
    {
        BlobContainerClient container = new BlobServiceClient(GetConnectionString(), clientOptions).GetBlobContainerClient(GetContainerName());
        // The container is created on first use, and Upload(stream, true) then overwrites any blob
        // already stored at the key.
        if (!container.Exists().Value)
        {
            container.Create();
        }
        container.GetBlobClient(ResolveKey(key)).Upload(stream, true);
    }

    internal IEnumerable<string> ListKeys(bool includeSubfolders)
    {
        BlobContainerClient container = new BlobServiceClient(GetConnectionString(), clientOptions).GetBlobContainerClient(GetContainerName());
        string keyPrefix = StringExtensions.ToS3Key(GetPrefix(), true, true);
        using IEnumerator<BlobItem> blobs = container.GetBlobs(new GetBlobsOptions { Prefix = keyPrefix }).GetEnumerator();
        while (blobs.MoveNext())
        {
            // The service returns only names that begin with keyPrefix, so cutting its length
            // leaves a key relative to the prefix. For a keyPrefix of 'reports/', the blob
            // 'reports/x/b.csv' becomes 'x/b.csv'.
            string key = blobs.Current.Name.Substring(keyPrefix.Length);
            if (!includeSubfolders)
            {
                // Without subfolders, any relative key that still holds a slash lies deeper and is
                // skipped: 'a.csv' is yielded, 'x/b.csv' is not.
                if (key.Contains("/"))
                {
                    continue;
                }
            }
            yield return key;
        }
    }
}
