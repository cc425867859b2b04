/*
 * Finds the bundled script host folder, decides whether to run it where it is or from a fresh
 * temporary copy, and resolves the Python home, interpreter and shared library used by that host.
 * The constructor does all discovery up front and throws InvalidOperationException if any required
 * piece is missing, so a constructed instance always has an existing interpreter path.
 * ResolveScriptHost and ResolveLogger store one instance of each per ServiceContainer.
 * PythonVenv.Create calls CreateVenv to build a project's .venv from these paths. Dispose removes
 * the temporary copy only.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ComponentExtensions;
using Constraints;
using Scheduling;
using Support;
using Visuals;

namespace Xml;

internal class ScriptHostSetup : IDisposable
{
    private readonly string scriptHostDirectory;

    private readonly string scriptHostExePath;

    private readonly string pythonHome;

    private readonly string runtimeDirectory;

    private readonly string pythonExePath;

    private readonly string libPythonPath;

    private readonly ILogSink sharedFolderLogger;

    private readonly ScriptContext executionContext;

    private readonly bool isTempDir;

    private readonly PathProbes installRegistry = new();

    /// <summary>
    /// Gets the shared folder process logger so that some actions can take place on the primary process, such as delete,
    /// where permissions allow
    /// </summary>
    public ILogSink GetLogger() => sharedFolderLogger;

    /// <summary>
    /// Initializes this instance of <see cref="ScriptHostSetup"/>, running the script host in place when allowed or else from a temporary copy
    /// </summary>
    public ScriptHostSetup(ILogSink sharedFolderProcessLogger, ScriptContext processContext)
    {
        sharedFolderLogger = sharedFolderProcessLogger;
        executionContext = processContext;
        string? processPath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
        string? directoryName = Path.GetDirectoryName(processPath);
        if (directoryName == null)
        {
            throw new InvalidOperationException("Cannot resolve directory for running process '" + processPath + "'");
        }

        // The search base is replaced by the directory of this assembly, so the candidate folders
        // below are looked up next to the assembly, not next to the process executable.
        directoryName = Path.GetDirectoryName(typeof(ScriptHostSetup).Assembly.Location);
        if (directoryName == null)
        {
            throw new InvalidOperationException("Cannot resolve directory for running process '" + processPath + "'");
        }

        // Candidates are tried in this order: ./DorvetecScriptHost, ./ScriptHost,
        // ../DorvetecScriptHost, ../ScriptHost.
        string path = Path.Combine(directoryName, "DorvetecScriptHost");
        if (!Directory.Exists(path))
        {
            path = Path.Combine(directoryName, "ScriptHost");
        }

        if (!Directory.Exists(path))
        {
            path = Path.GetFullPath(Path.Combine(directoryName, "..", "DorvetecScriptHost"));
        }

        if (!Directory.Exists(path))
        {
            path = Path.GetFullPath(Path.Combine(directoryName, "..", "ScriptHost"));
        }

        if (!Directory.Exists(path))
        {
            // The message names the first candidate and the last one tried, which is ../ScriptHost
            // when every lookup fails.
            throw new InvalidOperationException($"Could not find DorvetecScriptHost directory at '{Path.Combine(directoryName, "DorvetecScriptHost")}' or '{path}'.");
        }

        // Running in place needs both an AppContainer context and a passing CanRunInPlace check.
        // Any other case copies the host into a unique temp directory, and isTempDir records that
        // so Dispose deletes only the copy.
        if (processContext.UseAppContainer() && CanRunInPlace(Path.Combine(path, GetScriptHostExecutableName())))
        {
            GetLogger().LogMessage("Using script host from '" + path + "'");
            scriptHostDirectory = path;
            scriptHostExePath = Path.Combine(scriptHostDirectory, GetScriptHostExecutableName());
            isTempDir = false;
        }
        else
        {
            scriptHostDirectory = TempFolder.Default.CreateUniqueDirectory("scripthost-");
            GetLogger().LogMessage($"Using script host at '{scriptHostDirectory}' (copying from '{path}')...");
            try
            {
                DirectoryCopier.Copy(path, scriptHostDirectory);
            }
            catch (System.Exception ex)
            {
                GetLogger().LogErrorMessage($"Failed to copy script host from '{path}' to '{scriptHostDirectory}'. Exception: {ex}");
                // The exception is rethrown after logging, so construction fails and the partly
                // filled temp directory is left behind.
                throw;
            }

            GetLogger().LogMessage("Finished copying script host to '" + scriptHostDirectory + "'");
            scriptHostExePath = Path.Combine(scriptHostDirectory, GetScriptHostExecutableName());
            isTempDir = true;
        }

        pythonHome = string.Empty;
        // On Windows the embedded runtime folder inside the script host is the Python home. On
        // Linux it is the folder of the system interpreter found by SystemPython. If none is
        // found, pythonHome stays empty and the executable path below resolves against the current
        // working directory.
        if (PlatformInfo.IsWindows)
        {
            pythonHome = Path.Combine(scriptHostDirectory, EmbeddedPythonInfo.GetRuntimeDirectory());
        }
        else if (PlatformInfo.IsLinux)
        {
            string scriptHostResolveExePath = SystemPython.FindExecutable(GetLogger());
            if (!string.IsNullOrWhiteSpace(scriptHostResolveExePath))
            {
                pythonHome = Path.GetDirectoryName(scriptHostResolveExePath)!;
            }
        }
        else
        {
            throw new InvalidOperationException("OS '" + Environment.OSVersion.VersionString + "' is not supported for running Python");
        }

        runtimeDirectory = Path.Combine(scriptHostDirectory, EmbeddedPythonInfo.GetRuntimeDirectory());
        // This existence check is the point where a missing interpreter is reported, including on
        // Linux when no system Python was found.
        pythonExePath = Path.GetFullPath(Path.Combine(pythonHome, EmbeddedPythonInfo.GetPythonExecutable()));
        if (!File.Exists(pythonExePath))
        {
            throw new InvalidOperationException($"Could not find Python {"3.12"} interpreter executable {EmbeddedPythonInfo.GetPythonExecutable()} at '{pythonExePath}'.");
        }

        // Windows loads python312.dll from the Python home. On Linux this value is replaced with
        // whatever FindLibPython reports for the chosen interpreter, and an empty result throws.
        libPythonPath = Path.GetFullPath(Path.Combine(pythonHome, "python312.dll"));
        if (PlatformInfo.IsLinux)
        {
            libPythonPath = SystemPython.FindLibPython(pythonExePath, GetLogger());
            if (string.IsNullOrWhiteSpace(libPythonPath))
            {
                throw new InvalidOperationException("Could not resolve libpython");
            }
        }

        // Only a temporary copy is granted access here, as read-only (false) for both the
        // installer and the script host containers. The registry entries are added even where
        // Windows AppContainers are unsupported, so Linux code can still look up the same
        // locations.
        if (processContext.UseAppContainer() && !string.IsNullOrWhiteSpace(GetScriptHostDirectory()) && isTempDir)
        {
            if (PlatformInfo.IsWindowsAppContainerSupported)
            {
                ProcessLauncher.GrantAppContainerAccess("DorvetecPipInstaller3", (processContext.GetDebugLogging() ? sharedFolderProcessLogger : null), new[] { (GetScriptHostDirectory(), false) });
                ProcessLauncher.GrantAppContainerAccess("DorvetecScriptHost4", (processContext.GetDebugLogging() ? sharedFolderProcessLogger : null), new[] { (GetScriptHostDirectory(), false) });
            }

            GetInstallRegistry().Add("DorvetecPipInstaller3", new SearchLocation(GetScriptHostDirectory(), false));
            GetInstallRegistry().Add("DorvetecScriptHost4", new SearchLocation(GetScriptHostDirectory(), false));
        }
    }

    /// <summary>
    /// Gets the registry of directories the sandboxed processes have been given access to
    /// </summary>
    internal PathProbes GetInstallRegistry()
    {
        return installRegistry;
    }

    /// <summary>
    /// Returns the shared script host logger prefixed with "[PYTHON] ", creating it on first use.
    /// </summary>
    /// <param name="executionContext">Execution context that will be used in script.</param>
    /// <returns>The script host logger</returns>
    public static ILogSink ResolveLogger(ServiceContainer executionContext)
    {
        // The TraceLogger's debug flag is read once from the container's extension context when
        // the slot is first filled.
        return executionContext.GetOrCreateSlot<ILogSink>(ServiceContainer.ServiceSlot.Slot54, container => new TraceLogger("[PYTHON] ", ScriptContext.ForExtension(container).GetDebugLogging()));
    }

    /// <summary>
    /// Gets a shared instance of <see cref="ScriptHostSetup"/> for the given execution context, creating it on first use.
    /// </summary>
    /// <param name="executionContext">Execution context that will be used in script.</param>
    public static ScriptHostSetup ResolveScriptHost(ServiceContainer executionContext)
    {
        // The host is built with the logger from ResolveLogger, so the host and the script code of
        // one container share a single "[PYTHON] " logger.
        return executionContext.GetOrCreateSlot<ScriptHostSetup>(ServiceContainer.ServiceSlot.Slot51, container => new ScriptHostSetup(ResolveLogger(container), ScriptContext.ForExtension(container)));
    }

    /// <summary>
    /// Gets the Python home for the venv
    /// </summary>
    public string GetPythonHome() => pythonHome;

    /// <summary>
    /// The full path to the Python executable
    /// </summary>
    public string GetPythonExecutable() => pythonExePath;

    /// <summary>
    /// The full path to the python shared library file used by the executable
    /// </summary>
    public string GetLibPythonPath() => libPythonPath;

    /// <summary>
    /// The full path to the directory that contains all of the required and prepared script host assemblies
    /// </summary>
    public string GetScriptHostDirectory() => scriptHostDirectory;

    private static string GetScriptHostExecutableName()
    {
        if (PlatformInfo.IsLinux)
        {
            return "DorvetecScriptHost";
        }

        return "DorvetecScriptHost.exe";
    }

    /// <summary>
    /// The full path to the script host executable
    /// </summary>
    public string GetScriptHostExecutablePath() => scriptHostExePath;

    /// <summary>
    /// The Python version string that is used by the embedded interpreter (e.g. 3.12.3)
    /// </summary>
    public string GetPythonVersion() => "3.12.3";

    /// <summary>
    /// Creates a venv in the given directory.
    /// </summary>
    /// <param name="venvDir">The directory where the venv is located.</param>
    /// <param name="logger">The logger for operation.</param>
    public bool CreateVenv(string venvDir, ILogSink logger)
    {
        // Windows builds the venv by hand from embedded files. Every other platform runs the
        // interpreter's venv module, which on an unsupported OS never happens because the
        // constructor already threw.
        if (PlatformInfo.IsWindows)
        {
            return CreateVenvByCopying(venvDir);
        }

        return CreateVenvWithModule(venvDir, logger);
    }

    private bool CreateVenvByCopying(string venvDir)
    {
        // pyvenv.cfg points home at the embedded runtime and disables system site-packages.
        // PythonVenv.RunPip then starts the interpreter copied into Scripts below.
        File.WriteAllText(Path.Combine(venvDir, "pyvenv.cfg"), $"home = {GetPythonHome()}\r\ninclude-system-site-packages = false\r\nversion = {GetPythonVersion()}\r\nexecutable = {GetPythonExecutable()}");
        string path = Path.Combine(venvDir, "Lib", "site-packages");
        string path2 = Path.Combine(venvDir, "Scripts");
        string path3 = Path.Combine(venvDir, "Include");
        Directory.CreateDirectory(path);
        Directory.CreateDirectory(path2);
        Directory.CreateDirectory(path3);
        // Scripts receives the interpreter, its DLL, the zipped standard library and pip.pyz.
        // PythonVenv's constructor looks for Scripts/pip.pyz and, if it is found, runs pip by that
        // path instead of "-m pip".
        File.Copy(pythonExePath, Path.Combine(path2, EmbeddedPythonInfo.GetPythonExecutable()), overwrite: true);
        File.Copy(libPythonPath, Path.Combine(path2, "python312.dll"), overwrite: true);
        File.Copy(Path.Combine(pythonHome, "python312.zip"), Path.Combine(path2, "python312.zip"), overwrite: true);
        // pip.pyz is taken from one level above the runtime folder, and the Python stubs from two
        // levels above the Python home. The stubs go into site-packages so they can be imported.
        File.Copy(Path.Combine(runtimeDirectory, "..", "pip.pyz"), Path.Combine(path2, "pip.pyz"), overwrite: true);
        DirectoryCopier.Copy(Path.Combine(pythonHome, "..", "..", "PythonStubs"), path);
        return true;
    }

    /// <summary>
    /// Any failure, whether a nonzero exit code or an exception, returns false, and
    /// PythonVenv.Create then deletes the .venv folder and throws.
    /// </summary>
    private bool CreateVenvWithModule(string venvDir, ILogSink logger)
    {
        try
        {
            using Process process = Process.Start(new ProcessStartInfo
            {
                FileName = pythonExePath,
                Arguments = "-m venv \"" + venvDir + "\" --without-pip",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            })!;
            string end = process.StandardOutput.ReadToEnd();
            string end2 = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                logger.LogMessage("Successfully created venv at '" + venvDir + "'");
                string path = Path.Combine(venvDir, "Scripts");
                Directory.CreateDirectory(path);
                File.Copy(Path.Combine(runtimeDirectory, "..", "pip.pyz"), Path.Combine(path, "pip.pyz"), overwrite: true);
                return true;
            }

            logger.LogErrorMessage($"Failed to create venv at '{venvDir}'. Exit code: {process.ExitCode}. Error: {end2}. Output: {end}");
            return false;
        }
        catch (System.Exception ex)
        {
            logger.LogErrorMessage($"Failed to setup python venv. Exception: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Five attempts are made with a sleep after each failure. Tracing millisecondsTimeout gives
    /// sleeps of 50, 500, 1000, 2000 and 4000 ms, the last even after the final failed attempt. It
    /// returns true as soon as one Directory.Delete succeeds and never throws.
    /// </summary>
    private static bool DeleteDirSmart(string dir)
    {
        bool result = false;
        int millisecondsTimeout = 50;
        for (int i = 0; i < 5; i++)
        {
            try
            {
                Directory.Delete(dir, recursive: true);
                result = true;
                break;
            }
            catch
            {
            }

            Thread.Sleep(millisecondsTimeout);
            millisecondsTimeout = Math.Max(500, millisecondsTimeout * 2);
        }

        return result;
    }

    private static bool CanRunInPlace(string executablePath)
    {
        // On Linux, a path under /home, /root, /var/log, /run or /tmp forces a copy. Any other
        // path is accepted without running anything.
        if (PlatformInfo.IsLinux)
        {
            if (executablePath.StartsWith("/home") || executablePath.StartsWith("/root") || executablePath.StartsWith("/var/log") || executablePath.StartsWith("/run") || executablePath.StartsWith("/tmp"))
            {
                return false;
            }

            return true;
        }

        // On Windows the host is started with --verify inside the DorvetecScriptHost4 container.
        // It counts as runnable only if it exits within 30 seconds and its output contains
        // "EXECUTION VERIFIED". A timeout, an exception or no AppContainer support returns false,
        // which leads to the copy path.
        PlatformInfo.Refresh();
        if (PlatformInfo.IsWindowsAppContainerSupported)
        {
            try
            {
                OutputCapture windowsShellProcessLogger = new OutputCapture(null);
                using (AppContainerProcess val = ProcessLauncher.StartInAppContainer(executablePath, "\"" + executablePath + "\" --verify", false, windowsShellProcessLogger, null, "DorvetecScriptHost4", false))
                {
                    if (!val.WaitForExit(TimeSpan.FromSeconds(30.0)))
                    {
                        System.Diagnostics.Trace.WriteLine("Timeout waiting for script host verification process to exit");
                        return false;
                    }
                }

                if (windowsShellProcessLogger.InfoText.Contains("EXECUTION VERIFIED"))
                {
                    return true;
                }
            }
            catch
            {
            }
        }

        return false;
    }

    /// <summary>
    /// Deletes the temporary copy of the script host, if one was made.
    /// </summary>
    public void Dispose()
    {
        // An in-place script host is never deleted. A failed delete is only logged, and only when
        // debug logging is on; nothing is thrown.
        if (string.IsNullOrWhiteSpace(scriptHostDirectory) || !isTempDir)
        {
            return;
        }

        if (executionContext.GetDebugLogging())
        {
            GetLogger().LogMessage("Deleting script host path at '" + scriptHostDirectory + "'...");
        }

        bool flag = DeleteDirSmart(scriptHostDirectory);
        if (executionContext.GetDebugLogging())
        {
            if (flag)
            {
                GetLogger().LogMessage("Successfully deleted script host path at '" + scriptHostDirectory + "'");
            }
            else
            {
                GetLogger().LogErrorMessage("Failed to delete script host path at '" + scriptHostDirectory + "'");
            }
        }
    }
}
