/*
 * Wraps one named table of an object definition. It builds and owns the table's model, binder,
 * state tracker and row cache, and exposes them through the table and binding-collection
 * interfaces the class implements. Structural changes to the model (fields, states, key and index
 * columns, targets) arrive through the On... callbacks. Most of these refresh the row list's
 * property descriptors, tell the owning definition, and walk the import list and then the export
 * list so the binding column layouts follow. Subscribers register through paired
 * Subscribe/Unsubscribe and Add/Remove methods, whose delegate fields are updated with a lock-free
 * compare-exchange loop. Attach sets the table up under a parent, and Initialize undoes that
 * setup.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bindings;
using Constraints;
using Descriptors;
using Expressions2;
using ModelElements;
using ModelHelpers;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Dorvetec.Engine.Tables;
using Support;
using ValueProviders;
using NameEventArgs = Descriptors.NameEventArgs;

namespace Tables
{
	internal partial class BoundTable : IAutoCompleteProvider, Dorvetec.IItemDescriptor, IGridObject, INotifyPropertyChanged, GalteZa.ITable, GalteZa.ITableImportBindings, GalteZa.INamedDorvetecCollection<GalteZa.ITableImportBinding>, GalteZa.IDorvetecCollection<GalteZa.ITableImportBinding>,  IEnumerable<GalteZa.ITableImportBinding>, global::System.Collections.IEnumerable, GalteZa.IDataExportBindings, GalteZa.INamedDorvetecCollection<GalteZa.IDataExportBinding>, GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>,  IEnumerable<GalteZa.IDataExportBinding>, ISearchableItem, IOwnedByBag, IParentChangeListener, ITableBindingManager, ITableExporter
	{
		/// <summary>
		/// The order of steps matters. The model is created and given this table before the binder
		/// is built over it. The state tracker and row cache both take this instance, so all of
		/// them exist before the field set is rooted at the parent. The build state starts at -1.
		/// The stream import factory receives GetTargetSchema as a delegate rather than its result,
		/// so no row provider is made here.
		/// </summary>
		public BoundTable(string name, global::Storage.ObjectDefinition  parent, bool modelFlag = true)
		{
			ownerDefinition = parent;
			model = new TableModel(modelFlag, this);
			model.SetTable(this);
			tableInfo = new TableBinder(model, name, ownerDefinition);
			changeTracker = new TableStateSet(this);
			bindingHub = new PerformanceRowCache(this);
			fieldSet.SetRoot(ownerDefinition);
			this.SetBuildState(-1);
			this.ImportFromStreamFactory(new Func<RowProvider>(GetTargetSchema));
		}


		/// <summary>
		/// The name lives in the binder's InstanceName; this class keeps no copy of its own.
		/// </summary>
		public string Name
		{
			get
			{
				return tableInfo.InstanceName;
			}
			set
			{
				// A null, empty or whitespace name is ignored without any notification, so the old
				// name stays in place.
				if (string.IsNullOrWhiteSpace(value))
				{
					return;
				}
				// Listeners of the plain handler hear of the rename before anything changes, while
				// the old name is still readable.
				if (nameChangingHandler != null) { nameChangingHandler((object)this, EventArgs.Empty); }
				// Kept so the owner can be given the old name and so the NameEventArgs raised at
				// the end carries it.
				string oldName = tableInfo.InstanceName;
				tableInfo.InstanceName = value;
				// Each BindingDelegateCache field is filled on first use and reused afterwards, so
				// every call passes the same delegate instance. Here every key property is taken
				// out of its group entry, and every index property out of its owner entry.
				GetModel().ForEachKeyProperty(BindingDelegateCache.RemoveGroupEntry ?? (BindingDelegateCache.RemoveGroupEntry = new Action<TableKeyProperty>(BindingDelegateCache.Instance.RemoveFromGroup)));
				GetModel().ForEachIndexProperty(BindingDelegateCache.RemoveOwnerEntry ?? (BindingDelegateCache.RemoveOwnerEntry = new Action<TableIndexProperty>(BindingDelegateCache.Instance.RemoveFromOwner)));
				// The owner definition receives the table together with the old name; a table with
				// no owner skips this step.
				if (ownerDefinition != null) ownerDefinition.AddRecordDefinition(this, oldName);
				// Only bindings for which IsLinked holds take part, and each one's linked importer
				// adds this table again after the rename.
				foreach (object item in Enumerable.Select(Enumerable.Where(importBindingList, BindingDelegateCache.HasLinkedItem ?? (BindingDelegateCache.HasLinkedItem = new Func<NamedDataBinding, bool>(BindingDelegateCache.Instance.IsLinked))), BindingDelegateCache.LinkedItemOf ?? (BindingDelegateCache.LinkedItemOf = new Func<NamedDataBinding, ImporterItem>(BindingDelegateCache.Instance.GetLinkedItem))))
				{
					ImporterItem importer = (ImporterItem)item;
					importer.AddImportBinding(this);
				}
				// Export bindings are filtered by IsAssigned, and their assigned item, also an
				// ImporterItem, gets the same AddImportBinding call as on the import side.
				foreach (object item2 in Enumerable.Select(Enumerable.Where(exportBindingList, BindingDelegateCache.HasAssignedItem ?? (BindingDelegateCache.HasAssignedItem = new Func<NamedDataBinding, bool>(BindingDelegateCache.Instance.IsAssigned))), BindingDelegateCache.AssignedItemOf ?? (BindingDelegateCache.AssignedItemOf = new Func<NamedDataBinding, ImporterItem>(BindingDelegateCache.Instance.GetAssigned))))
				{
					ImporterItem exporter = (ImporterItem)item2;
					exporter.AddImportBinding(this);
				}
				// The state tracker is bound again once the binder already holds the new name.
				// Property-changed listeners are told next, and the typed name-changed handler
				// comes last with the old name.
				GetChangeTracker().BindTable(this);
				this.OnPropertyChanged("Name");
				nameChangedHandler?.Invoke(this, new NameEventArgs(oldName));
			}
		}


		/// <summary>
		/// Adds a handler to a delegate field without a lock. It reads the field, builds the
		/// combined delegate and installs it only if the field still holds the value it read. If
		/// another thread changed the field in between, CompareExchange returns that newer value
		/// and the loop combines again from it, so no concurrent subscription is lost. Combining
		/// with a null field yields the handler alone.
		/// </summary>
		private static void CombineHandler<THandler>(ref THandler field, THandler handler) where THandler : class
		{
			THandler current = field;
			THandler previous;
			do
			{
				previous = current;
				THandler combined = (THandler)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)handler);
				current = Interlocked.CompareExchange(ref field, combined, previous);
			}
			while (current != previous);
		}


		/// <summary>
		/// Mirror of CombineHandler using Delegate.Remove. When the last handler goes, the field
		/// becomes null. Removing a handler that was never added leaves the delegate unchanged, but
		/// the loop still performs one exchange.
		/// </summary>
		private static void RemoveHandler<THandler>(ref THandler field, THandler handler) where THandler : class
		{
			THandler current = field;
			THandler previous;
			do
			{
				previous = current;
				THandler remaining = (THandler)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)handler);
				current = Interlocked.CompareExchange(ref field, remaining, previous);
			}
			while (current != previous);
		}


		/// <summary>
		/// Two overloads share this name. This one manages the plain EventHandler raised before a
		/// rename; the other manages the NameEventArgs handler raised after it.
		/// </summary>
		public void SubscribeNameChanged(EventHandler handler)
		{
			CombineHandler(ref nameChangingHandler, handler);
		}


		public void UnsubscribeNameChanged(EventHandler handler)
		{
			RemoveHandler(ref nameChangingHandler, handler);
		}


		public void SubscribeNameChanged(EventHandler<NameEventArgs> handler)
		{
			CombineHandler(ref nameChangedHandler, handler);
		}


		public void UnsubscribeNameChanged(EventHandler<NameEventArgs> handler)
		{
			RemoveHandler(ref nameChangedHandler, handler);
		}


		/// <summary>
		/// The AddImportModeChangedHandler overloads pick a field by delegate signature. This one
		/// is invoked by OnFieldRenamed with the field and its old name. The two-argument one is
		/// invoked by OnFieldModified, and the string pair by field and state renames.
		/// </summary>
		public void AddImportModeChangedHandler(Action<BoundTable, PropertyDefinition, string> handler)
		{
			CombineHandler(ref itemRenamedHandler, handler);
		}


		public void RemoveImportModeChangedHandler(Action<BoundTable, PropertyDefinition, string> handler)
		{
			RemoveHandler(ref itemRenamedHandler, handler);
		}


		public void AddImportModeChangedHandler(Action<BoundTable, PropertyDefinition> handler)
		{
			CombineHandler(ref itemChangedHandler, handler);
		}


		public void RemoveImportModeChangedHandler(Action<BoundTable, PropertyDefinition> handler)
		{
			RemoveHandler(ref itemChangedHandler, handler);
		}


		public void AddImportModeChangedHandler(Action<BoundTable, string, string> handler)
		{
			CombineHandler(ref objectRenamedHandler, handler);
		}


		public void RemoveImportModeChangedHandler(Action<BoundTable, string, string> handler)
		{
			RemoveHandler(ref objectRenamedHandler, handler);
		}


		/// <summary>
		/// Stored in the binder like the name; setting it always raises PropertyChanged, even when
		/// the value is unchanged.
		/// </summary>
		public string Description
		{
			get
			{
				return tableInfo.Description;
			}
			set
			{
				tableInfo.Description = value;
				this.OnPropertyChanged("Description");
			}
		}


		/// <summary>
		/// Unlike Description, the category is held in a field of this class.
		/// </summary>
		public string Category
		{
			get
			{
				return category;
			}
			set
			{
				category = value;
				this.OnPropertyChanged("Category");
			}
		}


		public TableModel GetModel()
		{
			return model;
		}


		public TableBinder GetTableInfo()
		{
			return tableInfo;
		}


		public TableStateSet GetChangeTracker()
		{
			return changeTracker;
		}

		// The ITable views are what the table already holds: its binder's rows, its model's
		// columns and state columns and its state value set.
		public GalteZa.IRows Rows => tableInfo.Rows;

		public GalteZa.ITableColumns Columns => model.GetColumnDefinitions();

		/// <summary>
		/// A new wrapper over the model is built on every read, so two reads return different
		/// objects.
		/// </summary>
		GalteZa.ITableStateColumns GalteZa.ITable.StateColumns => new TableStateColumnsWrapper(model);

		/// <summary>
		/// The state tracker itself serves as the state rows collection.
		/// </summary>
		GalteZa.ITableStateValueRows GalteZa.ITable.StateRows => changeTracker;

		// The binding collections of the API are the table's own import and export binding lists.
		GalteZa.IDataExportBinding GalteZa.IDataExportBindings.ActiveExportBinding
		{
			get => ActiveExportBinding;
			// The value passes through 'as NamedDataBinding', so a binding of any other type
			// arrives as null.
			set => SetActiveExportBinding(value as NamedDataBinding);
		}

		int GalteZa.IDorvetecCollection<GalteZa.ITableImportBinding>.Count => importBindingList.Count;

		/// <summary>
		/// Index access goes straight to the list, so an out-of-range index throws
		/// ArgumentOutOfRangeException as List does.
		/// </summary>
		GalteZa.ITableImportBinding GalteZa.IDorvetecCollection<GalteZa.ITableImportBinding>.this[int index] => importBindingList[index];

		/// <summary>
		/// Name lookup goes through FindBinding and gives null when no import binding has that
		/// name.
		/// </summary>
		GalteZa.ITableImportBinding GalteZa.INamedDorvetecCollection<GalteZa.ITableImportBinding>.this[string name] => FindBinding(importBindingList, name);

		IEnumerator<GalteZa.ITableImportBinding> IEnumerable<GalteZa.ITableImportBinding>.GetEnumerator() => importBindingList.Cast<GalteZa.ITableImportBinding>().GetEnumerator();

		/// <summary>
		/// The non-generic enumerator yields the import bindings only, never the export ones.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<GalteZa.ITableImportBinding>)this).GetEnumerator();

		int GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>.Count => exportBindingList.Count;

		GalteZa.IDataExportBinding GalteZa.IDorvetecCollection<GalteZa.IDataExportBinding>.this[int index] => exportBindingList[index];

		GalteZa.IDataExportBinding GalteZa.INamedDorvetecCollection<GalteZa.IDataExportBinding>.this[string name] => FindBinding(exportBindingList, name);

		IEnumerator<GalteZa.IDataExportBinding> IEnumerable<GalteZa.IDataExportBinding>.GetEnumerator() => exportBindingList.Cast<GalteZa.IDataExportBinding>().GetEnumerator();

		/// <summary>
		/// Looks a binding up by name, ignoring case; a null or empty name is an argument error.
		/// </summary>
		private static NamedDataBinding FindBinding(List<NamedDataBinding> bindings, string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (name.Length == 0)
				throw new ArgumentException("name");
			// The first match in list order wins, and FirstOrDefault gives null when none matches.
			return bindings.FirstOrDefault(binding => string.Compare(binding.Name, name, true) == 0);
		}


		public PerformanceRowCache GetBindingHub()
		{
			return bindingHub;
		}


		/// <summary>
		/// The parent's result versions are about to move on (a change is being applied). Results
		/// stamped with one of the current versions go out of date, so the rows are bound again
		/// and show it.
		/// </summary>
		internal void OnResultVersionsChanging(int interactiveVersion, int planVersion, int riskVersion)
		{
			// A match on either side is enough: the tracker's stamps or the row cache's index set.
			// Either one triggers a single reset of all row bindings.
			if (GetChangeTracker().MatchesStamps(interactiveVersion, planVersion, riskVersion) || bindingHub.IsIndexSet(interactiveVersion, planVersion, riskVersion))
			{
				GetTableInfo().Rows.ResetBindings();
			}
		}


		/// <summary>
		/// The model counts as editable when IsInputTable() is false.
		/// </summary>
		public bool IsModelEditable()
		{
			return !GetModel().IsInputTable();
		}


		public KeepValuesBetweenRunsOption GetKeepValuesOption()
		{
			return keepValuesOption;
		}


		public void SetKeepValuesOption(KeepValuesBetweenRunsOption option)
		{
			keepValuesOption = option;
		}


		/// <summary>
		/// Two paths decide. An editable model uses the table's own option; otherwise the model's
		/// HasStatesKeepingValues answers for each option. In both paths, Always keeps values on
		/// every run, while OnRunRestart keeps them only once runCount exceeds 1. For example, an
		/// editable table set to OnRunRestart gives false for runCount 1 and true for runCount 2.
		/// </summary>
		internal bool ShouldKeepValues(int runCount)
		{
			bool result;
			if (IsModelEditable())
			{
				if (GetKeepValuesOption() == KeepValuesBetweenRunsOption.Always || (GetKeepValuesOption() == KeepValuesBetweenRunsOption.OnRunRestart && runCount > 1))
				{
					result = true;
					return result;
				}
			}
			else if (GetModel().HasStatesKeepingValues(KeepValuesBetweenRunsOption.Always) || (GetModel().HasStatesKeepingValues(KeepValuesBetweenRunsOption.OnRunRestart) && runCount > 1))
			{
				result = true;
				return result;
			}
			result = false;
			return result;
		}


		/// <summary>
		/// Same split without the run count. An editable table answers from its own option alone. A
		/// non-editable one is true as soon as one state from GetStates has the Always option, and
		/// a model with no states gives false.
		/// </summary>
		public bool HasAlwaysKeepRow()
		{
			bool result;
			if (this.IsModelEditable() && this.GetKeepValuesOption() == KeepValuesBetweenRunsOption.Always)
			{
				result = true;
			}
			else if (this.IsModelEditable())
			{
				result = false;
			}
			else
			{
				foreach (StateVariableDefinition state in this.GetModel().GetStates())
				{
					if (this.GetModel().GetKeepValuesOption(state) == KeepValuesBetweenRunsOption.Always)
					{
						result = true;
						return result;
					}
				}
				result = false;
			}
			return result;
		}


		/// <summary>
		/// True when the model holds no table states store read from its file: a state
		/// cache of this table that has not made its store table yet has no stored rows or columns
		/// to keep in step with the table's rows and states.
		/// </summary>
		public bool HasNoStoredStates()
		{
			// A missing parent counts as having no stored states.
			return Parent == null || !Parent.IsTableStoreFromFile();
		}


		/// <summary>
		/// Reads the owner given to the constructor, even when the binder's model has a parent of
		/// its own.
		/// </summary>
		public ServiceContainer GetModelInfo()
		{
			return ownerDefinition.Context;
		}


		public int GetBuildState()
		{
			return buildState;
		}


		public void SetBuildState(int value)
		{
			buildState = value;
		}


		/// <summary>
		/// Created on first access, so callers never get null. The same list is returned each time,
		/// and callers may change it.
		/// </summary>
		public List<TableKeyProperty> GetReferencingKeyColumns()
		{
			if (columns == null)
			{
				columns = new List<TableKeyProperty>();
			}
			return columns;
		}


		public List<TableIndexProperty> GetPairColumns()
		{
			if (pairColumns == null)
			{
				pairColumns = new List<TableIndexProperty>();
			}
			return pairColumns;
		}


		/// <summary>
		/// A column already in the list is not added again, but foreign key groups are invalidated
		/// and cousin tables notified either way. The entries accepted by context.Matches are
		/// collected before the add. The new descriptor's flag is whether any matched. When exactly
		/// one had matched, that entry is re-announced with the flag set, so both carry it, and
		/// later additions only flag the newcomer.
		/// </summary>
		internal void AddColumn(TableKeyProperty column)
		{
			ColumnAddContext context = new ColumnAddContext();
			context.Element = column;
			if (!GetReferencingKeyColumns().Contains(context.Element))
			{
				TableKeyProperty[] array = Enumerable.ToArray<TableKeyProperty>(Enumerable.Where<TableKeyProperty>(GetReferencingKeyColumns(), new Func<TableKeyProperty, bool>(context.Matches)));
				GetReferencingKeyColumns().Add(context.Element);
				GetTableInfo().Rows.OnPropertyDescriptorAdded(new TableListDescriptor(context.Element, array.Length >= 1));
				if (array.Length == 1)
				{
					GetTableInfo().Rows.OnPropertyDescriptorChanged(new TableListDescriptor(array[0], true));
				}
			}
			this.InvalidateForeignKeyGroups();
			if (context.Element.OwnerTable != null)
			{
				this.NotifyCousinTablesChanged(context.Element.OwnerTable);
			}
		}


		/// <summary>
		/// Same pattern as AddColumn, with two descriptors per column and a threshold of two. The
		/// new column's flag needs at least two earlier matches. When exactly two had matched, the
		/// first is re-announced through the default view and the second through the plan-suffixed
		/// view. Unlike AddColumn, no cousin tables are notified.
		/// </summary>
		internal void AddPairColumn(TableIndexProperty column)
		{
			OwnerKeyFilter context = new OwnerKeyFilter();
			context.Owner = column;
			if (!GetPairColumns().Contains(context.Owner))
			{
				TableIndexProperty[] array = Enumerable.ToArray<TableIndexProperty>(Enumerable.Where<TableIndexProperty>(GetPairColumns(), new Func<TableIndexProperty, bool>(context.Matches)));
				GetPairColumns().Add(context.Owner);
				GetTableInfo().Rows.OnPropertyDescriptorAdded(new DefaultViewDescriptor(context.Owner, array.Length >= 2));
				GetTableInfo().Rows.OnPropertyDescriptorAdded(new PlanSuffixedViewDescriptor(context.Owner, array.Length >= 2));
				if (array.Length == 2)
				{
					GetTableInfo().Rows.OnPropertyDescriptorChanged(new DefaultViewDescriptor(array[0], true));
					GetTableInfo().Rows.OnPropertyDescriptorChanged(new PlanSuffixedViewDescriptor(array[1], true));
				}
			}
			this.InvalidateForeignKeyGroups();
		}


		/// <summary>
		/// The matching entries are collected before removal, so the array still counts the removed
		/// column if it was in the list. When that count was two, each other entry gets a
		/// descriptor with the flag cleared. A column not in the list raises no delete, though
		/// groups are still invalidated and cousins notified.
		/// </summary>
		internal void RemoveColumn(TableKeyProperty column)
		{
			ColumnRemoveContext context = new ColumnRemoveContext();
			context.Element = column;
			TableKeyProperty[] array = Enumerable.ToArray<TableKeyProperty>(Enumerable.Where<TableKeyProperty>(GetReferencingKeyColumns(), new Func<TableKeyProperty, bool>(context.Matches)));
			if (GetReferencingKeyColumns().Remove(context.Element))
			{
				GetTableInfo().Rows.OnPropertyDescriptorDeleted(new TableListDescriptor(context.Element, array.Length >= 1));
			}
			if (array.Length == 2)
			{
				foreach (TableKeyProperty other in array)
				{
					if (other != context.Element)
					{
						GetTableInfo().Rows.OnPropertyDescriptorChanged(new TableListDescriptor(other, false));
					}
				}
			}
			this.InvalidateForeignKeyGroups();
			if (context.Element.OwnerTable != null)
			{
				this.NotifyCousinTablesChanged(context.Element.OwnerTable);
			}
		}


		/// <summary>
		/// Follows RemoveColumn with two descriptors per entry. Here the other entries are
		/// re-announced with the flag cleared only when four entries had matched before removal.
		/// </summary>
		internal void RemovePairColumn(TableIndexProperty column)
		{
			OwnerKeySearch context = new OwnerKeySearch();
			context.Owner = column;
			TableIndexProperty[] array = Enumerable.ToArray<TableIndexProperty>(Enumerable.Where<TableIndexProperty>(GetPairColumns(), new Func<TableIndexProperty, bool>(context.Matches)));
			if (GetPairColumns().Remove(context.Owner))
			{
				GetTableInfo().Rows.OnPropertyDescriptorDeleted(new DefaultViewDescriptor(context.Owner, array.Length >= 2));
				GetTableInfo().Rows.OnPropertyDescriptorDeleted(new PlanSuffixedViewDescriptor(context.Owner, array.Length >= 2));
			}
			if (array.Length == 4)
			{
				foreach (TableIndexProperty other in array)
				{
					if (other != context.Owner)
					{
						GetTableInfo().Rows.OnPropertyDescriptorChanged(new DefaultViewDescriptor(other, false));
						GetTableInfo().Rows.OnPropertyDescriptorChanged(new PlanSuffixedViewDescriptor(other, false));
					}
				}
			}
			this.InvalidateForeignKeyGroups();
		}


		/// <summary>
		/// Runs the action on each referencing key column in list order; nothing is stored.
		/// </summary>
		internal void AddImportModeChangedHandler(Action<TableKeyProperty> action)
		{
			GetReferencingKeyColumns().ForEach(action);
		}


		internal void AddImportModeChangedHandler(Action<TableIndexProperty> action)
		{
			GetPairColumns().ForEach(action);
		}


		/// <summary>
		/// For each field definition that accepts notices about the given table, every row's cell
		/// for that field is told. Fields that decline are skipped without touching the rows, so
		/// the work grows with accepting fields times rows.
		/// </summary>
		internal void NotifyCousinTablesChanged(BoundTable table)
		{
			using (List<PropertyDefinition>.Enumerator enumerator = GetModel().GetColumnDefinitions().GetDefinitionCursor())
			{
				while (enumerator.MoveNext())
				{
					PropertyDefinition field = enumerator.Current;
					if (field.InstanceTakesNotifyCousinDetailTableRowsChanged(table))
					{
						foreach (object obj in GetTableInfo().Rows)
						{
							TableRow row = (TableRow)obj;
							row[field.PropertyIndex].NotifyCousinDetailTableRowsChanged(table);
						}
					}
				}
			}
		}


		/// <summary>
		/// Recounts the matching entries and sends the descriptor again, flagged when at least one
		/// matches, the same threshold AddColumn uses.
		/// </summary>
		private void UpdateColumnDescriptor(TableKeyProperty column)
		{
			ColumnCountContext context = new ColumnCountContext();
			context.Element = column;
			int num = Enumerable.Count<TableKeyProperty>(Enumerable.Where<TableKeyProperty>(GetReferencingKeyColumns(), new Func<TableKeyProperty, bool>(context.Matches)));
			GetTableInfo().Rows.OnPropertyDescriptorChanged(new TableListDescriptor(context.Element, num >= 1));
		}


		/// <summary>
		/// Pair counterpart of UpdateColumnDescriptor, with the threshold of two and both view
		/// descriptors.
		/// </summary>
		private void UpdatePairDescriptors(TableIndexProperty column)
		{
			OwnerKeyLookup context = new OwnerKeyLookup();
			context.Owner = column;
			int num = Enumerable.Count<TableIndexProperty>(Enumerable.Where<TableIndexProperty>(GetPairColumns(), new Func<TableIndexProperty, bool>(context.Matches)));
			GetTableInfo().Rows.OnPropertyDescriptorChanged(new DefaultViewDescriptor(context.Owner, num >= 2));
			GetTableInfo().Rows.OnPropertyDescriptorChanged(new PlanSuffixedViewDescriptor(context.Owner, num >= 2));
		}


		public object GetInfoObject()
		{
			return tableInfo.Model;
		}


		public bool HasParent()
		{
			// Only the binder model's parent is checked, so this can be false while Parent still
			// returns the owner definition.
			return tableInfo?.Model.Parent != null;
		}


		public global::Storage.ObjectDefinition  Parent
		{
			get
			{
				// The binder model's parent wins, and the constructor's owner is the fallback when
				// there is none.
				return tableInfo?.Model.Parent ?? ownerDefinition;
			}
		}


		public void SetParent(global::Storage.ObjectDefinition  parent)
		{
			tableInfo.Model.Parent = parent;
		}


		/// <summary>
		/// Reverses Attach step for step. The data source is cleared, and each property and state
		/// is sent its removal notice. Each connector of both binding lists then drops this table,
		/// and the tracker refreshes its stores. Bindings without a connector are skipped.
		/// </summary>
		internal void Initialize()
		{
			tableInfo.ClearDataSource();
			GetModel().ForEachProperty(BindingDelegateCache.NotifyPropertyRemoved ?? (BindingDelegateCache.NotifyPropertyRemoved = new Action<PropertyDefinition>(BindingDelegateCache.Instance.OnPropertyRemoved)));
			GetModel().ForEachState(BindingDelegateCache.NotifyStateRemoved ?? (BindingDelegateCache.NotifyStateRemoved = new Action<StateVariableDefinition>(BindingDelegateCache.Instance.OnStateRemoved)));
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.Connector?.RemoveImportBinding(this);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.Connector?.RemoveImportBinding(this);
			}
			GetChangeTracker().RefreshStores();
		}


		/// <summary>
		/// Sets the parent as data source and replays insertion notices for properties and states.
		/// It then inserts this table at the given index into each connector of both binding lists,
		/// and the tracker releases its stores last.
		/// </summary>
		public void Attach(int index, global::Storage.ObjectDefinition  parent)
		{
			tableInfo.SetDataSource(parent);
			GetModel().ForEachProperty(BindingDelegateCache.NotifyPropertyInserted ?? (BindingDelegateCache.NotifyPropertyInserted = new Action<PropertyDefinition>(BindingDelegateCache.Instance.OnPropertyInserted)));
			GetModel().ForEachState(BindingDelegateCache.NotifyStateInserted ?? (BindingDelegateCache.NotifyStateInserted = new Action<StateVariableDefinition>(BindingDelegateCache.Instance.OnStateInserted)));
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.Connector?.InsertImportBinding(index, this);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.Connector?.InsertImportBinding(index, this);
			}
			GetChangeTracker().ReleaseStores();
		}


		/// <summary>
		/// The per-field entry is dropped first; then the owner and both binding lists take the
		/// column out.
		/// </summary>
		internal void OnFieldRemoved(PropertyDefinition field)
		{
			fieldStates?.Remove(field);
			if (ownerDefinition != null) { ownerDefinition.NotifyTableColumnRemoved(field, this); }
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.RemoveColumn(this, field);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.RemoveColumn(this, field);
			}
		}


		/// <summary>
		/// Field columns come first in binding order, so the field index is used unchanged as the
		/// binding position; state and target columns follow them.
		/// </summary>
		internal void OnFieldInserted(PropertyDefinition field, int index)
		{
			if (ownerDefinition != null) { ownerDefinition.NotifyTableColumnInserted(field, this, index); }
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.InsertColumn(this, field, index);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.InsertColumn(this, field, index);
			}
		}


		/// <summary>
		/// The row bindings for this field's descriptor are reset first. Each binding then updates
		/// the column where it stands rather than inserting it.
		/// </summary>
		internal void OnFieldAdded(PropertyDefinition field)
		{
			GetTableInfo().Rows.ResetBindingsForDescriptor(new RowPropertyDescriptor(field));
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.UpdateColumn(this, field);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.UpdateColumn(this, field);
			}
		}


		/// <summary>
		/// After the owner and bindings catch up, the typed handler gets the field with its old
		/// name, then the string handler gets the old and new names.
		/// </summary>
		internal void OnFieldRenamed(PropertyDefinition field, string oldName)
		{
			if (ownerDefinition != null) { ownerDefinition.AddPropertyBinding(field, this, oldName); }
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.RefreshColumn(this, field);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.RefreshColumn(this, field);
			}
			itemRenamedHandler?.Invoke(this, field, oldName);
			objectRenamedHandler?.Invoke(this, oldName, field.Name);
		}


		/// <summary>
		/// The field is not passed on; subscribers only learn that a refresh happened.
		/// </summary>
		internal void OnFieldReset(PropertyDefinition field)
		{
			refreshedHandler?.Invoke(this, EventArgs.Empty);
		}


		public void SubscribeRefreshed(EventHandler handler)
		{
			CombineHandler(ref refreshedHandler, handler);
		}


		public void UnsubscribeRefreshed(EventHandler handler)
		{
			RemoveHandler(ref refreshedHandler, handler);
		}


		/// <summary>
		/// Like OnFieldReset, the field argument is not forwarded to subscribers.
		/// </summary>
		internal void RaiseLoaded(PropertyDefinition field)
		{
			loadedHandler?.Invoke(this, EventArgs.Empty);
		}


		public void SubscribeLoaded(EventHandler handler)
		{
			CombineHandler(ref loadedHandler, handler);
		}


		public void UnsubscribeLoaded(EventHandler handler)
		{
			RemoveHandler(ref loadedHandler, handler);
		}


		internal void OnFieldChanging(PropertyDefinition field)
		{
			if (ownerDefinition != null) { ownerDefinition.NotifyTableColumnChanged(field, this); }
		}


		internal void OnFieldAdding(PropertyDefinition field)
		{
		}


		/// <summary>
		/// Cached column data for the field is cleared before the handler runs.
		/// </summary>
		internal void OnFieldModified(PropertyDefinition field)
		{
			ClearCachedColumn(field);
			itemChangedHandler?.Invoke(this, field);
		}


		/// <summary>
		/// State columns sit after all field columns, so the binding position is the field count
		/// plus the state index; with 5 fields and index 2, the column goes to 7. The tracker
		/// registers the value first. AddStateDescriptors then hands each descriptor it builds for
		/// the state to the rows as added.
		/// </summary>
		internal void OnRowInserted(StateVariableDefinition state, int index)
		{
			GetChangeTracker().RegisterValue(state, index);
			TableModel.AddStateDescriptors(state, (IStatisticsSettings)Parent.Coordinator, new Action<PropertyDescriptor>(GetTableInfo().Rows.OnPropertyDescriptorAdded));
			if (ownerDefinition != null) { ownerDefinition.NotifyTableStateInserted(state, this, index); }
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.InsertColumn(this, state, GetModel().GetColumnDefinitions().Count + index);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.InsertColumn(this, state, GetModel().GetColumnDefinitions().Count + index);
			}
		}


		/// <summary>
		/// The tracker removes its key for the state. Every descriptor built for the state is then
		/// reset on the rows and afterwards re-announced as changed. The bindings update the column
		/// where it already stands.
		/// </summary>
		internal void OnRowAdded(StateVariableDefinition state)
		{
			GetChangeTracker().RemoveKey(state);
			TableModel.AddStateDescriptors(state, (IStatisticsSettings)Parent.Coordinator, new Action<PropertyDescriptor>(GetTableInfo().Rows.ResetBindingsForDescriptor));
			TableModel.AddStateDescriptors(state, (IStatisticsSettings)Parent.Coordinator, new Action<PropertyDescriptor>(GetTableInfo().Rows.OnPropertyDescriptorChanged));
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.UpdateColumn(this, state);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.UpdateColumn(this, state);
			}
		}


		/// <summary>
		/// The display wrapper is dropped and the tracker expires the key. Only then are the
		/// descriptors deleted and the owner and bindings told to remove the column.
		/// </summary>
		internal void OnRowRemoved(StateVariableDefinition state)
		{
			rowStates?.Remove(state);
			GetChangeTracker().ExpireKey(state);
			TableModel.AddStateDescriptors(state, (IStatisticsSettings)Parent.Coordinator, new Action<PropertyDescriptor>(GetTableInfo().Rows.OnPropertyDescriptorDeleted));
			if (ownerDefinition != null) { ownerDefinition.NotifyTableStateRemoved(state, this); }
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.RemoveColumn(this, state);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.RemoveColumn(this, state);
			}
		}


		internal void OnRowDetached(StateVariableDefinition state)
		{
			TableModel.AddStateDescriptors(state, (IStatisticsSettings)Parent.Coordinator, new Action<PropertyDescriptor>(GetTableInfo().Rows.OnPropertyDescriptorChanged));
			if (ownerDefinition != null) { ownerDefinition.NotifyTableStateChanged(state, this); }
		}


		/// <summary>
		/// The tracker's key is renamed only after the descriptors, the owner and both binding
		/// lists have handled the rename. The rename handler fires last with the old and new names.
		/// </summary>
		internal void OnRowRenamed(StateVariableDefinition state, string oldName)
		{
			TableModel.AddStateDescriptors(state, (IStatisticsSettings)Parent.Coordinator, new Action<PropertyDescriptor>(GetTableInfo().Rows.OnPropertyDescriptorChanged));
			if (ownerDefinition != null) { ownerDefinition.AddStateBinding(state, this, oldName); }
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.RefreshColumn(this, state);
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				binding2.RefreshColumn(this, state);
			}
			GetChangeTracker().SetKeyName(state, oldName);
			objectRenamedHandler?.Invoke(this, oldName, state.Name);
		}


		internal void OnRowChanging(StateVariableDefinition state)
		{
		}


		internal void OnRowCommitting(StateVariableDefinition state)
		{
		}


		/// <summary>
		/// The row cache learns of the target before its descriptors are built from it, and the
		/// owner receives both an added and an inserted notice.
		/// </summary>
		internal void OnGroupInserted(TableTarget target, int index)
		{
			GetBindingHub().OnRowsChanged(target, index);
			target.AddPropertyDescriptors(GetBindingHub(),  new Action<PropertyDescriptor>(GetTableInfo().Rows.OnPropertyDescriptorAdded));
			if (ownerDefinition != null) { ownerDefinition.NotifyTableTargetAdded(target); }
			if (ownerDefinition != null) { ownerDefinition.NotifyTableTargetInserted(target, this, index); }
			foreach (NamedDataBinding binding in importBindingList)
			{
				// A target's columns come after the fields and the columns counted by GetStateCount(), and
				// the offset allows four columns per target index. For example, with 3 fields,
				// GetStateCount() of 2 and index 1, the first column goes to 3 + 2 + 4 = 9 and the next ones
				// follow in order.
				int position = GetModel().GetColumnDefinitions().Count + GetModel().GetStateCount() + index * 4;
				foreach (object column in this.EnumerateColumnValues(target))
				{
					binding.InsertColumn(this, column, position);
					position++;
				}
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				// Export bindings get the same positions as the import ones.
				int position2 = GetModel().GetColumnDefinitions().Count + GetModel().GetStateCount() + index * 4;
				foreach (object column2 in this.EnumerateColumnValues(target))
				{
					binding2.InsertColumn(this, column2, position2);
					position2++;
				}
			}
		}


		/// <summary>
		/// Mirror of OnGroupInserted. The wrapper is dropped, the descriptors deleted and the owner
		/// told twice. Every value EnumerateColumnValues gives for the target is then removed from
		/// each binding, so no position is needed.
		/// </summary>
		internal void OnGroupRemoved(TableTarget target)
		{
			groupStates?.Remove(target);
			target.AddPropertyDescriptors(GetBindingHub(), new Action<PropertyDescriptor>(GetTableInfo().Rows.OnPropertyDescriptorDeleted));
			if (ownerDefinition != null) { ownerDefinition.NotifyTableTargetRemoved(target); }
			if (ownerDefinition != null) { ownerDefinition.NotifyTableTargetDeleted(target, this); }
			foreach (NamedDataBinding binding in importBindingList)
			{
				foreach (object column in this.EnumerateColumnValues(target))
				{
					binding.RemoveColumn(this, column);
				}
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				foreach (object column2 in this.EnumerateColumnValues(target))
				{
					binding2.RemoveColumn(this, column2);
				}
			}
		}


		/// <summary>
		/// Descriptors are re-announced and each binding refreshes every target column in place;
		/// nothing is inserted or removed.
		/// </summary>
		internal void OnGroupRefreshed(TableTarget target)
		{
			target.AddPropertyDescriptors(GetBindingHub(), new Action<PropertyDescriptor>(GetTableInfo().Rows.OnPropertyDescriptorChanged));
			foreach (NamedDataBinding binding in importBindingList)
			{
				foreach (object column in this.EnumerateColumnValues(target))
				{
					binding.RefreshColumn(this, column);
				}
			}
			foreach (NamedDataBinding binding2 in exportBindingList)
			{
				foreach (object column2 in this.EnumerateColumnValues(target))
				{
					binding2.RefreshColumn(this, column2);
				}
			}
		}


		/// <summary>
		/// The model, binder, tracker and row cache are all created in the constructor and never
		/// replaced.
		/// </summary>
		private readonly TableModel model;


		private readonly TableBinder tableInfo;


		private readonly TableStateSet changeTracker;


		private readonly PerformanceRowCache bindingHub;


		/// <summary>
		/// May be null; the callbacks test it before each notice, while Parent falls back to it.
		/// </summary>
		private readonly global::Storage.ObjectDefinition  ownerDefinition;


		/// <summary>
		/// The handler fields are changed only through CombineHandler and RemoveHandler and stay
		/// null while nobody subscribes.
		/// </summary>
		private EventHandler nameChangingHandler;


		private EventHandler<NameEventArgs> nameChangedHandler;


		private Action<BoundTable, PropertyDefinition, string> itemRenamedHandler;


		private Action<BoundTable, PropertyDefinition> itemChangedHandler;


		private Action<BoundTable, string, string> objectRenamedHandler;


		private string category;


		private KeepValuesBetweenRunsOption keepValuesOption;


		private int buildState;


		/// <summary>
		/// Left null until GetReferencingKeyColumns creates it.
		/// </summary>
		private List<TableKeyProperty> columns;


		/// <summary>
		/// Left null until GetPairColumns creates it.
		/// </summary>
		private List<TableIndexProperty> pairColumns;


		private EventHandler refreshedHandler;


		private EventHandler loadedHandler;


		private EventHandler changedHandler;


		private DateTime? lastImportTime;


		private NamedDataBinding lastImportedBinding;


		private NamedDataBinding activeImportBinding;


		private NamedDataBinding exportBinding;


		private byte[] iconBytes;


		private Guid dataProviderId;


		/// <summary>
		/// Where both binding lists are walked, the import list comes before the export list.
		/// </summary>
		private readonly List<NamedDataBinding> importBindingList = new List<NamedDataBinding>();


		private readonly List<NamedDataBinding> exportBindingList = new List<NamedDataBinding>();


		/// <summary>
		/// Starts at DateTime.MinValue, the earliest representable time, so any real time compares
		/// later.
		/// </summary>
		private DateTime lastChangeTime = DateTime.MinValue;


		private int intervalUnitSubType;


		private TableImportType importType;


		private Action<PropertyDescriptor, TableImportType, TableImportType> importTypeChanged;


		private TableImportMode importMode;


		private Action<PropertyDescriptor, TableImportMode, TableImportMode> importModeChanged;


		private bool automaticImportEnabled;


		private bool importPending;


		private bool exportPending;


		private bool importSuspended;


		private bool exportSuspended;


		private bool includeInRun;


		private bool includeInExport;


		private bool requiresRefresh;


		private bool requiresExportRefresh;


		private bool timeIndexed;


		/// <summary>
		/// Starts at 1 rather than 0.
		/// </summary>
		private int intervalSize = 1;


		private const int DefaultBuildOrder = 1;


		private const int InitialBuildOrder = 0;


		private readonly ItemPathBinding fieldSet = new ItemPathBinding();


		private readonly object lockObject = new object();


		/// <summary>
		/// Keyed by key property, then by an integer, each leading to a list of foreign key links.
		/// </summary>
		private readonly Dictionary<TableKeyProperty, Dictionary<int, List<ForeignKeyLink>>> rowGroupMap = new Dictionary<TableKeyProperty, Dictionary<int, List<ForeignKeyLink>>>();


		private object syncRoot = new object();


		private readonly NestingCounter cacheStore = new NestingCounter(null);


		/// <summary>
		/// Entries are removed in OnFieldRemoved; the dictionary itself is never replaced.
		/// </summary>
		private readonly Dictionary<PropertyDefinition, FieldStateEntry> fieldStates = new Dictionary<PropertyDefinition, FieldStateEntry>();


		/// <summary>
		/// A ConcurrentDictionary, so its top level can be read and written from several threads at
		/// once.
		/// </summary>
		private readonly ConcurrentDictionary<int, Dictionary<string, TableRow>> cachedColumnsByRun = new ConcurrentDictionary<int, Dictionary<string, TableRow>>();


		private PropertyChangedEventHandler propertyChangedHandler;


		/// <summary>
		/// Per-state wrappers, removed in OnRowRemoved.
		/// </summary>
		private readonly Dictionary<StateVariableDefinition, DisplayGridWrapper> rowStates = new Dictionary<StateVariableDefinition, DisplayGridWrapper>();


		/// <summary>
		/// Per-target wrappers, removed in OnGroupRemoved.
		/// </summary>
		private readonly Dictionary<TableTarget, ExportBindingGridWrapper> groupStates = new Dictionary<TableTarget, ExportBindingGridWrapper>();


		private List<ForeignKeyLink>[] rowLinks;


		private const string TypeLabel = "Table";


		private Func<RowProvider> rowProviderFactory;
	}
}
