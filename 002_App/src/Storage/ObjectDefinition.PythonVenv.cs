namespace Storage
{
    internal partial class ObjectDefinition
    {
        private readonly object pythonVenvLock = new object();

        /// <summary>
        /// The service container the model's script host executes in (its script host options,
        /// shared host and logger).
        /// </summary>
        internal global::Constraints.ServiceContainer ScriptHostExecutionLocation => Context;

        /// <summary>
        /// The model's Python venv (made in the scripts folder on first use, with the script host,
        /// options and logger of the model's service container). Script runners, pip installs and
        /// the temporary import/export folders all go through it.
        /// </summary>
        internal global::Xml.PythonVenv GetPythonVenv()
        {
            lock (pythonVenvLock)
            {
                if (archive == null)
                {
                    archive = global::Xml.PythonVenv.Create(this, GetScriptDirectory(), global::Xml.ScriptHostSetup.ResolveScriptHost(Context), global::Xml.ScriptContext.ForExtension(Context), global::Xml.ScriptHostSetup.ResolveLogger(Context));
                }
                return archive;
            }
        }

        /// <summary>
        /// True when the folder of the model's Python scripts can be found (and made); without it
        /// no interpreter can be started.
        /// </summary>
        internal bool CanResolveScriptDirectory()
        {
            try
            {
                return !string.IsNullOrEmpty(GetScriptDirectory());
            }
            catch (global::System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The model's import scripts followed by its export scripts.
        /// </summary>
        internal global::System.Collections.Generic.IEnumerable<global::Calendars.ScriptObject> GetScriptObjects()
        {
            foreach (global::Calendars.ScriptObject script in GetPropertyBag())
            {
                yield return script;
            }
            foreach (global::Calendars.ScriptObject script in GetExportScripts())
            {
                yield return script;
            }
        }
    }
}
