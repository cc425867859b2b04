/*
 * Defines two file store connectors for the host's add-in model, one for S3-compatible storage and
 * one for a local folder. Each definition declares its settings in DefineSchema, and
 * CreateInstance reads the configured values back by the same property names to build an
 * IFileStore. The S3 instance treats the first location segment as the bucket and hands each
 * operation to a fresh S3Store built with its shared ConnectionSettings. The local instance maps
 * location and path under one folder and checks the combined path before any file access.
 */
using Steps2;
namespace Recording;

using System;
using System.Collections.Generic;
using System.IO;
using Amazon;
using ComponentExtensions;
using PeriodicStatistics;
using Support;
using GalteZa.Extensions;
using StringExtensions = Support.StringExtensions;

/// <summary>
/// Describes the S3 connector to the host: its name, description, identifier and settings schema,
/// and how an instance is built from those settings.
/// </summary>
internal class S3FileStoreDefinition : IFileConnectorDefinition
{
    public string Name => "S3FileStore";
    public string Description => "Connect to an S3 compatible API.\nThe first folder specified in locations on this File Store will be the bucket name. For example [MyFileStore]/A/B/C.txt is a reference to the file keyed to B/C.txt inside bucket A.";

    public Guid UniqueID => S3FileStoreId;
    public byte[] Icon => null!;

    /// <summary>
    /// Collects the system name of every region the AWS SDK lists, in the SDK's order, as the
    /// choices for the Regional Endpoint list property.
    /// </summary>
    internal static string[] GetRegionNames()
    {
        List<string> regionNames = new List<string>();
        foreach (RegionEndpoint region in RegionEndpoint.EnumerableAllRegions)
        {
            regionNames.Add(region.SystemName);
        }
        return regionNames.ToArray();
    }

    /// <summary>
    /// Property names given here must match the keys read in CreateInstance. An empty string
    /// default means the option is unset, while the two booleans default to false and the port to
    /// 0.
    /// </summary>
    public void DefineSchema(ISchemaHolder schemaHolder)
    {
        IListAddInProperty regionalEndpoint = schemaHolder.Schema.AddListProperty("RegionalEndpoint", S3FileStoreDefinition.GetRegionNames());
        regionalEndpoint.DisplayName = "Regional Endpoint";
        regionalEndpoint.Description = "The region constant that determines the endpoint to use. If left blank will compute the region based on contextual values on the machine itself. Should not be set if 'Service URL' is set.";
        regionalEndpoint.DefaultValue = string.Empty;
        IStringAddInProperty serviceUrl = schemaHolder.Schema.AddStringProperty("ServiceUrl");
        serviceUrl.DisplayName = "Service URL";
        serviceUrl.Description = "The optional explicit S3 Service Url to use. Should be not set if 'Regional Endpoint' is set.";
        serviceUrl.DefaultValue = string.Empty;
        IStringAddInProperty proxyHost = schemaHolder.Schema.AddStringProperty("ProxyHost");
        proxyHost.DisplayName = "Proxy Host";
        proxyHost.Description = "Optional proxy server to use.";
        proxyHost.DefaultValue = string.Empty;
        // The port is a real-valued property, and CreateInstance converts it to an int.
        IRealAddInProperty proxyPort = schemaHolder.Schema.AddRealProperty("ProxyPort");
        proxyPort.DisplayName = "Proxy Port";
        proxyPort.Description = "Optional proxy server port to use.";
        proxyPort.DefaultValue = 0;
        IStringAddInProperty proxyBypassList = schemaHolder.Schema.AddStringProperty("ProxyBypassList");
        proxyBypassList.DisplayName = "Proxy Bypass List";
        proxyBypassList.Description = "JSON formatted array of regular expressions denoting the set of endpoints for which the configured 'Proxy Host' will be bypassed.";
        proxyBypassList.DefaultValue = string.Empty;
        IBooleanAddInProperty proxyBypassOnLocal = schemaHolder.Schema.AddBooleanProperty("ProxyBypassOnLocal");
        proxyBypassOnLocal.DisplayName = "Proxy Bypass On Local";
        proxyBypassOnLocal.Description = "If set true, requests to local addresses bypass the configured 'Proxy Host'.";
        proxyBypassOnLocal.DefaultValue = false;
        IStringAddInProperty accessKeyId = schemaHolder.Schema.AddStringProperty("AccessKeyId");
        accessKeyId.DisplayName = "Access Key ID";
        accessKeyId.Description = "Optional AWS Access Key ID. Should be specified if 'Secret Access Key' is specified. If not specified, S3 access will attempt to use IAM configured for the executing machine.";
        accessKeyId.DefaultValue = string.Empty;
        ICredentialAddInProperty secretAccessKey = schemaHolder.Schema.AddCredentialProperty("SecretAccessKey");
        secretAccessKey.DisplayName = "Secret Access Key";
        secretAccessKey.Description = "Optional AWS Secret Access Key. Should be specified if 'Access Key ID' is specified. If not specified, S3 access will attempt to use IAM configured for the executing machine.";
        secretAccessKey.DefaultValue = string.Empty;
        IBooleanAddInProperty forcePathStyle = schemaHolder.Schema.AddBooleanProperty("ForcePathStyle");
        forcePathStyle.DisplayName = "Force Path Style";
        forcePathStyle.Description = "When true, requests will always use path style addressing.";
        forcePathStyle.DefaultValue = false;
    }

    public S3FileStoreDefinition()
    {
    }

    /// <summary>
    /// Missing string values become null, so those options stay unset. A missing port becomes 0 and
    /// a missing boolean becomes false, because Convert.ToBoolean of null returns false. The port
    /// and booleans are therefore never left null on this path, unlike with
    /// ConnectionSettings.Parse.
    /// </summary>
    public IFileStore CreateInstance(IPropertyHolder propertyHolder)
    {
        ConnectionSettings settings = new ConnectionSettings();
        IAddInPropertyValue regionalEndpointValue = propertyHolder.Properties["RegionalEndpoint"];
        settings.SetRegionalEndpoint(regionalEndpointValue?.Value?.ToString());
        IAddInPropertyValue serviceUrlValue = propertyHolder.Properties["ServiceUrl"];
        settings.SetServiceUrl(serviceUrlValue?.Value?.ToString());
        IAddInPropertyValue proxyHostValue = propertyHolder.Properties["ProxyHost"];
        settings.SetProxyHost(proxyHostValue?.Value?.ToString());
        IAddInPropertyValue proxyPortValue = propertyHolder.Properties["ProxyPort"];
        object? proxyPort = proxyPortValue?.Value;
        if (proxyPort == null)
        {
            proxyPort = 0;
        }
        // Convert.ToInt32 on a double rounds to the nearest integer with ties to even, so 8080.0
        // gives 8080 and 0.5 gives 0.
        settings.SetProxyPort(Convert.ToInt32(proxyPort));
        IAddInPropertyValue proxyBypassListValue = propertyHolder.Properties["ProxyBypassList"];
        string? proxyBypassList = proxyBypassListValue?.Value?.ToString();
        // A blank list leaves ProxyBypassList null. Otherwise ParseBypassList accepts both the
        // JSON array form and the comma-separated form.
        if (proxyBypassList != null && !string.IsNullOrWhiteSpace(proxyBypassList))
        {
            settings.ProxyBypassList = ConnectionSettings.ParseBypassList(proxyBypassList);
        }
        IAddInPropertyValue proxyBypassOnLocalValue = propertyHolder.Properties["ProxyBypassOnLocal"];
        object? proxyBypassOnLocal = proxyBypassOnLocalValue?.Value;
        settings.SetProxyBypassOnLocal(Convert.ToBoolean(proxyBypassOnLocal));
        IAddInPropertyValue accessKeyIdValue = propertyHolder.Properties["AccessKeyId"];
        settings.SetAccessKeyId(accessKeyIdValue?.Value?.ToString());
        IAddInPropertyValue secretAccessKeyValue = propertyHolder.Properties["SecretAccessKey"];
        settings.SetSecretAccessKey(secretAccessKeyValue?.Value?.ToString());
        IAddInPropertyValue forcePathStyleValue = propertyHolder.Properties["ForcePathStyle"];
        object? forcePathStyle = forcePathStyleValue?.Value;
        settings.SetForcePathStyle(Convert.ToBoolean(forcePathStyle));
        return new S3FileStoreInstance(settings);
    }

    public static readonly Guid S3FileStoreId = new Guid("99536536-F391-4288-A033-70950F64FF44");
}

/// <summary>
/// Keeps one ConnectionSettings and passes it to every S3Store it builds, one store per call.
/// </summary>
internal class S3FileStoreInstance : IFileStore
{
    private readonly ConnectionSettings settings;

    public S3FileStoreInstance(ConnectionSettings settings)
    {
        this.settings = settings;
    }

    public ConnectionSettings GetSettings()
    {
        return settings;
    }

    /// <summary>
    /// Joins and normalizes location and path, then splits at the first '/', so a normalized
    /// 'A/B/C.txt' yields bucket 'A' and key 'B/C.txt'. A key without '/' makes Substring throw.
    /// </summary>
    private static void SplitLocation(string path, string location, bool isFolder, out string bucketName, out string key)
    {
        string fullKey = StringExtensions.ToS3Key(location + "/" + path, isFolder, false);
        int separatorIndex = fullKey.IndexOf('/');
        bucketName = fullKey.Substring(0, separatorIndex);
        key = fullKey.Substring(separatorIndex + 1);
    }

    public void Upload(Stream stream, string path, string location)
    {
        SplitLocation(path, location, false, out var bucketName, out var key);
        S3Store store = new S3Store(bucketName, string.Empty, GetSettings());
        store.Upload(stream, key);
    }

    public Stream OpenRead(string path, string location)
    {
        SplitLocation(path, location, false, out var bucketName, out var key);
        S3Store store = new S3Store(bucketName, string.Empty, GetSettings());
        return store.OpenStream(key);
    }

    public IEnumerable<string> GetPathsForLocation(string location, bool includeSubfolders)
    {
        // The part of the folder-form location after the bucket becomes the listing prefix, so
        // listed keys come back relative to it.
        SplitLocation(string.Empty, location, true, out var bucketName, out var prefix);
        S3Store store = new S3Store(bucketName, prefix, GetSettings());
        return store.ListKeys(includeSubfolders);
    }
}

/// <summary>
/// Configures a connector with a single property, the folder path, stored under the key 'Folder'.
/// </summary>
internal class LocalFileStoreDefinition : IFileConnectorDefinition
{
    public const string ImportFolderKey = "ImportScriptDataFolder";
    public const string ExportFolderKey = "ExportScriptDataFolder";
    public const string FolderKey = "Folder";

    public string Name => "LocalStorageFileStore";
    public string Description => "A references to a local directory.";

    public Guid UniqueID => LocalFileStoreId;
    public byte[] Icon => null!;

    public void DefineSchema(ISchemaHolder schemaHolder)
    {
        IFilesLocationAddInProperty folder = schemaHolder.Schema.AddFilesLocationProperty(LocalFileStoreDefinition.FolderKey);
        folder.DisplayName = LocalFileStoreDefinition.FolderKey;
        folder.Description = "The full path to the local folder.";
    }

    /// <summary>
    /// A missing folder value becomes an empty string, and Path.Combine then leaves every path
    /// relative to the process's current directory.
    /// </summary>
    public IFileStore CreateInstance(IPropertyHolder propertyHolder)
    {
        IAddInPropertyValue folderValue = propertyHolder.Properties[LocalFileStoreDefinition.FolderKey];
        string? folderPath = folderValue?.Value?.ToString();
        if (folderPath == null)
        {
            folderPath = string.Empty;
        }
        return new LocalFileStoreInstance(folderPath);
    }

    public static readonly Guid LocalFileStoreId = new Guid("466c7556-ede7-4fd7-8777-efe04f5a6553");
}

/// <summary>
/// Reads and writes files under folderPath. Every operation goes through ResolvePath, so an invalid
/// location or path throws InvalidOperationException before the file system is touched.
/// </summary>
internal class LocalFileStoreInstance : IFileStore
{
    private string folderPath;

    public LocalFileStoreInstance(string folderPath)
    {
        this.folderPath = folderPath;
    }

    public string GetFolderPath()
    {
        return folderPath;
    }

    internal void SetFolderPath(string value)
    {
        folderPath = value;
    }

    public void Upload(Stream stream, string path, string location)
    {
        string fullPath = ResolvePath(location, path);
        // Cutting the file name off the end keeps the directory with its trailing separator, so
        // '/data/in/a.csv' gives '/data/in/'. CreateDirectory builds every missing level.
        string directory = fullPath.Substring(0, fullPath.Length - Path.GetFileName(fullPath).Length);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        // FileMode.Create replaces any existing file. The copy starts at the stream's current
        // position, and the caller keeps ownership of the stream.
        using (FileStream fileStream = new FileStream(fullPath, FileMode.Create))
        {
            stream.CopyTo(fileStream);
        }
    }

    public Stream OpenRead(string path, string location)
    {
        string fullPath = ResolvePath(location, path);
        // A missing file is reported as InvalidOperationException with the full path. The caller
        // must dispose the returned stream.
        if (!File.Exists(fullPath))
        {
            throw new InvalidOperationException("File '" + fullPath + "' does not exist.");
        }
        return File.OpenRead(fullPath);
    }

    public IEnumerable<string> GetPathsForLocation(string location, bool includeSubfolders)
    {
        // Passing a null path makes ResolvePath resolve the location folder alone.
        string fullPath = ResolvePath(location, null!);
        if (!Directory.Exists(fullPath))
        {
            return Array.Empty<string>();
        }
        // Unlike the cloud stores, all paths are collected up front, and a missing folder returns
        // an empty array instead of throwing.
        string[] files = Directory.GetFiles(fullPath, "*", includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        for (int i = 0; i < files.Length; i++)
        {
            // Paths are made relative to the location folder using the platform separator: folder
            // '/data', location 'in' and file '/data/in/sub/a.csv' give 'sub/a.csv'.
            files[i] = Path.GetRelativePath(fullPath, files[i]);
        }
        return files;
    }

    /// <summary>
    /// Leading and trailing slashes are trimmed so Path.Combine does not treat location or path as
    /// rooted and drop the store folder. A combined path that is still rooted or climbs above the
    /// store folder fails PathNormalizer.IsRelativePath and is rejected.
    /// </summary>
    private string ResolvePath(string location, string path)
    {
        location = TrimSlashes(location);
        // With location '/in/' and path '\a.csv', both are trimmed to 'in' and 'a.csv', giving the
        // relative path 'in/a.csv' on a platform that uses '/'.
        string relativePath = path == null ? location : Path.Combine(location, TrimSlashes(path));
        string fullPath = Path.Combine(GetFolderPath(), relativePath);
        if (!PathNormalizer.IsRelativePath(relativePath, Path.DirectorySeparatorChar))
        {
            throw new InvalidOperationException("Relative path '" + relativePath + "' is invalid.");
        }
        // This second check matters only when the store folder is itself relative, because a
        // rooted full path skips it.
        if (!Path.IsPathRooted(fullPath) && !PathNormalizer.IsRelativePath(fullPath, Path.DirectorySeparatorChar))
        {
            throw new InvalidOperationException("Relative path '" + fullPath + "' is invalid.");
        }
        return fullPath;
    }

    /// <summary>
    /// Each trim removes a run of one slash kind, in this order, so '//a\' becomes 'a'.
    /// </summary>
    private static string TrimSlashes(string value)
    {
        return value.TrimStart('/').TrimStart('\\').TrimEnd('/').TrimEnd('\\');
    }
}
