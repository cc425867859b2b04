/*
 * Presents one table binding's settings to a property grid. These are either the table's shared
 * TableSettings or, when an ImporterConfiguration is given, that configuration's settings with
 * TableSettings as defaults. ColumnConfigs is a ColumnBindingList over the same table, binding,
 * connector and configuration. The column methods forward inserts, refreshes, removals, moves and
 * renames to it.
 */
using System.ComponentModel;
using GalteZa;
using GalteZa.Extensions;
using App.Collections;
using Descriptors;
using ModelHelpers;
using Properties2;
using PropertyGrid2;

namespace ModelElements
{
	internal class TablePropertyItem : PropertyValueProvider
	{
		[DisplayName("Table Name")]
		[Browsable(true)]
		public string TableName
		{
			get
			{
				// The name from Table() is preferred. If it is null, BaseTable()'s name is used,
				// then an empty string, so the getter never returns null.
				var tableName = GetTable ()?.Table ()?.Name;
				if (tableName == null)
					tableName = GetTable ()?.BaseTable ()?.Name ?? string.Empty;
				return tableName;
			}
		}

		[DisplayName("ColumnConfigs")]
		[Browsable(true)]
		public ColumnBindingList ColumnConfigs
		{
			get
			{
				return columnConfigs;
			}
		}

		public TablePropertyItem(NamedDataBinding table, ITableBindingManager binding, ImporterConfiguration configuration)
		{
			this.table = table;
			this.binding = binding;
			this.configuration = configuration;
			// Runs after the fields are set because it reads them through the getters. The table
			// must be non-null, since Connector is read without a guard.
			this.columnConfigs = new ColumnBindingList (this.GetTable (), this.GetBinding (), this.GetTable().Connector, GetImporter ());
		}

		protected override PropertyValueStore GetUserAddInPropertyValues()
		{
			// GetTableSettings() is dereferenced without a null check in all three overrides, so
			// it must return a value.
			var db = GetTable().GetTableSettings();

			if (GetImporter () == null)
				return db.TableSettings;
			
			return db.GetSettings (GetImporter ());
		}

		protected override PropertyValueStore GetDefaultUserAddInPropertyValues()
		{
			var db = GetTable().GetTableSettings();

			if (GetImporter () == null)
				return null;
			
			return db.TableSettings;
		}

		public override INamedDorvetecCollection<IAddInPropertyValue> GetUserAddInPropertyValuesWithDefaults()
		{
			var db = GetTable().GetTableSettings();

			if (GetImporter () == null)
				return db.TableSettings.GetScenarioValues(this.GetBinding()?.Parent?.RootInstance);

			return new MergedPropertyValues(db.GetSettings(GetImporter ()), db.TableSettings, this.GetBinding()?.Parent?.RootInstance);
		}

		internal void RaiseTableNameChanged()
		{
			// The event is raised as "Dorvetec__TableName", not "TableName".
			RaisePropertyChanged ("Dorvetec__TableName");
		}

		internal void UpdateColumnValueAt(object obj, int index)
		{
			ColumnConfigs.InsertColumnAt (obj, index);
		}

		internal void AddColumn(object obj)
		{
			ColumnConfigs.RefreshColumn (obj);
		}

		internal void RemoveColumn(object obj)
		{
			ColumnConfigs.RemoveColumn (obj);
		}

		internal void MoveColumn(object obj)
		{
			ColumnConfigs.ReplaceColumn (obj);
		}

		internal void RaisePropertyChanged(string propertyName)
		{
			base.RaisePropertyChanged (propertyName);
		}

		internal void UpdateColumnValueNamed(object obj, string propertyName)
		{
			ColumnConfigs.SetColumnText (obj, propertyName);
		}

        public NamedDataBinding GetTable()
        {
            return table;
        }

        public ImporterConfiguration GetImporter()
        {
            return configuration;
        }

        public ITableBindingManager GetBinding()
        {
            return binding;
        }

		private readonly NamedDataBinding table;
		private readonly ImporterConfiguration configuration;
		private readonly ITableBindingManager binding;
		private readonly ColumnBindingList columnConfigs;
	}
}
