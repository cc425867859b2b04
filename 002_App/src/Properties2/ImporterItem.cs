using System;
using System.ComponentModel;
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using App.Collections;
using Constraints;
using Descriptors;
using Localization;
using ModelHelpers;
using PropertyGrid;
using PropertyGrid2;
using Tables;

namespace Properties2
{
	/// <summary>
	/// Base class for data import and export descriptors with named configurations
	/// </summary>
	abstract class ImporterItem : IItemDescriptor, INotifyPropertyChanged, IHasListData, PropertyGrid2.IGridObject
	{
		/// <summary>
		/// Shown in place of a configuration name when no configuration is active, both in the grid
		/// category and in the Configuration column.
		/// </summary>
		public const string DefaultConfigurationLabel = "[Default]";

		protected readonly Storage.ObjectDefinition Context;
		private string itemName;

		private readonly List<ITableBindingManager> bindings = new List<ITableBindingManager>();
		private readonly List<ImporterConfiguration> configurations = new List<ImporterConfiguration> ();
		private PropertyValueStore userPropertyValues;
		/// <summary>
		/// Per-configuration stores are created lazily on first request, so a configuration with no
		/// entry here has no overrides yet and is not written out with property values.
		/// </summary>
		private readonly Dictionary<ImporterConfiguration, PropertyValueStore> configurationPropertyValues = new Dictionary<ImporterConfiguration, PropertyValueStore> ();
		/// <summary>
		/// A null value means the 'default' configuration, whose values live in userPropertyValues.
		/// </summary>
		private ImporterConfiguration activeConfiguration;
		protected readonly ServiceContainer          Host;
		private string description = string.Empty;
		private readonly HierarchyBindingList listData;

		public ImporterItem(Storage.ObjectDefinition owner, ServiceContainer contentService)
		{
			Context = owner;
			Host = contentService;
			listData = new HierarchyBindingList (owner,this);
		}

		/// <summary>
		/// Data cache of the owning model
		/// </summary>
		public IAddInDataCache GetDataCache()
		{
			// Any missing link in the chain yields null instead of throwing.
			return Context?.Coordinator?.Project?.GetAddInDataCache ();
		}

		/// <summary>
		/// Create a new set of user defined properties with the schema from 'updatedSchema'
		/// </summary>
		protected PropertyValueStore CreateUserPropertyValues(GridDataSchema updatedSchema)
		{
			// The final true marks this store as the default one, while per-configuration stores
			// pass false.
			var props = new PropertyValueStore (updatedSchema?.GetOverallProperties (), GetDataCache(), GetContext(), GetContext ().Coordinator?.Project, true);
			// The handler refreshes the editor and, only while the default configuration is
			// active, the summary.
			props.PropertyChanged += OnUserPropertyValuesChanged;
			return props;
		}

		/// <summary>
		/// The owning model
		/// </summary>
		public Storage.ObjectDefinition GetContext()
		{
			return Context;
		}

		internal void UpdateConfigurationBinding(ImporterConfiguration configuration, ITableBindingManager binding, string propertyName)
		{
			listData.SetItemPropertyText (configuration, binding, propertyName);
		}

		internal void UpdateConfigurationBindingValue(ImporterConfiguration configuration, ITableBindingManager binding, object value, string propertyName)
		{
			listData.SetItemPropertyValue (configuration, binding, value, propertyName);
		}

		protected virtual void OnNameChanged(string oldName)
		{
		}

		/// <summary>
		/// Name of the data. Can be changed by the user.
		/// </summary>
		public string Name
		{
			get { return itemName; }
			set
			{
				var oldName = itemName;
				// Listeners are raised even when the value is unchanged, unlike Description, and
				// OnNameChanged runs after they have seen the new name.
				itemName = value;
				RaisePropertyChanged("Name");
				OnNameChanged(oldName);
			}
		}

		/// <summary>
		/// Description of the import
		/// </summary>
		public string Description
		{
			get { return description; }
			set
			{
				// Skips notification when the value is the same, so grid refreshes do not loop
				// back through the setter.
				if (description == value)
					return;

				description = value;
				RaisePropertyChanged("Description");
			}
		}

		/// <summary>
		/// Visits all the element and property bindings on this descriptor
		/// </summary>
		public IEnumerable<ITableBindingManager> GetBindings()
		{
			return bindings;
		}

		public void AddBinding(ITableBindingManager b)
		{
			// Adding the same binding twice is a no-op, which keeps the reverse registration in
			// b.AddBinding from repeating.
			if (bindings.Contains (b))
				return;
			bindings.Add (b);
			b.AddBinding (this);
			listData.SetProperty (b);
		}

		/// <summary>
		/// The list of configurations for this data import/export (readonly)
		/// </summary>
		public IReadOnlyList<ImporterConfiguration> GetConfigurations()
		{
			return configurations;
		}

		/// <summary>
		/// The current configuration, or a null reference if the 'default' configuration is used
		/// </summary>
		public ImporterConfiguration GetActiveConfiguration()
		{
			return activeConfiguration;
		}

		/// <summary>
		/// Looks up a configuration by name, creating a new configuration if it doesn't exist
		/// </summary>
		public ImporterConfiguration GetOrAddConfiguration(string name)
		{
			if (string.IsNullOrWhiteSpace (name))
				throw new ArgumentException ("Must be a non-empty string", "name");

			// Names match with ordinal, case-sensitive comparison, so "Run" and "run" are separate
			// configurations.
			var config = configurations.FirstOrDefault (x => x.GetConfigurationName () == name);
			if (config != null)
				return config;

			config = new ImporterConfiguration(this, name);
			configurations.Add (config);
			listData.AddItem (config);
			// The added item is always last, so for three configurations the index is 2 and the
			// count is 3.
			OnConfigurationAdded (config, configurations.Count - 1, configurations.Count);
			return config;
		}

		protected virtual void OnConfigurationAdded(ImporterConfiguration configuration, int index, int count)
		{
		}

		protected virtual void OnConfigurationRemoved(ImporterConfiguration configuration, int index, int count)
		{
		}

		/// <summary>
		/// Selects a configuration, or a null reference for the 'default' configuration
		/// </summary>
		public void SetActiveConfiguration(ImporterConfiguration config)
		{
			// Null is always accepted because it selects the default configuration.
			if (config != null && !configurations.Contains (config))
				throw new ArgumentException ("Must be config defined on this importer", "config");

			activeConfiguration = config;
		}

		/// <summary>
		/// Removes a configuration, updating the active configuration if necessary
		/// </summary>
		public void RemoveConfiguration(ImporterConfiguration config)
		{
			// A configuration that is not in the list is ignored by List.Remove, but the editor
			// and the hook below are still notified.
			configurations.Remove (config);
			if (activeConfiguration == config)
				activeConfiguration = null;
			listData.RemoveItem (config);
			// The index passed is the previous count, not the removed position, so with two
			// configurations left it is 3 and the count is 2.
			OnConfigurationRemoved (config, configurations.Count + 1, configurations.Count);
		}

		/// <summary>
		/// Inserts a configuration at the given index
		/// </summary>
		public void InsertConfiguration(int index, ImporterConfiguration config)
		{
			// The index must lie between 0 and the count, or List.Insert throws before the editor
			// is touched.
			configurations.Insert (index, config);
			listData.InsertItemAfter (config, index);
			// The index reported is the last position, not the insert index, in the same way
			// GetOrAddConfiguration reports it.
			OnConfigurationAdded (config, configurations.Count - 1, configurations.Count);
		}

		/// <summary>
		/// Changes the name of a configuration
		/// </summary>
		public void RenameConfiguration(ImporterConfiguration config, string newName)
		{
			config.SetConfigurationName (newName);
			listData.CloseItem (config);
		}

		/// <summary>
		/// User defined properties collection (only called for the 'default' configuration)
		/// </summary>
		public PropertyValueStore GetUserPropertyValues()
		{
			return userPropertyValues;
		}

		/// <summary>
		/// Called by derived classes to create the default descriptor user defined properties
		/// </summary>
		protected void SetUserPropertyValues(PropertyValueStore props)
		{
			userPropertyValues = props;
		}

		/// <summary>
		/// User defined properties for a particular configuration
		/// </summary>
		public PropertyValueStore GetConfigurationPropertyValues(ImporterConfiguration config)
		{
			if (config == null)
				return null;

			// A configuration from another importer is rejected, so no stray store is ever cached
			// here.
			if (!configurations.Contains (config))
				throw new ArgumentException("Must be config defined on this importer", "config");

			PropertyValueStore props;
			if (configurationPropertyValues.TryGetValue (config, out props))
				return props;

			// False marks this as a configuration store whose unset values fall back to the
			// defaults.
			props = new PropertyValueStore (Schema.GetOverallProperties (), GetDataCache(), GetContext(), GetContext ().Coordinator?.Project, false);
			// The lambda captures config, so it keeps reporting for that configuration after it is
			// removed from the list.
			props.PropertyChanged += (sender, ev) =>
			{
				// Update the editor
				listData.SetItemText (config, ev.PropertyName);

				// Update the summary
				if (activeConfiguration == config)
					RaisePropertyChanged (ev.PropertyName);
			};
			configurationPropertyValues [config] = props;
			return props;
		}

		/// <summary>
		/// Notifies the editor and the model that a configuration has been renamed
		/// </summary>
		internal void NotifyConfigurationRenamed(ImporterConfiguration configuration, string oldName)
		{
			listData.CloseItem (configuration);
			// The model is told the old name so that references to the configuration by name can
			// follow the rename.
			GetContext ().NotifyImporterStatusChanged (configuration, this, oldName);
		}

		/// <summary>
		/// Updates the editor in response to changes to the element or property associated with a binding
		/// </summary>
		internal void AddImportBinding(BoundTable binding)
		{
			listData.ApplyTag (binding);
		}

		/// <summary>
		/// Updates the editor in response to a binding being removed
		/// </summary>
		internal void RemoveImportBinding(BoundTable binding)
		{
			// Each binding is removed only when the accessor chain gives a non-null value.
			if (binding.ImportBinding?.BaseTable () != null)
				bindings.Remove (binding.ImportBinding.BaseTable ());
			if (binding.ActiveExportBinding?.BaseTable () != null)
				bindings.Remove (binding.ActiveExportBinding.BaseTable ());
			listData.ApplyProperty (binding);
		}

		/// <summary>
		/// Updates the editor in response to a binding being added
		/// </summary>
		internal void InsertImportBinding(int _, BoundTable binding)
		{
			bindings.Add (binding);
			// The editor position mirrors the binding's index among its parent's items, not the
			// ignored first argument.
			listData.SetPropertyAt (binding.Parent.EnumerateElements().ToList().IndexOf(binding), binding);
		}

		/// <summary>
		/// Updates the editor in response to a stream file binding being removed
		/// </summary>
		internal void RemoveTableBinding(NamedDataBinding b)
		{
			bindings.Remove (b.BaseTable ());
			listData.ApplyProperty (b.BaseTable ());
		}

		/// <summary>
		/// Updates the editor in response to a file binding being added
		/// </summary>
		internal void AddTableBinding(NamedDataBinding b)
		{
			bindings.Add (b.BaseTable ());
			listData.SetPropertyAt (b.BaseTable ().Parent.EnumerateElements().ToList().IndexOf(b.BaseTable()), b.BaseTable ());
		}

		/// <summary>
		/// Updates the property grids in response to a new table column being added
		/// </summary>
		internal void UpdateBindingValueAt(ITableBindingManager binding, object column, int keysort)
		{
			listData.SetPropertyValueAt(binding, column, keysort);
		}

		/// <summary>
		/// Updates the property grids in response to a table column being renamed
		/// </summary>
		internal void UpdateBindingValue(ITableBindingManager binding, object column)
		{
			listData.SetPropertyValue(binding, column);
		}

		/// <summary>
		/// Updates the property grids in response to a table column being removed
		/// </summary>
		internal void ClearBindingValue(ITableBindingManager binding, object column)
		{
			listData.SetPropertyRaw(binding, column);
		}

		/// <summary>
		/// Updates the property grids in response to a table column being moved
		/// </summary>
		internal void ResetBindingValue(ITableBindingManager binding, object column)
		{
			listData.ResetPropertyValue (binding, column);
		}

		#region IItemDescriptor interface

		/// <summary>
		/// Strongly typed version of item property
		/// </summary>
		public object Item{ get { return this; } }
		public int GroupImportance{get{return 0;}}
		public string DisplayName{get{return Name;}}
		public string ObjectType{get{return ResourceStrings.GridDataAddInDescriptorObjectType();}}
		public string Category{get{return string.Empty;}}
		public int IconIndex{get{return -1;}}
		public int StateIconIndex{get{return -1;}}
		public Image Icon{get{return null;}}
		public string Summary{get{return string.Empty;}}

		public void Rename(string newName)
		{
			Name = newName;
		}
		public bool CanRenameTo(string newName, ref string error)
		{
			// A change of case only is always allowed, since the identifier check is skipped for
			// names equal ignoring case.
			if( !ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( Name, newName ) && !Context.IsValidIdentifier( newName, ref error ) )
			{
				return false;
			}
			return true;
		}

		public abstract string GetSummary(string name, IGridDataOverallSettings settings);

		#endregion IItemDescriptor interface


		/// <summary>
		/// Allows this object to be added as a property sheet, bound to the grid control
		/// </summary>
		private void RaisePropertyChanged(string propertyName)
		{
			propertyChanged?.Invoke (this, new PropertyChangedEventArgs(propertyName));
		}


		#region IGridObject interface
		public string GetGridObjectDescription()
		{
			return string.Empty;
		}

		public string GetGridObjectInstanceName()
		{
			return Name;
		}

		public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition propertyContext)
		{
			// Identifying properties for the UI, such as Name & Description
			var identity = TreeItem.Create( ResourceStrings.CategoryName_General, null, null, null, true );
			items.Add( identity );

			// Add the name, which can be renamed
			items.Add( new TreeItem( ResourceStrings.TableBindingNameProperty(), identity, Name, Name, PropertyGridFeel.edit, ResourceStrings.TableBindingNamePropertyDesc(), 
				new DelegatedProperty<string>(GetName, SetName, CanRenameTo) ));

			// Add the Description which is editable multiline text
			items.Add(new TreeItem(ResourceStrings.TableBindingDescriptionProperty(), identity, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.TableBindingDescriptionPropertyDesc(), 
				new DelegatedProperty<string>(GetDescription, SetDescription)));

			// Add the category for the active configuration
			var props = TreeItem.Create (string.Format(ResourceStrings.TableBindingConfigCategory(), activeConfiguration?.GetConfigurationName () ?? DefaultConfigurationLabel), null, null, null, true);
			items.Add (props);

			// Add properties for the active configuration if not using the 'default' configuration
			if (activeConfiguration != null)
			{
				var defProps = GetUserPropertyValues ();
				var configProps = GetConfigurationPropertyValues (activeConfiguration);
				// A configuration's grid shows its own values merged over the defaults, and
				// defProps is passed so inherited values can be shown differently.
				configProps?.AddGridItems (Schema.GetOverallProperties (), props, items, new MergedPropertyValues(configProps, defProps, GetContext().RootInstance), null, defProps);
			}
			else
				GetUserPropertyValues()?.AddGridItems (Schema.GetOverallProperties (), props, items, GetUserPropertyValues().GetScenarioValues(GetContext().RootInstance), null);

			return items;
		}

		public bool IsReadOnly{get{return false;}}

		public event PropertyChangedEventHandler PropertyChanged{add{propertyChanged+=value;}remove{propertyChanged-=value;}}
		event PropertyChangedEventHandler propertyChanged;
		#endregion IGridObject interface

		#region IListData interface
		/// <summary>
		/// Support for tables including part and resource data
		/// </summary>
		public System.ComponentModel.IBindingList ListData
		{
			get	{return listData;}
		}
		#endregion IListData interface

		/// <summary>
		/// Raises a change notification on the property values currently in use
		/// </summary>
		internal void CommitPropertyValues()
		{
			// Update for just the config we're changing
			if (activeConfiguration != null)
				GetConfigurationPropertyValues (activeConfiguration)?.RaiseChanged ();
			// Or just the defaults
			else
				GetUserPropertyValues()?.RaiseChanged ();
		}

		/// <summary>
		/// Serializes configuration settings to the model file
		/// </summary>
		protected void WriteConfigurations(XmlWriter writer)
		{
			// Nothing is written when there are no configurations, and ReadConfigurations returns
			// false in that case.
			if (configurations.Count > 0) {
				writer.WriteStartElement ("Configurations");

				// Active configuration
				global::Xml.XmlFormatter.WriteAttributeIfNotEmpty (writer, "ActiveConfiguration", activeConfiguration?.GetConfigurationName ());

				// All configurations
				foreach (var config in configurations) {
					writer.WriteStartElement ("Configuration");
					global::Xml.XmlFormatter.WriteAttributeIfNotEmpty (writer, "Name", config.GetConfigurationName());
					PropertyValueStore props;
					// A configuration that was never edited is written with only its name.
					if (configurationPropertyValues.TryGetValue (config, out props))
						props.WriteXml (writer);
					writer.WriteEndElement ();
				}
				writer.WriteEndElement ();
			}
		}

		/// <summary>
		/// Deserializes configuration settings from the model file
		/// </summary>
		/// <returns>false if no child elements were found with inforomation on configurations</returns>
		protected bool ReadConfigurations(XmlReader reader)
		{
			// Null here leaves activeConfiguration null, meaning the default, when the attribute
			// is absent.
			string activeName = null;
			if (global::Xml.XmlFormatter.ReadSimpleElement (reader, "Configurations", 
				x => global::Xml.XmlFormatter.ReadBoolAttribute (x, "ActiveConfiguration", y => activeName = y), 
				x => 
				{
					var name = string.Empty;
					PropertyValueStore props = null;
					if (!global::Xml.XmlFormatter.ReadSimpleElement (x, "Configuration",
						c => global::Xml.XmlFormatter.ReadBoolAttribute (c, "Name", y => name = y),
						c =>
						{
							// A null result here makes the nested read report failure.
							props = PropertyValueStore.FromXml(c, Schema.GetOverallProperties (), false, GetDataCache(), GetContext(), GetContext ().Coordinator?.Project);
							return props != null;
						}))
						return false;

					// Configurations read from XML skip OnConfigurationAdded and the name check in
					// GetOrAddConfiguration, so an empty or repeated name is kept as read.
					var config = new ImporterConfiguration(this, name);
					configurations.Add(config);
					// Every loaded configuration gets a store, even when the XML held no property
					// values.
					configurationPropertyValues[config] = props ?? new PropertyValueStore(Schema.GetOverallProperties (), GetDataCache(), GetContext(), GetContext ().Coordinator?.Project, false);
					listData.AddItem (config);
					return true;
				})) 
			{
				// An active name that matches no configuration leaves the default configuration
				// selected.
				activeConfiguration = configurations.FirstOrDefault (x => x.GetConfigurationName () == activeName);
				return true;
			}
			return false;
		}

		#region Abstract methods

		/// <summary>
		/// Schema with type information on the descriptors user-defined properties
		/// </summary>
		public abstract GridDataSchema Schema { get; }

		/// <summary>
		/// The category name showing up in the "Create New" menu for this class, and in the summary
		/// </summary>
		public abstract string Group { get; }

		public abstract string GetGridObjectClassName ();

		protected abstract void AddBindingToTable(BoundTable tableBinding);

		private void OnUserPropertyValuesChanged(object sender, PropertyChangedEventArgs ev)
		{
			// A null item stands for the default configuration row in the editor.
			listData.SetItemText(null, ev.PropertyName);

			if (activeConfiguration == null)
				RaisePropertyChanged (ev.PropertyName);
		}

		private string GetName()
		{
			return Name;
		}

		private void SetName(string value)
		{
			Name = value;
		}

		private string GetDescription()
		{
			return Description;
		}

		private void SetDescription(string value)
		{
			Description = value;
		}

		#endregion
	}
}
