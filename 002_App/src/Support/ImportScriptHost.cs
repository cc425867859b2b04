/*
 * Wraps an import script that must define both TableImporting and TablesImporting; construction
 * fails if either is absent. Each import method takes the GIL, resets the current directory to the
 * script's folder and passes the settings as a Python dict with the context.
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
    /// Runs the TableImporting and TablesImporting functions of a Python import script.
    /// </summary>
    internal class ImportScriptHost : PythonScriptHost
    {
        private readonly PyObject _tableImporting;
        private readonly PyObject _tablesImporting;

        internal ImportScriptHost(string scriptPath) : base(scriptPath)
        {
            _tableImporting = GetScriptFunction("TableImporting");
            _tablesImporting = GetScriptFunction("TablesImporting");
        }

        /// <summary>
        /// Any failure to find, parse or resolve either function comes back as exception text with
        /// a null host.
        /// </summary>
        internal static (ImportScriptHost host, string error) TryCreate(string scriptPath)
        {
            try
            {
                return (new ImportScriptHost(scriptPath), null);
            }
            catch (Exception ex)
            {
                return (null, ex.ToString());
            }
        }

        /// <summary>
        /// Runs TableImporting; any Python error propagates to the caller.
        /// </summary>
        public void ImportTable(IDictionary<string, string> settings, IImportContext context)
        {
            using (Py.GIL())
            {
                Directory.SetCurrentDirectory(GetDirectory());
                _tableImporting.Invoke(ToPyDict(settings), context.ToPython());
            }
        }

        /// <summary>
        /// Same sequence as ImportTable but calls TablesImporting, with the directory reset for the
        /// same reason.
        /// </summary>
        public void ImportTables(IDictionary<string, string> settings, IImportContext context)
        {
            using (Py.GIL())
            {
                Directory.SetCurrentDirectory(GetDirectory());
                _tablesImporting.Invoke(ToPyDict(settings), context.ToPython());
            }
        }
    }
}
