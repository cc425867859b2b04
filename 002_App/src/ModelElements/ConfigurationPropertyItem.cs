/*
 * Presents one ImporterItem configuration as a property-grid object, or the 'default' one when the
 * configuration is null. With a configuration, its own PropertyValueStore holds the user values
 * and the importer's user values act as defaults. Without one, the importer's user values are
 * edited directly and there are no defaults. TableConfigs is an ItemPropertyBindingList built for
 * the same context, importer and configuration. The binding methods forward table and column
 * changes to it so the grid keeps up with them.
 */
using System.ComponentModel;
using System.Reflection;
using GalteZa;
using GalteZa.Extensions;
using App.Collections;
using ModelHelpers;
using Properties2;
using PropertyGrid2;
using Tables;

namespace ModelElements
{
	internal class ConfigurationPropertyItem : PropertyValueProvider
	{
		[System.ComponentModel.DisplayName("Configuration")]
		[System.ComponentModel.Browsable(true)]
		[Obfuscation(Exclude = true)]
		public string Dorvetec__Configuration
		{
			get
			{
				// A null configuration is displayed as ImporterItem.DefaultConfigurationLabel.
				return GetConfiguration()?.GetConfigurationName () ?? ImporterItem.DefaultConfigurationLabel;
			}
		}

		[System.ComponentModel.DisplayName("TableConfigs")]
		[System.ComponentModel.Browsable(true)]
		public ItemPropertyBindingList TableConfigs
		{
			get
			{
				return tableConfigs;
			}
		}

		public ConfigurationPropertyItem(Storage.ObjectDefinition context, ImporterItem importer, ImporterConfiguration configuration)
		{
			this.context = context;
			this.importer = importer;
			this.configuration = configuration;
			// This must come after the three assignments because it reads them through the
			// getters; placed earlier, it would receive nulls.
			this.tableConfigs = new ItemPropertyBindingList(GetContext(), GetImporter(), GetConfiguration());
		}

		protected override PropertyValueStore GetUserAddInPropertyValues()
		{
			if (GetConfiguration() == null)
				return this.GetImporter().GetUserPropertyValues ();

			// GetConfigurationPropertyValues creates and caches the store on first use. It throws
			// if the configuration does not belong to this importer.
			return this.GetImporter().GetConfigurationPropertyValues(GetConfiguration());
		}

		protected override PropertyValueStore GetDefaultUserAddInPropertyValues()
		{
			if (GetConfiguration() == null)
				return null;

			return this.GetImporter().GetUserPropertyValues ();
		}

		public override INamedDorvetecCollection<IAddInPropertyValue> GetUserAddInPropertyValuesWithDefaults()
		{
			if (GetConfiguration() == null)
				return this.GetImporter().GetUserPropertyValues().GetScenarioValues(GetContext()?.RootInstance);

			// The configuration store is passed first and the importer's user values second as the
			// fallback. A null context gives a null root instance.
			return new MergedPropertyValues (this.GetImporter ().GetConfigurationPropertyValues (GetConfiguration ()), this.GetImporter ().GetUserPropertyValues (), GetContext ()?.RootInstance);
		}

		public void AddBinding(ITableBindingManager binding)
		{
			TableConfigs.AddProperty (binding);
		}

		/// <summary>
		/// Unlike the other forwarders, this takes a BoundTable and applies it as a tag, not as an
		/// ITableBindingManager.
		/// </summary>
		internal void AddImportBinding(BoundTable table)
		{
			TableConfigs.ApplyTag (table);
		}

		internal void RemoveBinding(ITableBindingManager binding)
		{
			TableConfigs.RemoveProperty (binding);
		}

		internal void InsertBinding(int index, ITableBindingManager binding)
		{
			TableConfigs.InsertPropertyAt (index, binding);
		}

		internal void UpdateBindingValueAt(ITableBindingManager binding, object column, int keysort)
		{
			this.TableConfigs.SetPropertyValueAt (binding, column, keysort);
		}

		internal void UpdateBindingValue(ITableBindingManager binding, object column)
		{
			this.TableConfigs.SetPropertyValue (binding, column);
		}

		internal void ClearBindingValue(ITableBindingManager binding, object column)
		{
			// Clearing maps to SetPropertyDefault, while ResetBindingValue maps to the separate
			// ResetPropertyValue call.
			this.TableConfigs.SetPropertyDefault (binding, column);
		}

		internal void ResetBindingValue(ITableBindingManager binding, object column)
		{
			this.TableConfigs.ResetPropertyValue(binding, column);
		}

		internal void RaiseConfigurationNameChanged()
		{
			// The name raised matches the Dorvetec__Configuration property, so grids refresh the
			// displayed label.
			RaisePropertyChanged ("Dorvetec__Configuration");
		}

		internal void RaisePropertyChanged(string propertyName)
		{
			base.RaisePropertyChanged (propertyName);
		}

		internal void UpdateBindingName(ITableBindingManager binding, string propertyName)
		{
			TableConfigs.SetPropertyText (binding, propertyName);
		}

		internal void UpdateBindingValueNamed(ITableBindingManager binding, object obj, string propertyName)
		{
			TableConfigs.SetPropertyValueText (binding, obj, propertyName);
		}

        public Storage.ObjectDefinition GetContext()
        {
            return context;
        }

        public ImporterItem GetImporter()
        {
            return importer;
        }

        public ImporterConfiguration GetConfiguration()
        {
            return configuration;
        }

		private readonly Storage.ObjectDefinition context;
		private readonly ImporterItem importer;
		private readonly ImporterConfiguration configuration;
		private readonly ItemPropertyBindingList tableConfigs;
	}
}
