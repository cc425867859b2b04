using System;
using System.Diagnostics;
using System.IO;
using Scheduling;

namespace Xml;

/// <summary>
/// The Python installed on the system, used by the script host on Linux where no Python is
/// bundled: the interpreter of the version the host is built for and its shared library.
/// </summary>
internal static class SystemPython
{
    /// <summary>
    /// The interpreter of the supported version found on PATH (then in the usual folders); null
    /// when none is installed.
    /// </summary>
    public static string FindExecutable(ILogSink logger)
    {
        string name = EmbeddedPythonInfo.GetPythonExecutable();
        string found = ExecutableLocator.FindOnPath(name);
        if (found == null)
        {
            foreach (string directory in new[] { "/usr/bin", "/usr/local/bin", "/opt/python/bin" })
            {
                string candidate = Path.Combine(directory, name);
                if (File.Exists(candidate))
                {
                    found = candidate;
                    break;
                }
            }
        }
        if (found == null)
        {
            logger?.LogErrorMessage("No system Python interpreter '" + name + "' was found on PATH.");
        }
        else
        {
            logger?.LogMessage("Using system Python interpreter '" + found + "'.");
        }
        return found;
    }

    /// <summary>
    /// The full path of the interpreter's shared library (libpython), asked from the interpreter
    /// itself; null when it cannot tell or the file is missing.
    /// </summary>
    public static string FindLibPython(string pythonExecutable, ILogSink logger)
    {
        const string script = "import os, sysconfig; print(os.path.join(sysconfig.get_config_var('LIBDIR') or '', sysconfig.get_config_var('LDLIBRARY') or ''))";
        ProcessStartInfo startInfo = new ProcessStartInfo(pythonExecutable, "-E -c \"" + script + "\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        try
        {
            using (Process python = Process.Start(startInfo))
            {
                string output = python.StandardOutput.ReadToEnd().Trim();
                string error = python.StandardError.ReadToEnd().Trim();
                if (!python.WaitForExit(30000) || python.ExitCode != 0)
                {
                    logger?.LogErrorMessage("Could not ask '" + pythonExecutable + "' for its library: " + error);
                    return null;
                }
                if (File.Exists(output))
                {
                    return output;
                }
                logger?.LogErrorMessage("The Python library '" + output + "' reported by '" + pythonExecutable + "' does not exist.");
                return null;
            }
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            logger?.LogErrorMessage("Could not start '" + pythonExecutable + "': " + ex.Message);
            return null;
        }
    }
}
