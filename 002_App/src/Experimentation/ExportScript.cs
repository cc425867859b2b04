/*
 * Defines the export script: a script object whose six trigger flags decide which export events
 * run it, and whose run hands the expanded parameters and an ExportContext to a cached script
 * runner. Every flag starts true, appears as a checkbox in the grid and is saved as a boolean XML
 * attribute. ShouldExport maps an export reason to one flag. RunExport returns an error text or
 * null. The backing file work goes to ScriptFileStore, with the base Log as its logger.
 */
using Dorvetec;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Xml;
using Calendars;
using Localization;
using Properties2;
using PropertyGrid;
using Xml;

namespace Experimentation
{
    class ExportScript : ScriptObject
    {
        internal const string ExportElementName = "ExportScript";
        public const string ExportScriptName = "ExportScript";
        /// <summary>
        /// Requires a non-null parent, since the unique default name is taken from it, although the
        /// base constructor accepts null.
        /// </summary>
        public ExportScript(Storage.ObjectDefinition parent) : base(parent)
        {
            name = parent.GetUniqueName(ExportScriptName);
        }

        public override string Name
        {
            get => name;
            // Empty or null names are ignored. So is a name any export script already has,
            // including this one, so setting the current name does nothing. The new name is stored
            // first, so RenameScriptFile receives the old name while the object already reports
            // the new one; the parent is told last.
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                if (ParentObjDef.GetExportScripts().FindByName(value) != null)
                    return;

                string old = name;
                name = value;
                NotifyPropertyChanged("Name");
                RenameScriptFile(old);
                ParentObjDef.OnScriptRenamed(this, old);
            }
        }

        /// <summary>
        /// Called by Create after loading, so a loaded script joins the parent's export script
        /// list.
        /// </summary>
        private protected override void AddToParent()
        {
            ParentObjDef.GetExportScripts().Add(this);
        }
        /// <summary>
        /// Each trigger pair below reads or writes one flag that starts true. Each setter notifies
        /// under the same name used for its XML attribute.
        /// </summary>
        public bool GetRunOnManualExport() { return _onManualExport; } private bool _onManualExport = true;
        public void SetRunOnManualExport(bool value) { _onManualExport = value; NotifyPropertyChanged("OnManualExport"); }
        public bool GetRunAfterReplication() { return _onExportAfterReplicationRun; } private bool _onExportAfterReplicationRun = true;
        public void SetRunAfterReplication(bool value) { _onExportAfterReplicationRun = value; NotifyPropertyChanged("OnExportAfterReplicationRun"); }
        public bool GetRunAfterPlan() { return _onExportAfterPlanRun; } private bool _onExportAfterPlanRun = true;
        public void SetRunAfterPlan(bool value) { _onExportAfterPlanRun = value; NotifyPropertyChanged("OnExportAfterPlanRun"); }
        public bool GetRunAfterRiskAnalysis() { return _onExportAfterRiskAnalysisRun; } private bool _onExportAfterRiskAnalysisRun = true;
        public void SetRunAfterRiskAnalysis(bool value) { _onExportAfterRiskAnalysisRun = value; NotifyPropertyChanged("OnExportAfterRiskAnalysisRun"); }
        public bool GetRunAtPlanPublish() { return _onExportAtPlanPublish; } private bool _onExportAtPlanPublish = true;
        public void SetRunAtPlanPublish(bool value) { _onExportAtPlanPublish = value; NotifyPropertyChanged("OnExportAtPlanPublish"); }
        public bool GetRunAtProjectSave() { return _onExportAtProjectSave; } private bool _onExportAtProjectSave = true;
        public void SetRunAtProjectSave(bool value) { _onExportAtProjectSave = value; NotifyPropertyChanged("OnExportAtProjectSave"); }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.ExportScriptName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.ExportScriptDescription();
        }

        /// <summary>
        /// Adds a Triggers category to the list and puts all six checkboxes under it, each with a
        /// default of true. The exportItem parameter is not used here.
        /// </summary>
        private protected override TreeItemList AddScriptSpecificGridItemProperties(TreeItemList param, TreeItem exportItem)
        {
            TreeItem item = TreeItem.Create("Triggers", ResourceStrings.CategoryName_Triggers, null, null, false);
            param.Add(item);

            param.Add(new TreeItem(ResourceStrings.ExportScriptOnManualExportDisplayName(), item, GetRunOnManualExport(), true,
                PropertyGridFeel.editWithCheckBox, ResourceStrings.ExportScriptOnManualExportDescription(), new DelegatedProperty<bool>(GetManualExportValue, SetManualExportValue)));
            param.Add(new TreeItem(ResourceStrings.ExportScriptOnExportAfterReplicationRunDisplayName(), item, GetRunAfterReplication(), true,
                PropertyGridFeel.editWithCheckBox, ResourceStrings.ExportScriptOnExportAfterReplicationRunDescription(), new DelegatedProperty<bool>(GetAfterReplicationValue, SetAfterReplicationValue)));
            param.Add(new TreeItem(ResourceStrings.ExportScriptOnExportAfterPlanRunDisplayName(), item, GetRunAfterPlan(), true,
                PropertyGridFeel.editWithCheckBox, ResourceStrings.ExportScriptOnExportAfterPlanRunDescription(), new DelegatedProperty<bool>(GetAfterPlanValue, SetAfterPlanValue)));
            param.Add(new TreeItem(ResourceStrings.ExportScriptOnExportAfterRiskAnalysisRunDisplayName(), item, GetRunAfterRiskAnalysis(), true,
                PropertyGridFeel.editWithCheckBox, ResourceStrings.ExportScriptOnExportAfterRiskAnalysisRunDescription(), new DelegatedProperty<bool>(GetAfterRiskAnalysisValue, SetAfterRiskAnalysisValue)));
            param.Add(new TreeItem(ResourceStrings.ExportScriptOnExportAtPlanPublishDisplayName(), item, GetRunAtPlanPublish(), true,
                PropertyGridFeel.editWithCheckBox, ResourceStrings.ExportScriptOnExportAtPlanPublishDescription(), new DelegatedProperty<bool>(GetAtPlanPublishValue, SetAtPlanPublishValue)));
            param.Add(new TreeItem(ResourceStrings.ExportScriptOnExportAtProjectSaveDisplayName(), item, GetRunAtProjectSave(), true,
                PropertyGridFeel.editWithCheckBox, ResourceStrings.ExportScriptOnExportAtProjectSaveDescription(), new DelegatedProperty<bool>(GetAtProjectSaveValue, SetAtProjectSaveValue)));
            
            return param;
        }

        public override string ObjectType => "Export Script";

        protected override string XmlElementName => ExportScriptName;

        /// <summary>
        /// All six flags are always written, whatever their value, so a saved script reloads with
        /// the same triggers.
        /// </summary>
        private protected override void WriteScriptSpecificAttributes(XmlWriter writer)
        {
            XmlFormatter.WriteBoolAttribute(writer, "OnManualExport", GetRunOnManualExport());
            XmlFormatter.WriteBoolAttribute(writer, "OnExportAfterReplicationRun", GetRunAfterReplication());
            XmlFormatter.WriteBoolAttribute(writer, "OnExportAfterPlanRun", GetRunAfterPlan());
            XmlFormatter.WriteBoolAttribute(writer, "OnExportAfterRiskAnalysisRun", GetRunAfterRiskAnalysis());
            XmlFormatter.WriteBoolAttribute(writer, "OnExportAtPlanPublish", GetRunAtPlanPublish());
            XmlFormatter.WriteBoolAttribute(writer, "OnExportAtProjectSave", GetRunAtProjectSave());
        }

        /// <summary>
        /// A missing attribute leaves that flag at its current value, which is true for a new
        /// object.
        /// </summary>
        private protected override void ReadScriptSpecificAttributes(XmlReader reader)
        {
            XmlFormatter.ReadBoolAttribute(reader, "OnManualExport", ReadManualExport);
            XmlFormatter.ReadBoolAttribute(reader, "OnExportAfterReplicationRun", ReadAfterReplication);
            XmlFormatter.ReadBoolAttribute(reader, "OnExportAfterPlanRun", ReadAfterPlan);
            XmlFormatter.ReadBoolAttribute(reader, "OnExportAfterRiskAnalysisRun", ReadAfterRiskAnalysis);
            XmlFormatter.ReadBoolAttribute(reader, "OnExportAtPlanPublish", ReadAtPlanPublish);
            XmlFormatter.ReadBoolAttribute(reader, "OnExportAtProjectSave", ReadAtProjectSave);
        }

        public override string ScriptedObjectTypeName => "ExportScript";

        /// <summary>
        /// Python starter text written to a new backing file. It imports the scripting namespaces
        /// and defines an empty Execute that takes the parameter dictionary and an export context.
        /// </summary>
        public override string InitialContent =>
            "from GalteZa import *\r\n" +
            "from GalteZa.Extensions import *\r\n" +
            "\r\n" +
            "# This function is invoked one after all data exports are complete.\r\n" +
            "def Execute(parameters: dict[str, str], context: IExportContext):\r\n" +
            "    pass";

        /// <summary>
        /// Returns what ScriptFileStore reads from the file before removing it.
        /// </summary>
        public override string RemoveBackingScriptFile()
        {
            return ScriptFileStore.ReadAndRemoveScript(this, Log);
        }

        public override void RenameScriptFile(string oldName)
        {
            ScriptFileStore.RenameScript(this, oldName, Log);
        }

        public override void SetBackingScriptFileContent(string content)
        {
            ScriptFileStore.WriteScriptContent(this, content, Log);
        }

        /// <summary>
        /// Maps an export reason to the matching trigger. For example, ReplicationPaused follows
        /// the manual export flag, and LastReplicationEnding follows the after-plan flag. Exports
        /// started from the project scenarios grid never run the script. Reasons not listed always
        /// run it.
        /// </summary>
        internal bool ShouldExport(TableExportReason reason)
        {
            switch (reason)
            {
                case TableExportReason.ReplicationEnding:
                case TableExportReason.ReplicationPaused:
                case TableExportReason.UserInitiatedExportFrom3DView:
                case TableExportReason.UserInitiatedExportFrom3DViewReplicationStartingInitialization:
                    return GetRunOnManualExport();
                case TableExportReason.AfterLastReplicationEnding:
                    return GetRunAfterReplication();
                case TableExportReason.LastReplicationEnding:
                    return GetRunAfterPlan();
                case TableExportReason.LastRiskCaseEnding:
                    return GetRunAfterRiskAnalysis();
                case TableExportReason.UserInitiatedExportFromPublishTab:
                    return GetRunAtPlanPublish();
                case TableExportReason.UserInitiatedExportFromSaveAs:
                    return GetRunAtProjectSave();
                case TableExportReason.UserInitiatedExportFromProjectScenariosGrid:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns null when the script ran without throwing or when the run info has no script id.
        /// A script id of -1 returns the cached error message, or an empty string when there is
        /// none. An exception from the run is returned as its message text.
        /// </summary>
        public string RunExport(ScriptRunnerCache runnerCache, Dictionary<string, string> dictionary, string localPathName, string[] dataSources,
            string scenarioName, int? replicationNumber)
        {
            ScriptRunnerCache.ScriptRunInfo runInfo = runnerCache.GetEvaluateRunInfo(this);
            string text = null;
            if (runInfo.GetScriptId() == -1)
            {
                text = runInfo.ErrorMessage ?? string.Empty;
            }
            else if (runInfo.GetScriptId().HasValue)
            {
                try
                {
                    // A null scenario becomes an empty string and a null replication number
                    // becomes -1, because the context carries non-null values.
                    runInfo.GetRunner().RunExportScript(
                        runInfo.GetScriptId().Value,
                        dictionary,
                        new ExportContext(
                            localPathName,
                            dataSources,
                            scenarioName ?? string.Empty,
                            replicationNumber ?? -1));
                }
                catch (Exception exception)
                {
                    text = exception.Message;
                }
            }

            return text;
        }

        /// <summary>
        /// Adapters between the grid's delegated properties and the trigger accessors.
        /// </summary>
        private bool GetManualExportValue() { return GetRunOnManualExport(); }
        private void SetManualExportValue(bool value) { SetRunOnManualExport(value); }
        private bool GetAfterReplicationValue() { return GetRunAfterReplication(); }
        private void SetAfterReplicationValue(bool value) { SetRunAfterReplication(value); }
        private bool GetAfterPlanValue() { return GetRunAfterPlan(); }
        private void SetAfterPlanValue(bool value) { SetRunAfterPlan(value); }
        private bool GetAfterRiskAnalysisValue() { return GetRunAfterRiskAnalysis(); }
        private void SetAfterRiskAnalysisValue(bool value) { SetRunAfterRiskAnalysis(value); }
        private bool GetAtPlanPublishValue() { return GetRunAtPlanPublish(); }
        private void SetAtPlanPublishValue(bool value) { SetRunAtPlanPublish(value); }
        private bool GetAtProjectSaveValue() { return GetRunAtProjectSave(); }
        private void SetAtProjectSaveValue(bool value) { SetRunAtProjectSave(value); }

        /// <summary>
        /// XML read callbacks. They use the public setters, so loading raises change notifications
        /// as well.
        /// </summary>
        private void ReadManualExport(bool value)
        {
            SetRunOnManualExport(value);
        }

        private void ReadAfterReplication(bool value)
        {
            SetRunAfterReplication(value);
        }

        private void ReadAfterPlan(bool value)
        {
            SetRunAfterPlan(value);
        }

        private void ReadAfterRiskAnalysis(bool value)
        {
            SetRunAfterRiskAnalysis(value);
        }

        private void ReadAtPlanPublish(bool value)
        {
            SetRunAtPlanPublish(value);
        }

        private void ReadAtProjectSave(bool value)
        {
            SetRunAtProjectSave(value);
        }
    }
}
