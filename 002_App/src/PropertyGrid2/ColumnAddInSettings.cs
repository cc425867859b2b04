using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using App.Collections;
using Properties2;
using GalteZa;
using GalteZa.Extensions;
using ModelHelpers;

namespace PropertyGrid2
{
	/// <summary>
	/// Represents the collection of AddIn Settings for a class
	/// </summary>
	internal class ColumnAddInSettings
	{
		readonly ImporterItem importer;
		readonly ITableBindingManager bindingManager;
		readonly object column;
		PropertyValueStore columnSettings;
		readonly TableAddInSettings tableSettings;
		public ColumnAddInSettings(ImporterItem forClass, ITableBindingManager forObject, object forColumn, TableAddInSettings forSettings)
		{
			// Per-configuration stores for this one column, created lazily or set once.
			InternalSettings = new Dictionary<ImporterConfiguration, PropertyValueStore>();
			settingsLock = new object();

			importer = forClass;
			bindingManager = forObject;
			column = forColumn;
			tableSettings = forSettings;
			// Column stores use the schema from B(), where table stores use a().
			this.SetColumnSettings(new PropertyValueStore(forClass.Schema?.GetPerColumnProperties(), forClass.GetDataCache(), forClass.GetContext(), (forClass.GetContext()).Coordinator?.Project, true));

		}
		void OnColumnSettingsChanged(object? sender, PropertyChangedEventArgs args)
		{
			// Column changes update and notify for this column; listeners hear of it only when no
			// configuration is active.
			importer.UpdateConfigurationBindingValue(null, bindingManager, column, args.PropertyName);
			if (importer.GetActiveConfiguration() == null)
			{
				bindingManager.NotifyAddInTableColumnPropertyChanged(importer, column, args.PropertyName);
			}
		}
		readonly Dictionary<ImporterConfiguration, PropertyValueStore> InternalSettings;
		readonly object settingsLock;
		public PropertyValueStore ColumnSettings => columnSettings;

		public void SetColumnSettings(PropertyValueStore? newSettings)
		{
			// The change handler moves with the store, so a store read from file reports edits too.
			if (columnSettings != null) columnSettings.PropertyChanged -= this.OnColumnSettingsChanged;
			columnSettings = newSettings;
			if (columnSettings != null) columnSettings.PropertyChanged += this.OnColumnSettingsChanged;
		}

		public PropertyValueStore? GetSettings(ImporterConfiguration? config)
		{
			if (config == null)
			{
				return null;
			}
			// Only configurations defined on this importer are accepted.
			if (!(((importer.GetConfigurations()).AsEnumerable().Contains<ImporterConfiguration>(config))))
			{
				throw new ArgumentException("Must be config defined on this importer", "config");
			}
			lock (settingsLock)
			{
				if (!(InternalSettings.TryGetValue(config, out PropertyValueStore? settings)))
				{
					settings = new PropertyValueStore(importer.Schema?.GetPerColumnProperties(), importer.GetDataCache(), importer.GetContext(), (importer.GetContext()).Coordinator?.Project, false);
					// The handler captures config and column; it notifies only while its
					// configuration is active, so edits to inactive configurations update the
					// binding without refreshing listeners.
					settings.PropertyChanged += (object? sender, PropertyChangedEventArgs args) =>
					{
						importer.UpdateConfigurationBindingValue(config, bindingManager, column, args.PropertyName);
						if (importer.GetActiveConfiguration() == (object)config)
						{
							bindingManager.NotifyAddInTableColumnPropertyChanged(importer, column, args.PropertyName);
						}
					};
					// Cached under the lock, so each configuration has one store and one handler.
					InternalSettings[config] = settings;
				}
				return settings;
			}
		}

		/// <summary>
		/// Sets the specified settings to the configuration, which will replace existing setttings for that configuration. This should not be used for the default (no config) object, as that will be created automatically on demand
		/// </summary>
		/// <param name="config">the configuration</param>
		/// <param name="settings">the new settings</param>
		public void SetSettings(ImporterConfiguration? config, PropertyValueStore settings)
		{
			// The default column store is fixed at construction and cannot be replaced.
			if (config == null) { return; }
			lock (settingsLock)
			{
				// Replacing is refused so that stores already handed out stay in use.
				if (InternalSettings.ContainsKey(config))
				{
					throw new InvalidOperationException("Configuration settings already setup");
				}
				// Stores added here get the same change handler as those created on demand.
				settings.PropertyChanged += (object? sender, PropertyChangedEventArgs args) =>
				{
					importer.UpdateConfigurationBindingValue(config, bindingManager, column, args.PropertyName);
					if (importer.GetActiveConfiguration() == (object)config)
					{
						bindingManager.NotifyAddInTableColumnPropertyChanged(importer, column, args.PropertyName);
					}
				};
				InternalSettings[config] = settings;
			}
		}

		/// <summary>
		/// Gets all defined settings, and their configs.
		/// </summary>
		/// <returns>An enumeration of those configs and the settins associated with them</returns>
		public IEnumerable<Tuple<ImporterConfiguration, PropertyValueStore>> GetAllSettings()
		{
			return GetDefinedSettings();
		}

		private IEnumerable<Tuple<ImporterConfiguration, PropertyValueStore>> GetDefinedSettings()
		{
			lock (settingsLock)
			{
				// Filtering runs here, inside the lock. Stores with no
				// values are skipped.
				return (from kv in InternalSettings
						where kv.Value.GetValues().Count > 0
						select Tuple.Create(kv.Key, kv.Value)).ToList();
			}
		}
	}
}
