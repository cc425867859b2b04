namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The script steps (Python step types) this definition holds.
        /// </summary>
        internal global::Xml.ScriptStepCollection GetScriptSteps()
        {
            return conveyorSettings;
        }

        /// <summary>
        /// How this definition's Python scripts are hosted (Python.NET, debugging).
        /// </summary>
        internal global::Xml.ScriptHostSettings GetScriptHostSettings()
        {
            return portSettings;
        }

        /// <summary>
        /// Scripts run through Python.NET in this process.
        /// </summary>
        public bool IsPythonDotNetEnabled()
        {
            return portSettings.PythonDotNetEnabled;
        }

        /// <summary>
        /// The script host is started with a debugger port.
        /// </summary>
        public bool IsDebuggingEnabled()
        {
            return portSettings.DebuggingEnabled;
        }

        /// <summary>
        /// Collects the package names the scripts declare and installs them into the venv when
        /// they changed ("" when nothing needed installing).
        /// </summary>
        internal global::Xml.ScriptContentBuilder GetScriptContentBuilder()
        {
            return libraryWriter;
        }
    }
}
