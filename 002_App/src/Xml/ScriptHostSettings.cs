namespace Xml
{
    using System.Xml;
    using Storage;

    /// <summary>
    /// How a model's Python scripts (script steps, import and export scripts) are hosted: through
    /// Python.NET in this process, and whether the script host waits for a debugger. The model
    /// keeps one set beside its script steps and writes it after them, as a ScriptHostSettings
    /// element whose attributes are written only when on. Changing a value marks the model's
    /// settings changed.
    /// </summary>
    internal class ScriptHostSettings
    {
        public const string XmlElementName = "ScriptHostSettings";
        private const string PythonDotNetAttribute = "PythonDotNet";
        private const string DebuggingAttribute = "Debugging";

        private readonly ObjectDefinition owner;
        private bool pythonDotNetEnabled;
        private bool debuggingEnabled;

        public ScriptHostSettings(ObjectDefinition owner)
        {
            this.owner = owner;
        }

        public ObjectDefinition Owner => owner;

        /// <summary>
        /// Scripts run through Python.NET in this process; such models never ask for network
        /// access to build their venv.
        /// </summary>
        public bool PythonDotNetEnabled
        {
            get { return pythonDotNetEnabled; }
            set
            {
                if (pythonDotNetEnabled == value)
                    return;
                pythonDotNetEnabled = value;
                owner.ApplyChanges(ObjectDefinition.ChangeFlags.Settings);
            }
        }

        /// <summary>
        /// The script host is started with the debugger port of its execution context.
        /// </summary>
        public bool DebuggingEnabled
        {
            get { return debuggingEnabled; }
            set
            {
                if (debuggingEnabled == value)
                    return;
                debuggingEnabled = value;
                owner.ApplyChanges(ObjectDefinition.ChangeFlags.Settings);
            }
        }

        /// <summary>
        /// True when every value is at its default, so nothing needs writing.
        /// </summary>
        public bool IsDefault => !pythonDotNetEnabled && !debuggingEnabled;

        /// <summary>
        /// Takes the values of <paramref name="source"/> (a definition copied from another).
        /// </summary>
        public void CopyFrom(ScriptHostSettings source)
        {
            PythonDotNetEnabled = source.pythonDotNetEnabled;
            DebuggingEnabled = source.debuggingEnabled;
        }

        /// <summary>
        /// Writes the settings of <paramref name="definition"/>; nothing is written while all are
        /// at their defaults.
        /// </summary>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter, ObjectDefinition definition)
        {
            if (IsDefault)
                return;
            writer.WriteStartElement(XmlElementName);
            XmlFormatter.WriteBoolAttributeIfTrue(writer, PythonDotNetAttribute, pythonDotNetEnabled);
            XmlFormatter.WriteBoolAttributeIfTrue(writer, DebuggingAttribute, debuggingEnabled);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a ScriptHostSettings element; false, with the reader unmoved, when the reader is
        /// on another element. Values are set without marking the model changed.
        /// </summary>
        public bool TryReadXml(XmlReader reader, XmlReadContext context, ObjectDefinition definition)
        {
            return XmlFormatter.ReadSimpleElement(reader, XmlElementName, ReadAttributes, null);
        }

        private void ReadAttributes(XmlReader reader)
        {
            XmlFormatter.ReadBoolAttribute(reader, PythonDotNetAttribute, delegate (bool value) { pythonDotNetEnabled = value; });
            XmlFormatter.ReadBoolAttribute(reader, DebuggingAttribute, delegate (bool value) { debuggingEnabled = value; });
        }
    }
}
