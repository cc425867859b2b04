/*
 * Provides the shared base for the import and export scripts attached to an object definition. It
 * holds a name, a description and an ordered list of key/value parameters, shows them in the
 * property grid and in search, and saves and loads them as XML. Before a run, GetParameterValues
 * can expand tokens in parameter values against a property bag. Every edit goes through
 * NotifyPropertyChanged, which raises PropertyChanged and marks the parent's scripts as changed.
 * Loading runs Create, then ReadFromXml and its attribute and parameter readers, then AddToParent;
 * each subclass supplies the element name, extra attributes, naming rules and backing script file
 * handling.
 */
using Microsoft.Extensions.Logging;
using Dorvetec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using AddInLoading;
using AllocationModel;
using App.Experiments;
using ComponentExtensions;
using Experimentation;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Scheduling;
using Xml;

namespace Calendars
{
    abstract class ScriptObject : GalteZa.IImportScript, GalteZa.IExportScript, IItemDescriptor, IGridObject, IOwnedByBag, INotifyPropertyChanged, ISearchableItem, IScriptedObject
    {
        private string description;
        public abstract string Name { get; set; }

        public ScriptObject(Storage.ObjectDefinition parent)
        {
            description = string.Empty;
            // The parameters field initializer runs before this constructor body, so the view
            // wraps the live list and later additions show through it.
            parameterView = new ReadOnlyListView<ScriptParameter>(parameters);
            parentObjDef = parent;

            // A null parent leaves the logger and the context unset, so Log writes nothing and
            // treats debug logging as off.
            if (parent != null)
            {
                messageLogger = ScriptHostSetup.ResolveLogger(parent.Context);
                SetContext(ScriptContext.ForExtension(parent.Context));
            }
        }

        public ScriptContext GetContext() { return context; } private ScriptContext context; private void SetContext(ScriptContext value) { context = value; }
        /// <summary>
        /// Writes when debug logging is on or the level is above Debug. For example, a Warning is
        /// written even with debug logging off, and a Debug message with no context is dropped.
        /// </summary>
        private protected void Log(string message, Microsoft.Extensions.Logging.LogLevel level = LogLevel.Debug)
        {
            if (GetContext()?.GetDebugLogging() == true || level > LogLevel.Debug)
                messageLogger?.LogMessage(message);
        }

        public string Description
        {
            get => description;
            // Each assignment, including one from XML loading, raises PropertyChanged and flags
            // the parent's scripts as changed.
            set
            {
                // Gets called during load from XML
                description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public ReadOnlyListView<ScriptParameter> GetParameters()
        {
            return parameterView;
        }

        private protected string GetParameterCountText()
        {
            return $"{GetParameters().Count} Parameters";
        }

        /// <summary>
        /// Keys are compared with ordinal ==, so "Key" and "key" are both allowed. Parameters read
        /// from XML bypass this check.
        /// </summary>
        public void AddParameter(string key, string value)
        {
            if (parameters.Any(parameter => parameter.GetKey() == key))
                throw new Exception($"_parameters already contains key '{key}'");

            parameters.Add(new ScriptParameter(this, key, value));
        }

        /// <summary>
        /// Tokens are expanded only when a resolver is given; otherwise values are returned as
        /// stored. On a duplicate key, Add throws and the exception is swallowed, so the first
        /// parameter with that key keeps its value.
        /// </summary>
        public Dictionary<String, String> GetParameterValues(Func<string, string> getPropertValueFromName, string basePath)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            using (ReadOnlyListView<ScriptParameter>.ListViewEnumerator enumerator = GetParameters().GetListEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ScriptParameter parameter = enumerator.CurrentItem;
                    string key = parameter.GetKey();
                    string value = parameter.GetValue();
                    if (TemplateExpander.ContainsToken(value) && getPropertValueFromName != null)
                    {
                        value = TemplateExpander.Expand(value, getPropertValueFromName, basePath, null);
                    }

                    try
                    {
                        values.Add(key, value);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }

            return values;

        }
        /// <summary>
        /// A null instance falls back to the parent's root instance. Property names are matched
        /// ignoring case, and a name that matches nothing resolves to null. With no property group,
        /// no resolver is passed and no tokens are expanded.
        /// </summary>
        public Dictionary<String, String> GetPropertyBagValues(Bindings.ObjectInstance propertyBagInstance)
        {
            propertyBagInstance ??= ParentObjDef.RootInstance;
            // The coordinator's run-settings value is passed as basePath for expansion; it is null
            // when there is no parent or coordinator.
            return GetParameterValues(propertyBagInstance?.propertyGroup != null
                ? propertyName => propertyBagInstance.propertyGroup.Find(property => StringExtensions.IsSameIgnoreCaseAlt(property.Name, propertyName), FactoryFlag.Flag0)?.StringValue
                : null,
                ParentObjDef?.Coordinator?.GetRunSettings().GetTruncateTimeZone());
        }

        // IItemDescriptor

        public string ProjectItemName() => ParentObjDef.Coordinator.Name;
        public string ItemName() => Name;
        public string ItemTypeName() => GetGridObjectClassName();

        /// <summary>
        /// Keys are matched by reference against the two SearchResultSet keys. Any other key gives
        /// null.
        /// </summary>
        public string GetNameForKey(object o)
        {
            if (o == SearchResultSet.NameKey)
                return "Name";
            if (o == SearchResultSet.DescriptionKey)
                return "Description";
            return null;
        }

        public string GetDisplayNameForKey(object o)
        {
            if (o == SearchResultSet.NameKey)
                return "Name";
            if (o == SearchResultSet.DescriptionKey)
                return "Description";
            return null;
        }

        public string SearchableValueFor(object o)
        {
            if (o == SearchResultSet.NameKey)
                return Name;
            if (o == SearchResultSet.DescriptionKey)
                return Description;
            return null;
        }

        /// <summary>
        /// The name is always searchable. The description is searched only when the session's
        /// object definition is this script's own parent.
        /// </summary>
        public void SubmitToSearch(ISearchItemReceiver receiver, ModelSession session)
        {
            receiver.SetSearchItem(this, SearchResultSet.NameKey, session);
            if (IsOwnedBy(session.GetObjectDefinition()))
                receiver.SetSearchItem(this, SearchResultSet.DescriptionKey, session);
        }

        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// Adds a General category holding name and description, and an execution settings
        /// category. The subclass appends its own items to that category.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition propertyBagDefinition)
        {
            TreeItem generalItem = list.FindOrAdd(ResourceStrings.CategoryName_General);
            // Renames typed in the grid pass through CanRenameTo before SetNameValue.
            list.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), generalItem, Name, null, PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription(),
                new DelegatedProperty<string>(GetNameValue, SetNameValue, CanRenameTo)));
            list.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), generalItem, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.InstanceDescriptionPropertyDescription(),
                new DelegatedProperty<string>(GetDescriptionValue, SetDescriptionValue)));

            TreeItem executionItem = TreeItem.Create("ExecutionSettings", ResourceStrings.CategoryName_ExecutionSettings, null, null, true);
            list.Add(executionItem);
            // The parameter count is read-only text. Its setter does nothing, and the button opens
            // a ScriptParameterCollection for editing.
            list.Add(new TreeItem(ResourceStrings.DataScriptParametersDisplayName(), executionItem, GetParameterCountText(), GetParameterCountText(), PropertyGridFeel.button, ResourceStrings.ImportScriptParametersDescription(),
                new DelegatedProperty<string>(GetParameterCountValue, _ => { }, null, null, null, null, null, CreateParameterCollection)));
            AddScriptSpecificGridItemProperties(list, executionItem);

            return list;
        }

        /// <summary>
        /// Compares by reference, so an equal but distinct definition does not count as owner. A
        /// script with no parent owns nothing.
        /// </summary>
        public bool IsOwnedBy(Bindings.ObjectDefinition definition)
        {
            return ParentObjDef != null && ReferenceEquals(ParentObjDef, definition);
        }

        public abstract string GetGridObjectClassName();
        public abstract string GetGridObjectDescription();

        private protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // Every property change, including those raised by subclasses, marks the parent
            // definition's scripts as changed.
            ParentObjDef?.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Scripts);
        }

        protected internal void NotifyParametersChanged()
        {
            NotifyPropertyChanged("Parameters");
        }

        private protected abstract TreeItemList AddScriptSpecificGridItemProperties(TreeItemList param, TreeItem exportItem);

        public abstract string ObjectType { get; }

        protected abstract string XmlElementName { get; }

        private protected abstract void WriteScriptSpecificAttributes(XmlWriter writer);

        private protected abstract void ReadScriptSpecificAttributes(XmlReader reader);

        public event PropertyChangedEventHandler PropertyChanged;

        public object Item => this;
        public string Group => ResourceStrings.DataScriptClassNamePluralForm();
        public int GroupImportance => 0;
        public string DisplayName => Name;
        public string Category => null;
        public int IconIndex => 0;
        public System.Drawing.Image Icon => null;
        public int StateIconIndex => 0;
        /// <summary>
        /// Joins the install problem and the parse problem with a blank line, then trims. For
        /// example, with only a parse problem "x", "\n\nx" trims to "x". It is null when neither
        /// problem is set.
        /// </summary>
        public string Summary
        {
            get
            {
                if (ExecuteScriptParseProblem != null || DependencyInstallProblem != null)
                    return $"{DependencyInstallProblem}\n\n{ExecuteScriptParseProblem}".Trim();
                return null;
            }
        }

        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// A change of case only, such as "Foo" to "foo", skips the parent's identifier check, so
        /// the object does not clash with its own current name.
        /// </summary>
        public bool CanRenameTo(string newName, ref string error)
        {
            if (!NameValidator.IsValidName(newName, ref error))
            {
                return false;
            }

            if (!StringExtensions.IsSameIgnoreCaseAlt(Name, newName))
            {
                if (ParentObjDef?.IsValidIdentifier(newName, ref error) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the subclass's element with Name and Description attributes, written only when
        /// not empty. A DataScriptParameters child follows, holding one DataScriptParameter per
        /// parameter, and it is omitted when there are no parameters.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName);

            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", Name);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Description", Description);
            WriteScriptSpecificAttributes(writer);

            // Write all of the parameters
            if (GetParameters().Count > 0)
            {
                writer.WriteStartElement(ParametersElementName);
                using (ReadOnlyListView<ScriptParameter>.ListViewEnumerator enumerator = GetParameters().GetListEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ScriptParameter parameter = enumerator.CurrentItem;
                        writer.WriteStartElement("DataScriptParameter");
                        parameter.WriteXml(writer);
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// The reader must be on an ImportScript or ExportScript element. Any other name returns
        /// null without reading. A script read without a parent is not attached anywhere.
        /// </summary>
        public static ScriptObject Create(XmlReader reader, XmlReadContext context, Storage.ObjectDefinition parent)
        {
            ScriptObject script = null;
            if (reader.Name == "ImportScript")
            {
                script = new ImportScript(parent);
            }
            else if (reader.Name == "ExportScript")
            {
                script = new ExportScript(parent);
            }

            if (script != null)
            {
                script.ReadFromXml(reader);
                if (parent != null)
                {
                    script.AddToParent();
                }
            }

            return script;
        }

        private bool ReadFromXml(XmlReader reader)
        {
            return XmlFormatter.ReadSimpleElement(reader, XmlElementName, ReadAttributes, ReadParametersElement);
        }

        private bool ReadParametersElement(XmlReader reader)
        {
            return XmlFormatter.ReadSimpleElement(reader, ParametersElementName, null, ReadParameterElement);
        }

        private bool ReadParameterElement(XmlReader reader)
        {
            return XmlFormatter.ReadSimpleElement(reader, "DataScriptParameter", ReadParameter, null);
        }

        /// <summary>
        /// The parameter is added to the list before its XML is read, so it stays in the list even
        /// if reading fails partway.
        /// </summary>
        private void ReadParameter(XmlReader reader)
        {
            ScriptParameter parameter = new ScriptParameter(this);
            parameters.Add(parameter);
            parameter.ReadXml(reader);
        }

        private protected abstract void AddToParent();

        /// <summary>
        /// Set elsewhere. Together with ExecuteScriptParseProblem, it feeds Summary.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public string DependencyInstallProblem { get; set; } = null;

        [System.Reflection.Obfuscation(Exclude = true)]
        public string ExecuteScriptParseProblem { get; set; } = null;

        public Storage.ObjectDefinition ParentObjDef => parentObjDef;

        public int? EvaluateScriptId { get; set; }

        public string ScriptedObjectName => Name;

        public abstract string ScriptedObjectTypeName { get; }

        public abstract string InitialContent { get; }

        /// <summary>
        /// The name the script file is kept under; the same as the object's name, so setting it
        /// renames the object (and, through Name, its file).
        /// </summary>
        public string ScriptName
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>
        /// The text of the backing script file; the initial content while no file has been
        /// written. Setting it writes the file.
        /// </summary>
        public string ScriptContent
        {
            // While the backing file does not exist, the subclass's starter text is returned, so a
            // new script shows the template.
            get
            {
                string path = this.GetFullPath();
                return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : InitialContent;
            }
            set { SetBackingScriptFileContent(value); }
        }

        /// <summary>
        /// Overwrites the backing file with the starter text, discarding any edits.
        /// </summary>
        public void ResetContent()
        {
            SetBackingScriptFileContent(InitialContent);
        }

        public abstract string RemoveBackingScriptFile();
        public abstract void RenameScriptFile(string oldName);
        public abstract void SetBackingScriptFileContent(string content);

        private string GetNameValue()
        {
            return Name;
        }

        private void SetNameValue(string value)
        {
            Name = value;
        }

        private string GetDescriptionValue()
        {
            return Description;
        }

        private void SetDescriptionValue(string value)
        {
            Description = value;
        }

        private string GetParameterCountValue()
        {
            return GetParameterCountText();
        }

        private IGridObjectCollection CreateParameterCollection()
        {
            return new ScriptParameterCollection(this);
        }

        private void ReadAttributes(XmlReader reader)
        {
            // Both values go through the property setters, so loading raises change notifications
            // and flags the parent.
            XmlFormatter.ReadBoolAttribute(reader, "Name", (string value) => SetNameFromXml(value));
            XmlFormatter.ReadBoolAttribute(reader, "Description", (string value) => SetDescriptionFromXml(value));
            ReadScriptSpecificAttributes(reader);
        }

        private void SetNameFromXml(string value)
        {
            Name = value;
        }

        private void SetDescriptionFromXml(string value)
        {
            Description = value;
        }

        /// <summary>
        /// Backing field for the subclasses' Name property.
        /// </summary>
        private protected string name;
        private protected readonly ILogSink messageLogger;
        private readonly ReadOnlyListView<ScriptParameter> parameterView;
        /// <summary>
        /// Internal so code outside the class can reach the same list that the read-only view
        /// exposes.
        /// </summary>
        internal readonly List<ScriptParameter> parameters = new List<ScriptParameter>();
        private const string ParametersElementName = "DataScriptParameters";
        private readonly Storage.ObjectDefinition parentObjDef;
    }
}
