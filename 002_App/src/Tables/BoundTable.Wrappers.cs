/*
 * Nested helper types of BoundTable that adapt its model objects for the property grid and for
 * list binding. TableStateColumnsWrapper forwards each column operation to a TableModel.
 * GridObjectWrapper and its three subclasses wrap a property definition, a state variable
 * definition or a table target, pass name and description calls to the wrapped item, and add grid
 * entries that read and write per-item flags on the owner's model through GetModel().
 * DescriptorFilter subscribes in its constructor to the model's editable and visibility events and
 * to the table's import-mode events, turns them into ListChanged descriptor events, and must be
 * disposed to drop those subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Bindings;
using Descriptors;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Dorvetec;
using GalteZa;
using ValueProviders;
using ObjectReferenceProperty = ModelElements.ObjectReferenceProperty;

namespace Tables;

internal partial class BoundTable : IAutoCompleteProvider, IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, IEnumerable, IDataExportBindings, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, ISearchableItem, IOwnedByBag, IParentChangeListener, ITableBindingManager, ITableExporter
{
	private partial class BindingRemovalRecord
	{
		/// <summary>
		/// Plain accessor pair for the record's enabled flag; no validation or change notification
		/// happens here.
		/// </summary>
		public bool GetEnabled()
		{
			return enabled;
		}

		public void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
		}
	}

	/// <summary>
	/// Mutable key/value pair of strings; both default to null in a default-constructed struct, and
	/// the getters are readonly so reading them never copies a readonly instance defensively.
	/// </summary>
	public struct RowProvider
	{
		private string key;

		private string value;

		public string Key
		{
			readonly get
			{
				return key;
			}
			set
			{
				key = value;
			}
		}

		public string Value
		{
			readonly get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}
	}

	/// <summary>
	/// Overrides only Encoding: StringWriter reports UTF-16 by default, and this reports UTF-8
	/// instead, so consumers that read TextWriter.Encoding, such as an XML declaration, name UTF-8.
	/// The text itself is still held in a .NET string.
	/// </summary>
	public sealed class Utf8StringWriter : StringWriter
	{
		public override Encoding Encoding => Encoding.UTF8;

		public Utf8StringWriter()
		{
		}
	}

	/// <summary>
	/// Pure pass-through view over a TableModel: every indexer, count, add, create, remove and
	/// enumeration call is forwarded unchanged, so behaviour on bad names, out-of-range indexes or
	/// duplicates is whatever the model does.
	/// </summary>
	private class TableStateColumnsWrapper : ITableStateColumns, INamedDorvetecCollection<ITableStateColumn>, IDorvetecCollection<ITableStateColumn>, IEnumerable<ITableStateColumn>, IEnumerable, INamedMutableDorvetecCollection<ITableStateColumn>, IMutableDorvetecCollection<ITableStateColumn>
	{
		/// <summary>
		/// Each member casts this field to an interface first, which selects that interface's
		/// member and so also reaches members the model implements explicitly.
		/// </summary>
		private TableModel columns;

		public TableStateColumnsWrapper(TableModel model)
		{
			columns = model;
		}

		public ITableStateColumn this[string name]
		{
			get
			{
				return ((INamedDorvetecCollection<ITableStateColumn>)columns)[name];
			}
		}

		public ITableStateColumn this[int index]
		{
			get
			{
				return ((IDorvetecCollection<ITableStateColumn>)columns)[index];
			}
		}

		public int Count
		{
			get
			{
				return ((IDorvetecCollection<ITableStateColumn>)columns).Count;
			}
		}

		public IBooleanTableStateColumn AddBooleanColumn(string name)
		{
			return ((ITableStateColumns)columns).AddBooleanColumn(name);
		}

		public IDateTimeTableStateColumn AddDateTimeColumn(string name)
		{
			return ((ITableStateColumns)columns).AddDateTimeColumn(name);
		}

		public IForeignKeyTableStateColumn AddForeignKeyColumn(string name)
		{
			return ((ITableStateColumns)columns).AddForeignKeyColumn(name);
		}

		public IIntegerTableStateColumn AddIntegerColumn(string name)
		{
			return ((ITableStateColumns)columns).AddIntegerColumn(name);
		}

		public IListTableStateColumn AddListColumn(string name)
		{
			return ((ITableStateColumns)columns).AddListColumn(name);
		}

		public IRealTableStateColumn AddRealColumn(string name)
		{
			return ((ITableStateColumns)columns).AddRealColumn(name);
		}

		public IStringTableStateColumn AddStringColumn(string name)
		{
			return ((ITableStateColumns)columns).AddStringColumn(name);
		}

		/// <summary>
		/// Clears every column of the wrapped model, not just a view of them.
		/// </summary>
		public void Clear()
		{
			((IMutableDorvetecCollection<ITableStateColumn>)columns).Clear();
		}

		public ITableStateColumn Create(string name)
		{
			return ((INamedMutableDorvetecCollection<ITableStateColumn>)columns).Create(name);
		}

		public ITableStateColumn Create()
		{
			return ((IMutableDorvetecCollection<ITableStateColumn>)columns).Create();
		}

		public IEnumerator<ITableStateColumn> GetEnumerator()
		{
			return ((IEnumerable<ITableStateColumn>)columns).GetEnumerator();
		}

		public bool Remove(ITableStateColumn column)
		{
			return ((IMutableDorvetecCollection<ITableStateColumn>)columns).Remove(column);
		}

		public void RemoveAt(int index)
		{
			((IMutableDorvetecCollection<ITableStateColumn>)columns).RemoveAt(index);
		}

		public void RemoveRange(int index, int count)
		{
			((IMutableDorvetecCollection<ITableStateColumn>)columns).RemoveRange(index, count);
		}

		/// <summary>
		/// Non-generic enumeration reuses the generic enumerator so both paths yield the same
		/// sequence.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<ITableStateColumn>)columns).GetEnumerator();
		}
	}

	/// <summary>
	/// Base for grid wrappers: name, class name and description come straight from the wrapped
	/// item, while subclasses build the property list and add entries that edit the owner's model.
	/// </summary>
	private abstract class GridObjectWrapper<T0> : IGridObject, INotifyPropertyChanged, IReferencedObjects, IOwnedByBag where T0 : IGridObject
	{
		protected BoundTable owner;

		protected T0 item;

		/// <summary>
		/// License state is created once per wrapper from the table's model info at construction;
		/// every later license check on this wrapper uses this same object.
		/// </summary>
		protected readonly Schedules.LicenseManager itemState;

		public event PropertyChangedEventHandler PropertyChanged;

		public abstract TreeItemList GetGridPropertyItemList(TreeItemList properties, Bindings.ObjectDefinition context);

		public GridObjectWrapper(BoundTable table, T0 wrappedItem)
		{
			owner = table;
			item = wrappedItem;
			// The wrapper holds a reference to the owning table, and all subclass getters and
			// setters go through owner.GetModel() at call time rather than caching the model.
			itemState = Schedules.LicenseManager.Create(table.GetModelInfo());
		}

		public string GetGridObjectClassName()
		{
			return item.GetGridObjectClassName();
		}

		public string GetGridObjectDescription()
		{
			return item.GetGridObjectDescription();
		}

		public string GetGridObjectInstanceName()
		{
			return item.GetGridObjectInstanceName();
		}

		/// <summary>
		/// Iterator that yields exactly one object, the wrapped item, and runs only when
		/// enumerated.
		/// </summary>
		public IEnumerable<IGridObject> ReferencedObjects
		{
			get
			{
				yield return item;
			}
		}

		/// <summary>
		/// Ownership is true if either side claims it: first the owning table, but only when the
		/// definition is a Storage.ObjectDefinition, then the wrapped item, but only when it
		/// implements IOwnedByBag. Any other definition type or item type gives false.
		/// </summary>
		public bool IsOwnedBy(Bindings.ObjectDefinition definition)
		{
			if (definition is Storage.ObjectDefinition modelDefinition && owner.IsOwnedBy(modelDefinition))
			{
				return true;
			}
			if (item is IOwnedByBag ownedItem && ownedItem.IsOwnedBy(definition))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Raised with the wrapper itself as sender, not the wrapped item; with no subscribers the
		/// null-conditional call does nothing.
		/// </summary>
		internal void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// Grid wrapper for a table property definition that adds operational-planning, Gantt,
	/// target-report and row-reference options stored on the owner's model.
	/// </summary>
	private class FieldStateEntry : GridObjectWrapper<PropertyDefinition>
	{
		public FieldStateEntry(BoundTable table, PropertyDefinition wrappedItem)
			: base(table, wrappedItem)
		{
		}

		/// <summary>
		/// Starts from the wrapped item's own list and adds entries to the passed-in properties
		/// list, using categories found or created in the returned result list. Extra options
		/// appear only for a paid license; binding entries are always added; visibility of every
		/// entry is then set from CanPrint.
		/// </summary>
		public override TreeItemList GetGridPropertyItemList(TreeItemList properties, Bindings.ObjectDefinition context)
		{
			TreeItemList result = item.GetGridPropertyItemList(properties, context);
			if (itemState.IsPaidLicense())
			{
				// The general operational-planning category is hidden while its three
				// sub-categories below carry the entries.
				result.FindOrAdd(ResourceStrings.CategoryName_OperationalPlanning).SetVisible(false);
				TreeItem planningCategory = result.FindOrAdd(ResourceStrings.CategoryName_OperationalPlanning_TableView);
				TreeItem ganttCategory = result.FindOrAdd(ResourceStrings.CategoryName_OperationalPlanning_GanttView);
				TreeItem targetReportCategory = result.FindOrAdd(ResourceStrings.Categoryname_OperationalPlanning_TargetReportView);
				// Visible is stored inverted: the grid value is !IsHiddenProperty(item), default
				// true, and SetNotMapped(true) calls SetHiddenProperty(item, false).
				properties.Add(new TreeItem(ResourceStrings.TablePropertyOperationalPlanningVisibleName(), planningCategory, !owner.GetModel().IsHiddenProperty(item), true, PropertyGridFeel.none, ResourceStrings.TablePropertyOperationalPlanningVisibleDescription(), new DelegatedProperty<bool>(GetNotMapped, SetNotMapped, (NameValidatorHandler<bool>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				bool editable = owner.GetModel().IsEditableProperty(item);
				// The default for the Editable option is the current value of IsEditableProperty(item), so the grid
				// never shows it as changed from its default.
				properties.Add(new TreeItem(ResourceStrings.TablePropertyOperationalPlanningEditableName(), planningCategory, owner.GetModel().IsEditableProperty(item), editable, PropertyGridFeel.none, ResourceStrings.TablePropertyOperationalPlanningEditableDescription(), new DelegatedProperty<bool>(GetInherited, SetInherited, (NameValidatorHandler<bool>)null, (Func<string[]>)null, (Func<string>)null, GetNotMappedForName, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				// The category name is written directly to item.CategoryName, not to the model;
				// its read-only state is tied to GetNotMappedForKey, which reports whether the
				// property is visible.
				properties.Add(new TreeItem(ResourceStrings.TablePropertyOperationalPlanningCategoryNameName(), planningCategory, item.CategoryName, string.Empty, PropertyGridFeel.none, ResourceStrings.TablePropertyOperationalPlanningCategoryNameDescription(), new DelegatedProperty<string>(GetCategoryName, SetCategoryName, (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, GetNotMappedForKey, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				// The Gantt editable and Gantt category options take their read-only state from
				// IsVisibleInGantt(item), the same flag the Gantt visible option sets.
				properties.Add(new TreeItem(ResourceStrings.TablePropertyOperationalPlanningGanttVisibleName(), ganttCategory, owner.GetModel().IsVisibleInGantt(item), false, PropertyGridFeel.none, ResourceStrings.TablePropertyOperationalPlanningGanttVisibleDescription(), new DelegatedProperty<bool>(GetOwnedState, SetOwnedState, (NameValidatorHandler<bool>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				// Gantt editable and Gantt category both take their read-only state from Gantt
				// visibility via GetOwnedForValue and GetOwnedForLabel.
				properties.Add(new TreeItem(ResourceStrings.TablePropertyOperationalPlanningGanttEditableName(), ganttCategory, owner.GetModel().IsEditableInGantt(item), false, PropertyGridFeel.none, ResourceStrings.TablePropertyOperationalPlanningGanttEditableDescription(), new DelegatedProperty<bool>(GetLocked, SetLocked, (NameValidatorHandler<bool>)null, (Func<string[]>)null, (Func<string>)null, GetOwnedForValue, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				properties.Add(new TreeItem(ResourceStrings.TablePropertyOperationalPlanningGanttCategoryNameName(), ganttCategory, owner.GetModel().GetGanttCategory(item), string.Empty, PropertyGridFeel.none, ResourceStrings.TablePropertyOperationalPlanningGanttCategoryNameDescription(), new DelegatedProperty<string>(GetLabel, SetLabel, (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, GetOwnedForLabel, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				// SetHidden calls SetVisibleInTargetReport(item, value) and SetLabel calls
				// SetGanttCategory(item, value).
				properties.Add(new TreeItem(ResourceStrings.TablePropertyOperationalPlanningTargetReportVisibleName(), targetReportCategory, owner.GetModel().IsVisibleInTargetReport(item), false, PropertyGridFeel.none, ResourceStrings.TablePropertyOperationalPlanningTargetReportVisibleDescription(), new DelegatedProperty<bool>(GetHidden, SetHidden, (NameValidatorHandler<bool>)null, (Func<string[]>)null, (Func<string>)null, GetNotMappedForHidden, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
			}
			// The auto-set row reference option applies only to element-reference and
			// object-reference properties; for any other property type it is not added.
			if (item is ElementReferenceProperty || item is ObjectReferenceProperty)
			{
				TreeItem rowReferenceCategory = result.FindOrAdd(ResourceStrings.CategoryName_AdvancedOptions);
				properties.Add(new TreeItem(ResourceStrings.TableAutoSetTableRowReferenceName(), rowReferenceCategory, owner.GetModel().AutoSetsRowReference(item), false, PropertyGridFeel.none, ResourceStrings.TableAutoSetTableRowReferenceDescription(), new DelegatedProperty<bool>(GetSelected, SetSelected, (NameValidatorHandler<bool>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
			}
			// Adds entries for this property's column settings in the import binding and then in
			// the active export binding; each resolver looks up the column by the wrapped item.
			BoundTable.AddColumnBindingProperties(owner.ImportBinding, properties, new Func<NamedDataBinding, ColumnAddInSettings>(ResolveImportBinding), owner.Parent, (string)null);
			BoundTable.AddColumnBindingProperties(owner.ActiveExportBinding, properties, new Func<NamedDataBinding, ColumnAddInSettings>(ResolveExportBinding), owner.Parent, (string)null);
			// Runs after all additions, so every entry in properties, including ones from the
			// wrapped item and the bindings, is hidden when CanPrint() is false and shown when it
			// is true.
			foreach (TreeItem treeItem in properties)
			{
				treeItem.SetHidden(!itemState.CanPrint());
			}
			return result;
		}

		/// <summary>
		/// Same inverted visibility read used by the Visible option; GetNotMappedForName,
		/// GetNotMappedForKey and GetNotMappedForHidden return the same value.
		/// </summary>
		private bool GetNotMapped()
		{
			return !owner.GetModel().IsHiddenProperty(item);
		}

		/// <summary>
		/// Writes the inverse: value true means not hidden.
		/// </summary>
		private void SetNotMapped(bool value)
		{
			owner.GetModel().SetHiddenProperty(item, !value);
		}

		private bool GetInherited()
		{
			return owner.GetModel().IsEditableProperty(item);
		}

		private void SetInherited(bool value)
		{
			owner.GetModel().SetEditableProperty(item, value);
		}

		private bool GetNotMappedForName()
		{
			return !owner.GetModel().IsHiddenProperty(item);
		}

		private string GetCategoryName()
		{
			return item.CategoryName;
		}

		private void SetCategoryName(string value)
		{
			item.CategoryName = value;
		}

		private bool GetNotMappedForKey()
		{
			return !owner.GetModel().IsHiddenProperty(item);
		}

		/// <summary>
		/// Reads and, in SetOwnedState, writes Gantt visibility for the wrapped item.
		/// </summary>
		private bool GetOwnedState()
		{
			return owner.GetModel().IsVisibleInGantt(item);
		}

		private void SetOwnedState(bool value)
		{
			owner.GetModel().SetVisibleInGantt(item, value);
		}

		/// <summary>
		/// Reads and, in SetLocked, writes Gantt editability for the wrapped item.
		/// </summary>
		private bool GetLocked()
		{
			return owner.GetModel().IsEditableInGantt(item);
		}

		private void SetLocked(bool value)
		{
			owner.GetModel().SetEditableInGantt(item, value);
		}

		private bool GetOwnedForValue()
		{
			return owner.GetModel().IsVisibleInGantt(item);
		}

		private string GetLabel()
		{
			return owner.GetModel().GetGanttCategory(item);
		}

		private void SetLabel(string value)
		{
			owner.GetModel().SetGanttCategory(item, value);
		}

		private bool GetOwnedForLabel()
		{
			return owner.GetModel().IsVisibleInGantt(item);
		}

		/// <summary>
		/// Reads target-report visibility; no inversion, unlike the table-view Visible option.
		/// </summary>
		private bool GetHidden()
		{
			return owner.GetModel().IsVisibleInTargetReport(item);
		}

		private void SetHidden(bool value)
		{
			owner.GetModel().SetVisibleInTargetReport(item, value);
		}

		private bool GetNotMappedForHidden()
		{
			return !owner.GetModel().IsHiddenProperty(item);
		}

		/// <summary>
		/// Reports whether the model auto-sets a row reference for this property.
		/// </summary>
		private bool GetSelected()
		{
			return owner.GetModel().AutoSetsRowReference(item);
		}

		/// <summary>
		/// true calls EnableAutoSetRowReference(item) and false calls DisableAutoSetRowReference(item); there is no single setter for this flag.
		/// </summary>
		private void SetSelected(bool value)
		{
			if (value)
			{
				owner.GetModel().EnableAutoSetRowReference(item);
			}
			else
			{
				owner.GetModel().DisableAutoSetRowReference(item);
			}
		}

		/// <summary>
		/// Both resolvers look up the binding's column settings by the wrapped property definition.
		/// </summary>
		private ColumnAddInSettings ResolveImportBinding(NamedDataBinding binding)
		{
			return binding.GetColumnBinding(item);
		}

		private ColumnAddInSettings ResolveExportBinding(NamedDataBinding binding)
		{
			return binding.GetColumnBinding(item);
		}
	}

	/// <summary>
	/// Grid wrapper for a table state variable that adds display name, visibility, category and
	/// keep-values options.
	/// </summary>
	private class DisplayGridWrapper : GridObjectWrapper<StateVariableDefinition>
	{
		public DisplayGridWrapper(BoundTable table, StateVariableDefinition wrappedItem)
			: base(table, wrappedItem)
		{
		}

		/// <summary>
		/// Same pattern as the property wrapper: base list from the item, extra entries only for a
		/// paid license, then import and export binding entries. Visibility of entries is not
		/// changed here.
		/// </summary>
		public override TreeItemList GetGridPropertyItemList(TreeItemList properties, Bindings.ObjectDefinition context)
		{
			TreeItemList result = item.GetGridPropertyItemList(properties, context);
			if (itemState.IsPaidLicense())
			{
				TreeItem displayCategory = result.FindOrAdd(ResourceStrings.CategoryName_OperationalPlanning);
				displayCategory.SetVisible(false);
				TreeItem planningCategory = result.FindOrAdd(ResourceStrings.CategoryName_OperationalPlanning_TableView);
				// Display name and category name are written straight to the state variable; only
				// visibility and keep-values go through the model.
				properties.Add(new TreeItem(ResourceStrings.TableStateOperationalPlanningDisplayNameName(), planningCategory, item.DisplayName, string.Empty, PropertyGridFeel.none, ResourceStrings.TableStateOperationalPlanningDisplayNameDescription(), new DelegatedProperty<string>(GetDisplayName, SetDisplayName, (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				// Visible is shown as !IsHiddenState(item) with default true;
				// SetUserEditable(true) calls SetHiddenState(item, false).
				properties.Add(new TreeItem(ResourceStrings.TableStateOperationalPlanningVisibleName(), planningCategory, !owner.GetModel().IsHiddenState(item), true, PropertyGridFeel.none, ResourceStrings.TableStateOperationalPlanningVisibleDescription(), new DelegatedProperty<bool>(GetNotUserEditable, SetUserEditable, (NameValidatorHandler<bool>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				// Category name read-only state is tied to GetNotEditableForDescription, i.e. to
				// whether the state is visible.
				properties.Add(new TreeItem(ResourceStrings.TableStateOperationalPlanningCategoryNameName(), planningCategory, item.CategoryName, string.Empty, PropertyGridFeel.none, ResourceStrings.TableStateOperationalPlanningCategoryNameDescription(), new DelegatedProperty<string>(GetDescription, SetDescription, (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, GetNotEditableForDescription, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				// Keep-values-between-runs is shown only when the model is not editable, the state
				// allows keeping values, and the license check IsKeepValuesAllowed() on the state's own model
				// passes. Its default is Never.
				if (!owner.IsModelEditable() && item.AllowKeepTableValuesBetweenRuns && Schedules.LicenseManager.Create(item.GetModelContext()).IsKeepValuesAllowed())
				{
					TreeItem runsCategory = result.FindOrAdd(ResourceStrings.CategoryName_AdvancedOptions);
					properties.Add(new TreeItem(ResourceStrings.TableStateKeepValuesBetweenRunsName(), runsCategory, owner.GetModel().GetKeepValuesOption(item), Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption.Never, PropertyGridFeel.none, ResourceStrings.TableStateKeepValuesBetweenRunsDescription(), new DelegatedProperty<Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption>(GetKeepValuesOption, SetKeepValuesOption, (NameValidatorHandler<Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)));
				}
			}
			// Column settings for the state variable are resolved by the wrapped definition in
			// both import and export bindings.
			BoundTable.AddColumnBindingProperties(owner.ImportBinding, properties, new Func<NamedDataBinding, ColumnAddInSettings>(ResolveImportItem), owner.Parent, (string)null);
			BoundTable.AddColumnBindingProperties(owner.ActiveExportBinding, properties, new Func<NamedDataBinding, ColumnAddInSettings>(ResolveExportItem), owner.Parent, (string)null);
			return result;
		}

		private string GetDisplayName()
		{
			return item.DisplayName;
		}

		private void SetDisplayName(string value)
		{
			item.DisplayName = value;
		}

		/// <summary>
		/// Inverted read of hidden state, so the grid value means visible.
		/// </summary>
		private bool GetNotUserEditable()
		{
			return !owner.GetModel().IsHiddenState(item);
		}

		/// <summary>
		/// Stores the inverse: value true unhides the state.
		/// </summary>
		private void SetUserEditable(bool value)
		{
			owner.GetModel().SetHiddenState(item, !value);
		}

		private string GetDescription()
		{
			return item.CategoryName;
		}

		private void SetDescription(string value)
		{
			item.CategoryName = value;
		}

		private bool GetNotEditableForDescription()
		{
			return !owner.GetModel().IsHiddenState(item);
		}

		private Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption GetKeepValuesOption()
		{
			return owner.GetModel().GetKeepValuesOption(item);
		}

		private void SetKeepValuesOption(Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption value)
		{
			owner.GetModel().SetKeepValuesOption(item, value);
		}

		private ColumnAddInSettings ResolveImportItem(NamedDataBinding binding)
		{
			return binding.GetColumnBinding(item);
		}

		private ColumnAddInSettings ResolveExportItem(NamedDataBinding binding)
		{
			return binding.GetColumnBinding(item);
		}
	}

	/// <summary>
	/// Grid wrapper for a table target that adds binding entries for each column value the owner
	/// enumerates for it.
	/// </summary>
	private class ExportBindingGridWrapper : GridObjectWrapper<TableTarget>
	{
		public ExportBindingGridWrapper(BoundTable table, TableTarget wrappedItem)
			: base(table, wrappedItem)
		{
		}

		/// <summary>
		/// Has no license checks: it adds the wrapped item's list plus one set of binding entries
		/// per column, first for the import binding and then for the export binding.
		/// </summary>
		public override TreeItemList GetGridPropertyItemList(TreeItemList properties, Bindings.ObjectDefinition context)
		{
			TreeItemList result = item.GetGridPropertyItemList(properties, context);
			// Two separate loops put all import entries before all export entries; a single
			// interleaved loop would change the grid order.
			foreach (object obj in owner.EnumerateColumnValues(item))
			{
				// Each enumerated value is cast to BindingKey, so any other element type throws
				// InvalidCastException.
				BindingKey column = (BindingKey)obj;
				// column is declared inside the loop body, so each lambda captures its own key.
				// The key's PostFix without its first character is passed as the last argument,
				// where the other wrappers pass null.
				BoundTable.AddColumnBindingProperties(owner.ImportBinding, properties, new Func<NamedDataBinding, ColumnAddInSettings>(binding => binding.GetColumnBinding(column)), owner.Parent, column.PostFix.Substring(1));
			}
			foreach (object obj2 in owner.EnumerateColumnValues(item))
			{
				BindingKey column = (BindingKey)obj2;
				BoundTable.AddColumnBindingProperties(owner.ActiveExportBinding, properties, new Func<NamedDataBinding, ColumnAddInSettings>(binding => binding.GetColumnBinding(column)), owner.Parent, column.PostFix.Substring(1));
			}
			return result;
		}
	}

	private partial class DescriptorFilter : InterceptingBindingList<TableRow>
	{
		/// <summary>
		/// The state passed through unchanged to every filter that CreateList makes.
		/// </summary>
		private ActiveState importTable;

		private BoundTable owner;

		/// <summary>
		/// Descriptors registered through CreateRemovalScope while a deleted event is raised;
		/// ContainsDescriptor searches this list by name.
		/// </summary>
		private List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();

		public DescriptorFilter(BoundTable table, ActiveState state)
			: this(table, state, (IBindingList)null)
		{
		}

		/// <summary>
		/// Uses the given binding list, or the owner's table rows when it is null, and subscribes
		/// four handlers. Event delegates compare by target and method, so Dispose can remove them
		/// with fresh delegates to the same methods.
		/// </summary>
		protected DescriptorFilter(BoundTable table, ActiveState state, IBindingList bindingList)
			: base(bindingList ?? table.GetTableInfo().Rows)
		{
			owner = table;
			importTable = state;
			// These subscriptions outlive the list until Dispose(true) runs; without it the model
			// and table keep this filter reachable and keep raising its events.
			owner.GetModel().AddEditableChangedHandler(new Action<PropertyDescriptor, bool, bool>(OnEditableChanged));
			owner.GetModel().AddVisibilityChangedHandler(new Action<PropertyDescriptor, bool, bool>(OnVisibilityChanged));
			owner.AddImportModeChangedHandler(new Action<PropertyDescriptor, TableImportMode, TableImportMode>(OnImportModeChanged));
			owner.AddImportModeChangedHandler(new Action<PropertyDescriptor, TableImportType, TableImportType>(OnImportTypeChanged));
		}

		/// <summary>
		/// Removes the same four handlers in the same order before base disposal; nothing is
		/// removed when disposing is false.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				owner.GetModel().RemoveEditableChangedHandler(new Action<PropertyDescriptor, bool, bool>(OnEditableChanged));
				owner.GetModel().RemoveVisibilityChangedHandler(new Action<PropertyDescriptor, bool, bool>(OnVisibilityChanged));
				owner.RemoveImportModeChangedHandler(new Action<PropertyDescriptor, TableImportMode, TableImportMode>(OnImportModeChanged));
				owner.RemoveImportModeChangedHandler(new Action<PropertyDescriptor, TableImportType, TableImportType>(OnImportTypeChanged));
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Editable changes are reported as PropertyDescriptorChanged for descriptor p only when
		/// the value really differs.
		/// </summary>
		private void OnEditableChanged(PropertyDescriptor p, bool value, bool prevValue)
		{
			if (value != prevValue)
			{
				// The event is raised inside BeginInsertScope, as in every handler here.
				using (BeginInsertScope())
				{
					OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, p));
				}
			}
		}

		/// <summary>
		/// Maps visibility transitions to descriptor events: true to false gives Deleted, false to
		/// true gives Added, and an unchanged value raises nothing. Only one of the two branches
		/// can run per call.
		/// </summary>
		private void OnVisibilityChanged(PropertyDescriptor p, bool value, bool prevValue)
		{
			if (!value && prevValue)
			{
				using (BeginInsertScope())
				{
					// The removal scope is opened around the Deleted event so p is registered in
					// descriptors while listeners handle it.
					using (CreateRemovalScope(p))
					{
						OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, p));
					}
				}
			}
			if (value && !prevValue)
			{
				using (BeginInsertScope())
				{
					OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, p));
				}
			}
		}

		/// <summary>
		/// Import mode changes are reported as PropertyDescriptorChanged only when the mode
		/// differs; OnImportTypeChanged does the same for import type.
		/// </summary>
		private void OnImportModeChanged(PropertyDescriptor p, TableImportMode value, TableImportMode prevValue)
		{
			if (value != prevValue)
			{
				using (BeginInsertScope())
				{
					OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, p));
				}
			}
		}

		private void OnImportTypeChanged(PropertyDescriptor p, TableImportType value, TableImportType prevValue)
		{
			if (value != prevValue)
			{
				using (BeginInsertScope())
				{
					OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, p));
				}
			}
		}

		/// <summary>
		/// Scope object over the descriptors list for p; disposing it closes the registration.
		/// </summary>
		private IDisposable CreateRemovalScope(PropertyDescriptor columnDescriptor)
		{
			return new ListRegistration(descriptors, columnDescriptor);
		}

		/// <summary>
		/// Finds a registered descriptor whose name matches c, using NameMatcher as the predicate.
		/// </summary>
		private bool ContainsDescriptor(PropertyDescriptor c)
		{
			NameMatcher matcher = new NameMatcher();
			matcher.Descriptor = c;
			return descriptors.Find(new Predicate<PropertyDescriptor>(matcher.MatchesName)) != null;
		}

		/// <summary>
		/// Builds a nested filter for a child list, keeping the same importTable so nested lists
		/// react to the same state.
		/// </summary>
		protected override InterceptingBindingList<TableRow> CreateList(IBindingList bindingList, object instance)
		{
			// For a TableRowBindingList the new filter wraps that list directly and uses its table
			// as owner.
			if (bindingList is TableRowBindingList)
			{
				return new DescriptorFilter(((TableRowBindingList)bindingList).GetTable(), importTable, bindingList);
			}
			// Otherwise the list must be a RowBindingList whose repeat group owner is a
			// TableViewModel over a TableDefinition; any other type throws InvalidCastException.
			// The filter then uses the output table's own rows.
			return new DescriptorFilter(((TableDefinition)((TableViewModel)((RowBindingList)bindingList).RepeatGroup.Owner).definition).DataSource.GetOutputTable(), importTable);
		}
	}
}
