/*
 * Represents one named data binding of a table, which either wraps an import or export connector
 * with per-table and per-column settings, or refers to a grid data provider by ID together with an
 * opaque block of provider settings bytes. Connector bindings build their settings objects up
 * front, one for the table and one for each column the manager reports, and keep connector-side
 * binding values in step as columns are inserted, removed, updated or refreshed. Provider bindings
 * resolve the provider lazily from stored schema on first use and cache it. WriteXml and
 * ReadBinding persist either form; ReadBinding finds the connector by name before the nested
 * settings are parsed, so its schemas are available, and then applies those settings to the new
 * binding.
 */
using App.Collections;
using App.Experiments;
using AllocationModel;
using Bindings;
using ComponentExtensions;
using Constraints;
using Localization;
using ModelElements;
using ModelHelpers;
using Properties2;
using PropertyGrid2;
using Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Tables;
using Xml;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Descriptors
{
    /// <summary>
    /// Serves as both an import binding and an export binding; the explicit DataConnector members
    /// expose the connector only when it is of the matching kind.
    /// </summary>
    internal class NamedDataBinding : GalteZa.ITableImportBinding, GalteZa.IDataExportBinding
    {
        /// <summary>
        /// Null when the binding was built from a manager alone; when built from a BoundTable it is
        /// the same object as bindingManager.
        /// </summary>
        private readonly BoundTable boundTable;
        private readonly ITableBindingManager bindingManager;
        /// <summary>
        /// Backing name, used only when there is no connector, because the Name getter prefers the
        /// connector's name.
        /// </summary>
        private string name;
        /// <summary>
        /// Cached provider, either passed to a constructor or resolved on demand by
        /// GetDataProvider.
        /// </summary>
        private GalteZa.Extensions.IGridDataProvider dataProvider;
        /// <summary>
        /// Passed unchanged to the provider for summaries and data sources, and written as binary
        /// data by WriteXml.
        /// </summary>
        private readonly byte[] providerConfig;
        private readonly Guid providerId;
        private readonly ImporterItem connector;
        /// <summary>
        /// Null for provider-based bindings, which is why IsColumnAvailable returns before touching
        /// it when there is no connector.
        /// </summary>
        private readonly TableAddInSettings tableSettings;
        /// <summary>
        /// Keyed by the column object itself, which may be a PropertyDefinition, a
        /// StateVariableDefinition or any other object the manager reports; WriteXml groups the
        /// entries by that type.
        /// </summary>
        private readonly Dictionary<object, ColumnAddInSettings> columnBindings = new Dictionary<object, ColumnAddInSettings>();

        /// <summary>
        /// Builds a provider binding from an ID alone; the provider object is looked up later. Name
        /// is assigned before boundTable, so Table() is still null and the setter sends no rename
        /// notification during construction.
        /// </summary>
        public NamedDataBinding(string name, BoundTable table, Guid providerId, byte[] providerConfig)
        {
            Name = name;
            boundTable = table;
            bindingManager = table;
            this.providerId = providerId;
            this.providerConfig = providerConfig;
        }

        /// <summary>
        /// Same as the ID form but with the provider already known, so no lookup is needed; a null
        /// provider leaves the ID empty, which makes IsBound false.
        /// </summary>
        public NamedDataBinding(string name, BoundTable table, GalteZa.Extensions.IGridDataProvider provider, byte[] providerConfig)
        {
            Name = name;
            boundTable = table;
            bindingManager = table;
            dataProvider = provider;
            this.providerConfig = providerConfig;
            providerId = provider != null ? provider.UniqueID : Guid.Empty;
        }

        /// <summary>
        /// The chained constructor builds all settings with the table acting as manager, and
        /// boundTable is assigned only afterwards.
        /// </summary>
        public NamedDataBinding(BoundTable table, ImporterItem connector)
            : this((ITableBindingManager)table, connector)
        {
            boundTable = table;
        }

        /// <summary>
        /// Creates a connector binding with one TableAddInSettings for the table and one
        /// ColumnAddInSettings per column the manager reports, each column setting linked to the
        /// table setting. The provider fields stay empty, so IsBound depends on the connector
        /// alone.
        /// </summary>
        public NamedDataBinding(ITableBindingManager manager, ImporterItem connector)
        {
            bindingManager = manager;
            this.connector = connector;
            tableSettings = new TableAddInSettings(Connector, BaseTable());
            foreach (object column in BaseTable().GetColumns())
            {
                columnBindings[column] = new ColumnAddInSettings(Connector, BaseTable(), column, GetTableSettings());
            }
            providerId = Guid.Empty;
            dataProvider = null;
        }

        public BoundTable Table()
        {
            return boundTable;
        }

        public ITableBindingManager BaseTable()
        {
            return bindingManager;
        }

        public ProjectInfo GetProject()
        {
            // Prefers the manager's parent and falls back to the table's; a null anywhere along
            // the chain gives a null project.
            var parent = BaseTable()?.Parent ?? Table()?.Parent;
            return parent?.Coordinator?.Project;
        }

        public string Name
        {
            get { return Connector?.Name ?? name; }
            set
            {
                // Renaming a connector binding is ignored because the getter would keep returning
                // the connector's name anyway.
                if (Connector != null)
                {
                    return;
                }

                var oldName = name;
                name = value;
                // The table is notified with the previous name after the new one is stored.
                Table()?.NotifyBindingRenamed(this, oldName);
            }
        }

        /// <summary>
        /// Resolves the provider only when none is cached and an ID is set; a failed lookup leaves
        /// the field null, so the next call tries again.
        /// </summary>
        private GalteZa.Extensions.IGridDataProvider GetDataProvider(ServiceContainer services)
        {
            if ((this.dataProvider == null) &&
                (this.ProviderId() != System.Guid.Empty))
            {
                var storage = ImporterStorage.GetStoredSchema(services);
                this.dataProvider = storage?.GetGridDataProviderFor(this.ProviderId());
            }

            return this.dataProvider;
        }

        public byte[] ProviderConfig()
        {
            return providerConfig;
        }

        /// <summary>
        /// Gets the ID of the grid data provider used to create the binding.
        /// </summary>
        public Guid ProviderId()
        {
            return providerId;
        }

        /// <summary>
        /// Gets the data connector used to create the binding.
        /// </summary>
        /// <remarks>
        /// If the binding was created from a grid data provider, this property will be <c>null</c>.
        /// </remarks>
        public ImporterItem Connector
        {
            get
            {
                return connector;
            }
        }

        public TableAddInSettings GetTableSettings()
        {
            return tableSettings;
        }

        /// <summary>
        /// Returns true when any settings reachable from this binding hold a string reference,
        /// checking in turn the connector's user properties, the connector's properties for the
        /// configuration named configName (matched ignoring case), the table settings with and
        /// without that configuration, and then each model column's settings. Provider bindings
        /// return false at once.
        /// </summary>
        public bool IsColumnAvailable(string configName)
        {
            if (Connector == null)
            {
                return false;
            }

            var config = Connector.GetConfigurations().FirstOrDefault(c => StringExtensions.IsSameIgnoreCaseAlt(c.GetConfigurationName(), configName));
            if (Connector.GetUserPropertyValues().HasStringReference() || (Connector.GetConfigurationPropertyValues(config)?.HasStringReference() ?? false))
            {
                return true;
            }

            if (GetTableSettings().TableSettings.HasStringReference() || (GetTableSettings().GetSettings(config)?.HasStringReference() ?? false))
            {
                return true;
            }

            // The column checks need the table model, so a binding built only from a manager
            // reports false once the connector and table checks fail.
            if (this.Table() == null)
            {
                return false;
            }

            foreach (PropertyDefinition col in this.Table().GetModel().GetColumnList())
            {
                if ((GetColumnBinding(col)?.ColumnSettings.HasStringReference() ?? false))
                {
                    return true;
                }
                if ((GetColumnBinding(col)?.GetSettings(config)?.HasStringReference() ?? false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null for a column with no entry, such as one the binding was never told about
        /// through InsertColumn or SetColumnBinding.
        /// </summary>
        public ColumnAddInSettings GetColumnBinding(object column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            if (columnBindings.TryGetValue(column, out var toReturn))
            {
                return toReturn;
            }

            return null;
        }

        public void SetColumnBinding(object column, ColumnAddInSettings value)
        {
            // Overwrites any existing entry; unlike InsertColumn it leaves the connector
            // untouched.
            columnBindings[column] = value;
        }

        public void InsertColumn(ITableBindingManager addIn, object column, int index)
        {
            // Provider bindings keep no column settings, so inserting a column has no effect on
            // them.
            if (Connector != null)
            {
                // Ensure that there is not a stale binding
                columnBindings[column] = new ColumnAddInSettings(this.Connector, addIn, column, GetTableSettings());
                Connector.UpdateBindingValueAt(addIn, column, index);
            }
        }

        public void RemoveColumn(ITableBindingManager addIn, object column)
        {
            // The local settings are dropped before the connector clears its value, so later
            // GetColumnBinding calls for this column return null.
            if (Connector != null)
            {
                columnBindings.Remove(column);
                Connector.ClearBindingValue(addIn, column);
            }
        }

        public void UpdateColumn(ITableBindingManager addIn, object column)
        {
            // Does nothing for provider bindings, as does RefreshColumn below.
            Connector?.ResetBindingValue(addIn, column);
        }

        public void RefreshColumn(ITableBindingManager addIn, object column)
        {
            Connector?.UpdateBindingValue(addIn, column);
        }

        public bool IsBound()
        {
            // True for a connector binding, or for a provider binding with a non-empty ID even
            // when that provider cannot currently be resolved.
            return (Connector != null || ProviderId() != Guid.Empty);
        }

        public string BuildDisplayName(ServiceContainer services)
        {
            string retVal = null;
            // The default binding shows only the provider; others add the name after a colon. For
            // a binding named Sales whose provider is named Csv the result is [Csv:Sales]; when
            // the provider cannot be resolved its ID in hyphenated D form replaces Csv, and a
            // connector binding with no provider shows the empty Guid.
            if (Name == "[Default]")
            {
                retVal = "[" + (GetDataProvider(services)?.Name ?? this.ProviderId().ToString("D")) + "]";
            }
            else
            {
                retVal = $"[{GetDataProvider(services)?.Name ?? this.ProviderId().ToString("D")}:{Name}]";
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the data provider works with files.
        /// </summary>
        public bool HasFileSupport(ServiceContainer services)
        {
            // False when the provider cannot be resolved, since a null reference fails the type
            // test.
            return this.GetDataProvider(services) is GalteZa.Extensions.IGridDataProviderWithFiles;
        }

        public string GetSummary(ServiceContainer services)
        {
            // Connector bindings are described by the connector, using the table's name and
            // default overall settings and preferring the BoundTable over the manager.
            if (this.Connector != null)
            {
                if (this.Table() != null ||
                    this.BaseTable() != null)
                {
                    if (this.Table() != null)
                    {
                        return this.Connector.GetSummary(this.Table().Name, new GridDataOverallSettings(this.Table(), this.Connector, null, null, false, null));
                    }
                    else if (this.BaseTable() != null)
                    {
                        return this.Connector.GetSummary(this.BaseTable().Name, new GridDataOverallSettings(this.BaseTable(), this.Connector, null, null, false, null));
                    }
                }
            }

            // Otherwise the resolved provider summarizes its settings bytes, with a resource
            // string naming the provider when it returns null; with no provider or no settings
            // bytes the result is null.
            if (this.GetDataProvider(services) != null &&
                this.ProviderConfig() != null)
            {
                var provider = this.GetDataProvider(services);
                return
                    provider.GetDataSummary(this.ProviderConfig()) ??
                    string.Format(ResourceStrings.DefaultGridDataProviderBindingSummary(), provider.Name);
            }

            return null;
        }

        public StatisticsScope GetBindingStatus(ServiceContainer services)
        {
            // Scope0 when the binding has a connector or a resolvable provider, Scope2 when an ID
            // is set but no provider can be found for it, and Scope1 when it has neither.
            if (this.Connector != null)
            {
                return StatisticsScope.Scope0;
            }
            else
            {
                if (this.GetDataProvider(services) != null)
                {
                    return StatisticsScope.Scope0;
                }
                else
                {
                    if (this.ProviderId() != Guid.Empty)
                    {
                        return StatisticsScope.Scope2;
                    }

                    return StatisticsScope.Scope1;
                }
            }
        }

        public BoundTable.GridDataSource BuildSettings(ServiceContainer services)
        {
            // An import connector becomes a source carrying the importer, while an export
            // connector cannot serve as a source and raises ApplicationException. Provider
            // bindings, and bindings with any other connector type, get a source with the resolved
            // provider, which may be null, and the settings bytes.
            if (this.Connector is GridDataImporter importer)
            {
                var source = new BoundTable.GridDataSource();
                source.SetImporter(importer);
                return source;
            }
            else if (this.Connector is GridDataExporter)
            {
                throw new System.ApplicationException();
            }
            else
            {
                var source = new BoundTable.GridDataSource();
                source.SetProvider(this.GetDataProvider(services));
                source.SetSettings(this.ProviderConfig());
                return source;
            }
        }

        /// <summary>
        /// Gets the export connector of this binding.
        /// </summary>
        public GridDataExporter GetExportConnector()
        {
            // Null for provider bindings; a connector of any type other than GridDataExporter
            // raises ApplicationException.
            if (Connector == null)
            {
                return null;
            }

            if (Connector is GridDataExporter exporter)
            {
                return exporter;
            }
            else
            {
                throw new ApplicationException();
            }
        }

        GalteZa.IImportDataConnector GalteZa.ITableImportBinding.DataConnector
        {
            get
            {
                // Null when the connector is absent or of the export kind; the export member below
                // mirrors this.
                return Connector as GridDataImporter;
            }
        }

        GalteZa.IExportDataConnector GalteZa.IDataExportBinding.DataConnector
        {
            get
            {
                return Connector as GridDataExporter;
            }
        }

        public override string ToString()
        {
            // For connector bindings this is the connector's name, not the stored one.
            return Name;
        }

        /// <summary>
        /// Write the binding to an <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="documentWriter"></param>
        /// <param name="prefix">
        /// Indicates whether the data binding is for an import table or export data.
        /// </param>
        public void WriteXml(System.Xml.XmlWriter writer, ItemsDocumentWriter documentWriter, string prefix)
        {
            writer.WriteStartElement("NamedDataBinding");
            // Written for both forms; for a connector binding it repeats the connector's name.
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", this.Name);
            if (Connector != null)
            {
                // With a prefix of Import, for example, this writes ImportName, and the nested
                // elements below become ImportTableSettings and ImportColumnSettings.
                XmlFormatter.WriteAttributeIfNotEmpty(writer, prefix + "Name", Connector.Name);

                // Default table settings are written only when they hold values, as an element
                // without ConfigName; per-configuration settings follow as elements of the same
                // name that carry ConfigName, which is how ReadBinding tells the two apart.
                if (this.GetTableSettings().TableSettings.GetValues().Count > 0)
                {
                    writer.WriteStartElement(prefix + "TableSettings");
                    this.GetTableSettings().TableSettings.WriteXml(writer);
                    writer.WriteEndElement();
                }

                foreach (Tuple<ImporterConfiguration, PropertyValueStore> entry in this.GetTableSettings().GetAllSettings())
                {
                    writer.WriteStartElement(prefix + "TableSettings");
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "ConfigName", entry.Item1.GetConfigurationName());
                    entry.Item2.WriteXml(writer);
                    writer.WriteEndElement();
                }

                // Column settings are split by key type into three groups so each can be found
                // again by name on read: model properties by their own name, state variables by
                // theirs, and any other column by the name the manager gives it.
                var columnSettings = columnBindings
                    .Where(pair => pair.Key is PropertyDefinition)
                    .ToDictionary(pair => (PropertyDefinition)pair.Key, pair => pair.Value);
                WriteColumnSettings(writer, prefix, string.Empty, columnSettings, column => column.Name);
                var stateSettings = columnBindings
                    .Where(pair => pair.Key is StateVariableDefinition)
                    .ToDictionary(pair => (StateVariableDefinition)pair.Key, pair => pair.Value);
                WriteColumnSettings(writer, prefix, "State", stateSettings, state => state.Name);
                var generalSettings = columnBindings
                    .Where(pair => !(pair.Key is PropertyDefinition) && !(pair.Key is StateVariableDefinition))
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
                WriteColumnSettings(writer, prefix, "General", generalSettings, GetColumnName);
            }
            else
            {
                // Provider bindings store only the ID and the settings bytes; they have no table
                // or column settings.
                XmlFormatter.WriteGuidAttribute(writer, "ProviderId", this.ProviderId());

                writer.WriteStartElement("ProviderSettings");
                XmlFormatter.WriteBinaryData(writer, this.ProviderConfig());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Nothing for a group is written unless at least one of its columns has default values;
        /// then each column with default values gets an element without ConfigName, and every
        /// configuration entry of every column gets an element with ConfigName. An empty column
        /// name omits the ColumnName attribute.
        /// </summary>
        private static void WriteColumnSettings<T>(System.Xml.XmlWriter writer, string prefix, string group, Dictionary<T, ColumnAddInSettings> settings, Func<T, string> getName)
        {
            if (settings.Count > 0)
            {
                if (settings.Values.Any(value => value.ColumnSettings.GetValues().Count > 0))
                {
                    foreach (KeyValuePair<T, ColumnAddInSettings> pair in settings)
                    {
                        var columnName = getName(pair.Key);

                        if (pair.Value.ColumnSettings.GetValues().Count > 0)
                        {
                            writer.WriteStartElement(prefix + group + "ColumnSettings");
                            XmlFormatter.WriteAttributeIfNotEmpty(writer, "ColumnName", columnName);
                            pair.Value.ColumnSettings.WriteXml(writer);
                            writer.WriteEndElement();
                        }

                        foreach (Tuple<ImporterConfiguration, PropertyValueStore> entry in pair.Value.GetAllSettings())
                        {
                            writer.WriteStartElement(prefix + group + "ColumnSettings");
                            XmlFormatter.WriteAttributeIfNotEmpty(writer, "ColumnName", columnName);
                            XmlFormatter.WriteAttributeIfNotEmpty(writer, "ConfigName", entry.Item1.GetConfigurationName());
                            entry.Item2.WriteXml(writer);
                            writer.WriteEndElement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one element named prefix plus group plus ColumnSettings. Values without ConfigName
        /// go to settings under the column name, replacing any earlier entry; values with
        /// ConfigName go to configSettings, nested by column name and then configuration name. The
        /// body returns false when no store can be parsed.
        /// </summary>
        private static bool ReadColumnSettings(System.Xml.XmlReader reader, string prefix, string group, ImporterItem addIn, Dictionary<string, PropertyValueStore> settings, Dictionary<string, Dictionary<string, PropertyValueStore>> configSettings)
        {
            string columnName = null;
            string configName = null;
            return XmlFormatter.ReadSimpleElement(reader, string.Concat(prefix, group, "ColumnSettings"),
                attributeReader =>
                {
                    // The values are reset for each element because the captured variables are
                    // shared across repeated reads. A missing ColumnName is the empty name, for
                    // which WriteColumnSettings omits the attribute.
                    columnName = string.Empty;
                    XmlFormatter.ReadBoolAttribute(attributeReader, "ColumnName", (string value) => columnName = value);
                    configName = null;
                    XmlFormatter.ReadBoolAttribute(attributeReader, "ConfigName", (string value) => configName = value);
                },
                bodyReader =>
                {
                    // Parsed against the connector's per-column schema; with no connector the
                    // schema, data cache and context are all null.
                    AddInPropertyCollection schema = addIn?.Schema?.GetPerColumnProperties();
                    bool isDefault = true;
                    // Settings read without a configuration name are marked as the default ones.
                    if (configName != null)
                    {
                        isDefault = false;
                    }

                    ProjectInfo project = addIn?.GetContext()?.Coordinator?.Project;
                    PropertyValueStore values = PropertyValueStore.FromXml(bodyReader, schema, isDefault, addIn?.GetDataCache(), addIn?.GetContext(), project);
                    if (values != null)
                    {
                        if (configName == null)
                        {
                            settings[columnName] = values;
                        }
                        else
                        {
                            if (!configSettings.TryGetValue(columnName, out var byConfig))
                            {
                                byConfig = new Dictionary<string, PropertyValueStore>();
                                configSettings[columnName] = byConfig;
                            }

                            byConfig[configName] = values;
                        }

                        return true;
                    }

                    return false;
                });
        }

        /// <summary>
        /// Applies the name-keyed settings read from XML to the binding's column settings, with the
        /// default settings applied before the configuration-specific ones. Names that no longer
        /// resolve to a column, columns without settings in the binding, and configuration names
        /// the connector lacks (matched exactly, case included) are skipped without error.
        /// </summary>
        private static void ApplyColumnSettings<T, THost>(THost host, Func<THost, string, T> findColumn, Func<NamedDataBinding, T, ColumnAddInSettings> getBinding, ImporterItem addIn, NamedDataBinding binding, Dictionary<string, PropertyValueStore> settings, Dictionary<string, Dictionary<string, PropertyValueStore>> configSettings)
        {
            foreach (KeyValuePair<string, PropertyValueStore> entry in settings)
            {
                T column = findColumn(host, entry.Key);
                if (column != null)
                {
                    ColumnAddInSettings columnBinding = getBinding(binding, column);
                    if (columnBinding != null && entry.Value != null)
                    {
                        columnBinding.SetColumnSettings(entry.Value);
                    }
                }
            }

            foreach (KeyValuePair<string, Dictionary<string, PropertyValueStore>> entry in configSettings)
            {
                T column = findColumn(host, entry.Key);
                if (column != null)
                {
                    ColumnAddInSettings columnBinding = getBinding(binding, column);
                    if (columnBinding != null)
                    {
                        foreach (KeyValuePair<string, PropertyValueStore> configEntry in entry.Value)
                        {
                            var config = addIn.GetConfigurations().FirstOrDefault(c => c.GetConfigurationName() == configEntry.Key);
                            if (config != null)
                            {
                                columnBinding.SetSettings(config, configEntry.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one NamedDataBinding element and returns the binding it describes, or null when
        /// the element is not read, or when it names no known connector and there is no table.
        /// Active and UsedForLastImport come from attributes when present and reach the out
        /// parameters only once the element is read; otherwise both stay false.
        /// </summary>
        public static NamedDataBinding ReadBinding(System.Xml.XmlReader reader, XmlReadContext context, BoundTable table, ITableBindingManager manager, string prefix, IEnumerable<ImporterItem> connectors, out bool active, out bool usedForLastImport)
        {
            Guid readProviderId = Guid.Empty;
            byte[] readProviderData = null;
            // Kept when the element has no Name attribute, so a nameless provider binding becomes
            // the default binding.
            string readName = "[Default]";
            string readConnectorName = null;
            bool readActive = false;
            bool readUsedForLastImport = false;
            active = false;
            usedForLastImport = false;
            ImporterItem readConnector = null;
            var columnSettings = new Dictionary<string, PropertyValueStore>();
            var columnSettingGroups = new Dictionary<string, Dictionary<string, PropertyValueStore>>();
            var stateSettings = new Dictionary<string, PropertyValueStore>();
            var stateSettingGroups = new Dictionary<string, Dictionary<string, PropertyValueStore>>();
            var generalSettings = new Dictionary<string, PropertyValueStore>();
            var generalSettingGroups = new Dictionary<string, Dictionary<string, PropertyValueStore>>();
            PropertyValueStore readTableSettings = null;
            var connectorSettings = new Dictionary<string, PropertyValueStore>();

            if (XmlFormatter.ReadSimpleElement(reader, "NamedDataBinding",
                attributeReader =>
                {
                    XmlFormatter.ReadBoolAttribute(attributeReader, "Name", (string value) => readName = value);
                    XmlFormatter.ReadBoolAttribute(attributeReader, prefix + "Name", (string value) => readConnectorName = value);
                    XmlFormatter.ReadBoolAttribute(attributeReader, "ProviderId", (Guid value) => readProviderId = value);
                    XmlFormatter.ReadBoolAttribute(attributeReader, "Active", (bool value) => readActive = value);
                    XmlFormatter.ReadBoolAttribute(attributeReader, "UsedForLastImport", (bool value) => readUsedForLastImport = value);
                    if (readConnectorName != null)
                    {
                        // Looked up in the attribute phase, before any child is parsed, because
                        // the table and column readers need the connector's schemas and data
                        // cache. The name must match exactly, and an unknown name leaves the
                        // connector null.
                        readConnector = connectors.FirstOrDefault(item => item.Name == readConnectorName);
                    }
                },
                bodyReader =>
                {
                    // Each child is offered to the readers in turn until one accepts it; returning
                    // false reports that none did.
                    string configName = null;
                    if (XmlFormatter.ReadSimpleElement(bodyReader, "ProviderSettings", null,
                        dataReader => XmlFormatter.ReadBinaryData(dataReader, (byte[] data) => readProviderData = data)))
                    {
                        return true;
                    }

                    if (XmlFormatter.ReadSimpleElement(bodyReader, prefix + "TableSettings",
                        settingsAttributeReader =>
                        {
                            // Reset for each element because this variable is shared by every
                            // TableSettings child.
                            configName = null;
                            XmlFormatter.ReadBoolAttribute(settingsAttributeReader, "ConfigName", (string value) => configName = value);
                        },
                        settingsReader =>
                        {
                            AddInPropertyCollection schema = readConnector?.Schema?.GetPerTableProperties();
                            bool isDefault = true;
                            if (configName != null)
                            {
                                isDefault = false;
                            }

                            // The table's parent is preferred as the parsing context, falling back
                            // to the manager's.
                            ObjectDefinition parent = table?.Parent ?? manager?.Parent;
                            ProjectInfo project = parent?.Coordinator?.Project;
                            PropertyValueStore values = PropertyValueStore.FromXml(settingsReader, schema, isDefault, readConnector?.GetDataCache(), parent, project);
                            if (values != null)
                            {
                                if (configName == null)
                                {
                                    readTableSettings = values;
                                }
                                else
                                {
                                    connectorSettings[configName] = values;
                                }

                                return true;
                            }

                            return false;
                        }))
                    {
                        return true;
                    }

                    if (ReadColumnSettings(bodyReader, prefix, string.Empty, readConnector, columnSettings, columnSettingGroups))
                    {
                        return true;
                    }

                    if (ReadColumnSettings(bodyReader, prefix, "State", readConnector, stateSettings, stateSettingGroups))
                    {
                        return true;
                    }

                    if (ReadColumnSettings(bodyReader, prefix, "General", readConnector, generalSettings, generalSettingGroups))
                    {
                        return true;
                    }

                    return false;
                }))
            {
                active = readActive;
                usedForLastImport = readUsedForLastImport;

                if (readConnector != null)
                {
                    var binding = null as NamedDataBinding;
                    // The BoundTable form is preferred so that Table() is set and the column
                    // lookups below can use the model.
                    if (table != null)
                    {
                        binding = new NamedDataBinding(table, readConnector);
                    }
                    else if (manager != null)
                    {
                        binding = new NamedDataBinding(manager, readConnector);
                    }

                    if (readTableSettings != null && binding != null)
                    {
                        binding.GetTableSettings().SetTableSettings(readTableSettings);
                    }

                    // Configuration names the connector does not have are dropped.
                    foreach (var entry in connectorSettings)
                    {
                        var config = readConnector.GetConfigurations().FirstOrDefault(c => c.GetConfigurationName() == entry.Key);
                        if (config != null && binding != null)
                        {
                            binding.GetTableSettings().SetSettings(config, entry.Value);
                        }
                    }

                    // The first two groups look up columns through the table model, or through
                    // the manager's column lookup when there is no table. The general group uses
                    // the manager first.
                    ApplyColumnSettings<PropertyDefinition, BoundTable>(table, (host, columnName) => host != null ? host.GetModel().GetColumnDefinitions().FindProperty(columnName, FactoryFlag.Flag0) : manager.GetColumnByName(columnName) as PropertyDefinition, (owner, column) => owner.GetColumnBinding(column), readConnector, binding, columnSettings, columnSettingGroups);
                    ApplyColumnSettings<StateVariableDefinition, BoundTable>(table, (host, columnName) => host != null ? host.GetModel().GetInstanceFactory().GetStates().FindState(columnName) : manager.GetColumnByName(columnName) as StateVariableDefinition, (owner, column) => owner.GetColumnBinding(column), readConnector, binding, stateSettings, stateSettingGroups);
                    ApplyColumnSettings<object, ITableBindingManager>(manager ?? table, (host, columnName) => host.GetColumnByName(columnName), (owner, column) => owner.GetColumnBinding(column), readConnector, binding, generalSettings, generalSettingGroups);

                    return binding;
                }
                else
                {
                    if (table != null)
                    {
                        // The provider object is not resolved here; GetDataProvider does that
                        // later from the ID. Without a table no provider binding is created and
                        // null is returned.
                        return new NamedDataBinding(readName, table, readProviderId, readProviderData);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the name used for the General group; an unnamed column yields the empty string,
        /// for which no ColumnName attribute is written and which ReadColumnSettings reads back as
        /// the empty name.
        /// </summary>
        private string GetColumnName(object column)
        {
            return BaseTable()?.GetColumnName(column) ?? string.Empty;
        }
    }
}
