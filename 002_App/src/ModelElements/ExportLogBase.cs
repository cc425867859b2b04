/*
 * Presents a named log table as an export source: it lists the table's columns, yields its rows,
 * and keeps an ordered list of export bindings, one of which may be active and supplies the
 * exporter. Columns come from invoking the table delegate on the parent's interactive statistics
 * collector, filtered to plain visible properties and followed by add-in log expressions, and are
 * cached on first use. Export, ExportBound and ExportData check installation, per-reason flags and
 * the active binding, then hand this object, or a transformed one, to that binding's
 * GridDataExporter. Removal, save and restore record list indices so bindings can be reinserted
 * where they were, and the flags and bindings round-trip through an ExportableLog XML element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Dorvetec.Utils;
using GalteZa;
using GalteZa.Extensions;

// ReSharper disable once CheckNamespace

namespace ModelElements {
    /// <summary>
    /// Subclasses supply GetNativeObject, which turns a column index or tag and a row index into a
    /// cell value; GetString and the exporter read cells only through it, using the column order
    /// produced by CollectColumns.
    /// </summary>
    internal abstract class ExportLogBase : Properties2.ITableBindingManager, PropertyGrid.ITableExporter, IDataExportBindings,
        INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding> {
        /// <summary>
        /// The delegates are kept and invoked later. tableInCore maps a log manager to the table
        /// object that provides columns and rows, and simEngine maps a report model to rows when an
        /// export is scoped to one.
        /// </summary>
        public ExportLogBase(string name, Storage.ObjectDefinition parent, Func<Localization.ResourceLogManager, object> tableInCore,
            IEnumerable<Properties2.LogExpressionBase> addInColumns, Func<ReplicationRunner.ReportModel, object> simEngine) {
            _name = name;
            _parent = parent;
            _nativeTableInCore = tableInCore;
            _nativeGetSimEngine = simEngine;
            _addInColumns = addInColumns;
        }

        public string Name {
            get { return _name; }
        }

        public Storage.ObjectDefinition Parent {
            get { return _parent; }
        }

        private Func<Localization.ResourceLogManager, object> NativeTableInCore {
            get { return _nativeTableInCore; }
        }

        private Func<ReplicationRunner.ReportModel, object> NativeGetSimEngine {
            get { return _nativeGetSimEngine; }
        }

        private IEnumerable<Properties2.LogExpressionBase> AddInColumns {
            get { return _addInColumns; }
        }

        /// <summary>
        /// The six export flags all start false and are set by the setters or ReadLogXml.
        /// IsExportCandidate consults five of them; the end-of-replication flag is only stored and
        /// written to XML.
        /// </summary>
        public bool GetExportOnPlanRunComplete() {
            return _exportOnPlanRunComplete;
        }

        public void SetExportOnPlanRunComplete(bool value) {
            _exportOnPlanRunComplete = value;
        }

        public bool GetExportOnRiskAnalysisRunComplete() {
            return _exportOnRiskAnalysisRunComplete;
        }

        public void SetExportOnRiskAnalysisRunComplete(bool value) {
            _exportOnRiskAnalysisRunComplete = value;
        }

        public bool GetExportOnPublishPlan() {
            return _exportOnPublishPlan;
        }

        public void SetExportOnPublishPlan(bool value) {
            _exportOnPublishPlan = value;
        }

        public bool GetExportOnEndOfReplication() {
            return _exportOnEndOfReplication;
        }

        public void SetExportOnEndOfReplication(bool value) {
            _exportOnEndOfReplication = value;
        }

        public bool GetExportOnProjectSave() {
            return _exportOnProjectSave;
        }

        public void SetExportOnProjectSave(bool value) {
            _exportOnProjectSave = value;
        }

        public bool GetExportPlanOnProjectSave() {
            return _exportPlanOnProjectSave;
        }

        public void SetExportPlanOnProjectSave(bool value) {
            _exportPlanOnProjectSave = value;
        }

        /// <summary>
        /// The first call builds the array and later calls reuse it. CollectColumns returns a
        /// non-null empty array when no coordinator or table is available, and that empty result is
        /// cached too, so columns are not looked up again.
        /// </summary>
        protected object[] EnsureColumns() {
            if (cachedColumns == null)
                cachedColumns = CollectColumns();

            return cachedColumns;
        }

        public Descriptors.NamedDataBinding GetActiveBinding() {
            return _activeExportBinding;
        }

        private void SetActiveBinding(Descriptors.NamedDataBinding binding) {
            _activeExportBinding = binding;
        }

        /// <summary>
        /// Only a binding already in the list can become active; anything else, including null, is
        /// ignored and the current active binding stays.
        /// </summary>
        public void ActivateBinding(Descriptors.NamedDataBinding binding) {
            var contains = ExportBindings.Contains(binding);

            // don't allow bogus bindings
            if (!contains)
                return;

            SetActiveBinding(binding);
        }

        public bool HasActiveBinding() {
            return GetActiveBinding() != null;
        }

        #region IDataExportBindings Interface Members

        public IEnumerable<Descriptors.NamedDataBinding> ExportBindings {
            get { return bindings; }
        }

        /// <summary>
        /// When the nesting counter is active, as inside the scope ReadExportBindings opens around
        /// info.Connector.AddBinding, the table's existing binding is returned instead of adding a
        /// new one. First throws if no binding has that table as its connector.
        /// </summary>
        public Descriptors.NamedDataBinding AddBinding(Properties2.ImporterItem table) {
            if (_nonAssociationDataBinding.IsActive)
                return bindings.First(binding => binding.Connector == table);

            // At most one binding per connector table is allowed; a second request for the same
            // table adds nothing and returns null.
            var duplicateBinding = bindings.Any(binding => binding.Connector == table);
            if (!duplicateBinding) {
                var dataBinding = new Descriptors.NamedDataBinding(this, table);
                bindings.Add(dataBinding);

                // A newly added binding always becomes the active one, replacing any earlier
                // active binding.
                SetActiveBinding(bindings[bindings.Count - 1]);

                return dataBinding;
            }

            return null;
        }

        /// <summary>
        /// Returns an opaque RemovedBindingState for RestoreRemovedBinding, or null when the
        /// binding is not in the list.
        /// </summary>
        public object RemoveBinding(Descriptors.NamedDataBinding binding) {
            var contains = bindings.Contains(binding);
            if (!contains) {
                return null;
            }

            // The index is taken before removal so a restore can reinsert the binding at its old
            // position.
            var index = bindings.IndexOf(binding);
            var oldBinding = new RemovedBindingState();
            oldBinding.SetIndex(index);
            oldBinding.SetBinding(binding);

            // remove the binding from the collection
            bindings.Remove(binding);

            // if there was an active binding, and this was it, remove it
            if (GetActiveBinding() == binding) {
                oldBinding.SetWasActive(true);
                SetActiveBinding(null);
            }

            // Whenever bindings remain, the binding now at the removed index becomes active, even
            // if the removed one was not active. For [A, B, C], removing B makes C active;
            // removing C makes index 2 out of range, so it wraps to 0 and A becomes active.
            if (bindings.Count > 0) {
                if (index >= bindings.Count)
                    index = 0;
                SetActiveBinding(bindings[index]);
            }

            // The connector is told to drop its side of the link after the local list is updated.
            binding.Connector?.RemoveTableBinding(binding);

            return oldBinding;
        }

        /// <summary>
        /// Reverses RemoveBinding: reinserts at the saved index, reactivates only if the binding
        /// had been active, and re-registers it with its connector. Anything other than a
        /// RemovedBindingState is ignored. The saved index is valid only if the list has not
        /// changed since removal.
        /// </summary>
        public void RestoreRemovedBinding(object state) {
            if (state is RemovedBindingState bindingInfo) {
                bindings.Insert(bindingInfo.GetIndex(), bindingInfo.GetBinding());
                if (bindingInfo.WasActive()) {
                    SetActiveBinding(bindingInfo.GetBinding());
                }

                bindingInfo.GetBinding().Connector?.AddTableBinding(bindingInfo.GetBinding());
            }
        }

        /// <summary>
        /// Returns null when no binding uses the given table as its connector.
        /// </summary>
        public Descriptors.NamedDataBinding GetBindingInfoFor(Properties2.ImporterItem table) {
            return bindings.FirstOrDefault(binding => binding.Connector == table);
        }

        /// <summary>
        /// Both notification hooks do nothing for export logs.
        /// </summary>
        public void NotifyAddInTablePropertyChanged(Properties2.ImporterItem table, string propertyName) {
        }

        public void NotifyAddInTableColumnPropertyChanged(Properties2.ImporterItem table, object column, string propertyName) {
        }

        /// <summary>
        /// Returns null when there is no active binding.
        /// </summary>
        public string GetActiveBindingName() {
            return GetActiveBinding()?.GetSummary(Parent.Context);
        }

        #endregion

        /// <summary>
        /// Builds the cached column list: first the filtered property descriptors of the
        /// interactive table, then every add-in log expression. Both kinds are returned as object
        /// so callers switch on PropertyDescriptor versus LogExpressionBase.
        /// </summary>
        private object[] CollectColumns() {
            // Without a coordinator there is no log manager to pass to the table delegate, so no
            // columns are produced.
            if (Parent.Coordinator == null)
                return Array.Empty<object>();

            // We enumerate the columns in the DataTable that are interesting to us a keep track
            // of them as native objects. The name and type are interesting.   

            var core = NativeTableInCore.Invoke(Parent.Coordinator.GetInteractiveStatisticsCollector());
            if (core != null) {
                // If the table object is not an ITypedList, descriptor columns are skipped and
                // columnCount keeps its previous value, but add-in columns are still appended.
                var columns = core as ITypedList;
                var columnTypes = new List<object>();
                if (columns != null) {
                    // Iterate over all the columns supported by the table.  
                    // Configured Dynamic columns are configured as a PropertyDescriptor type.
                    var propertyDescriptorCollection2 = columns.GetItemProperties(null);
                    for (var i = 0; i < propertyDescriptorCollection2.Count; i++) {
                        var collectionDescriptor = propertyDescriptorCollection2[i];
                        // A column is skipped if its type is a collection or a
                        // LogExpressionResultStore, if it is marked non-browsable or invisible
                        // through ColumnOptions, or if the descriptor itself is a hidden-column
                        // descriptor.
                        if (typeof(System.Collections.ICollection).IsAssignableFrom(collectionDescriptor.PropertyType))
                            continue;

                        if (collectionDescriptor.PropertyType.IsGenericType && collectionDescriptor.PropertyType.GetGenericTypeDefinition() == typeof(PropertyGrid.LogExpressionResultStore<,>))
                            continue;

                        if (collectionDescriptor.Attributes.Matches(new BrowsableAttribute(false)))
                            continue;

                        if (collectionDescriptor.Attributes.Matches(new ColumnOptionsAttribute { Visible = false }))
                            continue;

                        if (collectionDescriptor is PropertyGrid.IHiddenColumnDescriptor)
                            continue;

                        columnTypes.Add(propertyDescriptorCollection2[i]);
                    }

                    // columnCount counts only the descriptor columns. With 4 kept descriptors and
                    // 2 add-ins, the array holds 6 entries and the add-ins sit at indices 4 and 5.
                    columnCount = columnTypes.Count;
                }

                foreach (var propertyDescriptor in AddInColumns)
                    columnTypes.Add(propertyDescriptor);

                return columnTypes.ToArray();
            }

            return Array.Empty<object>();
        }

        /// <summary>
        /// Returns the shared cached array, so changing its elements changes what every later
        /// column lookup sees.
        /// </summary>
        public object[] GetColumns() {
            return EnsureColumns();
        }

        /// <summary>
        /// Descriptor columns are named by the property name and add-in columns by their expression
        /// name; any other object gives null.
        /// </summary>
        public string GetColumnName(object column) {
            if (column is PropertyDescriptor descriptor) {
                return descriptor.Name;
            }

            if (column is Properties2.LogExpressionBase prop) {
                return prop.GetExpressionName();
            }

            return null;
        }

        /// <summary>
        /// A linear search that uses the same naming as GetColumnName and returns the first match
        /// in column order.
        /// </summary>
        public object GetColumnByName(string name) {
            foreach (var column in EnsureColumns()) {
                if (column is PropertyDescriptor descriptor && descriptor.Name == name) {
                    return column;
                }

                if (column is Properties2.LogExpressionBase prop && prop.GetExpressionName() == name) {
                    return column;
                }
            }

            return null;
        }

        /// <summary>
        /// Every column is exported as a String-typed column. Add-in columns use their expression
        /// name both as the name and the display name, and objects of any other type are left out.
        /// </summary>
        public List<GridDataExporter.ExportColumnInfo> GetExportColumns(TableExportReason tableExportReason) {
            var ec = new List<GridDataExporter.ExportColumnInfo>();
            foreach (var column in EnsureColumns()) {
                if (column is PropertyDescriptor descriptor) {
                    ec.Add(new GridDataExporter.ExportColumnInfo(descriptor.Name, descriptor.DisplayName, descriptor.PropertyType,
                        GridDataExportColumnType.String, false, null, null));
                }
                else if (column is Properties2.LogExpressionBase prop) {
                    ec.Add(new GridDataExporter.ExportColumnInfo(prop.GetExpressionName(), prop.GetExpressionName(), prop.GetDataType(),
                        GridDataExportColumnType.String, false, null, null));
                }
            }

            return ec;
        }

        public IEnumerable<object> GetRows(TableExportReason tableExportReason) {
            return GetRowsFromSource(tableExportReason, null);
        }

        /// <summary>
        /// A non-null scope takes precedence over the export reason. A delegate result that is not
        /// an IEnumerable&lt;object&gt; becomes null through the as cast.
        /// </summary>
        public IEnumerable<object> GetRowsFromSource(TableExportReason tableExportReason, ReplicationRunner.ReportModel scope) {
            IEnumerable<object> rows = null;

            if (scope != null) {
                rows = NativeGetSimEngine(scope) as IEnumerable<object>;
            }
            else {
                // The export reason decides which log manager supplies the rows.
                // GridDataExporter.ShouldExportData selects the plan runs' log manager; otherwise
                // the interactive runs' log manager is used.
                var coreTable = GridDataExporter.ShouldExportData(tableExportReason) ? Parent.Coordinator.GetStatisticsCollector() : Parent.Coordinator.GetInteractiveStatisticsCollector();
                rows = NativeTableInCore(coreTable) as IEnumerable<object>;
            }

            return rows;
        }

        /// <summary>
        /// Returns null when the native cell value is null.
        /// </summary>
        public string GetString(int columnIndex, object columnTag, int rowIndex, TableExportReason tableExportReason) {
            return GetNativeObject(columnIndex, columnTag, rowIndex, tableExportReason)?.ToString();
        }

        public abstract object GetNativeObject(int columnIndex, object columnTag, int rowIndex,
            TableExportReason tableExportReason);

        public bool IsExportCandidate(TableExportReason tableExportReason) {
            // Check to see if any of the explicit export flags are associated to the reason. Also
            // verify that the active binding is not null for the exporter and that the project is
            // in a valid state for exporting.

            var exportCriteria = true;
            // isCheckedOut is true whenever the parent's automatic log export is off (or not
            // allowed). Each listed reason requires its flag and automatic export.
            var isCheckedOut = !Parent.ShouldExportBoundTableLog();
            switch (tableExportReason) {
                case TableExportReason.PlanRunComplete:
                    exportCriteria = GetExportOnPlanRunComplete() && !isCheckedOut;
                    break;
                case TableExportReason.RiskAnalysisRunComplete:
                    exportCriteria = GetExportOnRiskAnalysisRunComplete() && !isCheckedOut;
                    break;
                case TableExportReason.ProjectSave:
                    exportCriteria = GetExportOnProjectSave() && !isCheckedOut;
                    break;
                case TableExportReason.PublishPlan:
                    exportCriteria = GetExportOnPublishPlan() && !isCheckedOut;
                    break;
                case TableExportReason.ProjectOpened:
                    exportCriteria = GetExportOnProjectSave() && !isCheckedOut;
                    break;
                case TableExportReason.PlanSave:
                    exportCriteria = GetExportPlanOnProjectSave() && !isCheckedOut;
                    break;
            }

            // Whatever the reason, the active binding must exist and expose an export connector.
            // Reasons not listed in the switch, such as user exports, skip the flag check and need
            // only this.
            exportCriteria = exportCriteria && GetActiveBinding()?.GetExportConnector() != null;

            return exportCriteria;
        }

        /// <summary>
        /// The plain export path, which hands ExportBound no transformation callback so this object
        /// itself is exported.
        /// </summary>
        public PropertyGrid.DataExportResult Export(TableExportReason tableExportReason, IAddInDataCache dataCache, Storage.IExportContext2 reporter,
            IGridDataOpenExportReplicationContext replicationContext = null, ReplicationRunner.IReplicationContext state = null,
            Action<string> tableExportStarted = null, Action<string, PropertyGrid.DataExportResult> tableExportFinished = null,
            string exportScriptDataFolder = null, Action<string> severeMessageCallback = null) {
            return ExportBound(tableExportReason, null, dataCache, reporter, replicationContext, state, tableExportStarted,
                tableExportFinished, exportScriptDataFolder, severeMessageCallback);
        }

        // This is the all-encompasing Export method that can also take a transformation
        // callback. This delegate can transform the table into whatever is required to configure the data for 
        // the export.  
        public PropertyGrid.DataExportResult ExportBound(TableExportReason tableExportReason, Func<ExportLogBase, Properties2.ITableBindingManager> transformationCallback, IAddInDataCache dataCache, Storage.IExportContext2 reporter,
            IGridDataOpenExportReplicationContext replicationContext = null, ReplicationRunner.IReplicationContext state = null,
            Action<string> tableExportStarted = null, Action<string, PropertyGrid.DataExportResult> tableExportFinished = null,
            string exportScriptDataFolder = null, Action<string> severeMessageCallback = null) {
            //
            // When running the Studio Standalone for an uninstalled version we can't export until we re-install.
            //
            if (!Schedules.LicenseManager.Create(Parent.Context).IsInstalled())
                return PropertyGrid.DataExportResult.CompletedRetry;

            // A non-candidate returns a result with its first flag true and no message, unlike the
            // retry results used when the product is not installed or no connector exists.
            if (!IsExportCandidate(tableExportReason))
                return new PropertyGrid.DataExportResult(true, null, null, false, false);

            // This null check repeats the one in IsExportCandidate; the active binding is read
            // again here to obtain the exporter.
            var gridDataExporter = GetActiveBinding()?.GetExportConnector();
            if (gridDataExporter == null)
                return PropertyGrid.DataExportResult.CompletedRetry;

            GridDataExporter.ExportResult retVal;
            try {
                // Fire the calback for beginning of table export
                if (tableExportStarted != null)
                    tableExportStarted(Name);

                // The exporter can be supplied with the callback on where
                // to post svere messages.
                if (severeMessageCallback == null)
                    severeMessageCallback = PostSevereMessage;

                // If the callback is missing or returns null, this object is exported directly.
                // The severe-message sink defaults to the parent's status message.
                retVal = gridDataExporter.ExportTable(transformationCallback?.Invoke(this) ?? this, tableExportReason, GridDataExportType.Snapshot,
                    dataCache,
                    reporter,
                    replicationContext, state, exportScriptDataFolder,
                    severeMessageCallback);

                // A fatal result ends the export as cancelled, reported both to the finish
                // callback and to the caller, without throwing.
                if (retVal.GetIsFatal()) {
                    if (tableExportFinished != null) {
                        tableExportFinished(Name, PropertyGrid.DataExportResult.CancelledResult);
                    }

                    return PropertyGrid.DataExportResult.CancelledResult;
                }

                // Any other non-success result is turned into an exception, including the message
                // when there is one, so the catch below reports it.
                if (retVal.GetResult() !=
                    GridDataOperationResult.Success) {
                    if (!string.IsNullOrEmpty(retVal.GetMessage()))
                        throw new DorvetecRuntimeException($"Error exporting from bound data for log '{Name}'\nMessage: {retVal.GetMessage()}");
                    else
                        throw new DorvetecRuntimeException($"Error exporting from bound data for log '{Name}'");
                }
            } catch (Exception e) {
                // Every exception from the try block, including one thrown by tableExportStarted
                // or the exporter, reports a Failure to the finish callback and is rethrown.
                if (tableExportFinished != null) {
                    tableExportFinished(Name,
                        PropertyGrid.DataExportResult.Failure(e.Message));
                }

                throw;
            }

            // This point is reached only after a Success result, so both flags in the result are
            // true.
            var result = new PropertyGrid.DataExportResult(
                retVal.GetResult() == GridDataOperationResult.Success,
                retVal.GetMessage(), null, false,
                retVal.GetResult() == GridDataOperationResult.Success);
            if (tableExportFinished != null) {
                tableExportFinished(Name, result);
            }

            return result;
        }


        public bool HasBindings() {
            return bindings.Count > 0;
        }

        #region IDorvetecExportBindings Interface Members

        /// <summary>
        /// Export logs never have an import binding.
        /// </summary>
        public Descriptors.NamedDataBinding ActiveImportBinding {
            get { return null; }
        }

        public Descriptors.NamedDataBinding ActiveExportBinding {
            get { return GetActiveBinding(); }
        }

        /// <summary>
        /// Flags are written only when true, so a missing attribute reads back as the default
        /// false. The active binding is recorded by name, and each binding is written with the
        /// Exporter role inside ExportBindings.
        /// </summary>
        public void WriteLogXml(XmlWriter writer, Xml.ItemsDocumentWriter dataBindings) {
            writer.WriteStartElement(ExportableLogXmlString);

            Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", Name);
            Xml.XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnPlanRunComplete", GetExportOnPlanRunComplete());
            Xml.XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnRiskAnalysisRunComplete", GetExportOnRiskAnalysisRunComplete());
            Xml.XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnProjectSave", GetExportOnProjectSave());
            Xml.XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnPublishPlan", GetExportOnPublishPlan());
            Xml.XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnEndOfReplicationToRecordLogValues", GetExportOnEndOfReplication());
            Xml.XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportPlanOnProjectSave", GetExportPlanOnProjectSave());

            writer.WriteStartElement("ExportBindings");
            // When no binding is active the attribute is left out and, on reading, no binding is
            // activated.
            if (GetActiveBinding() != null)
                Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "ActiveBindingName",
                    GetActiveBinding()
                        .Name);

            foreach (var exportBindingInfo in bindings)
                exportBindingInfo.WriteXml(writer, dataBindings, "Exporter");

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Matches the element to an existing log in tables by its Name attribute and applies the
        /// flags to that log. When no log matches, the attributes are ignored and the body reader
        /// returns false.
        /// </summary>
        public static bool ReadLogXml(XmlReader reader, Xml.XmlReadContext utilityReferences, IEnumerable<ExportLogBase> tables, Storage.ObjectDefinition parent) {
            ExportLogBase table = null;
            return Xml.XmlFormatter.ReadSimpleElement(reader, ExportableLogXmlString, attributeReader => {
                string name = null;
                Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "Name", value => name = value);

                // The first log with an equal name wins, so later logs with a duplicate name never
                // receive the settings.
                table = tables.FirstOrDefault(log => log.Name == name);
                if (table != null) {
                    Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "ExportOnPlanRunComplete", value => table.SetExportOnPlanRunComplete(value));
                    Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "ExportOnRiskAnalysisRunComplete", value => table.SetExportOnRiskAnalysisRunComplete(value));
                    Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "ExportOnProjectSave", value => table.SetExportOnProjectSave(value));
                    Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "ExportOnPublishPlan", value => table.SetExportOnPublishPlan(value));
                    Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "ExportOnEndOfReplicationToRecordLogValues", value => table.SetExportOnEndOfReplication(value));
                    Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "ExportPlanOnProjectSave", value => table.SetExportPlanOnProjectSave(value));
                }
            }, bodyReader => table?.ReadExportBindings(bodyReader, utilityReferences) ?? false);
        }


        /// <summary>
        /// Appends each binding read from XML to the end of the list, keeping document order, and
        /// activates the one whose name equals the ActiveBindingName attribute.
        /// </summary>
        private bool ReadExportBindings(XmlReader reader, Xml.XmlReadContext utilityReferences) {
            string activeBindingName = null;

            return Xml.XmlFormatter.ReadSimpleElement(reader, "ExportBindings",
                _ => Xml.XmlFormatter.ReadBoolAttribute(reader, "ActiveBindingName", value => activeBindingName = value),
                bindingReader => {
                    // The attributes are read before the child elements, so activeBindingName is
                    // already set when each binding is compared with it.
                    var info = Descriptors.NamedDataBinding.ReadBinding(bindingReader, utilityReferences, null, this, "Exporter",
                        Parent.GetConnectorHelper(),
                        out _, out _);
                    if (info != null) {
                        bindings.Add(info);
                        // The connector is told about this log inside the counter's scope; while
                        // that scope is open, AddBinding returns the binding just added instead of
                        // creating a duplicate.
                        if (info.Connector != null)
                            using (_nonAssociationDataBinding.CreateScope()) {
                                info.Connector.AddBinding(this);
                            }

                        // If several bindings share the active name, the last one read stays
                        // active.
                        if (info.Name == activeBindingName)
                            SetActiveBinding(info);

                        return true;
                    }

                    return false;
                });
        }

        #endregion

        /// <summary>
        /// Convenience method to return the fist ExportBinding with that name.    Returns null
        /// if the ExportBinding with the specified table name is not found.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Descriptors.NamedDataBinding GetBindingByName(string name) {
            foreach (var b in bindings) {
                if (b.Name == name) {
                    return b;
                }
            }

            return null;
        }

        /// <summary>
        /// Goes through ActivateBinding, so bindings that are not in the list are ignored.
        /// </summary>
        public void SetActiveExportBinding(Descriptors.NamedDataBinding binding) {
            ActivateBinding(binding);
        }

        #region IGridDataExportBindings Interface Members

        /// <summary>
        /// The interface setter calls SetActiveBinding directly, so it skips the membership check
        /// ActivateBinding makes and clears the active binding for any value that is not a
        /// NamedDataBinding.
        /// </summary>
        GalteZa.IDataExportBinding GalteZa.IDataExportBindings.ActiveExportBinding {
            get => GetActiveBinding();
            set => SetActiveBinding(value as Descriptors.NamedDataBinding);
        }

        int GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>.Count {
            get { return bindings.Count; }
        }

        GalteZa.IDataExportBinding GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>.this[int index] {
            get { return bindings[index]; }
        }

        /// <summary>
        /// A null name and an empty name throw different exceptions. The match ignores case, unlike
        /// GetBindingByName, which compares names exactly, and null is returned when nothing
        /// matches.
        /// </summary>
        GalteZa.IDataExportBinding GalteZa.INamedDorvetecCollection<GalteZa.IDataExportBinding>.this[string name] {
            get {
                if (name == null)
                    throw new ArgumentNullException("name");
                if (string.IsNullOrEmpty(name))
                    throw new ArgumentException("name");

                return bindings
                    .FirstOrDefault(binding => string.Compare(binding.Name, name, true) == 0);
            }
        }

        /// <summary>
        /// Iterates the live list, so adding or removing bindings during enumeration makes the List
        /// enumerator throw.
        /// </summary>
        IEnumerator<GalteZa.IDataExportBinding> IEnumerable<GalteZa.IDataExportBinding>.GetEnumerator() {
            foreach (var info in bindings) {
                yield return info;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return ((IEnumerable<GalteZa.IDataExportBinding>)this).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Maps Export's outcome to a result: cancelled, Failure carrying any non-empty message
        /// (even after a successful export), or CompletedRetry. It returns null when the product is
        /// not installed or the parent does not allow the export.
        /// </summary>
        public GalteZa.IDataExportResult ExportData(TableExportReason tableExportReason, IAddInDataCache dataCache, Storage.IExportContext2 reporter = null) {
            // Verify for installation
            if (!Schedules.LicenseManager.Create(Parent.Context).IsInstalled())
                return null;

            // Normal export should fall through, others must be the project checked in
            if (tableExportReason is not (TableExportReason.UserExport or TableExportReason.UserExportAll or TableExportReason.EndOfReplication or TableExportReason.RecordLogValues)) {
                // User exports, end of replication and recording log values skip this parent
                // check; all other reasons need ShouldExportBoundTableLog.
                if (!Parent.ShouldExportBoundTableLog())
                    return null;
            }

            try {
                var result = Export(tableExportReason, dataCache, reporter);
                if (result.Cancelled)
                    return PropertyGrid.DataExportResult.CancelledResult;
                if (!string.IsNullOrEmpty(result.Message))
                    return PropertyGrid.DataExportResult.Failure(result.Message);
                return PropertyGrid.DataExportResult.CompletedRetry;
            } catch (DorvetecRuntimeException e) {
                // Only these two exception types become Failure results; any other exception from
                // Export propagates to the caller.
                return PropertyGrid.DataExportResult.Failure(e.Message);
            } catch (DorvetecGridDataExporterDataNotReadyException e) {
                return PropertyGrid.DataExportResult.Failure(e.Message);
            }
        }

        /// <summary>
        /// Records, without removing anything, the bindings whose connector is the given
        /// GridDataExporter, along with their indices and the current active binding. Any other
        /// table type yields null.
        /// </summary>
        public object SaveDataBindingsFor(Properties2.ImporterItem table) {
            var gridTable = table as GridDataExporter;
            if (gridTable != null) {
                var savedBindingInfo = new List<SavedBinding>();
                // The list is walked from the end, so the saved entries are in descending index
                // order.
                for (var i = bindings.Count - 1; i >= 0; i--) {
                    var info = bindings[i];
                    if (info.Connector == table) {
                        var saved = new SavedBinding();
                        saved.SetBinding(info);
                        saved.SetIndex(i);
                        savedBindingInfo.Add(saved);
                    }
                }

                return Tuple.Create(GetActiveBinding(), savedBindingInfo);
            }

            return null;
        }

        public void RestoreImportDataBindings(object saveData) {
        }

        public void RestoreExportDataBindings(object saveData) {
            // For [A, X, B, Y] with X and Y saved, the list holds Y at 3 and X at 1. After the two
            // are removed the bindings are [A, B]. Reversing the list inserts X at 1 and then Y at
            // 3, rebuilding [A, X, B, Y].
            if (saveData is Tuple<Descriptors.NamedDataBinding, List<SavedBinding>> savedData) {
                var savedBindingInfo = savedData.Item1;
                var savedBindings = savedData.Item2;

                foreach (var info in Enumerable.Reverse(savedBindings)) {
                    bindings.Insert(info.GetIndex(), info.GetBinding());
                }

                // Reactivates the binding that was active at save time, but only if it is back in
                // the list; a null or missing one leaves the active binding unchanged.
                ActivateBinding(savedBindingInfo);
            }
        }

        /// <summary>
        /// Drops every binding that targets the removed exporter without notifying it, and clears
        /// the active binding if it was among those dropped. Unlike RemoveBinding, no other binding
        /// is made active.
        /// </summary>
        public void NotifyGridDataExporterRemoved(GridDataExporter gridDataExporter) {
            bindings.RemoveAll(binding => binding.Connector == gridDataExporter);
            if (GetActiveBinding() != null && !bindings.Contains(GetActiveBinding()))
                SetActiveBinding((Descriptors.NamedDataBinding)null);
        }

        /// <summary>
        /// The default sink for severe exporter messages in ExportBound, which posts them as the
        /// parent's status message.
        /// </summary>
        private void PostSevereMessage(string message) {
            Parent.SetStatusMessage(message, Localization.SortDirection.Direction1);
        }

        /// <summary>
        /// The undo record returned by RemoveBinding: the binding, its former list index, and
        /// whether it was active when removed.
        /// </summary>
        private class RemovedBindingState {
            private int _index;
            private Descriptors.NamedDataBinding _binding;
            private bool _wasActive;

            public int GetIndex() {
                return _index;
            }

            public void SetIndex(int value) {
                _index = value;
            }

            public Descriptors.NamedDataBinding GetBinding() {
                return _binding;
            }

            public void SetBinding(Descriptors.NamedDataBinding value) {
                _binding = value;
            }

            public bool WasActive() {
                return _wasActive;
            }

            public void SetWasActive(bool value) {
                _wasActive = value;
            }
        }

        /// <summary>
        /// One entry saved by SaveDataBindingsFor: a binding and the list index it held when saved.
        /// </summary>
        private class SavedBinding {
            private Descriptors.NamedDataBinding _binding;
            private int _index;

            public Descriptors.NamedDataBinding GetBinding() {
                return _binding;
            }

            public void SetBinding(Descriptors.NamedDataBinding value) {
                _binding = value;
            }

            public int GetIndex() {
                return _index;
            }

            public void SetIndex(int value) {
                _index = value;
            }
        }

        /// <summary>
        /// Order matters: the saved indices used for undo and restore point into this list, and the
        /// XML writes bindings in this order.
        /// </summary>
        protected readonly List<Descriptors.NamedDataBinding> bindings = new List<Descriptors.NamedDataBinding>();
        /// <summary>
        /// Opened as a scope in ReadExportBindings and checked in AddBinding to stop a connector's
        /// call back from adding a second binding.
        /// </summary>
        private readonly Support.NestingCounter _nonAssociationDataBinding = new Support.NestingCounter(null);

        /// <summary>
        /// The number of descriptor columns found by the last CollectColumns run, which is also the
        /// index where add-in columns begin.
        /// </summary>
        protected int columnCount;
        private bool _exportOnPlanRunComplete;
        private bool _exportOnRiskAnalysisRunComplete;
        private bool _exportOnPublishPlan;
        private bool _exportOnEndOfReplication;
        private bool _exportOnProjectSave;
        private bool _exportPlanOnProjectSave;
        /// <summary>
        /// Null when no binding is active; IsExportCandidate and ExportBound then refuse to export.
        /// </summary>
        private Descriptors.NamedDataBinding _activeExportBinding;
        private readonly string _name;
        private readonly Storage.ObjectDefinition _parent;
        /// <summary>
        /// Null until EnsureColumns first runs, and never rebuilt afterwards by this class.
        /// </summary>
        protected object[] cachedColumns;
        private readonly Func<Localization.ResourceLogManager, object> _nativeTableInCore;
        private readonly Func<ReplicationRunner.ReportModel, object> _nativeGetSimEngine;
        private readonly IEnumerable<Properties2.LogExpressionBase> _addInColumns;
        private const string ExportableLogXmlString = "ExportableLog";
    }
}
