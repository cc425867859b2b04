/*
 * Exposes the property values of one column of a NamedDataBinding to a property grid, for either
 * the 'default' settings or a named ImporterConfiguration. Each override looks up the column
 * binding afresh. With no configuration, the column's ColumnSettings hold the user values and
 * there are no defaults. With a configuration, its own settings hold the user values and
 * ColumnSettings supply the defaults.
 */
using System.ComponentModel;
using GalteZa;
using GalteZa.Extensions;
using App.Collections;
using Descriptors;
using ModelHelpers;
using Properties2;

namespace ModelElements
{
	internal class ColumnPropertyItem : PropertyValueProvider
	{
		public ColumnPropertyItem(NamedDataBinding table, object column, ImporterConfiguration configuration, Storage.ObjectDefinition context)
		{
			this.table = table;
			this.column = column;
			this.configuration = configuration;
			this.context = context;
		}

		[DisplayName("Column Name")]
		[Browsable(true)]
		public string ColumnName
		{
			get
			{
				return GetTable ().BaseTable().GetColumnName (GetColumn ());
			}
		}

		protected override PropertyValueStore GetUserAddInPropertyValues()
		{
			// A null column binding makes the user and default getters return null instead of
			// throwing.
			var binding = GetTable().GetColumnBinding(GetColumn());
			
			if (GetImporter () == null)
				return binding?.ColumnSettings;

			return binding?.GetSettings (GetImporter ());
		}

		protected override PropertyValueStore GetDefaultUserAddInPropertyValues()
		{
			var binding = GetTable().GetColumnBinding(GetColumn());

			if (GetImporter () == null)
				return null;

			return binding?.ColumnSettings;
		}

		public override INamedDorvetecCollection<IAddInPropertyValue> GetUserAddInPropertyValuesWithDefaults()
		{
			var binding = GetTable().GetColumnBinding(GetColumn());

			// In the default case, scenario values are resolved against the context's root
			// instance, and a null context passes a null instance.
			if (GetImporter () == null)
				return binding?.ColumnSettings.GetScenarioValues(GetContext()?.RootInstance);

			return new MergedPropertyValues (binding?.GetSettings (GetImporter ()), binding?.ColumnSettings, GetContext()?.RootInstance);
		}

		public NamedDataBinding GetTable()
		{
			return table;
		}

		public object GetColumn()
		{
			return column;
		}

		public ImporterConfiguration GetImporter()
		{
			return configuration;
		}

		public Storage.ObjectDefinition GetContext()
		{
			return context;
		}

		internal void RaiseColumnNameChanged()
		{
			// The event is raised as "Dorvetec__ColumnName", not "ColumnName", so listeners must
			// match that exact string.
			RaisePropertyChanged ("Dorvetec__ColumnName");
		}

		internal void RaisePropertyChanged(string propertyName)
		{
			base.RaisePropertyChanged (propertyName);
		}

		private readonly NamedDataBinding table;
		private readonly object column;
		private readonly ImporterConfiguration configuration;
		private readonly Storage.ObjectDefinition context;
	}
}
