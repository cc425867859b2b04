using System;
using System.ComponentModel;
using Properties2;
using PropertyGrid2;
using Schedules;
using Descriptors;
using Bindings;
using GalteZa;
using GalteZa.Extensions;
using ModelHelpers;
using PropertyGrid;

namespace Tables
{
	/// <summary>
	/// Property change notification, search and ownership of the table, and the active import
	/// binding of its binding manager.
	/// </summary>
	internal partial class BoundTable
	{
		public event PropertyChangedEventHandler PropertyChanged
		{
			add { propertyChangedHandler += value; }
			remove { propertyChangedHandler -= value; }
		}

		protected void OnPropertyChanged(string propertyName)
		{
			propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public NamedDataBinding ActiveImportBinding
		{
			get { return activeImportBinding; }
		}

		/// <summary>
		/// Like NotifyAddInTablePropertyChanged, only the connectors behind the active bindings
		/// refresh the table.
		/// </summary>
		public void NotifyAddInTableColumnPropertyChanged(ImporterItem importer, object column, string memberName)
		{
			if (ReferenceEquals(activeImportBinding?.Connector, importer) || ReferenceEquals(exportBinding?.Connector, importer))
			{
				OnPropertyChanged(memberName);
			}
		}

		/// <summary>
		/// The XML schema of the table's export rows (Key) with the table's name (Value); XSLT
		/// add-in properties of the table's bindings show it as the shape they transform.
		/// </summary>
		internal RowProvider GetTargetSchema()
		{
			var schemaTable = new System.Data.DataTable(string.IsNullOrEmpty(Name) ? nameof(BoundTable) : Name);
			foreach (object column in GetColumns())
			{
				string columnName = GetColumnName(column);
				if (!string.IsNullOrEmpty(columnName) && !schemaTable.Columns.Contains(columnName))
					schemaTable.Columns.Add(columnName, typeof(string));
			}
			using (var writer = new Utf8StringWriter())
			{
				schemaTable.WriteXmlSchema(writer);
				return new RowProvider { Key = writer.ToString(), Value = Name };
			}
		}

		/// <summary>
		/// Drops the rows grouped by foreign key value; a change of the key columns or of the rows
		/// makes them stale.
		/// </summary>
		internal void InvalidateForeignKeyGroups()
		{
			lock (lockObject)
			{
				rowGroupMap.Clear();
			}
		}

		/// <summary>
		/// Drops the links of the rows to the rows of other tables that reference them.
		/// </summary>
		internal void InvalidateRowLinks()
		{
			rowLinks = null;
		}

		/// <summary>
		/// True when a key column or foreign key state of this table refers to the table, directly
		/// or through the tables it refers to. A table met again while the question is being
		/// answered (a reference cycle) adds nothing.
		/// </summary>
		public bool DependsOn(BoundTable table)
		{
			if (tablesBeingChecked == null)
				tablesBeingChecked = new System.Collections.Generic.HashSet<BoundTable>();
			if (!tablesBeingChecked.Add(this))
				return false;
			try
			{
				LinkMarker marker = new LinkMarker();
				marker.Table = table;
				GetModel().ForEachProperty(marker.MarkIfLinked);
				if (!marker.Found)
					GetModel().ForEachState(marker.MarkIfLinkedState);
				return marker.Found;
			}
			finally
			{
				tablesBeingChecked.Remove(this);
			}
		}

		[ThreadStatic]
		private static System.Collections.Generic.HashSet<BoundTable> tablesBeingChecked;

		/// <summary>
		/// Adds the binding's settings for one column (or one part of a target's columns, named by
		/// the suffix) under a category named after the binding's connector. The settings of the
		/// connector's active configuration are shown when there is one. Nothing is added without a
		/// binding, a connector or column settings.
		/// </summary>
		internal static void AddColumnBindingProperties(NamedDataBinding binding, TreeItemList properties, Func<NamedDataBinding, ColumnAddInSettings> getColumnSettings, Storage.ObjectDefinition model, string columnSuffix)
		{
			ImporterItem connector = binding?.Connector;
			if (connector == null || connector.Schema == null)
				return;
			ColumnAddInSettings settings = getColumnSettings(binding);
			if (settings == null)
				return;
			PropertyValueStore values = (connector.GetActiveConfiguration() != null ? settings.GetSettings(connector.GetActiveConfiguration()) : null) ?? settings.ColumnSettings;
			if (values == null)
				return;
			string categoryName = string.IsNullOrEmpty(columnSuffix) ? connector.Name : connector.Name + " " + columnSuffix;
			TreeItem category = TreeItem.Create(categoryName, categoryName, null, null, true);
			properties.Add(category);
			values.AddGridItems(connector.Schema.GetPerColumnProperties(), category, properties, values.GetScenarioValues(null), new INamedDorvetecCollection<IAddInPropertyValue>[] { settings.ColumnSettings.GetScenarioValues(null) });
		}

		/// <summary>
		/// The zero-based index of the row whose key column holds the value; -1 when no row holds
		/// it.
		/// </summary>
		public int FindRowForKey(Properties2.PropertyDefinition keyProperty, Expressions2.ExpressionValue keyValue)
		{
			string key = (string)keyValue;
			TableRow row = key == null ? null : GetRowByKey(keyProperty, keyProperty.ToKeyValue(key));
			return row?.RowIndex ?? -1;
		}

		/// <summary>
		/// The columns shown for the rows depend on settings of the model (such as the confidence
		/// level of target columns); views of the rows ask for them again.
		/// </summary>
		public void RefreshColumns()
		{
			GetTableInfo().RefreshBindings();
		}

		/// <summary>
		/// The colour a row gives the objects that reference it (in Gantt and usage logs): the
		/// value of the table's colour column in that row, the last colour column when there are
		/// several. Color.Empty when the table has no colour column, the row does not exist or its
		/// value names no colour.
		/// </summary>
		public System.Drawing.Color GetRowColor(int rowIndex, Storage.ObjectRunSpace runSpace)
		{
			RunSpaceCapture capture = new RunSpaceCapture();
			GetModel().ForEachProperty(capture.Capture);
			RowBindingList rows = GetTableInfo().Rows;
			if (capture.captured == null || rowIndex < 0 || rowIndex >= rows.Count)
			{
				return System.Drawing.Color.Empty;
			}
			ModelElements.IPartColorSource colorSource = rows[rowIndex][capture.captured.PropertyIndex] as ModelElements.IPartColorSource;
			return colorSource != null ? colorSource.GetColor(null, runSpace) : System.Drawing.Color.Empty;
		}

		/// <summary>
		/// The name of the state run space of one row: the table's name with the row's number,
		/// after the hierarchical name of the object that owns the table (none for the model's
		/// root object).
		/// </summary>
		public string GetHierarchicalName(LogExpressions.ElementRunSpace ownerRunSpace, LogExpressions.ElementRunSpace rowRunSpace)
		{
			int index = -1;
			Storage.ObjectRunSpace owner = ownerRunSpace as Storage.ObjectRunSpace;
			int buildState = GetBuildState();
			if (owner?.Behaviors != null && buildState >= 0 && buildState < owner.Behaviors.Length && owner.Behaviors[buildState] != null)
			{
				index = owner.Behaviors[buildState].IndexOfRunSpace(rowRunSpace);
			}
			string name = index >= 0 ? Name + "[" + (index + 1) + "]" : Name;
			if (ownerRunSpace != null && !ownerRunSpace.IsRoot())
			{
				return ownerRunSpace.HierarchicalName + "." + name;
			}
			return name;
		}

		public bool IsOwnedBy(Bindings.ObjectDefinition owner)
		{
			return ReferenceEquals(ownerDefinition, owner);
		}

		#region Search
		public string ProjectItemName()
		{
			return ownerDefinition?.Coordinator?.Name;
		}

		public string ItemName()
		{
			return Name;
		}

		public string ItemTypeName()
		{
			return GetGridObjectClassName();
		}

		public string GetNameForKey(object key)
		{
			if (key == SearchResultSet.NameKey)
				return "Name";
			if (key == SearchResultSet.DescriptionKey)
				return "Description";
			return null;
		}

		public string GetDisplayNameForKey(object key)
		{
			return GetNameForKey(key);
		}

		public string SearchableValueFor(object key)
		{
			if (key == SearchResultSet.NameKey)
				return Name;
			if (key == SearchResultSet.DescriptionKey)
				return Description;
			return null;
		}

		/// <summary>
		/// The name is always offered to search; the description only when the table belongs to
		/// the session's definition.
		/// </summary>
		public void SubmitToSearch(ISearchItemReceiver receiver, App.Experiments.ModelSession session)
		{
			receiver.SetSearchItem(this, SearchResultSet.NameKey, session);
			if (IsOwnedBy(session.GetObjectDefinition()))
				receiver.SetSearchItem(this, SearchResultSet.DescriptionKey, session);
		}
		#endregion
	}
}
