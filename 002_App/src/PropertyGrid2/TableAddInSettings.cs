using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using App.Collections;
using ModelHelpers;
using Properties2;


namespace PropertyGrid2
{
	/// <summary>
	/// Represents a collection of all grid data settings available on a given object
	/// </summary>
	internal class TableAddInSettings
	{
		readonly ImporterItem importer;
		readonly ITableBindingManager bindingManager;
		PropertyValueStore tableSettings;
		public TableAddInSettings(ImporterItem forClass, ITableBindingManager forObject)
		{
			// Per-configuration stores, created lazily by GetSettings or supplied once by
			// SetSettings.
			InternalSettings = new Dictionary<ImporterConfiguration, PropertyValueStore>();
			settingsLock = new object();
			importer = forClass;
			bindingManager = forObject;
			// The default store is built with true as its last argument, while per-config stores
			// pass false.
			this.SetTableSettings(new PropertyValueStore(forClass.Schema?.GetPerTableProperties(), forClass.GetDataCache(), forClass.GetContext(), ((forClass.GetContext()).Coordinator)?.Project, true));
			
		}
		void OnTableSettingsChanged(object? sender, PropertyChangedEventArgs args)
		{
			// The binding is updated for the no-config slot first; listeners are told only when no
			// configuration is active, since only then is this store the one in effect.
			importer.UpdateConfigurationBinding(null, bindingManager, args.PropertyName);
			if (importer.GetActiveConfiguration() == null)
			{
				bindingManager.NotifyAddInTablePropertyChanged(importer, args.PropertyName);
			}
		}
		readonly Dictionary<ImporterConfiguration, PropertyValueStore> InternalSettings;
		readonly object settingsLock;
		public PropertyValueStore TableSettings => tableSettings;

		public void SetTableSettings(PropertyValueStore? value)
		{
			// The change handler moves with the store, so a store read from file reports edits too.
			if (tableSettings != null) tableSettings.PropertyChanged -= OnTableSettingsChanged;
			tableSettings = value;
			if (tableSettings != null) tableSettings.PropertyChanged += OnTableSettingsChanged;
		}

		public PropertyValueStore? GetSettings(ImporterConfiguration? config)
		{
			if (config == null)
			{
				return null;
			}
			// A config from another importer is rejected, so stores never key on foreign
			// configurations.
			if (!(((importer.GetConfigurations()).AsEnumerable().Contains<ImporterConfiguration>(config))))
			{
				throw new ArgumentException("Must be config defined on this importer", "config");
			}
			lock (settingsLock)
			{
				if (!(InternalSettings.TryGetValue(config, out PropertyValueStore? settings)))
				{
					settings = new PropertyValueStore(importer.Schema?.GetPerTableProperties(), importer.GetDataCache(), importer.GetContext(), importer.GetContext().Coordinator?.Project, false);
					// The handler captures config, so each store reports changes under its own
					// configuration, and listeners are told only when that configuration is the
					// active one.
					settings.PropertyChanged += (object? sender, PropertyChangedEventArgs args) =>
					{
						importer.UpdateConfigurationBinding(config, bindingManager, args.PropertyName);
						if (importer.GetActiveConfiguration() == (object)config)
						{
							bindingManager.NotifyAddInTablePropertyChanged(importer, args.PropertyName);
						}
					};
					// Cached under the lock, so concurrent callers for one config share a single
					// store and one handler.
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
			// Null stands for the default store, which is never replaced here.
			if (config == null)
			{
				return;
			}
			lock (settingsLock)
			{
				// Replacing a store is refused; the throw keeps any store already handed out, with
				// its handler, in use.
				if (InternalSettings.ContainsKey(config))
				{
					throw new InvalidOperationException("Configuration settings already setup");
				}
				// Stores set this way get the same change handler as those made by GetSettings.
				settings.PropertyChanged += (object? sender, PropertyChangedEventArgs args) =>
				{
					importer.UpdateConfigurationBinding(config, bindingManager, args.PropertyName);
					if (importer.GetActiveConfiguration() == (object)config)
					{
						bindingManager.NotifyAddInTablePropertyChanged(importer, args.PropertyName);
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

		IEnumerable<Tuple<ImporterConfiguration, PropertyValueStore>> GetDefinedSettings()
		{
			lock (settingsLock)
			{
				// The query is run to a list while the lock is held.
				// Stores with no values are left out.
				return (from kv in InternalSettings
						where kv.Value.GetValues().Count > 0
						select Tuple.Create(kv.Key, kv.Value)).ToList();
			}
		}
	}
}
