/*
 * Wraps one table binding as grid data settings: the table-level add-in properties plus a column
 * collection. The column collection shares the same configuration, undo object and preview flag.
 */
using GalteZa;
using GalteZa.Extensions;
using App.Collections;
using Descriptors;
using ModelHelpers;
using Bindings;

namespace PropertyGrid2
{
	/// <summary>
	///  Represents the Data settings for a given Grid Data
	/// </summary>
	internal class GridDataSettings : IGridDataSettings
	{
		readonly NamedDataBinding binding;
		readonly ImporterConfiguration config;
		readonly TableExportReason? reason;
		readonly INamedDorvetecCollection<IAddInPropertyValue> properties;
		readonly ObjectInstance undo;
		readonly GridColumnCollection columnSettings;
		public GridDataSettings(NamedDataBinding bindingInfo, ImporterConfiguration? config, TableExportReason? reason, ObjectInstance? undo, bool previewMode = false)
		{
			binding = bindingInfo;
			this.reason = reason;
			this.config = config;
			this.undo = undo;
			// Example: with config null and previewMode false, the active configuration's store is
			// used. With no connector, settings is null.
			PropertyValueStore? settings = binding.Connector != null ? binding.GetTableSettings().GetSettings(this.config != null || previewMode ? this.config : binding.Connector.GetActiveConfiguration()) : null;
			if (settings == null)
			{
				// Falls back to the scenario values of the table's own settings.
				properties = binding.GetTableSettings().TableSettings.GetScenarioValues(this.undo);
			}
			else
			{
				properties = new MergedPropertyValues(settings, binding.GetTableSettings().TableSettings, this.undo);
			}
			// Columns get the same arguments, so they pick their configuration by the same rule.
			columnSettings = new GridColumnCollection(binding, this.config, this.reason, this.undo, previewMode);
		}

		public string? GridDataName => binding.BaseTable()?.Name;

		public INamedDorvetecCollection<IAddInPropertyValue> Properties => properties;

		public INamedDorvetecCollection<IGridDataColumnSettings> ColumnSettings => columnSettings;
	}
}
