/*
 * Reads, writes and lists objects under a root key prefix in one S3 bucket named by fileStoreName.
 * Every operation builds a fresh AmazonS3Client from ConnectionSettings through CreateClient, and
 * caller keys are joined to the root key by GetFullKey. Upload first calls EnsureBucket, which
 * checks for the bucket and tries to create it, remembering the outcome in bucketExists. A
 * successful OpenStream also marks the bucket as present. The asynchronous SDK calls run on the
 * thread pool and are waited on synchronously, so callers see a blocking API.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.S3.Util;
using GalteZa;

namespace PeriodicStatistics
{
    class S3Store
    {
        #region Instance fields

        private readonly string fileStoreName;
        private readonly string rootObjectKey;
        private readonly ConnectionSettings parameters;
        /// <summary>
        /// Null until a bucket check or a successful open; once true, EnsureBucket makes no further
        /// request.
        /// </summary>
        private bool? bucketExists;
        
        #endregion

        #region Ctor / public interface

        public S3Store(string fileStoreName, string rootObjectKey, ConnectionSettings parameters)
        {
            this.fileStoreName = fileStoreName;
            this.rootObjectKey = rootObjectKey;
            this.parameters = parameters;
        }
        
        private string GetFileStoreName()
        {
            return fileStoreName;
        }

        private string GetRootObjectKey()
        {
            return rootObjectKey;
        }
        
        private ConnectionSettings GetParameters()
        {
            return parameters;
        }

        #endregion


        /// <summary>
        /// Settings are copied onto the config only when they are set, so anything left unset keeps
        /// the SDK default.
        /// </summary>
        private AmazonS3Client CreateClient()
        {
            AmazonS3Config config = new AmazonS3Config();
            var parameters = GetParameters();

            if (!string.IsNullOrWhiteSpace(parameters.GetRegionalEndpoint()))
            {
                config.RegionEndpoint = FindRegion(parameters.GetRegionalEndpoint());
            }

            if (!string.IsNullOrWhiteSpace(parameters.GetServiceUrl()))
            {
                config.ServiceURL = parameters.GetServiceUrl();
            }

            if (parameters.GetForcePathStyle().HasValue)
            {
                config.ForcePathStyle = parameters.GetForcePathStyle().Value;
            }

            // A proxy is configured only when a host is given and the port is set and non-zero;
            // its address is the host and port joined by a colon.
            if (!string.IsNullOrWhiteSpace(parameters.GetProxyHost())
                && parameters.GetProxyPort().HasValue && parameters.GetProxyPort().Value != 0)
            {
                config.SetWebProxy(
                    new System.Net.WebProxy
                    {
                        Address = new Uri($"{parameters.GetProxyHost()}:{parameters.GetProxyPort().Value}"),
                        BypassList = parameters.ProxyBypassList,
                        BypassProxyOnLocal = parameters.GetProxyBypassOnLocal() ?? false,
                    });
            }

            // Explicit keys are used only when both the key id and the secret are non-blank;
            // otherwise the client resolves credentials through the SDK's default lookup.
            if (!string.IsNullOrWhiteSpace(parameters.GetAccessKeyId()) && !string.IsNullOrWhiteSpace(parameters.GetSecretAccessKey()))
            {
                var credentials = new BasicAWSCredentials(
                    parameters.GetAccessKeyId(),
                    parameters.GetSecretAccessKey());

                return new AmazonS3Client(credentials, config);
            }

            return new AmazonS3Client(config);
        }

        /// <summary>
        /// Joins root and object key with a slash before converting, so root "stats" and key
        /// "daily/a.csv" give ToS3Key the string "stats/daily/a.csv".
        /// </summary>
        internal string GetFullKey(string objectKey)
        {
            return Support.StringExtensions.ToS3Key($"{GetRootObjectKey()}/{objectKey}", false, true);
        }

        internal Stream OpenStream(string objectKey)
        {
            var client = CreateClient();
            var transferUtility = new TransferUtility(client);
            var read = transferUtility.OpenStream(GetFileStoreName(), GetFullKey(objectKey));
            // Opening succeeded, so the bucket is known to exist and a later EnsureBucket makes no
            // request.
            bucketExists = true;
            // The client and transfer utility are not disposed here; the action given to the
            // wrapper disposes both, so they stay alive while the caller reads the stream.
            return new ComponentExtensions.DisposeActionStream(read, () =>
            {
                transferUtility.Dispose();
                client.Dispose();
            });
        }

        private void EnsureBucket()
        {
            if (bucketExists ?? false)
            {
                return;
            }

            using (var client = CreateClient())
            {
                // Task.Run keeps the awaits off the caller's synchronization context while this
                // thread blocks for the result.
                System.Threading.Tasks.Task.Run(() => EnsureBucketAsync(client)).GetAwaiter().GetResult();

                // EnsureBucketAsync traces rather than throws when creation fails, so the flag
                // becomes true after any completed attempt and the check is not repeated by this
                // instance.
                bucketExists = true;
            }
        }
        internal void Upload(Stream data, string key)
        {
            // The bucket check or creation happens before the first upload; later uploads rely on
            // the cached bucketExists.
            EnsureBucket();

            using (var client = CreateClient())
            using (var transferUtility = new TransferUtility(client))
            {
                transferUtility.Upload(data, GetFileStoreName(), GetFullKey(key));
            }
        }

        /// <summary>
        /// Nothing is requested until enumeration starts. Then every key under the root prefix is
        /// fetched into memory before the first one is yielded, and the client is disposed when
        /// enumeration ends.
        /// </summary>
        internal IEnumerable<string> ListKeys(bool includeSubdirectories)
        {
            using (var client = CreateClient())
            {
                var prefix = Support.StringExtensions.ToS3Key(GetRootObjectKey(), true, true);

                var resultKeys = System.Threading.Tasks.Task.Run(
                    () => ListObjectKeysAsync(client, GetFileStoreName(), prefix)).GetAwaiter().GetResult();

                foreach (var key in resultKeys)
                {
                    // With prefix "stats/", the key "stats/daily/a.csv" becomes "daily/a.csv"; it
                    // still contains a slash, so it is skipped unless includeSubdirectories is
                    // true.
                    var newKey = key.Substring(prefix.Length);

                    if (!includeSubdirectories && newKey.Contains("/"))
                    {
                        continue;
                    }

                    yield return Support.StringExtensions.UnescapeBangHex(newKey);
                }
            }
        }

        /// <summary>
        /// Any error from the existence check counts as a missing bucket, and a failed PutBucket is
        /// only traced, so neither call makes this method throw.
        /// </summary>
        private async System.Threading.Tasks.Task EnsureBucketAsync(AmazonS3Client client)
        {
            var doesExist = false;
            try
            {
                doesExist = await AmazonS3Util.DoesS3BucketExistV2Async(client, GetFileStoreName());
            }
            catch
            {
                doesExist = false;
            }

            if (!doesExist)
            {
                try
                {
                    await client.PutBucketAsync(GetFileStoreName());
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"Failed to create bucket '{GetFileStoreName()}'. Message: {e.Message}");
                }
            }
        }
        /// <summary>
        /// Collects keys page by page, at most 1000 per request, carrying each response's
        /// continuation token into the next request.
        /// </summary>
        private static async System.Threading.Tasks.Task<List<string>> ListObjectKeysAsync(AmazonS3Client client, string bucketName, string fileStoreRoot)
        {
            var resultKeys = new List<string>();

            var request = new ListObjectsV2Request
            {
                BucketName = bucketName,
                Prefix = fileStoreRoot,
                MaxKeys = 1000
            };

            ListObjectsV2Response response = null;
            do
            {
                response = await client.ListObjectsV2Async(request);

                if (response.S3Objects != null)
                {
                    foreach (var item in response.S3Objects)
                    {
                        resultKeys.Add(item.Key);
                    }
                }

                // The loop goes on while IsTruncated is true or null and stops only when it is
                // false, which marks the last page.
                request.ContinuationToken = response.NextContinuationToken;
            }
            while (response == null || response.IsTruncated != false);

            return resultKeys;
        }

        /// <summary>
        /// Compares the setting exactly against each region's SystemName, such as "us-east-1"; an
        /// unmatched name yields null.
        /// </summary>
        private static RegionEndpoint FindRegion(string systemName)
        {
            foreach (var item in RegionEndpoint.EnumerableAllRegions)
            {
                if (systemName == item.SystemName)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
