/*
 * Holds the fixed names and version strings of an embedded Python 3.12 runtime, and builds from
 * them its runtime folder, the interpreter name for the current platform and the library's
 * location.
 */
using System.Diagnostics.Contracts;

namespace Xml;


internal static class EmbeddedPythonInfo
{
    internal const string RuntimeFolder = "EmbeddedPython";
    internal const string PlatformVersion = "3.12.3-amd64";
    internal const string MajorMinorVersion = "3.12";
    internal const string FullVersion = "3.12.3";
    internal const string PythonLibrary = "python312.dll";
    internal const string PythonZipArchive = "python312.zip";

    internal static string GetRuntimeDirectory() => Path.Combine(RuntimeFolder, PlatformVersion);

    internal static string GetPythonExecutable()
    {
        if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
            return "python.exe";
        return "python3.12";
    }

    /// <summary>
    /// Searches only the top level of the given folder for a file named exactly python312.dll and
    /// returns the first path found, or null if there is none.
    /// </summary>
    [Pure]
    internal static string? FindPythonLibrary(string pythonFolderPath) =>
        Directory.GetFiles(pythonFolderPath, PythonLibrary).FirstOrDefault();
}
