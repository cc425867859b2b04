using System;
using System.Collections.Generic;
using System.IO;
using Bindings;
using DorvetecScriptHostContracts;
using Storage;
using Xml;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Visuals
{
    /// <summary>
    /// A step written in Python and kept with a model: the script file "Step_&lt;Name&gt;.py" in
    /// the model's script directory holds an Execute function that the script host runs each
    /// time a token enters one of its steps (ScriptStep). Script steps are found by Id (the step type of
    /// the process step) in the model that defines them and in its parent facilities.
    /// </summary>
    internal class ScriptItem : Tables.StepDefinition, IScriptedObject
    {
        public const string TypeName = "Step";

        private readonly ObjectDefinition parentObjDef;
        private readonly Guid id;
        private string scriptName;
        private int? evaluateScriptId;
        // The script id each runner gave the prepared script; cleared when the script changes.
        private readonly Dictionary<IScriptRunner, int> preparedIds = new Dictionary<IScriptRunner, int>();

        public ScriptItem(ObjectDefinition parent, string name, Guid id)
            : base(name, parent.Context)
        {
            parentObjDef = parent;
            this.id = id == Guid.Empty ? Guid.NewGuid() : id;
            scriptName = name;
        }

        public ObjectDefinition ParentObjDef => parentObjDef;

        public Guid Id => id;

        public override string Name
        {
            get { return base.Name; }
            set
            {
                string old = base.Name;
                base.Name = value;
                // The script file follows the step's name.
                if (old != null && value != old && parentObjDef != null)
                {
                    ScriptFileStore.RenameScript(this, old, Log);
                    scriptName = value;
                    ResetPrepared();
                }
            }
        }

        /// <summary>
        /// The text of the script file; null when the file does not exist. Setting it writes the
        /// file (null leaves it as it is).
        /// </summary>
        public string ScriptContent
        {
            get
            {
                string path = this.GetFullPath();
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
            set
            {
                ScriptFileStore.WriteScriptContent(this, value, Log);
                ResetPrepared();
            }
        }

        public string ScriptName
        {
            get { return scriptName; }
            set { scriptName = value; }
        }

        public int? EvaluateScriptId
        {
            get { return evaluateScriptId; }
            set { evaluateScriptId = value; }
        }

        public string ScriptedObjectTypeName => TypeName;

        public string ScriptedObjectName => Name;

        /// <summary>
        /// The file a new script step starts with: an Execute function that leaves by the exit.
        /// </summary>
        public string InitialContent =>
            "def Execute(properties, context):\n" +
            "    return 0\n";

        public override ObjectInstance CreateInstance(string name)
        {
            return new ScriptStep(this, name);
        }

        /// <summary>
        /// The id <paramref name="runner"/> knows the script by, preparing it there the first
        /// time (and again after the script changed).
        /// </summary>
        internal int GetPreparedId(IScriptRunner runner)
        {
            lock (preparedIds)
            {
                if (!preparedIds.TryGetValue(runner, out int prepared))
                {
                    prepared = runner.PrepareStepScript(this.GetFullPath());
                    preparedIds[runner] = prepared;
                }
                return prepared;
            }
        }

        private void ResetPrepared()
        {
            lock (preparedIds)
            {
                preparedIds.Clear();
            }
        }

        private static void Log(string message, Microsoft.Extensions.Logging.LogLevel level)
        {
            if (level >= Microsoft.Extensions.Logging.LogLevel.Warning)
                System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
