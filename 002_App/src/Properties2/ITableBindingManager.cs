using System;
using GalteZa.Extensions;
using ReplicationRunner;
using PropertyGrid;
using Bindings;
using ModelElements;
using Storage;
using Descriptors;

namespace Properties2
{
    internal interface ITableBindingManager : ITableExporter
    {
        // The Add-In may have many Bindings.  For example, the add-in may have multiple
        // import bindings and export bindings.

        // Adds a new parameter block for data binding.
        NamedDataBinding AddBinding(ImporterItem dataSource);
        /// <summary>
        /// Finds the binding linked to the given importer.
        /// </summary>
        NamedDataBinding GetBindingInfoFor(ImporterItem importer);
        /// <summary>
        /// Looks up a binding by its name.
        /// </summary>
        NamedDataBinding GetBindingByName(string name);

        // The set of export bindings
        System.Collections.Generic.IEnumerable<NamedDataBinding> ExportBindings { get; }

        NamedDataBinding ActiveExportBinding { get; }
        /// <summary>
        /// ActiveExportBinding then returns the binding set here.
        /// </summary>
        void SetActiveExportBinding(NamedDataBinding binding);
        /// <summary>
        /// This property is read-only; import bindings are restored through
        /// RestoreImportDataBindings.
        /// </summary>
        NamedDataBinding ActiveImportBinding { get; }

        /// <summary>Calling this will cause an update to all currently open windows on this item.</summary>
        void NotifyAddInTablePropertyChanged(ImporterItem importer, string memberName);

        /// <summary>Calling this will cause an update to all currently open windows on this item.</summary>
        void NotifyAddInTableColumnPropertyChanged(ImporterItem importer, object column, string memberName);

        /// <summary>
        /// Columns are typed as object; pass them back to GetColumnName and to the column
        /// notifications.
        /// </summary>
        object[] GetColumns();
        string GetColumnName(object column);

        object GetColumnByName(string name);

        Storage.ObjectDefinition Parent { get; }
        string Name { get; }

        /// <summary>
        /// Reports whether this table takes part in an export for the given reason.
        /// </summary>
        bool IsExportCandidate(TableExportReason te);

        /// <summary>
        /// Only reason, cache and options are required. The remaining arguments default to null, so
        /// callbacks, replication contexts and the script folder are optional.
        /// </summary>
        DataExportResult Export(TableExportReason reason, IAddInDataCache cache, IExportContext2 options, IGridDataOpenExportReplicationContext replicationContext = null, IReplicationContext stream = null, Action<string> expectedContentPathFileListingCallback = null, Action<string, DataExportResult> exportingContentFileCallback = null, string exportScriptDataFolder = null, Action<string> expectedEnvSetupExecutable = null);

        /// <summary>
        /// Asks the add-in to save the active data binding for the given data source.
        /// </summary>
        object SaveDataBindingsFor(ImporterItem importer);

        /// <summary>
        /// Pass data in the form SaveDataBindingsFor produced.
        /// </summary>
        void RestoreImportDataBindings(object b);
        void RestoreExportDataBindings(object b);

        /// <summary>
        /// Informs the manager that an exporter has been removed.
        /// </summary>
        void NotifyGridDataExporterRemoved(GridDataExporter th);
    }
}
