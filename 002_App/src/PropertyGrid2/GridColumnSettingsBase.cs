/*
 * Builds the add-in property view for one grid column by choosing a per-configuration settings
 * store and layering it over the column's own settings. The base constructor does this work and
 * calls the abstract GetAddInSettingsFor hook before any subclass constructor body runs.
 * ObjectColumnSettings supplies that hook and reads the column name from the bound table.
 */
using GalteZa;
using GalteZa.Extensions;
using App.Collections;
using Descriptors;
using ModelHelpers;
using Properties2;
using Bindings;
namespace PropertyGrid2 {
	/// <summary>
	/// Represents the Grid Data Column settings for a given grid data settings
	/// </summary>
	internal abstract class GridColumnSettingsBase<TColumn> : IGridDataColumnSettings {
		readonly TColumn target;
		readonly NamedDataBinding binding;
		readonly ImporterConfiguration config;
		readonly ObjectInstance undo;
		readonly INamedDorvetecCollection<IAddInPropertyValue>? properties;
		public GridColumnSettingsBase(TColumn columnSetting, NamedDataBinding bindingInfo, ImporterConfiguration? config, ObjectInstance? undo, bool previewMode = false) {
			this.target = columnSetting;
			binding = bindingInfo;
			this.config = config;
			this.undo = undo;
			ColumnAddInSettings? AddInSettings = GetAddInSettingsFor(Binding, Target);
			if (AddInSettings != null) {
				// The configuration is Config when one was given or in preview mode, and otherwise
				// the connector's active one. If Config is null and previewMode is true,
				// GetSettings(null) returns null and only the column's own settings are used.
				PropertyValueStore? AddInWrapper = bindingInfo.Connector != null ? AddInSettings.GetSettings(Config != null || previewMode ? Config : bindingInfo.Connector.GetActiveConfiguration()) : null;
				if (AddInWrapper == null) {
					// With no per-configuration store, the view is the scenario values of the
					// column's own settings.
					this.properties = AddInSettings.ColumnSettings.GetScenarioValues(undo);
				} else {
					// The configuration store is passed first and the column's own settings
					// second.
					this.properties = new MergedPropertyValues(AddInWrapper, AddInSettings.ColumnSettings, undo);
				}
			}
		}
		public abstract string ColumnName { get; }
		public INamedDorvetecCollection<IAddInPropertyValue>? Properties => this.properties;
		/// <summary>
		/// Runs inside the base constructor, so an override can rely only on its arguments.
		/// </summary>
		protected abstract ColumnAddInSettings? GetAddInSettingsFor(NamedDataBinding bindingInfo, TColumn column);
		protected TColumn Target => this.target;
		protected NamedDataBinding Binding => this.binding;
		protected ImporterConfiguration? Config => this.config;
	}

	/// <summary>
	/// Represents the Grid Data Column settings for a given grid data settings
	/// </summary>
	internal class ObjectColumnSettings : GridColumnSettingsBase<object> {
		public ObjectColumnSettings(object columnSetting, NamedDataBinding bindingInfo, ImporterConfiguration? config, ObjectInstance? undo, bool previewMode = false) : base(columnSetting, bindingInfo, config, undo, previewMode) {
		}
		/// <summary>
		/// Gives an empty string if the binding, base table or name is missing.
		/// </summary>
		public override string ColumnName => Binding?.BaseTable()?.GetColumnName(Target) ?? string.Empty;
		protected override ColumnAddInSettings? GetAddInSettingsFor(NamedDataBinding bindingInfo, object column) {
			return bindingInfo.GetColumnBinding(column);
		}
	}
}
