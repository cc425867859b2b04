/*
 * Starts an embedded CPython runtime through Python.NET and keeps a registry of compiled user
 * scripts that the host program runs by integer id. PythonBootstrap loads the interpreter library
 * once and releases the GIL for other threads. It then makes the GalteZa assemblies importable,
 * adds an optional virtual environment's site-packages and can attach debugpy. PythonScriptRunner
 * calls a supplied initializer once before its first real use. It creates step, import or export
 * hosts, stores them under fresh ids, and later looks them up to run, scope or dispose them. Every
 * Python access after startup takes the GIL with Py.GIL(), so InitializeEngine must run before
 * anything else and ShutdownEngine last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Python.Runtime;
using GalteZa;

namespace Expressions2
{
    internal static class PythonBootstrap
    {
        /// <summary>
        /// Thread state returned by BeginAllowThreads; ShutdownEngine hands it back to
        /// EndAllowThreads so the calling thread holds the GIL again before Shutdown.
        /// </summary>
        private static IntPtr threadState = IntPtr.Zero;
        private static readonly object initLock = new object();
        /// <summary>
        /// Site-packages folder worked out by InitializeEngine; it stays empty when no virtual
        /// environment was given, which makes AddSitePackages do nothing.
        /// </summary>
        private static string sitePackagesPath = string.Empty;
        private static bool verboseLogging = false;

        /// <summary>
        /// Writes each message twice: to the console with a "C:" prefix and to Trace listeners with
        /// a "T:" prefix.
        /// </summary>
        private static void Log(string message)
        {
            Console.WriteLine($"[C:PythonConfig] {message}");
            Trace.WriteLine($"[T:PythonConfig] {message}");
        }

        /// <summary>
        /// Runs the whole setup at most once per process, using a double-checked lock on
        /// PythonEngine.IsInitialized. A debugPort of -1 skips debugpy. If a later step throws, the
        /// engine is already initialized, so the next call returns early and does not retry the
        /// remaining steps.
        /// </summary>
        internal static void InitializeEngine(string pythonLibraryPath, string virtualEnvPath, int debugPort, bool verbose)
        {
            if (!PythonEngine.IsInitialized)
            {
                verboseLogging = verbose;

                lock (initLock)
                {
                    // Rechecked inside the lock because another thread may have finished
                    // initialization between the outer test and taking the lock.
                    if (PythonEngine.IsInitialized)
                    {
                        return;
                    }

                    // If the argument is an existing file, it is used directly as the interpreter
                    // library. Otherwise it is treated as a directory and searched for a library
                    // name.
                    if (File.Exists(pythonLibraryPath))
                    {
                        if (verbose)
                        {
                            Log($"Using explicit Python library: {pythonLibraryPath}");
                        }
                        Runtime.PythonDLL = pythonLibraryPath;
                    }
                    else
                    {
                        // The returned value is a file name only and is joined to the directory
                        // below. A null result stops startup with an exception before the engine
                        // is touched.
                        var libraryName = Xml.EmbeddedPythonInfo.FindPythonLibrary(pythonLibraryPath) ?? throw new Exception($"No suitable python DLL found in: {pythonLibraryPath}. Please ensure the directoy contains a valid Python >=3.12 installation");
                        if (verbose)
                        {
                            Log($"Using Python library: {libraryName}");
                        }
                        Runtime.PythonDLL = Path.Combine(pythonLibraryPath, libraryName);
                    }

                    // Runtime.PythonDLL must be set before Initialize, because that is when the
                    // library gets loaded.
                    PythonEngine.Initialize();
                    // Initialize leaves this thread holding the GIL. Releasing it here lets any
                    // thread, including this one, take it later through Py.GIL().
                    threadState = PythonEngine.BeginAllowThreads();

                    using (Py.GIL())
                    {
                        try
                        {
                            dynamic sys = Py.Import("sys");
                            dynamic clr = Py.Import("clr");

                            // The folder holding the GalteZa assembly goes on sys.path so
                            // clr.AddReference can resolve GalteZa and GalteZa.Extensions by
                            // name.
                            sys.path.append(Path.GetDirectoryName(typeof(ExitType).Assembly.Location));

                            // AddReference loads the assemblies into the CLR bridge; the Py.Import
                            // calls below then expose their namespaces as Python modules.
                            clr.AddReference("GalteZa");
                            clr.AddReference("GalteZa.Extensions");

                            Py.Import("GalteZa");
                            Py.Import("GalteZa.Extensions");
                        }
                        catch (Exception ex)
                        {
                            Log($"Could not add GalteZa dlls. Error details: {ex}");
                            throw;
                        }
                    }

                    // Any platform other than Linux uses the Windows layout "Lib\site-packages".
                    // Linux assumes a python3.12 venv, so a venv built with another version would
                    // point at a folder that does not exist.
                    if (!string.IsNullOrWhiteSpace(virtualEnvPath))
                    {
                        var folder = "Lib\\site-packages";
                        if (global::Xml.PlatformInfo.IsLinux)
                        {
                            folder = "lib/python3.12/site-packages";
                        }

                        folder = Path.Combine(virtualEnvPath, folder);

                        // Stored before addsitedir runs, so AddSitePackages can apply the same
                        // folder again later.
                        sitePackagesPath = folder;
                        if (verbose)
                        {
                            Log($"Adding {folder} to sys.path");
                        }

                        try
                        {
                            using (Py.GIL())
                            {
                                dynamic site = Py.Import("site");
                                // Disposing the module object releases its Python reference while
                                // the GIL is still held.
                                using ((IDisposable)site)
                                {
                                    site.addsitedir(folder);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine($"Could not add {folder} to sys.path. Error details:\n{ex}");
                            throw;
                        }
                    }

                    // The return below leaves the lock whether or not debugpy started, so the
                    // "disabled" message only appears when debugPort is -1.
                    if (debugPort != -1)
                    {
                        if (verbose)
                        {
                            Log($"Attempting to start debugpy on port {debugPort}");
                        }
                        using (Py.GIL())
                        {
                            // A failed import only logs; debugpy stays null and the rest of
                            // startup continues without a debugger.
                            dynamic debugpy = null;
                            try
                            {
                                debugpy = Py.Import("debugpy");
                            }
                            catch (PythonException ex)
                            {
                                Console.Error.WriteLine($"Could not import debugpy. Debugging is disabled until you install it via pip: \"pip install debugpy\"\nError details:\n{ex}");
                            }

                            if (debugpy != null)
                            {
                                // Stays empty on a platform that is neither Windows nor Linux.
                                // File.Exists then returns false and the "not found" branch runs.
                                var pythonExe = string.Empty;
                                if (global::Xml.PlatformInfo.IsWindows)
                                {
                                    pythonExe = Path.Combine(virtualEnvPath, "Scripts", "python.exe");
                                }
                                else if (global::Xml.PlatformInfo.IsLinux)
                                {
                                    pythonExe = Path.Combine(virtualEnvPath, "bin", "python");
                                }

                                if (File.Exists(pythonExe))
                                {
                                    // For example, "C:\venv\Scripts\python.exe" becomes
                                    // "C:/venv/Scripts/python.exe" before it is given to debugpy.
                                    var debugpyPython = pythonExe.Replace('\\', '/');
                                    if (verbose)
                                    {
                                        Log($"Configuring debugpy with python path of '{debugpyPython}'");
                                    }

                                    // Python.NET converts the dictionary into a Python dict, so
                                    // this calls debugpy.configure(python=...), the interpreter
                                    // debugpy uses for its helper process.
                                    debugpy.configure(new Dictionary<string, string>
                                    {
                                        ["python"] = debugpyPython
                                    });

                                    if (verbose)
                                    {
                                        Log($"Calling debugpy.listen({debugPort})...");
                                    }

                                    // Starts debugpy's listener on the given port; any exception
                                    // from it is not caught here and ends InitializeEngine.
                                    debugpy.listen(debugPort);

                                    if (verbose)
                                    {
                                        Log($"debugpy now listening on port {debugPort}");
                                    }
                                }
                                else
                                {
                                    Console.Error.WriteLine($"Python interpreter executable not found at '{pythonExe}'. Debugging is disabled.");
                                }
                            }
                        }

                        return;
                    }
                    if (verbose)
                    {
                        Log($"Debugging is disabled in app settings.");
                    }
                }
            }
        }

        /// <summary>
        /// Applies the stored site-packages folder again through site.addsitedir. It returns at
        /// once when no virtual environment was configured and needs the engine to be initialized
        /// already.
        /// </summary>
        internal static void AddSitePackages()
        {
            if (string.IsNullOrWhiteSpace(sitePackagesPath))
            {
                return;
            }

            using (Py.GIL())
            {
                dynamic site = Py.Import("site");
                using ((IDisposable)site)
                {
                    site.addsitedir(sitePackagesPath);
                }
            }
        }

        /// <summary>
        /// The order matters: EndAllowThreads restores the saved state and takes the GIL back,
        /// which Shutdown needs. It assumes InitializeEngine completed on the engine being shut
        /// down.
        /// </summary>
        internal static void ShutdownEngine()
        {
            PythonEngine.EndAllowThreads(threadState);
            PythonEngine.Shutdown();
        }
    }

    /// <summary>
    /// Maps integer ids to PythonScriptHost objects. Each Prepare method builds a host from source
    /// text and returns a new id. The Run and NotifyScriptCallback methods look the id up under
    /// scriptsLock, and DoneWithScript disposes and forgets it.
    /// </summary>
    internal class PythonScriptRunner : DorvetecScriptHostContracts.IScriptRunner
    {
        /// <summary>
        /// Static, so ids are unique across all runner instances. Interlocked.Increment returns the
        /// value after adding, so the first id handed out is 2.
        /// </summary>
        private static int nextScriptId = 1;
        private readonly object scriptsLock = new object();
        private readonly Dictionary<int, PythonScriptHost> scripts = new Dictionary<int, PythonScriptHost>();
        /// <summary>
        /// Invoked on every Prepare call, after initialization and before the host is created.
        /// </summary>
        private readonly Action beforePrepare;
        private bool initialized;
        private readonly object initLock = new object();
        /// <summary>
        /// Invoked at most once per runner by EnsureInitialized; the runner never calls
        /// PythonBootstrap directly.
        /// </summary>
        private readonly Action initializer;
        private readonly Action<string> logger;

        public PythonScriptRunner(Action initializer, Action beforePrepare, Action<string> logger = null)
        {
            this.initializer = initializer;
            this.beforePrepare = beforePrepare;
            this.logger = logger;
        }

        /// <summary>
        /// If the initializer throws, initialized stays false, so the next public call tries again.
        /// </summary>
        private void EnsureInitialized()
        {
            if (!initialized)
            {
                lock (initLock)
                {
                    if (!initialized)
                    {
                        initializer.Invoke();
                        initialized = true;
                        return;
                    }
                }
            }
        }

        private void Log(string message)
        {
            logger?.Invoke(message);
        }

        /// <summary>
        /// An id is taken before creation, so a failed creation still uses up a number. Ids are
        /// never reused.
        /// </summary>
        public int PrepareStepScript(string script)
        {
            EnsureInitialized();
            beforePrepare?.Invoke();

            var id = Interlocked.Increment(ref nextScriptId);

            // The factory reports failure either as an error string or as a null host. Both cases
            // throw, and nothing is registered.
            var (host, error) = Support.StepScriptHost.TryCreate(script);
            // Creation errors are reported as DorvetecRuntimeException, and nothing is registered for
            // that id.
            if (error != null)
            {
                throw new DorvetecRuntimeException(error);
            }

            if (host == null)
            {
                throw new DorvetecRuntimeException("Could not resolve user script");
            }

            lock (scriptsLock)
            {
                Log($"Added step script with ID {id}");
                scripts[id] = host;
            }

            return id;
        }

        /// <summary>
        /// Same flow as PrepareStepScript, but it builds an ImportScriptHost, which RunImportScript
        /// later casts back to.
        /// </summary>
        public int PrepareImportScript(string script)
        {
            EnsureInitialized();
            beforePrepare?.Invoke();

            var id = Interlocked.Increment(ref nextScriptId);

            var (host, error) = Support.ImportScriptHost.TryCreate(script);
            if (error != null)
            {
                throw new DorvetecRuntimeException(error);
            }

            if (host == null)
            {
                throw new DorvetecRuntimeException("Could not resolve user script");
            }

            lock (scriptsLock)
            {
                Log($"Added importer script with ID {id}");
                scripts[id] = host;
            }

            return id;
        }

        /// <summary>
        /// Same flow as PrepareStepScript, but it builds an ExportScriptHost for RunExportScript.
        /// </summary>
        public int PrepareExportScript(string script)
        {
            EnsureInitialized();
            beforePrepare?.Invoke();

            var id = Interlocked.Increment(ref nextScriptId);

            var (host, error) = Support.ExportScriptHost.TryCreate(script);
            if (error != null)
            {
                throw new DorvetecRuntimeException(error);
            }

            if (host == null)
            {
                throw new DorvetecRuntimeException("Could not resolve user script");
            }

            lock (scriptsLock)
            {
                Log($"Added export script with ID {id}");
                scripts[id] = host;
            }

            return id;
        }

        /// <summary>
        /// An unknown or already-released id is not an error: nothing is disposed, but the message
        /// is still logged and Remove is a no-op.
        /// </summary>
        public void DoneWithScript(int id)
        {
            EnsureInitialized();
            lock (scriptsLock)
            {
                if (scripts.TryGetValue(id, out var host))
                {
                    host.Dispose();
                }
                Log($"Disposed script with ID {id}");
                scripts.Remove(id);
            }
        }

        /// <summary>
        /// The lock only covers the lookup; the script runs outside it. If the id belongs to an
        /// import or export host, the cast throws InvalidCastException.
        /// </summary>
        public DorvetecScriptHostContracts.RunStepScriptResult RunStepScript(int id, IPropertyReaders propertyReaders, IStepExecutionContext context)
        {
            EnsureInitialized();
            Log($"Running step script with ID {id}");
            PythonScriptHost host;
            lock (scriptsLock)
            {
                scripts.TryGetValue(id, out host);
            }
            if (host == null)
            {
                throw new DorvetecRuntimeException("Could not resolve script id");
            }

            return ((Support.StepScriptHost)host).RunStep(propertyReaders, context);
        }

        /// <summary>
        /// A null TableName on the context selects ImportTables; any other value selects
        /// ImportTable. A non-import host under this id makes the cast throw.
        /// </summary>
        public void RunImportScript(int id, IDictionary<string, string> settings, IImportContext context)
        {
            EnsureInitialized();
            Log($"Running importer script with ID {id}");
            PythonScriptHost host;
            lock (scriptsLock)
            {
                scripts.TryGetValue(id, out host);
            }
            if (host == null)
            {
                throw new DorvetecRuntimeException("Could not resolve script id");
            }

            if (context.TableName == null)
            {
                ((Support.ImportScriptHost)host).ImportTables(settings, context);
            }
            else
            {
                ((Support.ImportScriptHost)host).ImportTable(settings, context);
            }
        }

        /// <summary>
        /// Looks up the host like the other Run methods and casts it to ExportScriptHost, so an id
        /// from a step or import script throws InvalidCastException.
        /// </summary>
        public void RunExportScript(int id, IDictionary<string, string> settings, IExportContext context)
        {
            EnsureInitialized();
            Log($"Running export script with ID {id}");
            PythonScriptHost host;
            lock (scriptsLock)
            {
                scripts.TryGetValue(id, out host);
            }
            if (host == null)
            {
                throw new DorvetecRuntimeException("Could not resolve script id");
            }

            ((Support.ExportScriptHost)host).ExportTable(settings, context);
        }

        /// <summary>
        /// Evicts from sys.modules every module loaded from the scripts' directory, so the next
        /// import re-executes it. The directory comes from the first registered host in dictionary
        /// order; with no scripts, or an empty directory, nothing happens.
        /// </summary>
        public void NotifySharedFileAddedOrChanged()
        {
            EnsureInitialized();
            Log("Notifying scripts of shared file change");
            lock (scriptsLock)
            {
                var directory = string.Empty;
                if (scripts.Count > 0)
                {
                    directory = scripts.Values.First().GetDirectory();
                }
                if (string.IsNullOrWhiteSpace(directory))
                {
                    return;
                }

                using (Py.GIL())
                {
                    var dynamicModuleScripts = new List<string>();

                    // Names are gathered first and popped only after the loop, so sys.modules is
                    // not changed while its values are being enumerated.
                    foreach (var pyobject in PyModule.SysModules.Values())
                    {
                        if (pyobject.HasAttr("__file__"))
                        {
                            if ((pyobject.GetAttr("__file__").ToString() ?? string.Empty).Contains(directory, StringComparison.OrdinalIgnoreCase))
                            {
                                if (pyobject.HasAttr("__name__"))
                                {
                                    var modName = pyobject.GetAttr("__name__").ToString();
                                    if (!string.IsNullOrWhiteSpace(modName))
                                    {
                                        dynamicModuleScripts.Add(modName);
                                    }
                                }
                            }
                        }
                    }

                    Log($"Removing loaded modules: {string.Join(", ", dynamicModuleScripts)}");
                    dynamic sysMod = PyModule.SysModules;

                    //Removing all these will force Dorvetec to reimport scripts into fresh versions of the modules
                    foreach (var modName in dynamicModuleScripts)
                    {
                        sysMod.pop(modName);
                    }
                }
            }
        }

        /// <summary>
        /// ToString(3) keeps major, minor and build, so runtime version 8.0.1.x is returned as
        /// "8.0.1".
        /// </summary>
        public string GetDotNetVersion()
        {
            return Environment.Version.ToString(3);
        }

        /// <summary>
        /// Throws for an unknown id. Otherwise it returns whatever the host's EnterScope gives
        /// back, and the caller disposes it to leave that scope.
        /// </summary>
        public IDisposable NotifyScriptCallback(int id)
        {
            EnsureInitialized();
            PythonScriptHost host;
            lock (scriptsLock)
            {
                scripts.TryGetValue(id, out host);
            }
            if (host == null)
            {
                throw new DorvetecRuntimeException("Could not resolve script id");
            }

            return host.EnterScope();
        }
    }
}
