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
    }
}
