using System;
using System.IO;

namespace Xml;

/// <summary>
/// Finds programs the way a shell does: the folders of the PATH variable, in order.
/// </summary>
internal static class ExecutableLocator
{
    /// <summary>
    /// The full path of the first file with the name in a folder of PATH (".exe" is also tried on
    /// Windows); null when there is none.
    /// </summary>
    public static string FindOnPath(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        if (Path.IsPathRooted(name))
        {
            return File.Exists(name) ? name : null;
        }
        string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        foreach (string directory in path.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
        {
            try
            {
                string candidate = Path.Combine(directory.Trim('"'), name);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
                if (PlatformInfo.IsWindows && !name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && File.Exists(candidate + ".exe"))
                {
                    return candidate + ".exe";
                }
            }
            catch (ArgumentException)
            {
                // A folder of PATH with characters a path may not hold is skipped.
            }
        }
        return null;
    }
}
