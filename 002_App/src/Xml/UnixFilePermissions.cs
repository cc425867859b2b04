using System;
using System.Diagnostics;

namespace Xml;

/// <summary>
/// Adds permission bits to files and folders on Unix systems, where the runtime has no API for
/// it (File.SetUnixFileMode came with .NET 7): chmod does it with a symbolic mode such as "a+x".
/// </summary>
internal static class UnixFilePermissions
{
    /// <summary>
    /// Runs chmod with the symbolic mode on the path; throws IOException when chmod fails.
    /// </summary>
    public static void Add(string path, string symbolicMode)
    {
        if (string.IsNullOrEmpty(path))
        {
            throw new ArgumentNullException("path");
        }
        ProcessStartInfo startInfo = new ProcessStartInfo("chmod", symbolicMode + " \"" + path.Replace("\"", "\\\"") + "\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardError = true
        };
        using (Process chmod = Process.Start(startInfo))
        {
            string error = chmod.StandardError.ReadToEnd();
            chmod.WaitForExit();
            if (chmod.ExitCode != 0)
            {
                throw new System.IO.IOException(string.Format("chmod {0} '{1}' failed: {2}", symbolicMode, path, error.Trim()));
            }
        }
    }
}
