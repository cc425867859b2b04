using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Buffers;
using Expressions2;
using Localization;
using Scheduling;
using DorvetecScriptHostContracts;
using Storage;
using Support;
using Visuals;

namespace Xml;

/// <summary>
/// Manages the project's .venv together with a temporary folder for the script host. It grants
/// sandbox access to both, runs pip into the venv and creates script runners.
/// </summary>
internal class PythonVenv : IDisposable
{

    private readonly ObjectDefinition parentObjDef;

    private readonly ScriptHostSetup scriptHostRunner;

    private readonly string baseDirectory;

    private readonly ScriptContext scriptHostExecutionContext;
    
    private readonly ILogSink scriptHostLogger;

    private readonly TempFolder.TempFolderScope scriptHostTempDir;

    private readonly string pipCommand;

    private VmHostManager? linuxSupport;

    private readonly object linuxSupportLock = new();

    private readonly PathProbes installRegistry = new();

    private static readonly object WarnNetworkAccessNotificationId = new();

    /// <summary>
    /// The name of the Python venv directory that will be created in the root directory
    /// of each extension project.
    /// </summary>
    public const string VenvDirectoryName = ".venv";

    /// <summary>
    /// The name of an environment variable that users can set to specify a certificate for pip; the file is copied into the project's .pip folder.
    /// </summary>
    public const string PipCertVariable = "PIP_CERT";

    /// <summary>
    /// The name of an environment variable that users can set to specify a pip config file; the file is copied into the project's .pip folder.
    /// </summary>
    public const string PipConfigFileVariable = "PIP_CONFIG_FILE";

    /// <summary>
    /// A source code comment that can be added somewhere as a single line in the source code to indicate that the extension requires network access at build time.
    /// </summary>
    public const string NetworkAccessOption = "#option networkAccess";

    /// <summary>
    /// A reference to the parent object definition containing the script to be run
    /// </summary>
    internal ObjectDefinition Project => parentObjDef;

    /// <summary>
    /// Gets the script host to use for setup and execution of scripts
    /// </summary>
    internal ScriptHostSetup GetScriptHost() => scriptHostRunner;

    /// <summary>
    /// Gets the root directory of the project that holds the venv
    /// </summary>
    internal string GetBaseDirectory() => baseDirectory;

    /// <summary>
    /// Gets the execution context to use for all script host operations
    /// </summary>
    internal ScriptContext GetOptions() => scriptHostExecutionContext;

    internal ILogSink GetLogger() => scriptHostLogger;

    private TempFolder.TempFolderScope GetTempScope() => scriptHostTempDir;

    internal PathProbes GetInstallRegistry() => installRegistry;

    public static string GetRequirementsFileName()
    {
        if (!PlatformInfo.IsWindows)
        {
            return "pip.conf";
        }
        return "pip.ini";
    }

    /// <summary>
    /// Initializes this instance of <see cref="PythonVenv"/> with the given script host.
    /// </summary>
    /// <param name="parentObjDef">A reference to the parent object definition containing the script to be run</param>
    /// <param name="baseDirectory">A path to the root directory of the project that holds the venv</param>
    /// <param name="scriptHostRunner">Script host to use with this instance</param>
    /// <param name="scriptHostExecutionContext">Execution context to use for this instance</param>
    /// <param name="scriptHostLogger">A logger to use for all script host operations</param>
    protected PythonVenv(ObjectDefinition parentObjDef, string baseDirectory, ScriptHostSetup scriptHostRunner, ScriptContext scriptHostExecutionContext, ILogSink scriptHostLogger)
    {
        this.parentObjDef = parentObjDef;
        this.baseDirectory = baseDirectory;
        this.scriptHostRunner = scriptHostRunner;
        this.scriptHostExecutionContext = scriptHostExecutionContext;
        this.scriptHostLogger = scriptHostLogger;
        // By default pip runs as a module of the interpreter. If the venv has a pip.pyz in
        // Scripts, its quoted path is used instead, so a path containing spaces survives.
        pipCommand = "-m pip";
        // This depends on baseDirectory already being assigned, because GetVenvRoot builds on it.
        string pipExePath = GetScriptsPath("pip.pyz");
        if (File.Exists(pipExePath))
        {
            pipCommand = "\"" + pipExePath + "\"";
        }

        // The .pip folder holds copies of the user's cert and config files, so they sit inside the
        // project directory that the sandbox is granted access to.
        Directory.CreateDirectory(Path.Combine(baseDirectory, ".pip"));
        string? pipCertFilePath = Environment.GetEnvironmentVariable(PipCertVariable);
        if (pipCertFilePath is not (null or ""))
        {
            try
            {
                string newPipCertFilePath = Path.Combine(baseDirectory, ".pip", Path.GetFileName(pipCertFilePath));
                // File.Copy overwrites an existing copy, and is skipped when the variable already
                // names the copy. Only UnauthorizedAccessException is caught and logged.
                if (!string.Equals(Path.GetFullPath(pipCertFilePath), Path.GetFullPath(newPipCertFilePath), StringComparison.Ordinal))
                {
                    File.Copy(pipCertFilePath, newPipCertFilePath, true);
                }
                // This changes the variable for the whole process, so later child processes such
                // as pip read the copy.
                Environment.SetEnvironmentVariable(PipCertVariable, newPipCertFilePath);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                scriptHostLogger.LogErrorMessage($"Failed to copy pip cert file to app container: {ex}");
            }
        }

        string? pipConfigFilePath = Environment.GetEnvironmentVariable(PipConfigFileVariable);
        if (pipConfigFilePath is not (null or ""))
        {
            try
            {
                string newPipConfigFilePath = Path.Combine(baseDirectory, ".pip", Path.GetFileName(pipConfigFilePath));
                if (!string.Equals(Path.GetFullPath(pipConfigFilePath), Path.GetFullPath(newPipConfigFilePath), StringComparison.Ordinal))
                {
                    File.Copy(pipConfigFilePath, newPipConfigFilePath, true);
                }
                Environment.SetEnvironmentVariable(PipConfigFileVariable, newPipConfigFilePath);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                scriptHostLogger.LogErrorMessage($"Failed to copy pip config file to app container: {ex}");
            }
        }

        // The project directory gets read-write access for the pip installer container. The
        // registry records the same grant on every platform, not only where AppContainer is
        // supported.
        if (scriptHostExecutionContext.UseAppContainer() && !string.IsNullOrWhiteSpace(GetBaseDirectory()))
        {
            if (PlatformInfo.IsWindowsAppContainerSupported)
            {
                ProcessLauncher.GrantAppContainerAccess("DorvetecPipInstaller3", (scriptHostExecutionContext.GetDebugLogging() ? GetLogger() : null), new[] { (GetBaseDirectory(), true) });
            }

            GetInstallRegistry().Add("DorvetecPipInstaller3", new SearchLocation(GetBaseDirectory(), true));
        }

        // A per-instance temporary folder for the script host, granted read-write to the script
        // host container just below.
        scriptHostTempDir = TempFolder.Default.CreateScope(null);
        if (PlatformInfo.IsWindowsAppContainerSupported)
        {
            ProcessLauncher.GrantAppContainerAccess("DorvetecScriptHost4", (scriptHostExecutionContext.GetDebugLogging() ? GetLogger() : null), new[] { (GetTempScope().FolderPath, true) });
        }

        GetInstallRegistry().Add("DorvetecScriptHost4", new SearchLocation(GetTempScope().FolderPath, true));
    }

    /// <summary>
    /// Gets the full path to the given subpath within this instance's temporary folder, creating it if needed
    /// </summary>
    /// <param name="dirNames">Path elements to append together and resolve to a full directory name</param>
    /// <returns>A resolved path to the given subpath</returns>
    public string GetVenvPath(params string[] dirNames)
    {
        // For dirNames {"a", "b"} the result is "<temp>/a/b". All missing levels are created.
        string text = Path.Combine(dirNames.Prepend(GetTempScope().FolderPath).ToArray());
        Directory.CreateDirectory(text);
        if (PlatformInfo.IsLinux)
        {
            // On Linux every level added under the temp root gets read and write access for user,
            // group and other; here that is "<temp>/a" and then "<temp>/a/b". The temp root itself
            // is left unchanged.
            for (int i = 0; i < dirNames.Length; i++)
            {
                List<string> list = new List<string> { GetTempScope().FolderPath };
                list.AddRange(dirNames.Take(i + 1));
                string text2 = Path.Combine(list.ToArray());
                UnixFilePermissions.Add(text2, "ugo+rw");
            }
        }

        return text;
    }

    /// <summary>
    /// Returns the Linux host manager for this object, creating it on demand if one hasn't already been created.
    /// </summary>
    [SupportedOSPlatform("linux")]
    internal VmHostManager GetLinuxSupport()
    {
        // Double-checked locking, so concurrent callers share a single VmHostManager.
        if (linuxSupport == null)
        {
            lock (linuxSupportLock)
            {
                if (linuxSupport == null)
                {
                    linuxSupport = new VmHostManager(this);
                }
            }
        }

        return linuxSupport;
    }

    /// <summary>
    /// Get the full path for the given file name based on the file's location within the venv scripts folder
    /// </summary>
    /// <param name="name">The filename of the file.</param>
    /// <returns>A resolved path to the given file</returns>
    private string GetScriptsPath(string name)
    {
        // This always looks under "Scripts", on every platform; RunPip switches to "bin" for the
        // interpreter on Linux.
        return Path.GetFullPath(Path.Combine(GetVenvRoot(), "Scripts", name));
    }

    private static string GetVSCodeLaunchSettings(ScriptContext proj)
    {

        // The $$ raw string keeps single braces as literal JSON and interpolates only {{...}}. The
        // attach port is the same ScriptHostDebugPort that CreateScriptRunner passes to the engine
        // when debugging is enabled.
        return $$"""
               {
                 "version": "0.2.0",
                 "configurations": [

                   {
                     "name": "Dorvetec Python Debugger: Remote Attach",
                     "type": "debugpy",
                     "request": "attach",
                     "connect": {
                       "host": "localhost",
                       "port": {{proj.GetDebugPort()}}
                     },
                     "justMyCode": false,
                     "pathMappings": [
                       {
                         "localRoot": ".",
                         "remoteRoot": "."
                       }
                     ]
                   }
                 ]
               }
               """;
    }

    /// <summary>
    /// Gets the full path to the venv directory within the project directory
    /// </summary>
    public string GetVenvRoot()
    {
        return Path.Combine(GetBaseDirectory(), VenvDirectoryName);
    }

    /// <summary>
    /// Sets up a new venv or initializes an existing one in the given project directory
    /// </summary>
    /// <param name="parentObjDef">A reference to the parent object definition/project</param>
    /// <param name="projectDir">A path to the directory containing the project</param>
    /// <param name="scriptHostRunner">Script host to use for creating a venv and any interactions with the venv</param>
    /// <param name="scriptHostExecutionContext">Additional execution context to control how the venv operates</param>
    /// <param name="scriptHostLogger">A logger to use for all script host operations</param>
    /// <returns>A new instance of <see cref="PythonVenv"/></returns>
    /// <exception cref="InvalidOperationException">Throws an exception if the venv cannot be setup</exception>
    public static PythonVenv Create(ObjectDefinition parentObjDef, string projectDir, ScriptHostSetup scriptHostRunner, ScriptContext scriptHostExecutionContext, ILogSink scriptHostLogger)
    {
        // Creation and launch.json are written only when .venv is missing; an existing directory
        // is reused as it is.
        string path = System.IO.Path.Combine(projectDir, ".venv");
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            if (!scriptHostRunner.CreateVenv(path, scriptHostLogger))
            {
                Directory.Delete(path, true);
                throw new InvalidOperationException("Failed to setup venv at '" + path + "'");
            }

            Directory.CreateDirectory(System.IO.Path.Combine(projectDir, ".vscode"));
            // launch.json is overwritten each time a new venv is created here.
            System.IO.File.WriteAllText(System.IO.Path.Combine(projectDir, ".vscode", "launch.json"), GetVSCodeLaunchSettings(scriptHostExecutionContext));
        }

        return new PythonVenv(parentObjDef, projectDir, scriptHostRunner, scriptHostExecutionContext, scriptHostLogger);
    }

    /// <summary>
    /// Installs the given packages into the current venv, using the given progress reporter
    /// to report on progress during installation
    /// </summary>
    /// <param name="pipPackagesToInstall">A collection of package names to install using Pip</param>
    /// <param name="progressReporter">A progress reporter to use for reporting progress during installation</param>
    public string InstallDependencies(IEnumerable<string> pipPackagesToInstall, IProgress<string> progressReporter)
    {
        Console.WriteLine("Setting up dependencies...");
        // With no packages, pip is never started and an empty string is returned.
        if (!pipPackagesToInstall.Any())
        {
            Console.WriteLine("No dependencies defined");
            return string.Empty;
        }
        progressReporter?.Report("Installing packages...");
        return RunPip(pipPackagesToInstall).Trim();
    }

    /// <summary>
    /// Checks if the extension with the given project reference requires network access to build. This is performed by scanning
    /// the Python files in the project directory for the comment '#option networkAccess'
    /// </summary>
    /// <param name="parentObjReference">A reference to the project to check</param>
    public static bool RequiresNetworkAccess(ObjectDefinition parentObjReference)
    {
        // Python.NET-enabled projects and packaging builds never report a network requirement,
        // whatever their sources contain.
        if (parentObjReference.IsPythonDotNetEnabled() || ScriptContext.ForBuild(parentObjReference.ScriptHostExecutionLocation).IsPackaging().GetValueOrDefault())
        {
            return false;
        }

        try
        {
            // Only .py files directly in the project directory are scanned, not subdirectories.
            string[] files = Directory.GetFiles(parentObjReference.GetScriptDirectory(), "*.py", SearchOption.TopDirectoryOnly);
            foreach (string item in files)
            {
                // This is a plain substring match, so the marker counts anywhere in a file. The
                // first matching file triggers one notification and ends the scan.
                if (ContainsNetworkAccessOption(item))
                {
                    NotifyNetworkAccess(ResourceStrings.ErrorPythonScriptsRequireNetworkAccess(), parentObjReference);
                    return true;
                }
            }

            return false;
        }
        catch
        {
            // Any failure during the scan, including an unreadable file, surfaces as this
            // InvalidOperationException.
            throw new InvalidOperationException("Failed to check network access requirements.");
        }
    }

    public static bool ContainsNetworkAccessOption(string filePath)
    {
        return File.ReadAllText(filePath).Contains(NetworkAccessOption);
    }

    public static void NotifyNetworkAccess(string message, ObjectDefinition parentObjectDefinition)
    {
        // When the model has no notifier, nothing is shown. The static id is shared by all
        // instances.
        parentObjectDefinition.Coordinator?.Project?.PassivelyNotify(WarnNetworkAccessNotificationId, message, true, null);
    }
    
    /// <summary>
    /// Installs the given collection of package names using Pip into the venv, returning the captured console output from either the AppContainer or normal venv process
    /// </summary>
    /// <param name="pipPackageNames">A collection of package names to install into the venv</param>
    /// <returns>A string containing captured console output as a result of running the Pip install commands</returns>
    internal string RunPip(IEnumerable<string> pipPackageNames)
    {
        // For {"numpy", "pandas==2.2"} this gives "-E -m pip install --verbose --only-binary :all:
        // numpy pandas==2.2". -E makes Python ignore PYTHON* environment variables, and only
        // wheels are accepted.
        string text = "-E " + pipCommand + " install --verbose --only-binary :all: " + string.Join(" ", pipPackageNames);
        string text2 = GetScriptsPath(EmbeddedPythonInfo.GetPythonExecutable());
        if (PlatformInfo.IsLinux)
        {
            // Linux venvs keep the interpreter in "bin" rather than "Scripts".
            text2 = Path.Combine(GetVenvRoot(), "bin", EmbeddedPythonInfo.GetPythonExecutable());
        }

        OutputCapture val2 = new(GetLogger());
        Console.WriteLine((string)$"Setting up dependencies {string.Join(", ", pipPackageNames)} with command line '{text2} {text}'");
        // The sandboxed path runs in the DorvetecPipInstaller3 AppContainer on Windows, which the
        // constructor granted access to the project directory. On Linux it runs a normal host
        // process.
        if (scriptHostExecutionContext.UseAppContainer())
        {
            if (scriptHostExecutionContext.GetDebugLogging())
            {
                Console.WriteLine("===sys.path start (AC)===");
                if (PlatformInfo.IsWindowsAppContainerSupported)
                {
                    // The sys.path dump runs only when logging is on. The result of its 30-second
                    // wait is not checked.
                    using (AppContainerProcess val3 = ProcessLauncher.StartInAppContainer(text2, "\"" + text2 + "\" -E -c \"import sys; print(sys.path)\"", false, val2, GetLogger(), "DorvetecPipInstaller3", true))
                    {
                        val3.WaitForExit(TimeSpan.FromSeconds(30.0));
                    }
                }
                else if (PlatformInfo.IsLinux)
                {
                    using HostProcess mv = new(1, text2, "-E -c \"import sys; print(sys.path)\"", redirectOutput: false, HostProcess.ProcessMode.Standard, val2, null, hiddenCmdProc: true, captureOutputToLogFile: false);
                    mv.WaitForExit(TimeSpan.FromSeconds(30.0));
                }
                else
                {
                   throw new NotImplementedException("Python path check cannot be run on operating system '" + Environment.OSVersion.VersionString + "'");
                }

                Console.WriteLine("===sys.path end (AC)===");
            }

            if (PlatformInfo.IsWindowsAppContainerSupported)
            {
                using (AppContainerProcess val3 = ProcessLauncher.StartInAppContainer(text2, "\"" + text2 + "\" " + text, false, val2, scriptHostExecutionContext.GetDebugLogging() ? GetLogger() : null, "DorvetecPipInstaller3", true))
                {
                    // Pip gets five minutes; running past that raises instead of hanging the
                    // caller.
                    if (!val3.WaitForExit(TimeSpan.FromMinutes(5.0)))
                    {
                        throw new InvalidOperationException("Timed out waiting for pip install process to complete.");
                    }
                }
            }
            else if (PlatformInfo.IsLinux)
            {
                // The pip cache under the user profile is created ahead of the run.
                string pipCacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache", "pip");

                if (!Directory.Exists(pipCacheDir))
                {
                    Directory.CreateDirectory(pipCacheDir);
                }
               
                using HostProcess val3 = new(1, text2, text, redirectOutput: false, HostProcess.ProcessMode.Standard, val2, null, hiddenCmdProc: true, captureOutputToLogFile: false);
                if (!val3.WaitForExit(TimeSpan.FromMinutes(5.0)))
                {
                    throw new InvalidOperationException("Timed out waiting for pip install process to complete.");
                }
            }
            else
            {
                throw new NotImplementedException("Pip install cannot be run on operating system '" + Environment.OSVersion.VersionString + "'");

            }
        }
        else
        {
            if (scriptHostExecutionContext.GetDebugLogging())
            {
                Console.WriteLine("===sys.path start===");
                try
                {
                   using HostProcess val4 = new(1, text2, "-E -c \"import sys; print(sys.path)\"", redirectOutput: false, HostProcess.ProcessMode.Standard, val2, null, hiddenCmdProc: true, captureOutputToLogFile: false);
                   val4.Wait();
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine("Error printing sys.path: " + ex.Message + "\n" + ex.StackTrace);
                }

                Console.WriteLine("===sys.path end===");
            }

            using HostProcess val5 = new(1, text2, text, redirectOutput: false, HostProcess.ProcessMode.Standard, val2, null, hiddenCmdProc: true, captureOutputToLogFile: false);
            if (!val5.WaitForExit(TimeSpan.FromMinutes(5.0)))
            {
                throw new InvalidOperationException("Timed out waiting for pip install process to complete.");
            }
        }

        // The captured text includes every process run through this capture, including any
        // sys.path dump.
        return val2.InfoText;
    }

    /// <summary>
    /// Creates a script runner, either connected to a separate script host process or running Python in this process.
    /// </summary>
    /// <param name="allowNetworkActionHandler">Whether the script host connection allows network actions</param>
    /// <param name="scriptRunnerReference">Receives the script host connection when a separate process is used; otherwise null</param>
    /// <param name="useAppContainerOnWindows">Whether the separate script host process should run in an AppContainer on Windows</param>
    /// <returns>The script runner to use</returns>
    public IScriptRunner CreateScriptRunner(bool allowNetworkActionHandler, out ScriptHostConnection? scriptRunnerReference, bool useAppContainerOnWindows = false)
    {
        scriptRunnerReference = null;
        // The separate host must report the same three-part .NET version as this process, e.g.
        // "10.0.1"; any mismatch throws.
        if (scriptHostExecutionContext.UseSeparateHostProcess())
        {
            scriptRunnerReference = new ScriptHostConnection(this, allowNetworkActionHandler, useAppContainerOnWindows);
            IScriptRunner runner = scriptRunnerReference.GetScriptRunner();
            string remoteVersion = runner.GetDotNetVersion();
            if (remoteVersion != Environment.Version.ToString(3))
            {
                throw new InvalidOperationException($"Local version of .NET is {Environment.Version}, but remote version is {remoteVersion}!");
            }

            return runner;
        }

        string? processPath = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName;
        string? processDir = Path.GetDirectoryName(processPath);
        if (processDir == null)
        {
            throw new InvalidOperationException("Must have a directory for running process '" + processPath + "'");
        }

        // The runtime directory is joined with the platform's directory separator.
        string hostExePath = Path.Combine(processDir, "ScriptHost", EmbeddedPythonInfo.GetRuntimeDirectory());
        Action runnerOptions = () => PythonBootstrap.AddSitePackages();
        // The debug port is passed only when the project has debugging enabled; otherwise -1 is
        // passed.
        Action runnerHostOptions = () => PythonBootstrap.InitializeEngine(hostExePath, GetVenvRoot(), (Project?.IsDebuggingEnabled() ?? false) ? scriptHostExecutionContext.GetDebugPort() : -1, true);
        return new PythonScriptRunner(runnerHostOptions, runnerOptions, null);
    }

    /// <summary>
    /// Cleans up dependencies of the ScriptHost to make sure those are disposed in the correct order
    /// </summary>
    public void Dispose()
    {
        // Linux support is released before the temporary scope is disposed.
        if (PlatformInfo.IsLinux)
        {
            linuxSupport?.Dispose();
        }

        scriptHostTempDir.Dispose();
    }
}
