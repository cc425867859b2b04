using Definitions;
using DorvetecScriptHostContracts;
using LogExpressions;
using Xml;

namespace Visuals
{
    /// <summary>
    /// A process step of a script step type (ScriptItem): each token that enters it runs the
    /// script's Execute function in the run's script host, with the step's property values and
    /// the step context; the exit type the script returns decides how the token leaves.
    /// </summary>
    internal class ScriptStep : Resources2.ExecutableStep
    {
        public ScriptStep(ScriptItem definition, string name) : base(definition, name)
        {
        }

        public ScriptItem GetScriptItem()
        {
            return definition as ScriptItem;
        }

        /// <summary>
        /// Points the step at another script step definition of the same name (the one a parent
        /// facility holds after the model's base changed).
        /// </summary>
        public void SetScriptItem(ScriptItem item)
        {
            definition = item;
        }

        /// <summary>
        /// Written as the step's Type: the script step's Id, so a built-in step of the same name
        /// is never taken for it when the model is read back (ScriptItemLookup).
        /// </summary>
        protected override string TypeName => GetScriptItem()?.Id.ToString() ?? base.TypeName;

        protected override string ReadableTypeName => definition.Name;

        protected override GalteZa.ExitType DoExecute(TokenRunSpace2 token, ValueProviders.StepContext context)
        {
            ScriptItem item = GetScriptItem();
            if (item == null || item.ParentObjDef == null)
                throw new GalteZa.DorvetecRuntimeException("Script step '" + InstanceName + "' has no script.");
            ScriptRunnerCache runners = ((LogExpressions.ElementRunSpace)token).GetRunContext().ResultCollector();
            bool hasNetworkAccess = PythonVenv.ContainsNetworkAccessOption(ScriptFilePaths.GetFullPath(item, null));
            IScriptRunner runner = runners.GetScriptRunner(item.ParentObjDef, false, hasNetworkAccess);
            if (runner == null)
                throw new GalteZa.DorvetecRuntimeException("Could not resolve script runner for '" + item.ParentObjDef.Name + "'");
            RunStepScriptResult result = runner.RunStepScript(item.GetPreparedId(runner), (GalteZa.IPropertyReaders)propertyGroup, context);
            return result.ExitType;
        }
    }
}
