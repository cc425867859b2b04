/*
 * Gives a string-valued state variable its definition, grid, XML and runtime columns, and shows
 * child table rows and state values to data binding. TableRowBindingList keeps a live, filtered
 * copy of one table's rows: it listens to the source row list's events and sends its own edits
 * back to that source. The descriptors give each TableRow a child row list or a read-only state
 * value, taken from either the interactive or the plan side of the change tracker.
 * RunSpaceCollection holds one run space per row plus two lazily built lookup caches, and it bumps
 * a version number on every change. TableSortKey and PooledSortBuffer are a sort key ordered by
 * table and row, and a reference-counted set of scratch lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using GalteZa;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using AllocationModel;
using App.Experiments;
using Bindings;
using Buffers;
using ComponentExtensions;
using Constraints;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using ModelElements;
using Properties;
using Properties2;
using PropertyGrid;
using Scheduling;
using Storage;
using Support;
using Tables;
using Xml;

namespace Definitions
{
	/// <summary>
	/// Base step whose step definition comes from
	/// SingletonStepDefinition&lt;TDefinition&gt;.LoadStepList for the given services, cast to
	/// StepDefinition and paired with the step name.
	/// </summary>
	internal abstract class SeededDefinitionBase<TDefinition> : ModelStep where TDefinition : SingletonStepDefinition<TDefinition>
	{
		public SeededDefinitionBase(string name, ServiceContainer services)
			: base((StepDefinition)SingletonStepDefinition<TDefinition>.LoadStepList(services), name)
		{
		}
	}
}
namespace Descriptors
{
	/// <summary>
	/// Wraps a ModelStep, and by default runs it with the token passed to Execute; subclasses may
	/// override Execute to add work around that call.
	/// </summary>
	internal abstract class DefinitionExecutor
	{
		protected readonly ModelStep Definition;

		public DefinitionExecutor(ModelStep definition)
		{
			Definition = definition;
		}

		public virtual void Execute(TokenRunSpace2 token)
		{
			Definition.Execute(token);
		}
	}
}
namespace Tables
{
	/// <summary>
	/// Definition of a text state variable with an initial string value, which is kept in
	/// initialValue and exposed through the property grid, the XML attributes and
	/// IStringStateDefinition.
	/// </summary>
	internal class StringStateDefinition : StateVariableDefinition, IStringStateDefinition, IStateDefinition
	{
		/// <summary>
		/// SetUnitTypePropertyName turns null into the empty string, but ReadXmlAttributes assigns
		/// this field directly without that step.
		/// </summary>
		private string initialValue = string.Empty;

		/// <summary>
		/// Text has no numeric kind, so the base always receives NumericDataType.None.
		/// </summary>
		public StringStateDefinition(string name, bool firstOption, bool secondOption)
			: base(name, firstOption, secondOption, NumericDataType.None)
		{
		}

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.StringStateClassName();
		}

		public override string GetGridObjectDescription()
		{
			return ResourceStrings.StringStateClassDescription();
		}

		/// <summary>
		/// The variable may be dimensioned, but it has no unit type and no display format, since
		/// neither applies to text.
		/// </summary>
		protected override bool SupportsDimensions => true;

		protected override bool SupportsUnitType => false;

		protected override bool SupportsDisplayFormat => false;

		public override int IconIndex => 11;

		protected override int LastPropertyNumber => base.LastPropertyNumber - 1;

		/// <summary>
		/// The base builds the standard items first, then the initial-value row is replaced and the
		/// list is re-sorted, so the grid ends up with exactly one editable initial-value entry
		/// under the Value category.
		/// </summary>
		public override TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition definition)
		{
			base.GetGridPropertyItemList(list, definition);
			TreeItem parentItem = list.FindOrAdd(ResourceStrings.CategoryName_Value);
			// Removes any item the base already added under the same display name (compared
			// ignoring case), so the Add below does not create a duplicate.
			list.RemoveAll((TreeItem item) => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(item.DisplayName, ResourceStrings.StatePropertyNameInitialStateValue()));
			// The DelegatedProperty reads through GetAutoCompleteGroup and writes through
			// SetUnitTypePropertyName, so edits made in the grid get null normalization and a
			// change notification.
			list.Add(new TreeItem(ResourceStrings.StatePropertyNameInitialStateValue(), parentItem, GetAutoCompleteGroup(), string.Empty, PropertyGridFeel.edit, ResourceStrings.StatePropertyDescriptionInitialStateValue(), new DelegatedProperty<string>(() => GetAutoCompleteGroup(), delegate(string value)
			{
				SetUnitTypePropertyName(value);
			})));
			SortGridItems(list, definition);
			return list;
		}

		/// <summary>
		/// Despite its name, this returns the stored initial string; the grid, the XML writer and
		/// StringValueConverter.GetInitialValue all read it here.
		/// </summary>
		public string GetAutoCompleteGroup()
		{
			return initialValue;
		}

		/// <summary>
		/// Stores the initial value, with null becoming the empty string, and raises
		/// PropertyChanged under the initial-value property's display name so bound views refresh.
		/// </summary>
		public void SetUnitTypePropertyName(string value)
		{
			initialValue = ((value == null) ? string.Empty : value);
			RaisePropertyChanged(ResourceStrings.StatePropertyNameInitialStateValue());
		}

		/// <summary>
		/// Each call makes a new runtime instance bound to the given table list; the definition
		/// itself holds no runtime values.
		/// </summary>
		public override StateVariable2 CreateInstance(StateTableList tables)
		{
			return new StringStateInstance(this, tables);
		}

		public override Type TableType => typeof(string);

		/// <summary>
		/// Every non-null property column counts toward the array size; only a null argument is
		/// excluded.
		/// </summary>
		internal override bool ColumnCountsForArraySize(PropertyDefinition property)
		{
			return property != null;
		}

		/// <summary>
		/// The generic value element is not written; the initial string goes into the
		/// InitialStringValue attribute instead.
		/// </summary>
		protected override bool WriteOutValueInXml => false;

		/// <summary>
		/// Writes this type's attribute before the base attributes, and WriteAttributeIfNotEmpty
		/// leaves it out when the value is empty.
		/// </summary>
		protected override void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter context)
		{
			if (GetAutoCompleteGroup() != null)
			{
				XmlFormatter.WriteAttributeIfNotEmpty(writer, "InitialStringValue", GetAutoCompleteGroup());
			}
			base.WriteXmlAttributes(writer, context);
		}

		protected override void ReadXmlAttributes(XmlReader reader, XmlReadContext context)
		{
			XmlFormatter.ReadBoolAttribute(reader, "InitialStringValue", delegate(string value)
			{
				initialValue = value;
			});
			base.ReadXmlAttributes(reader, context);
		}

		/// <summary>
		/// The interface setter goes through SetUnitTypePropertyName, so callers using the
		/// interface also get null normalization and the change event.
		/// </summary>
		string IStringStateDefinition.InitialValue
		{
			get
			{
				return initialValue;
			}
			set
			{
				SetUnitTypePropertyName(value);
			}
		}
	}
}
namespace Descriptors
{
	/// <summary>
	/// Converts between stored strings and ExpressionValue for string state columns, and compares
	/// values with string ==, which is ordinal and case-sensitive.
	/// </summary>
	internal class StringValueConverter : IExpressionValueConverter<string>, IEqualityComparer<string>
	{
		public string FromExpressionResult(string current, ExpressionValue result, int index, StateInstance state)
		{
			return result.GetString();
		}

		public ExpressionValue ToExpressionResult(string value, int index, StateInstance state)
		{
			return new ExpressionValue(value);
		}

		/// <summary>
		/// Text has no units or number format, so the settings, index and state are ignored and the
		/// value comes back unchanged.
		/// </summary>
		public string FormattedValue(IStatisticsSettings settings, string value, int index, StateInstance state)
		{
			return value;
		}

		/// <summary>
		/// Expects the state's variable definition to be a StringStateDefinition and returns its
		/// initial string as the starting value.
		/// </summary>
		public string GetInitialValue(StateInstance state, ObjectRunSpace owner)
		{
			return (state.GetStateVariable().Definition as StringStateDefinition).GetAutoCompleteGroup();
		}

		public bool Equals(string first, string second)
		{
			return first == second;
		}

		public int GetHashCode(string value)
		{
			return value.GetHashCode();
		}
	}
	/// <summary>
	/// Scalar string column that keeps a single StoredValue for one run space.
	/// </summary>
	internal class StringTableColumn : ExpressionStateBase<string, StringValueConverter>
	{
		public StringTableColumn(StringStateInstance instance, LogExpressions.ElementRunSpace runSpace)
			: base(instance, runSpace)
		{
		}

		public string GetCurrentValue()
		{
			return StoredValue;
		}

		/// <summary>
		/// The value is stored before NotifyChange is called, so listeners that read back see the
		/// new string.
		/// </summary>
		public void SetCurrentValue(string value)
		{
			StoredValue = value;
			NotifyChange(StateInstance.ChangeKind.None, -1);
		}

		/// <summary>
		/// Null is shown as the empty string, so table cells never get a null from this column;
		/// SetTableValue casts directly, so a non-string argument throws InvalidCastException.
		/// </summary>
		public override object TableValue(IStatisticsSettings settings)
		{
			return StoredValue ?? string.Empty;
		}

		public override void SetTableValue(object value, IStatisticsSettings settings)
		{
			StoredValue = (string)value;
		}

		public override ExpressionResultType ExpressionType => ExpressionResultType.String;
	}
	/// <summary>
	/// Array form of the string column; its overrides choose each element's starting value.
	/// </summary>
	internal class StringArrayColumn : ArrayStateBase<string, StringValueConverter>
	{
		public StringArrayColumn(StringStateInstance instance, LogExpressions.ElementRunSpace runSpace)
			: base(instance, runSpace)
		{
		}

		/// <summary>
		/// Uses the evaluated value when it is already a string; otherwise it uses the raw text of
		/// the property the value refers to, and if that does not resolve, a null string value.
		/// </summary>
		protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace owner)
		{
			ExpressionValue value = (ExpressionValue)property.Evaluate(null, owner);
			if (value.ResultType == ExpressionResultType.String)
			{
				return value;
			}
			PropertyInstance referenced = property.ResolveReference(owner);
			if (referenced != null)
			{
				return new ExpressionValue(referenced.RawValue);
			}
			return new ExpressionValue((string)null);
		}

		/// <summary>
		/// Same fallback order for one element of a repeat group: the resolved value if it is a
		/// string, then the resolved text at that index, then a null string value.
		/// </summary>
		protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ElementHandle<PropertyInstance> prop, int index, ObjectRunSpace owner)
		{
			ExpressionValue value = (ExpressionValue)prop.Resolve((Calendars.ExecutionContext)null, owner, index);
			if (value.ResultType == ExpressionResultType.String)
			{
				return value;
			}
			string text = prop.ResolveText((Calendars.ExecutionContext)null, owner, index, true, false);
			if (text != null)
			{
				return new ExpressionValue(text);
			}
			return new ExpressionValue((string)null);
		}

		public override ExpressionResultType ExpressionType => ExpressionResultType.String;
	}
}
namespace Bindings
{
	/// <summary>
	/// Live subset of a table's rows that belong to one owner property. In key mode (editable) a
	/// row matches when its key column equals the owner's raw value, ignoring case. In index mode
	/// (read-only) a row matches when its index column, read from the interactive or plan tracker,
	/// equals the owner's row index. Edits are passed on to the source row list, and the three
	/// flags mark the re-entrant calls that should change only this list.
	/// </summary>
	internal class TableRowBindingList : BindingList<TableRow>, ITypedList, IBindingSource, IDisposable
	{
		private readonly TableKeyProperty keyProperty;

		private readonly TableIndexProperty indexProperty;

		private readonly PropertyInstance ownerProperty;

		private readonly RowBindingList rows;

		private readonly BoundTable table;

		private readonly BoundTable.ActiveState activeState;

		/// <summary>
		/// Snapshot of the owner's raw value taken at the last Populate; Refresh compares it to the
		/// current value to decide whether to rebuild.
		/// </summary>
		private string filterValue;

		/// <summary>
		/// True while rows are added to this list only; InsertItem then skips the insert into the
		/// source.
		/// </summary>
		private bool addingInternally;

		/// <summary>
		/// True while a row that no longer matches is dropped from this list only, after an
		/// ItemChanged event.
		/// </summary>
		private bool removingInternally;

		/// <summary>
		/// True while the source reports a removed row; RemoveItem then removes it locally instead
		/// of calling rows.RemoveAt again.
		/// </summary>
		private bool removingFromSource;

		/// <summary>
		/// Key-mode list: editable, and its rows are found through the key column of the key
		/// property's owner table.
		/// </summary>
		public TableRowBindingList(TableKeyProperty keyProperty, PropertyInstance ownerProperty)
		{
			this.keyProperty = keyProperty;
			this.ownerProperty = ownerProperty;
			filterValue = null;
			activeState = BoundTable.ActiveState.Inactive;
			AllowNew = true;
			AllowRemove = true;
			AllowEdit = true;
			table = this.keyProperty.OwnerTable;
			rows = table.GetTableInfo().Rows;
			// Fills the list before subscribing, so the first fill does not run alongside the
			// event handlers.
			Populate();
			rows.ListChanged += OnRowsListChanged;
			rows.RowRemoved += OnRowRemoved;
		}

		/// <summary>
		/// Index-mode list: the activeState chooses whether the interactive or the plan value of
		/// the index column is compared, and every edit permission is off.
		/// </summary>
		public TableRowBindingList(TableIndexProperty indexProperty, PropertyInstance ownerProperty, BoundTable.ActiveState activeState)
		{
			this.indexProperty = indexProperty;
			this.ownerProperty = ownerProperty;
			this.activeState = activeState;
			AllowNew = false;
			AllowRemove = false;
			AllowEdit = false;
			table = this.indexProperty.GetOwner();
			rows = table.GetTableInfo().Rows;
			Populate();
			rows.ListChanged += OnRowsListChanged;
			rows.RowRemoved += OnRowRemoved;
		}

		/// <summary>
		/// Unsubscribing removes this list from the source row list's event handlers; Dispose(true)
		/// and the finalizer do the same work.
		/// </summary>
		~TableRowBindingList()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			rows.ListChanged -= OnRowsListChanged;
			rows.RowRemoved -= OnRowRemoved;
		}

		public BoundTable GetTable()
		{
			return table;
		}

		/// <summary>
		/// Takes a new filter snapshot and adds the matching rows in source order; the flag makes
		/// each Add land only in this list, not in the source.
		/// </summary>
		private void Populate()
		{
			filterValue = ownerProperty.RawValue;
			foreach (TableRow item in rows)
			{
				if (Matches(item))
				{
					addingInternally = true;
					Add(item);
					addingInternally = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds only when forced or when the owner's value has changed since the last Populate.
		/// Clear goes through ClearItems, which this class does not override, so the source rows
		/// are left alone.
		/// </summary>
		internal void Refresh(bool force)
		{
			if (force || filterValue != ownerProperty.RawValue)
			{
				Clear();
				Populate();
			}
		}

		/// <summary>
		/// Creates the row in the source and sets its key or index column to the owner's value so
		/// it passes this list's filter. The row is not added here directly; it can enter this list
		/// only through OnRowsListChanged.
		/// </summary>
		protected override object AddNewCore()
		{
			TableRow row = rows.AddNew();
			row.Set((keyProperty != null) ? keyProperty.Name : indexProperty.Name, ownerProperty.RawValue);
			return row;
		}

		/// <summary>
		/// A removal made by the user becomes a removal from the source, at the row's RowIndex.
		/// Only removals flagged as coming from the source or from a filter change take the local
		/// path.
		/// </summary>
		protected override void RemoveItem(int index)
		{
			if (!removingFromSource && !removingInternally)
			{
				TableRow row = base[index];
				rows.RemoveAt(row.RowIndex);
			}
			else
			{
				base.RemoveItem(index);
			}
		}

		/// <summary>
		/// A user insert goes into the source at the source position of the row now at that index,
		/// or at the end of the source when the index is past the last item. Example: if this list
		/// holds source rows 2, 5 and 9, inserting at 1 uses source index 5, and inserting at 3
		/// uses rows.Count.
		/// </summary>
		protected override void InsertItem(int index, TableRow item)
		{
			if (!addingInternally)
			{
				int num = rows.Count;
				if (index < Count)
				{
					num = base[index].RowIndex;
				}
				rows.Insert(num, item);
			}
			else
			{
				base.InsertItem(index, item);
			}
		}

		/// <summary>
		/// In key mode a row without the key column falls through to the index check, which fails
		/// because indexProperty is null. Any activeState other than Inactive or Active leaves obj
		/// null, so the row does not match.
		/// </summary>
		private bool Matches(TableRow row)
		{
			if (keyProperty != null)
			{
				PropertyInstance property = row.FindItem(keyProperty.Name, FactoryFlag.Flag0, null);
				if (property != null)
				{
					return ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(property.RawValue, ownerProperty.RawValue);
				}
			}
			if (indexProperty != null)
			{
				object obj = null;
				switch (activeState)
				{
				case BoundTable.ActiveState.Inactive:
					obj = table.GetChangeTracker().GetInteractiveValue(row.RowIndex, indexProperty);
					break;
				case BoundTable.ActiveState.Active:
					obj = table.GetChangeTracker().GetPlanValue(row.RowIndex, indexProperty);
					break;
				}
				// The tracker value must be a boxed int equal to the owner row's index; null or
				// other types never match.
				if (obj is int && (int)obj == ownerProperty.OwningRow.RowIndex)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Scans for the first item whose source RowIndex is not less than sourceIndex, which keeps
		/// this list in source order. Example: RowIndexes 1, 4, 8 with sourceIndex 6 give i = 2;
		/// the flag sends InsertItem to the base insert.
		/// </summary>
		private void InsertInOrder(TableRow row, int sourceIndex)
		{
			addingInternally = true;
			int i;
			for (i = 0; i < Count && sourceIndex > base[i].RowIndex; i++)
			{
			}
			InsertItem(i, row);
			addingInternally = false;
		}

		private void OnRowsListChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
			// Schema changes in the source apply to this list's columns too, so they are passed on
			// unchanged.
			case ListChangedType.PropertyDescriptorChanged:
			case ListChangedType.PropertyDescriptorDeleted:
			case ListChangedType.PropertyDescriptorAdded:
				OnListChanged(e);
				break;
			// A changed row is checked again: it leaves this list if it no longer matches, and it
			// is inserted in order if it now matches.
			case ListChangedType.ItemChanged:
			{
				TableRow changedRow = rows[e.NewIndex];
				if (Contains(changedRow))
				{
					if (!Matches(changedRow))
					{
						// BindingList<T>.RemoveItem throws when AllowRemove is false, so
						// index-mode lists allow removal for this one call and then restore the
						// setting.
						bool allowRemove = AllowRemove;
						AllowRemove = true;
						removingInternally = true;
						try
						{
							Remove(changedRow);
						}
						finally
						{
							removingInternally = false;
							AllowRemove = allowRemove;
						}
					}
				}
				else if (Matches(changedRow))
				{
					InsertInOrder(changedRow, e.NewIndex);
				}
				break;
			}
			case ListChangedType.ItemAdded:
			{
				TableRow addedRow = rows[e.NewIndex];
				if (Matches(addedRow))
				{
					InsertInOrder(addedRow, e.NewIndex);
				}
				break;
			}
			case ListChangedType.Reset:
				// Events are suppressed during the rebuild so that subscribers get one Reset
				// instead of one event per cleared or added row.
				RaiseListChangedEvents = false;
				Refresh(true);
				RaiseListChangedEvents = true;
				OnListChanged(e);
				break;
			}
		}

		/// <summary>
		/// Mirrors a removal from the source. The flag sends the call to RemoveItem's local branch,
		/// and AllowRemove is raised for the same reason as in OnRowsListChanged.
		/// </summary>
		private void OnRowRemoved(object sender, RowBindingList.RowEventArgs e)
		{
			removingFromSource = true;
			if (Contains(e.Row))
			{
				bool allowRemove = AllowRemove;
				AllowRemove = true;
				try
				{
					Remove(e.Row);
				}
				finally
				{
					AllowRemove = allowRemove;
				}
			}
			removingFromSource = false;
		}

		/// <summary>
		/// Uses the source list's column descriptors and marks the key column read-only, so the
		/// filtering column cannot be edited through this list.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			PropertyDescriptorCollection itemProperties = rows.GetItemProperties(listAccessors);
			foreach (object item in itemProperties)
			{
				if (item is RowPropertyDescriptor descriptor && descriptor.GetSource() == keyProperty)
				{
					descriptor.SetReadOnly(true);
				}
			}
			return itemProperties;
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return rows.GetListName(listAccessors);
		}

		public IList GetValuesFor(string propertyName, object component)
		{
			return rows.GetValuesFor(propertyName, component);
		}
	}
}
namespace Descriptors
{
	/// <summary>
	/// Descriptor whose value on a TableRow is a child IBindingList built by the row's
	/// TableViewModel. It is read-only, and reset and set do nothing.
	/// </summary>
	internal abstract class ChildListDescriptor : PropertyDescriptor
	{
		private readonly string suffix;

		public abstract BoundTable Table { get; }

		public ChildListDescriptor(string name, string suffix)
			: base(name, null)
		{
			this.suffix = suffix;
		}

		public string GetSuffix()
		{
			return suffix;
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override string DisplayName
		{
			get
			{
				// Example: name "Orders" with suffix "Id" displays as "Orders (Id)"; with no
				// suffix the base display name is used.
				if (GetSuffix() != null)
				{
					return Name + " (" + GetSuffix() + ")";
				}
				return base.DisplayName;
			}
		}

		public override Type ComponentType => typeof(TableRow);

		public override object GetValue(object component)
		{
			// Expects a TableRow whose Parent is a TableViewModel; the subclass chooses which view
			// list to return.
			TableRow row = component as TableRow;
			TableViewModel view = row.Parent as TableViewModel;
			return GetListFor(view, row);
		}

		protected abstract IBindingList GetListFor(TableViewModel view, TableRow row);

		/// <summary>
		/// Returns the column descriptors of the child table's rows, or null when no table is
		/// available.
		/// </summary>
		public PropertyDescriptorCollection GetChildProperties()
		{
			BoundTable table = Table;
			if (table != null)
			{
				return ((ITypedList)table.GetTableInfo().Rows).GetItemProperties(null);
			}
			return null;
		}

		public override bool IsReadOnly => true;

		public override Type PropertyType => typeof(IBindingList);

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
namespace Bindings
{
	/// <summary>
	/// Child-list column holding the rows of the key property's table that share the current row's
	/// key value.
	/// </summary>
	internal class TableListDescriptor : ChildListDescriptor
	{
		private readonly TableKeyProperty keyProperty;

		public TableListDescriptor(TableKeyProperty keyProperty, bool includeKeyInName)
			: this(keyProperty, includeKeyInName, false)
		{
		}

		/// <summary>
		/// The name is the owner table's name, optionally joined with the key name, and the key
		/// name can also be shown as a display suffix. Example: table "Orders", key "CustomerId"
		/// and includeKeyInName give "Orders__CustomerId".
		/// </summary>
		public TableListDescriptor(TableKeyProperty keyProperty, bool includeKeyInName, bool showKeySuffix)
			: base(CombineName((keyProperty == null) ? string.Empty : (keyProperty.OwnerTable?.Name ?? string.Empty), includeKeyInName ? ((keyProperty != null) ? keyProperty.Name : null) : null), showKeySuffix ? ((keyProperty != null) ? keyProperty.Name : null) : null)
		{
			this.keyProperty = keyProperty;
		}

		/// <summary>
		/// Adds "__" and the key name only when a key name is present; otherwise the table name
		/// stands alone.
		/// </summary>
		private static string CombineName(string tableName, string keyName)
		{
			if (!string.IsNullOrEmpty(keyName))
			{
				return tableName + "__" + keyName;
			}
			return tableName;
		}

		protected override IBindingList GetListFor(TableViewModel view, TableRow row)
		{
			return view.GetCellView(row, keyProperty);
		}

		public override BoundTable Table => keyProperty.OwnerTable;
	}

	/// <summary>
	/// Child-list column keyed by an index property; the subclass's ViewType chooses interactive or
	/// plan values for matching.
	/// </summary>
	internal abstract class ViewListDescriptor : ChildListDescriptor
	{
		private readonly TableIndexProperty indexProperty;

		protected abstract BoundTable.ActiveState ViewType { get; }

		/// <summary>
		/// The column name is the owning table's name plus the suffix, for example "Orders" and
		/// "_Plan" give "Orders_Plan"; the index name is shown only when asked for.
		/// </summary>
		public ViewListDescriptor(TableIndexProperty indexProperty, string suffix, bool showIndexSuffix)
			: base(indexProperty.GetOwner().Name + suffix, showIndexSuffix ? indexProperty.Name : null)
		{
			this.indexProperty = indexProperty;
		}

		public TableIndexProperty GetIndexProperty()
		{
			return indexProperty;
		}

		protected override IBindingList GetListFor(TableViewModel view, TableRow row)
		{
			return view.GetCellView(row, indexProperty, ViewType);
		}

		public override BoundTable Table => indexProperty.GetOwner();
	}
}
namespace Tables
{
	/// <summary>
	/// Matches rows on interactive index values, and uses the bare table name.
	/// </summary>
	internal class DefaultViewDescriptor : ViewListDescriptor
	{
		protected override BoundTable.ActiveState ViewType => BoundTable.ActiveState.Inactive;

		public DefaultViewDescriptor(TableIndexProperty indexProperty, bool showIndexSuffix)
			: base(indexProperty, string.Empty, showIndexSuffix)
		{
		}
	}
	/// <summary>
	/// Matches rows on plan values and adds "_Plan" to the name, so it can sit beside a default
	/// view of the same table without a name clash.
	/// </summary>
	internal class PlanSuffixedViewDescriptor : ViewListDescriptor
	{
		public static readonly string PlanSuffix = "_Plan";

		protected override BoundTable.ActiveState ViewType => BoundTable.ActiveState.Active;

		public PlanSuffixedViewDescriptor(TableIndexProperty indexProperty, bool showIndexSuffix)
			: base(indexProperty, PlanSuffix, showIndexSuffix)
		{
		}
	}
	/// <summary>
	/// Matches rows on plan values but keeps the bare table name, with no index suffix.
	/// </summary>
	internal class PlanViewDescriptor : ViewListDescriptor
	{
		protected override BoundTable.ActiveState ViewType => BoundTable.ActiveState.Active;

		public PlanViewDescriptor(TableIndexProperty indexProperty)
			: base(indexProperty, string.Empty, false)
		{
		}
	}
}
namespace Bindings
{
	/// <summary>
	/// Column showing the interactive value of a state variable from the data source's output
	/// table, with an unsuffixed name.
	/// </summary>
	internal class DefaultValueDescriptor : TableValuePropertyDescriptor
	{
		public DefaultValueDescriptor(StateVariableDefinition variable, IStatisticsSettings settings)
			: base(variable, settings, string.Empty)
		{
		}

		protected internal override object GetValueFrom(TableDefinition definition, int row, StateVariableDefinition variable)
		{
			return definition.DataSource.GetOutputTable().GetChangeTracker().GetInteractiveValue(row, variable);
		}
	}
	/// <summary>
	/// Column showing the plan value, with "_Plan" added to the variable name.
	/// </summary>
	internal class PlanValueDescriptor : TableValuePropertyDescriptor
	{
		public static readonly string PlanSuffix = "_Plan";

		public PlanValueDescriptor(StateVariableDefinition variable, IStatisticsSettings settings)
			: base(variable, settings, PlanSuffix)
		{
		}

		protected internal override object GetValueFrom(TableDefinition definition, int row, StateVariableDefinition variable)
		{
			return definition.DataSource.GetOutputTable().GetChangeTracker().GetPlanValue(row, variable);
		}
	}
	/// <summary>
	/// Takes its variable and settings from a plan descriptor but drops the suffix, and gets its
	/// values from the supplied function.
	/// </summary>
	internal class FunctionValueDescriptor : TableValuePropertyDescriptor
	{
		private Func<int, StateVariableDefinition, object> stateValueFunc;

		private Func<int, StateVariableDefinition, object> StateValueFunc
		{
			get
			{
				return stateValueFunc;
			}
			set
			{
				stateValueFunc = value;
			}
		}

		public FunctionValueDescriptor(PlanValueDescriptor source, Func<int, StateVariableDefinition, object> getStateValueFunc)
			: base(source.GetVariable(), source.GetDisplayFormat(), string.Empty)
		{
			StateValueFunc = getStateValueFunc;
		}

		/// <summary>
		/// Inner-join proxy objects carry only a row number, so their value comes straight from the
		/// function with unit conversion; without a function they show null. Any other component
		/// takes the TableRow path in the base.
		/// </summary>
		public override object GetValue(object component)
		{
			if (component is Dorvetec.Containers.TableInnerJoinView.GetStateValueProxyObject getStateValueProxyObject)
			{
				if (StateValueFunc != null)
				{
					object value = StateValueFunc(getStateValueProxyObject.Row, GetVariable());
					return ApplyUnitConversion(value);
				}
				return null;
			}
			return base.GetValue(component);
		}

		/// <summary>
		/// Without a function it falls back to the plan value, as PlanValueDescriptor does.
		/// </summary>
		protected internal override object GetValueFrom(TableDefinition definition, int row, StateVariableDefinition variable)
		{
			if (StateValueFunc != null)
			{
				return StateValueFunc(row, variable);
			}
			return definition.DataSource.GetOutputTable().GetChangeTracker().GetPlanValue(row, variable);
		}
	}
}
namespace Descriptors
{
	/// <summary>
	/// Read-only column for one state variable over TableRow objects. GetValue resolves the row's
	/// TableDefinition, the subclass's GetValueFrom picks the value source, and ApplyUnitConversion
	/// turns base units into display units.
	/// </summary>
	internal abstract class TableValuePropertyDescriptor : PropertyDescriptor
	{
		private StateVariableDefinition variable;

		private IStatisticsSettings settings;

		public TableValuePropertyDescriptor(StateVariableDefinition variable, IStatisticsSettings settings, string suffix)
			: base(variable.Name + suffix, null)
		{
			this.variable = variable;
			this.settings = settings;
		}

		internal StateVariableDefinition GetVariable()
		{
			return variable;
		}

		internal IStatisticsSettings GetDisplayFormat()
		{
			return settings;
		}

		public override string DisplayName
		{
			get
			{
				string text = Support.StringExtensions.SplitCamelCase(variable.Name);
				UnitType unitTypeForParameter = variable.GetUnitTypeForParameter(-1);
				// This is the same test ApplyUnitConversion uses, so the unit shown in the header
				// matches the converted cell values.
				if (unitTypeForParameter != 0 && variable.DataType != NumericDataType.DateTime && settings != null)
				{
					text += string.Format(" ({0})", UnitConversions.UnitName(unitTypeForParameter, settings.GetUnitsFor(unitTypeForParameter)));
				}
				return text;
			}
		}

		/// <summary>
		/// Rebuilt on every read: real-valued variables with a non-empty display format get format
		/// attributes, index properties are classified Option2, and the model's key state is
		/// classified Option0.
		/// </summary>
		protected override Attribute[] AttributeArray
		{
			get
			{
				string text = null;
				if (variable.DataType == NumericDataType.Real)
				{
					text = variable.GetDisplayFormat();
					if (string.IsNullOrEmpty(text))
					{
						text = "";
					}
				}
				List<Attribute> list = new List<Attribute>();
				list.Add(new DisplayNameAttribute(DisplayName));
				if (!string.IsNullOrEmpty(text))
				{
					list.Add(new System.ComponentModel.DataAnnotations.DisplayFormatAttribute
					{
						DataFormatString = text
					});
					if (text != "")
					{
						list.Add(new Dorvetec.Utils.CustomDisplayFormatHintAttribute());
					}
				}
				if (variable is TableIndexProperty)
				{
					list.Add(new Dorvetec.Containers.ClassificationAttribute(FactoryOption.Option2));
				}
				if (variable.GetOwningTable()?.GetModel().GetKeyState() == variable)
				{
					list.Add(new Dorvetec.Containers.ClassificationAttribute(FactoryOption.Option0));
				}
				return list.ToArray();
			}
			set
			{
				base.AttributeArray = value;
			}
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override Type ComponentType => typeof(TableRow);

		/// <summary>
		/// Index properties are converted with ConvertToDisplay when the value is not null.
		/// Otherwise double and int values are converted from base units into the units chosen in
		/// the settings, with an int becoming a double; any other value is returned unchanged.
		/// </summary>
		protected object ApplyUnitConversion(object value)
		{
			if (variable is TableIndexProperty indexProperty && value != null)
			{
				return indexProperty.ConvertToDisplay(value);
			}
			UnitType unitTypeForParameter = variable.GetUnitTypeForParameter(-1);
			if (unitTypeForParameter != 0 && variable.DataType != NumericDataType.DateTime && settings != null)
			{
				if (value is double)
				{
					double v = (double)value;
					value = UnitConversions.FromBaseUnits(unitTypeForParameter, settings.GetUnitsFor(unitTypeForParameter), (ICurrencyAware)settings.UnitConversions, v);
				}
				else if (value is int)
				{
					int v2 = (int)value;
					value = UnitConversions.FromBaseUnits(unitTypeForParameter, settings.GetUnitsFor(unitTypeForParameter), (ICurrencyAware)settings.UnitConversions, (double)v2);
				}
			}
			return value;
		}

		public override object GetValue(object component)
		{
			TableRow row = component as TableRow;
			TableDefinition definition = ((row.Parent as TableViewModel).definition as TableDefinition);
			return ApplyUnitConversion(GetValueFrom(definition, row.RowIndex, variable));
		}

		protected internal abstract object GetValueFrom(TableDefinition definition, int row, StateVariableDefinition variable);

		public override bool IsReadOnly => true;

		/// <summary>
		/// Index properties are typed as string; every other variable uses its TableType.
		/// </summary>
		public override Type PropertyType
		{
			get
			{
				if (GetVariable() is TableIndexProperty)
				{
					return typeof(string);
				}
				return variable.TableType;
			}
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
	/// <summary>
	/// Holds one element run space per table row, built row by row for input tables. Every
	/// structural change bumps version. Two lazy caches speed up lookups: valueIndexes maps a
	/// variable's values to positions, and relatedRows maps an index property and foreign-key value
	/// to row positions.
	/// </summary>
	internal class RunSpaceCollection
	{
		/// <summary>
		/// Cache key pairing an index property with a foreign-key value; definitions are compared
		/// with ==, and indexes by value.
		/// </summary>
		private readonly struct StateRunKey : IEquatable<StateRunKey>
		{
			private readonly TableIndexProperty stateDefinition;

			private readonly int index;

			public StateRunKey(TableIndexProperty stateDefinition, int index)
			{
				this.stateDefinition = stateDefinition;
				this.index = index;
			}

			public TableIndexProperty GetStateDefinition()
			{
				return stateDefinition;
			}

			public int GetIndex()
			{
				return index;
			}

			public override bool Equals(object obj)
			{
				if (obj is StateRunKey)
				{
					StateRunKey other = (StateRunKey)obj;
					return Equals(other);
				}
				return false;
			}

			public bool Equals(StateRunKey other)
			{
				if (GetStateDefinition() == other.GetStateDefinition())
				{
					return GetIndex() == other.GetIndex();
				}
				return false;
			}

			public override int GetHashCode()
			{
				return (unchecked(124370326 * -1521134295) + GetStateDefinition().GetHashCode()) * -1521134295 + GetIndex().GetHashCode();
			}
		}

		private readonly ModelRun modelRun;

		private readonly ObjectRunSpace owner;

		private readonly TableStateSet stateSet;

		/// <summary>
		/// Built with UpdateRelatedRows as its callback; while it is active, AddRunSpace keeps
		/// relatedRows instead of clearing it.
		/// </summary>
		private readonly NestingCounter counter;

		private readonly List<Definitions.ElementRunSpace> runSpaces = new List<Definitions.ElementRunSpace>();

		/// <summary>
		/// Incremented by every add, remove, clear, invalidate or merge, so readers can compare
		/// versions to find stale data.
		/// </summary>
		private int version = 1;

		private Dictionary<StateVariableDefinition, Dictionary<ExpressionValue, int>> valueIndexes = new Dictionary<StateVariableDefinition, Dictionary<ExpressionValue, int>>();

		private readonly Dictionary<StateRunKey, ReadOnlySetView<int>> relatedRows = new Dictionary<StateRunKey, ReadOnlySetView<int>>();

		/// <summary>
		/// Keys that have had a non-null set at some point; it survives relatedRows.Clear, and
		/// UpdateRelatedRows uses it to choose between recomputing and starting a new set.
		/// </summary>
		private readonly HashSet<StateRunKey> trackedKeys = new HashSet<StateRunKey>();

		public RunSpaceCollection(TableStateSet stateSet, ObjectRunSpace owner, ModelRun modelRun)
		{
			this.stateSet = stateSet;
			this.owner = owner;
			this.modelRun = modelRun;
			counter = new NestingCounter(UpdateRelatedRows);
			if (GetHost().GetTable().GetModel().IsInputTable())
			{
				foreach (TableRow item in GetHost().GetTable().GetTableInfo().Rows)
				{
					AddRunSpace();
				}
			}
		}

		public ObjectRunSpace GetContext()
		{
			return owner;
		}

		internal TableStateSet GetHost()
		{
			return stateSet;
		}

		public int GetVersion()
		{
			return version;
		}

		private NestingCounter GetCounter()
		{
			return counter;
		}

		/// <summary>
		/// Adds the newest run space to relatedRows for each index property. A cached non-null set
		/// gets the new position, a tracked key that is not usable in the cache is fully
		/// recomputed, and an unknown key gets a one-element set. Example: with three run spaces
		/// whose newest has foreign key 7, a cached {0} becomes {0, 2}.
		/// </summary>
		private void UpdateRelatedRows()
		{
			Definitions.ElementRunSpace runSpace = runSpaces[runSpaces.Count - 1];
			foreach (TableIndexProperty item in GetHost().GetTable().GetModel().GetStates().OfType<TableIndexProperty>())
			{
				int num = GetForeignKeyValue(runSpace, item);
				StateRunKey key = new StateRunKey(item, num);
				if (relatedRows.TryGetValue(key, out var value) && !value.IsNullSet)
				{
					value.GetSet().Add(runSpaces.Count - 1);
				}
				else if (trackedKeys.Contains(key))
				{
					ReadOnlySetView<int> value2 = ComputeRelatedRows(item, num);
					relatedRows[key] = value2;
				}
				else
				{
					relatedRows[key] = new ReadOnlySetView<int>(new HashSet<int> { runSpaces.Count - 1 });
					trackedKeys.Add(key);
				}
			}
		}

		/// <summary>
		/// Opens a counter scope; while it is open, AddRunSpace does not discard relatedRows.
		/// </summary>
		public NestingCounter.CounterScope GetSchedulerToken()
		{
			return GetCounter().CreateScope();
		}

		/// <summary>
		/// Creates the run space from the table state instance and returns its position.
		/// valueIndexes is left as it is; UpdateValueIndex keeps it current.
		/// </summary>
		public int AddRunSpace()
		{
			runSpaces.Add(GetHost().GetTableStateInstance().CreateElementRunSpace(GetContext(), modelRun) as Definitions.ElementRunSpace);
			version++;
			if (!GetCounter().IsActive)
			{
				relatedRows.Clear();
			}
			return runSpaces.Count - 1;
		}

		/// <summary>
		/// Detaches every run space from its parent and empties both caches; trackedKeys is kept.
		/// </summary>
		public void Clear()
		{
			foreach (Definitions.ElementRunSpace runSpace in runSpaces)
			{
				runSpace.ClearParent();
			}
			runSpaces.Clear();
			version++;
			valueIndexes.Clear();
			relatedRows.Clear();
		}

		/// <summary>
		/// Only Mode2 resets; input tables are then rebuilt with one run space per row, as in the
		/// constructor.
		/// </summary>
		internal void HandleReset(DisplayMode mode)
		{
			if (mode != DisplayMode.Mode2)
			{
				return;
			}
			Clear();
			if (!GetHost().GetTable().GetModel().IsInputTable())
			{
				return;
			}
			foreach (TableRow item in GetHost().GetTable().GetTableInfo().Rows)
			{
				AddRunSpace();
			}
		}

		public void Invalidate()
		{
			version++;
			if (!GetCounter().IsActive)
			{
				relatedRows.Clear();
			}
		}

		public int GetCount()
		{
			return runSpaces.Count;
		}

		/// <summary>
		/// Returns null for any position outside the list, instead of throwing.
		/// </summary>
		public LogExpressions.ElementRunSpace GetRunSpace(int index)
		{
			if (index >= 0 && index < runSpaces.Count)
			{
				return runSpaces[index];
			}
			return null;
		}

		/// <summary>
		/// Positions after the removed one shift down, so both caches are dropped; an index outside
		/// the list is ignored.
		/// </summary>
		public void RemoveRunSpace(int index)
		{
			if (index >= 0 && index < runSpaces.Count)
			{
				runSpaces[index].ClearParent();
				runSpaces.RemoveAt(index);
				version++;
				valueIndexes.Clear();
				relatedRows.Clear();
			}
		}

		public int IndexOfRunSpace(LogExpressions.ElementRunSpace runSpace)
		{
			return runSpaces.IndexOf(runSpace as Definitions.ElementRunSpace);
		}

		public void ForEachRunSpace(Action<LogExpressions.ElementRunSpace> action)
		{
			foreach (Definitions.ElementRunSpace runSpace in runSpaces)
			{
				action(runSpace);
			}
		}

		/// <summary>
		/// Merges only when both collections have the same count, pairing run spaces by position.
		/// version is bumped once per pair, so merging 3 adds 3.
		/// </summary>
		internal void CopyFrom(RunSpaceCollection other)
		{
			if (runSpaces.Count != other.runSpaces.Count)
			{
				return;
			}
			for (int i = 0; i < runSpaces.Count; i++)
			{
				Definitions.ElementRunSpace target = runSpaces[i];
				Definitions.ElementRunSpace source = other.runSpaces[i];
				target.MergeFrom(source);
				version++;
			}
			relatedRows.Clear();
		}

		/// <summary>
		/// The first query for a variable builds a map from each run space's value in that
		/// variable's state slot (SortOrder) to its position; with duplicates the last position
		/// wins, so values A, B, A map A to 2. A value not in the map gives -1.
		/// </summary>
		internal int FindValueIndex(StateVariableDefinition variable, ExpressionValue value)
		{
			if (!valueIndexes.TryGetValue(variable, out var index))
			{
				index = new Dictionary<ExpressionValue, int>();
				for (int i = 0; i < GetCount(); i++)
				{
					ExpressionValue expressionValue = GetRunSpace(i).StateRunSpaces[variable.SortOrder].ExpressionValue;
					index[expressionValue] = i;
				}
				valueIndexes[variable] = index;
			}
			if (index.TryGetValue(value, out var position))
			{
				return position;
			}
			return -1;
		}

		/// <summary>
		/// Records the value at the last position, GetCount() - 1. No cache means no work, and a
		/// cache that lacks this variable is dropped entirely so it is rebuilt on the next lookup.
		/// </summary>
		internal void UpdateValueIndex(LogExpressions.ElementRunSpace runSpace, StateVariableDefinition variable, ExpressionValue value)
		{
			if (valueIndexes.Count != 0)
			{
				if (valueIndexes.TryGetValue(variable, out var index))
				{
					index[value] = GetCount() - 1;
				}
				else
				{
					valueIndexes.Clear();
				}
			}
		}

		/// <summary>
		/// Reads the run space's state slot for the index property as an IndexedValue integer.
		/// </summary>
		private int GetForeignKeyValue(LogExpressions.ElementRunSpace runSpace, TableIndexProperty indexProperty)
		{
			return (runSpace.StateRunSpaces[indexProperty.SortOrder] as IndexedValue).ReadIntegerValue();
		}

		/// <summary>
		/// Computes and caches the set on first request; non-null results are tracked so later
		/// appends update them in place.
		/// </summary>
		internal ReadOnlySetView<int> GetRelatedRows(TableIndexProperty fkStateDef, int value)
		{
			StateRunKey key = new StateRunKey(fkStateDef, value);
			if (!relatedRows.TryGetValue(key, out var rowsView))
			{
				rowsView = ComputeRelatedRows(fkStateDef, value);
				relatedRows[key] = rowsView;
				if (!rowsView.IsNullSet)
				{
					trackedKeys.Add(key);
				}
				else
				{
					trackedKeys.Remove(key);
				}
			}
			return rowsView;
		}

		/// <summary>
		/// Scans every run space for the foreign-key value and returns the shared Empty view when
		/// none match, so no set is allocated.
		/// </summary>
		private ReadOnlySetView<int> ComputeRelatedRows(TableIndexProperty fkStateDef, int value)
		{
			HashSet<int> hashSet = null;
			for (int i = 0; i < GetCount(); i++)
			{
				LogExpressions.ElementRunSpace runSpace = GetRunSpace(i);
				if (GetForeignKeyValue(runSpace, fkStateDef) == value)
				{
					if (hashSet == null)
					{
						hashSet = new HashSet<int>();
					}
					hashSet.Add(i);
				}
			}
			if (hashSet == null)
			{
				return ReadOnlySetView<int>.Empty;
			}
			return new ReadOnlySetView<int>(hashSet);
		}
	}
	/// <summary>
	/// Orders first by the hash of the table name and then by row index; tables whose names hash
	/// equally share one ordering by row.
	/// </summary>
	internal struct TableSortKey : IComparable<TableSortKey>
	{
		public readonly BoundTable Table;

		public readonly int RowIndex;

		private readonly int nameHash;

		/// <summary>
		/// The default value has a null Table, so IsValid reports false for it.
		/// </summary>
		public static readonly TableSortKey Empty;

		public TableSortKey(BoundTable table, int rowIndex)
		{
			Table = table;
			RowIndex = rowIndex;
			// Requires a non-null table that has a name, since the name's hash is taken here.
			nameHash = table.Name.GetHashCode();
		}

		public bool IsValid()
		{
			if (Table != null)
			{
				return RowIndex >= 0;
			}
			return false;
		}

		/// <summary>
		/// Example: two keys for the same table with rows 3 and 8 compare by row, giving -1; keys
		/// for different tables compare by their name hashes only.
		/// </summary>
		public int CompareTo(TableSortKey other)
		{
			if (nameHash == other.nameHash)
			{
				return RowIndex.CompareTo(other.RowIndex);
			}
			return nameHash.CompareTo(other.nameHash);
		}
	}
	/// <summary>
	/// Reference-counted scratch lists that callers fill during one sort; the last Release clears
	/// them and hands the buffer back to its pool.
	/// </summary>
	internal class PooledSortBuffer
	{
		private int useCount;

		private readonly ObjectPool pool;

		public readonly List<TableSortKey> SortKeys;

		public readonly List<BoundTable> Tables;

		public readonly List<ForeignKeyLink> RowRefs;

		public readonly HashSet<BoundTable> UniqueTables;

		public PooledSortBuffer(ObjectPool pool)
		{
			this.pool = pool;
			SortKeys = new List<TableSortKey>(10);
			Tables = new List<BoundTable>(10);
			RowRefs = new List<ForeignKeyLink>(10);
			UniqueTables = new HashSet<BoundTable>();
		}

		public void Acquire()
		{
			useCount++;
		}

		/// <summary>
		/// Each Acquire needs one matching Release; when the count reaches zero the lists are
		/// emptied before the buffer is returned, so the next user starts empty.
		/// </summary>
		public void Release()
		{
			useCount--;
			if (useCount == 0)
			{
				Reset();
				if (pool != null)
				{
					pool.Release(this);
				}
			}
		}

		public int GetUseCount()
		{
			return useCount;
		}

		private void Reset()
		{
			SortKeys.Clear();
			Tables.Clear();
			RowRefs.Clear();
			UniqueTables.Clear();
		}
	}
}
