/*
 * Wraps a step script whose Execute function is looked up at construction and run by RunStep under
 * the GIL with the property readers and the step context converted to Python. The returned Python
 * value is read as an exit type and wrapped in a RunStepScriptResult.
 */
using Expressions2;
using Python.Runtime;
using GalteZa;
using DorvetecScriptHostContracts;
using System;
using System.IO;

namespace Support
{
    /// <summary>
    /// Runs the Execute function of a Python step script.
    /// </summary>
    internal class StepScriptHost : PythonScriptHost
    {
        private readonly PyObject _execute;

        internal StepScriptHost(string scriptPath) : base(scriptPath)
        {
            _execute = GetScriptFunction("Execute");
        }

        /// <summary>
        /// Construction failures are returned as exception text with a null host.
        /// </summary>
        internal static (StepScriptHost host, string error) TryCreate(string scriptPath)
        {
            try
            {
                return (new StepScriptHost(scriptPath), null);
            }
            catch (Exception ex)
            {
                return (null, ex.ToString());
            }
        }

        internal RunStepScriptResult RunStep(IPropertyReaders propertyReaders, IStepExecutionContext context)
        {
            if (_execute == null)
                throw new DorvetecRuntimeException("Invalid script");

            using (Py.GIL())
            {
                // Reset on every run because the current directory is process-wide and any other
                // host may have changed it.
                Directory.SetCurrentDirectory(GetDirectory());
                // The using block disposes the Python result once it has been converted.
                using (PyObject result = _execute.Invoke(propertyReaders.ToPython(), context.ToPython()))
                {
                    ExitType exitType;
                    try
                    {
                        // A script returning 1 becomes (ExitType)1; if integer conversion throws,
                        // the value is converted to ExitType directly instead.
                        exitType = (ExitType)result.As<int>();
                    }
                    catch
                    {
                        exitType = result.As<ExitType>();
                    }
                    // The second argument is true whenever this point is reached; exceptions from
                    // Execute or from both conversions propagate instead.
                    return new RunStepScriptResult(exitType, true);
                }
            }
        }
    }
}
