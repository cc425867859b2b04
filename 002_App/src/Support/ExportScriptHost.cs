/*
 * Wraps an export script whose Execute function is looked up once at construction. ExportTable
 * calls it under the GIL with the settings as a Python dict and the context converted to Python.
 */
using Expressions2;
using Python.Runtime;
using GalteZa;
using System;
using System.Collections.Generic;
using System.IO;

namespace Support
{
    /// <summary>
    /// Runs the Execute function of a Python export script.
    /// </summary>
    internal class ExportScriptHost : PythonScriptHost
    {
        private readonly PyObject _execute;

        internal ExportScriptHost(string scriptPath) : base(scriptPath)
        {
            _execute = GetScriptFunction("Execute");
        }

        /// <summary>
        /// Turns any construction failure, such as a missing file, a parse error or no Execute
        /// function, into exception text instead of throwing.
        /// </summary>
        internal static (ExportScriptHost host, string error) TryCreate(string scriptPath)
        {
            try
            {
                return (new ExportScriptHost(scriptPath), null);
            }
            catch (Exception ex)
            {
                return (null, ex.ToString());
            }
        }

        public void ExportTable(IDictionary<string, string> settings, IExportContext context)
        {
            using (Py.GIL())
            {
                // Reset on every call because any other host may have moved the process-wide
                // current directory since construction.
                Directory.SetCurrentDirectory(GetDirectory());
                _execute.Invoke(ToPyDict(settings), context.ToPython());
            }
        }
    }
}
