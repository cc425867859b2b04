using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Xml;

internal class PathProbes
{
    public PathProbes()
    {
    }

    private readonly object syncRoot = new object();
    private readonly Dictionary<string, List<SearchLocation>> entries = new Dictionary<string, List<SearchLocation>>();
    // Common dotnet roots locations.
    private static readonly string[] dotnetRoots = new[] { "/usr/share/dotnet", "/usr/local/share/dotnet" };
    private const string InstallLocationFile = "/etc/dotnet/install_location";
    /// <summary>
    /// Static initializers run in declaration order, so dotnetRoots must stay above this line or
    /// CreateLibraryPaths would see null. Each set probes the filesystem once per process, and
    /// later changes on disk are not seen.
    /// </summary>
    private static readonly SearchLocation[] libraryPaths = CreateLibraryPaths();
    private static readonly SearchLocation[] zoneInfoPaths = CreateZoneInfoPaths();
    private static readonly SearchLocation[] certificatePaths = CreateCertificatePaths();

    /// <summary>
    /// Read-only paths that include the shared libraries, /dev/urandom and a dotnet root.
    /// </summary>
    public static SearchLocation[] GetLibraryPaths()
    {
        return libraryPaths;
    }

    /// <summary>
    /// Read-only paths that include the shared libraries, Python and the timezone info.
    /// </summary>
    public static SearchLocation[] GetZoneInfoPaths()
    {
        return zoneInfoPaths;
    }

    /// <summary>
    /// Read-only paths such as resolv.conf and the certificate folders.
    /// </summary>
    public static SearchLocation[] GetCertificatePaths()
    {
        return certificatePaths;
    }

    /// <summary>
    /// Empty locations adds nothing and creates no key.
    /// </summary>
    public void AddAll(string key, params SearchLocation[] locations)
    {
        foreach (var item in locations) {
            this.Add(key, item);
        }
    }

    public void Add(string key, SearchLocation location)
    {
        List<SearchLocation> list;
        // The list is created and added to under the lock, so concurrent calls for one key share a
        // single list and never race with each other or with Lookup's copy.
        lock (syncRoot) {
            if (!entries.TryGetValue(key, out list)) {
                list = new List<SearchLocation>();
                entries[key] = list;
            }

            list.Add(location);
        }
    }

    public static IEnumerable<SearchLocation> Lookup(string key, params PathProbes[] probes)
    {
        var all = new List<SearchLocation>();

        foreach (var dp in probes) {
            // Each registry's own lock is held only while its list is copied, so registries are
            // never locked together.
            lock (dp.syncRoot) {
                if (dp.entries.TryGetValue(key, out var comp)) {
                    all.AddRange(comp);
                }
            }
        }

        // Entries from every registry are grouped by GetDirectoryName(), and the merged entry gets GetReadWrite() true if
        // any entry in its group has it. For example, the same key held false in one registry and
        // true in another yields one entry marked true.
        return all.GroupBy(x => x.GetDirectoryName())
           .Select(x => new SearchLocation(x.Key, x.Any(y => y.GetReadWrite())));
    }

    private static SearchLocation[] CreateLibraryPaths()
    {
        string? installLocation = null;

        if (File.Exists(InstallLocationFile)) {
            // overwrite default output location if not empty.
            var locations = File.ReadAllLines(InstallLocationFile);
            // Only the first line counts. It is used only when it is not blank and names an
            // existing directory; otherwise the default roots are probed.
            if (locations.Length > 0 && !string.IsNullOrWhiteSpace(locations[0]) && Directory.Exists(locations[0])) {
                installLocation = locations[0];
            }
        }

        var response = new List<SearchLocation> {
            new("/lib", false),
            new("/lib64", false),
            new("/usr/lib", false),
            new("/dev/urandom", false),
        };

        // A custom install location replaces the default roots entirely rather than adding to
        // them.
        if (installLocation != null) {
            // Provide a read-only view of /etc/dotnet, plus the custom install location
            response.Add(new SearchLocation("/etc/dotnet", false));
            response.Add(new SearchLocation(installLocation, false));
        } else {
            // Only the first existing root is added, so at most one default root is exposed.
            foreach (var root in dotnetRoots) {
                if (Directory.Exists(root)) {
                    response.Add(new SearchLocation(root, false));
                    break;
                }
            }
        }

        return response.ToArray();
    }

    private static SearchLocation[] CreateZoneInfoPaths()
    {
        List<SearchLocation> paths;
        paths = new List<SearchLocation> {
            new("/lib", false),
            new("/lib64", false),
            new("/usr/lib", false),
            new("/usr/local/lib", false),
            new("/usr/bin/python3", false),
            new("/usr/bin/python3.12", false),
            new("/dev/urandom", false),
        };

        // Python requires the timezone info.
        if (Directory.Exists("/usr/share/zoneinfo")) {
            paths.Add(new SearchLocation("/usr/share/zoneinfo", false));
        }

        // The time zone entries are added only when present, so the set may lack them.
        if (File.Exists("/etc/localtime")) {
            paths.Add(new SearchLocation("/etc/localtime", false));
        }

        return paths.ToArray();
    }

    private static SearchLocation[] CreateCertificatePaths()
    {
        List<SearchLocation> paths = new List<SearchLocation>();

        // Every entry here is optional; on a host with none of these files the set is empty.
        if (File.Exists("/etc/resolv.conf")) {
            paths.Add(new SearchLocation("/etc/resolv.conf", false));
        }

        // ARCH has certs under /etc/ssl, red hat has certs under /etc/pki/tls.
        // Mount all certs to the sandbox to support SSL/TLS handshake.
        if (Directory.Exists("/etc/ssl")) {
            paths.Add(new SearchLocation("/etc/ssl", false));
        }

        if (Directory.Exists("/etc/pki/tls")) {
            paths.Add(new SearchLocation("/etc/pki/tls", false));
        }

        return paths.ToArray();
    }
}
