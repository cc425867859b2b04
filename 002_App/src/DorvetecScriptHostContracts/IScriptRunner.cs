using System.Collections.Generic;
using GalteZa;

namespace DorvetecScriptHostContracts
{
    /// <summary>
    /// The script runner a script host process exposes. Prepare methods load a script and return
    /// the id that the Run methods take.
    /// </summary>
    public interface IScriptRunner
    {
        int PrepareStepScript(string script);

        int PrepareImportScript(string script);

        int PrepareExportScript(string script);

        RunStepScriptResult RunStepScript(int id, IPropertyReaders propertyReaders, IStepExecutionContext context);

        void RunImportScript(int id, IDictionary<string, string> settings, IImportContext context);

        void RunExportScript(int id, IDictionary<string, string> settings, IExportContext context);

        /// <summary>
        /// The runtime version of the host process, checked against the caller's own.
        /// </summary>
        string GetDotNetVersion();
    }
}
