/*
 * Base for hosts that compile a Python script file into a fresh, uniquely named module and hand
 * derived classes the script's top-level functions. The constructor points the process current
 * directory at the script's folder, reads the file with retries, adds that folder to sys.path and
 * builds the module under the GIL. A compile failure is stored in Error instead of thrown and
 * surfaces when GetScriptFunction is first called. Derived classes fetch their functions in their
 * constructors and reset the current directory before each call, or use EnterScope, which takes
 * the GIL and restores the earlier directory on dispose.
 */
using Python.Runtime;
using GalteZa;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Expressions2
{
    /// <summary>
    /// Loads a Python script file into its own module and gives access to its functions.
    /// </summary>
    internal abstract class PythonScriptHost : IDisposable
    {
        private const string ModuleNamePrefix = "ScriptHostPython";

        /// <summary>
        /// Shared by every host and incremented atomically before each module is built, so names
        /// never repeat; the first module gets suffix 2.
        /// </summary>
        private static int s_moduleCount = 1;

        /// <summary>
        /// Disposed and cleared together with the module in Dispose.
        /// </summary>
        private readonly List<PyObject> m_ownedObjects = new List<PyObject>();
        private string m_directory;

        protected PyModule Module { get; private set; }

        public string Error { get; private set; }

        public string GetDirectory()
        {
            return m_directory;
        }

        private void SetDirectory(string directory)
        {
            m_directory = directory;
        }

        /// <summary>
        /// Converts each value with ToPython under its key, so {"mode": "fast"} becomes the Python
        /// dict {'mode': 'fast'}; callers invoke it while holding the GIL.
        /// </summary>
        protected static PyDict ToPyDict<TVal>(IDictionary<string, TVal> values)
        {
            return values.Aggregate(new PyDict(), (dict, item) =>
            {
                dict[item.Key] = item.Value.ToPython();
                return dict;
            });
        }

        protected PythonScriptHost(string scriptPath)
        {
            if (!File.Exists(scriptPath))
                throw new InvalidOperationException("When attempting to parse, cannot find python file '" + scriptPath + "'");

            // A relative scriptPath resolves against the current directory as it is at this point,
            // before the next line changes it.
            SetDirectory(Path.GetFullPath(Path.GetDirectoryName(scriptPath) ?? throw new Exception("Failed to get directory name for '" + scriptPath + "'")));
            // Changes the process-wide current directory, which is not restored here, so relative
            // file access in the script resolves against its own folder.
            Directory.SetCurrentDirectory(GetDirectory());

            string code = string.Empty;
            // Up to five reads 100 ms apart; the exception filter retries the first four failures
            // and lets the fifth escape the constructor.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    code = File.ReadAllText(scriptPath);
                }
                catch (Exception) when (attempt < 4)
                {
                    Thread.Sleep(100);
                    continue;
                }
                break;
            }

            using (Py.GIL())
            {
                try
                {
                    dynamic sys = Py.Import("sys");
                    dynamic sysPath = sys.path;
                    // Appending only when absent keeps sys.path from gaining a duplicate entry for
                    // each host created from the same folder.
                    if (sysPath.count(GetDirectory()) == 0)
                        sysPath.append(GetDirectory());

                    Interlocked.Increment(ref s_moduleCount);
                    // The counter keeps module names distinct; scriptPath is passed as the
                    // module's file name.
                    Module = PyModule.FromString($"{ModuleNamePrefix}___simiomodule{s_moduleCount}", code, scriptPath);
                }
                catch (Exception ex)
                {
                    // Module stays null here, so the full error text is kept for GetScriptFunction
                    // to report.
                    Error = ex.ToString();
                }
            }
        }

        /// <summary>
        /// Throws with the stored parse error when the module was never built, and rewraps a
        /// missing attribute as an error naming the required function.
        /// </summary>
        protected PyObject GetScriptFunction(string functionName)
        {
            if (Module == null)
                throw new DorvetecRuntimeException("The script failed to parse: " + Error);

            try
            {
                using (Py.GIL())
                {
                    return Module.GetAttr(functionName);
                }
            }
            catch (Exception ex)
            {
                throw new DorvetecRuntimeException("The script must define a(n) " + functionName + "() function. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// The caller must dispose the result; disposal releases the GIL first and then restores
        /// the directory captured here.
        /// </summary>
        internal IDisposable EnterScope()
        {
            string previousDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(GetDirectory());
            return new GilDirectoryScope(Py.GIL(), previousDirectory);
        }

        /// <summary>
        /// A second call does nothing, because Module is already null and the list is empty.
        /// </summary>
        public void Dispose()
        {
            Module?.Dispose();
            Module = null;
            m_ownedObjects.ForEach(pyObject => pyObject.Dispose());
            m_ownedObjects.Clear();
        }

        private class GilDirectoryScope : IDisposable
        {
            private Py.GILState m_gil;
            private string m_previousDirectory;

            public GilDirectoryScope(Py.GILState gil, string previousDirectory)
            {
                m_gil = gil;
                m_previousDirectory = previousDirectory;
            }

            public void Dispose()
            {
                m_gil.Dispose();
                Directory.SetCurrentDirectory(m_previousDirectory);
            }
        }
    }
}
