/*
 * Keeps a square table of changeover times. Its rows and columns are the items of a string list
 * owned by the same model definition, and it exposes that table to a property grid, a data-bound
 * grid, search, typed accessors and XML. The reported row and column count is the linked list's
 * item count. Values live in a lazily grown double[,] inside ChangeoverValues, and RowBindingList
 * wraps each row as a RowItem with one ColumnDescriptor per list item. Grid edits flow RowItem →
 * SetMatrixValue → ChangeoverValues, after which the owner is flagged with ChangeoverMatrices.
 * Changes to the linked list arrive as ListChanged events and as parent-change callbacks, which
 * re-run the StringListName setter. ReadXml links the list before reading cells, so that
 * Changeover elements can map From/To names to indices.
 */
namespace Recording;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml;
using App.Experiments;
using Bindings;
using Calendars;
using ComponentExtensions;
using DataTable2;
using Hosting;
using Localization;
using ModelElements;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Resources2;
using Scheduling;
using Schedules;
using Dorvetec;
using GalteZa;
using Xml;
using UnitType = Dorvetec.DorvetecEnums.UnitType;
using BoundTable = Tables.BoundTable;
using ErrorReporter = Properties.ErrorReporter;

/// <summary>
/// The owner is fixed at construction. The list link is held twice: as the stringListName text and
/// as the resolved stringList object. A name that no longer resolves is therefore kept and reported
/// as a property error instead of being lost.
/// </summary>
internal sealed class ChangeoverMatrix : IChangeoverMatrix, IItemDescriptor, IHasListData, IGridObject, INotifyPropertyChanged, IOwnedByBag, IParentChangeListener, IListRestorer, ISearchableItem, IDisposable
{
	[Obfuscation(Exclude = true)]
	public string Name
	{
		get
		{
			return this.name;
		}
		set
		{
			string b = value;
			// The rename is ignored when the owner's run setup finds a matrix whose Name equals
			// the new value with case-sensitive ==. That includes assigning the current name,
			// because this matrix matches itself.
			if (!(this.GetOwner().getRunSetup().Find((Predicate<ChangeoverMatrix>)((m) => m.Name == b)) != null))
			{
				string text = this.name;
				this.name = b;
				this.RaisePropertyChanged(PropertyNames<ChangeoverMatrix>.GetPropertyName<string>((m) => m.Name));
				if (this.GetOwner() != null)
				{
					// The previous name is passed after the field has changed, so the owner sees
					// both the old name and the renamed object.
					this.GetOwner().AddSignalItem(this, text);
				}
			}
		}
	}

	[Obfuscation(Exclude = true)]
	public string Description
	{
		get
		{
			return this.description;
		}
		set
		{
			// There is no validation. RaisePropertyChanged also flags the owner as changed.
			this.description = value;
			this.RaisePropertyChanged(PropertyNames<ChangeoverMatrix>.GetPropertyName<string>((m) => m.Description));
		}
	}

	[Obfuscation(Exclude = true)]
	public string StringListName
	{
		get
		{
			// The resolved list's current Name wins, so a renamed list shows its new name. The
			// stored text is only used when nothing resolved.
			if (this.GetStringList() != null)
			{
				return this.GetStringList().Name;
			}
			return this.stringListName;
		}
		set
		{
			// Work happens when the text differs or when the resolved object differs. Assigning
			// the property to itself, as Refresh and the list callbacks do, therefore re-resolves
			// the link. If the lookup now yields a different object, or no object, the link is
			// updated, values are wiped and a fresh RowBindingList replaces the old one. When
			// nothing resolves, the name text stays, so GetStringListError reports it.
			ObjectList tm = this.GetOwner().FindElement(value, false);
			if (this.stringListName != value || ((object)this.GetStringList() != (object)tm))
			{
				this.stringListName = value;
				bool flag = true;
				// Only ListType 0 lists are accepted, matching GetStringListNames and the
				// StringList setter. A found list of another type unlinks the matrix, and flag
				// stays true, so the values are cleared.
				if (tm != null && tm.ListType != 0)
				{
					this.SetStringList(null);
				}
				else
				{
					flag = ((object)this.GetStringList() != (object)tm);
					this.SetStringList(tm);
				}
				if (flag)
				{
					this.values.Clear();
					this.SetRowList(new RowBindingList(this));
				}
				this.RaisePropertyChanged(PropertyNames<ChangeoverMatrix>.GetPropertyName<string>((m) => m.StringListName));
			}
			// This runs on every assignment, even an unchanged one, so the owner's error mark
			// always reflects whether the current name resolves.
			if (this.GetStringListError() != null)
			{
				this.GetOwner().SetPropertyError(this, ResourceStrings.ChangeoverMatrixPropertyNameStringListName);
				return;
			}
			this.GetOwner().ClearPropertyError(this, ResourceStrings.ChangeoverMatrixPropertyNameStringListName);
		}
	}

	/// <summary>
	/// The grid data source, created on first use by GetRowList.
	/// </summary>
	public IBindingList ListData
	{
		get
		{
			return this.GetRowList();
		}
	}

	public bool IsReadOnly
	{
		get
		{
			return false;
		}
	}

	public object Item
	{
		get
		{
			return this;
		}
	}

	string IItemDescriptor.Name
	{
		get
		{
			return this.Name;
		}
	}

	public string Group
	{
		get
		{
			return ResourceStrings.ChangeoverMatrixClassNamePluralForm;
		}
	}

	public int GroupImportance
	{
		get
		{
			return 0;
		}
	}

	public string DisplayName
	{
		get
		{
			return this.Name;
		}
	}

	public string ObjectType
	{
		get
		{
			return ResourceStrings.ChangeoverMatrixClassName;
		}
	}

	public string Category
	{
		get
		{
			return null;
		}
	}

	public int IconIndex
	{
		get
		{
			return 0;
		}
	}

	public Image Icon
	{
		get
		{
			return null;
		}
	}

	public int StateIconIndex
	{
		get
		{
			return 0;
		}
	}

	public string Summary
	{
		get
		{
			return null;
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// The owner must not be null, because a unique default name based on "ChangeoverMatrix" is
	/// requested from it immediately. The time unit starts at 0, with no list linked and no values
	/// stored.
	/// </summary>
	public ChangeoverMatrix(Storage.ObjectDefinition y)
	{
		this.owner = y;
		this.name = this.GetOwner().GetUniqueName("ChangeoverMatrix");
	}

	/// <summary>
	/// Adds name and description under General, and the list name and time units under the logic
	/// category. The name editor uses CanRenameTo as its validator. The time unit default shown is
	/// unit 0, the same unit WriteXml omits.
	/// </summary>
	public TreeItemList GetGridPropertyItemList(TreeItemList y, Bindings.ObjectDefinition z)
	{
		TreeItem iProperty = y.FindOrAdd(ResourceStrings.CategoryName_General);
		y.Add(new TreeItem(ResourceStrings.InstanceNamePropertyName(), iProperty, this.Name, null, PropertyGridFeel.none, ResourceStrings.InstanceNamePropertyDescription(), new DelegatedProperty<string>(this.GetNameForGrid, this.SetNameFromGrid, this.CanRenameTo, null, null, null, null, null, null)));
		y.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), iProperty, this.Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.InstanceDescriptionPropertyDescription(), new DelegatedProperty<string>(this.GetDescriptionForGrid, this.SetDescriptionFromGrid, null, null, null, null, null, null, null)));
		TreeItem iProperty2 = y.FindOrAdd(ResourceStrings.LogicCategoryName());
		y.Add(new TreeItem(ResourceStrings.ChangeoverMatrixPropertyNameStringListName, iProperty2, this.StringListName, string.Empty, PropertyGridFeel.list, ResourceStrings.ChangeoverMatrixPropertyDescriptionStringListName, new StringListPropertyItem(this)));
		y.Add(new TreeItem(ResourceStrings.ChangeoverMatrixPropertyNameTimeUnits, iProperty2, ComponentExtensions.UnitConversions.UnitName(UnitType.Time, this.GetTimeUnit()), ComponentExtensions.UnitConversions.UnitName(UnitType.Time, 0), PropertyGridFeel.list, ResourceStrings.ChangeoverMatrixPropertyDescriptionTimeUnits, new DelegatedProperty<string>(this.GetTimeUnitName, this.SetTimeUnitName, this.GetTimeUnitNames)));
		return y;
	}

	public string GetGridObjectClassName()
	{
		return ResourceStrings.ChangeoverMatrixClassName;
	}

	public string GetGridObjectDescription()
	{
		return ResourceStrings.ChangeoverMatrixClassDescription;
	}

	public string GetGridObjectInstanceName()
	{
		return this.Name;
	}

	public IBindingList GetRowList()
	{
		if (this.rowList == null)
		{
			this.rowList = new RowBindingList(this);
		}
		return this.rowList;
	}

	/// <summary>
	/// Called by RowBindingList with the same index for row and column when a list item is deleted,
	/// so the table stays square.
	/// </summary>
	public void RemoveRowAndColumn(int y, int z)
	{
		this.values.RemoveRowAndColumn(y, z);
		if (this.GetOwner() != null)
		{
			this.GetOwner().ApplyChanges(Storage.ObjectDefinition.ChangeFlags.ChangeoverMatrices);
		}
	}

	public double GetValueChecked(int y, int z)
	{
		return this.GetValueWithLog(null, y, z);
	}

	/// <summary>
	/// Indices are checked against the linked list's item count, not the stored array size, so with
	/// no list every index fails. Out-of-range indices are reported through the context and yield
	/// NaN. The stored number is converted from the matrix's time unit to base time units. For
	/// example, with a 3-item list, z = 3 reports a row error and returns NaN.
	/// </summary>
	public double GetValueWithLog(Calendars.ExecutionContext y, int z, int aa)
	{
		int num = this.GetRowCount();
		if (z < 0 || z > num - 1)
		{
			ErrorReporter.ReportErrorInContext(y, string.Format(ResourceStrings.ErrorChangeoverMatrixRowIndexOutOfRangeException(), z, this.Name));
			return double.NaN;
		}
		if (aa < 0 || aa > num - 1)
		{
			ErrorReporter.ReportErrorInContext(y, string.Format(ResourceStrings.ErrorChangeoverMatrixColumnIndexOutOfRangeException(), aa, this.Name));
			return double.NaN;
		}
		double num2 = ComponentExtensions.UnitConversions.ToBaseUnits(UnitType.Time, this.GetTimeUnit(), null, this.values.GetItem(z, aa));
		// A negative converted value is reported but still returned to the caller.
		if (num2 < 0.0)
		{
			ErrorReporter.ReportErrorInContext(y, string.Format(ResourceStrings.ErrorChangeoverMatrixNegativeValueException(), new object[] { this.GetMatrixValue(z, aa), ComponentExtensions.UnitConversions.UnitName(UnitType.Time, this.GetTimeUnit()), this.Name, z.ToString(), aa.ToString() }));
		}
		return num2;
	}

	/// <summary>
	/// There is no bounds check, and the value is in the matrix's own unit. Because
	/// ChangeoverValues grows on access, any non-negative pair reads 0 for a cell never set.
	/// </summary>
	public double GetMatrixValue(int y, int z)
	{
		return this.values.GetItem(y, z);
	}

	/// <summary>
	/// Grows storage as needed and flags the owner, but raises no PropertyChanged.
	/// RowItem.SetCellValue raises its own.
	/// </summary>
	public void SetMatrixValue(int y, int z, double aa)
	{
		this.values.SetItem(y, z, aa);
		if (this.GetOwner() != null)
		{
			this.GetOwner().ApplyChanges(Storage.ObjectDefinition.ChangeFlags.ChangeoverMatrices);
		}
	}

	/// <summary>
	/// Replacing the row list with null disposes it, which detaches it from the list's ListChanged
	/// event.
	/// </summary>
	public void Dispose()
	{
		this.SetRowList(null);
	}

	public bool IsOwnedBy(Bindings.ObjectDefinition y)
	{
		return (object)this.GetOwner() == y;
	}

	public void Refresh(RefreshReason y)
	{
		// Re-resolves the link on a Partial refresh, or whenever a list name is stored. For any
		// other reason with an empty name, nothing happens.
		if (y == RefreshReason.Partial || !string.IsNullOrEmpty(this.stringListName))
		{
			this.StringListName = this.StringListName;
		}
	}

	public void Rename(string y)
	{
		this.Name = y;
	}

	public bool CanRenameTo(string y, ref string z)
	{
		// A case-only change of the current name is accepted without further checks. Otherwise the
		// name must pass NameValidator and then the owner's identifier check, either of which may
		// set z.
		if (StringExtensions.IsSameIgnoreCaseAlt(this.Name, y))
		{
			return true;
		}
		if (!NameValidator.IsValidName(y, ref z))
		{
			return false;
		}
		if (!this.GetOwner().IsValidIdentifier(y, ref z))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only list and list-row changes affect this matrix. This and the other empty parent-change
	/// handlers deliberately do nothing.
	/// </summary>
	public void UpdateForParentObjectPropertyChange(PropertyDefinition y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectStateChange(StateVariableDefinition y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectEventChange(EventDefinition y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectListChange(ObjectList y, ChangeScope z)
	{
		// Only Scope1 list changes matter here. Re-assigning the name re-resolves the link and
		// refreshes the error state.
		if ((object)y == (object)this.GetStringList() && z == ChangeScope.Scope1)
		{
			this.StringListName = this.StringListName;
		}
	}

	public void UpdateForParentObjectListTupleChange(ObjectList y, TableRow z, ChangeScope aa)
	{
		// Any change to a row of the linked list, in any scope, triggers the same re-resolve.
		if ((object)y == (object)this.GetStringList())
		{
			this.StringListName = this.StringListName;
		}
	}

	public void UpdateForParentObjectTableChange(BoundTable y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectTableColumnChange(BoundTable y, PropertyDefinition z, ChangeScope aa)
	{
	}

	public void UpdateForParentObjectTableKeyChange(BoundTable y, TableRow z, PropertyInstance aa, ChangeScope ab)
	{
	}

	public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectDayPatternChange(DayPattern2 y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectLookupTableChange(LookupTable y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectRateTableChange(RateTable y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectTokenDefinitionChange(Definitions.TokenDefinition y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectTransferPointChange(ExternalNodeElement y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction y, ChangeScope z)
	{
	}

	public void UpdateForParentObjectInputParameterChange(InputParameter y, ChangeScope z)
	{
	}

	public void UpdateForParentElementFunctionHasDuplicateName(string y)
	{
	}

	public void CollectReferencedObjects(IReferenceCollector y)
	{
	}

	/// <summary>
	/// Only for the linked list, returns a copy of the stored values (or null when none) together
	/// with the current row list object. The row list is kept by reference, not copied, so
	/// ListRestored can hand back that exact instance.
	/// </summary>
	public object RestoreHandleForListRemoving(ObjectList y)
	{
		if ((object)y == (object)this.GetStringList())
		{
			return Tuple.Create<object, RowBindingList>(this.values.Snapshot(), this.rowList);
		}
		return null;
	}

	public void ListRestored(ObjectList y, object z)
	{
		// The handle must be the tuple built above; anything else is ignored. A null snapshot
		// leaves the current values untouched, because ChangeoverValues.Restore ignores
		// non-arrays. SetRowList disposes the current row list if it differs from the saved one.
		if ((object)y == (object)this.GetStringList())
		{
			Tuple<object, RowBindingList> item = z as Tuple<object, RowBindingList>;
			if (item != null)
			{
				this.values.Restore(item.Item1);
				this.SetRowList(item.Item2);
			}
		}
	}

	/// <summary>
	/// Removing a single item saves the same whole-matrix snapshot as removing the list.
	/// </summary>
	public object RestoreHandleForListItemRemoving(ObjectList y, TableRow z)
	{
		return this.RestoreHandleForListRemoving(y);
	}

	public void ListItemRestored(ObjectList y, int z, TableRow aa, object restoreHandle)
	{
		this.ListRestored(y, restoreHandle);
	}

	public string ProjectItemName()
	{
		return this.GetOwner().Coordinator?.Project?.Name;
	}

	public string ItemName()
	{
		return this.Name;
	}

	public string ItemTypeName()
	{
		return this.GetGridObjectClassName();
	}

	/// <summary>
	/// Keys are matched by object reference. The list name key is the private static object below,
	/// so only that exact instance matches.
	/// </summary>
	public string GetNameForKey(object y)
	{
		if (y == SearchResultSet.NameKey)
		{
			return "Name";
		}
		if (y == SearchResultSet.DescriptionKey)
		{
			return "Description";
		}
		if (y == ChangeoverMatrix.SearchKeyListName)
		{
			return "ListName";
		}
		return null;
	}

	public string GetDisplayNameForKey(object y)
	{
		if (y == SearchResultSet.NameKey)
		{
			return "Name";
		}
		if (y == SearchResultSet.DescriptionKey)
		{
			return "Description";
		}
		if (y == ChangeoverMatrix.SearchKeyListName)
		{
			return "List Name";
		}
		return null;
	}

	public string SearchableValueFor(object y)
	{
		if (y == SearchResultSet.NameKey)
		{
			return this.Name;
		}
		if (y == SearchResultSet.DescriptionKey)
		{
			return this.Description;
		}
		if (y == ChangeoverMatrix.SearchKeyListName)
		{
			return this.StringListName;
		}
		return null;
	}

	public void SubmitToSearch(ISearchItemReceiver y, ModelSession z)
	{
		// The name and list name are always offered. The description is only offered when this
		// matrix belongs to the session's own definition.
		y.SetSearchItem(this, SearchResultSet.NameKey, z);
		if (this.IsOwnedBy(z.GetObjectDefinition()))
		{
			y.SetSearchItem(this, SearchResultSet.DescriptionKey, z);
		}
		y.SetSearchItem(this, ChangeoverMatrix.SearchKeyListName, z);
	}

	/// <summary>
	/// A plain cast to and from the stored int. The value is not validated and no change
	/// notification is raised.
	/// </summary>
	public GalteZa.TimeUnit DurationTimeUnit
	{
		get
		{
			return (GalteZa.TimeUnit)this.GetTimeUnit();
		}
		set
		{
			this.SetTimeUnit((int)value);
		}
	}

	public INamedList StringList
	{
		get
		{
			return this.GetStringList();
		}
		set
		{
			// The value must be an ObjectList of ListType 0, or InvalidOperationException is
			// thrown. Linking then goes through the name setter, so the list found under that name
			// is the one linked.
			ObjectList tm = value as ObjectList;
			if (tm.ListType != 0)
			{
				throw new InvalidOperationException("Specified INamedList must be a string list");
			}
			this.StringListName = tm.Name;
		}
	}

	public void SetValue(string y, string z, double aa)
	{
		// The link is checked first, so with no list the call throws InvalidOperationException
		// even when the names are null. A name not found gives index -1, which SetValueByIndex
		// rejects with ArgumentOutOfRangeException.
		this.EnsureStringList();
		if (y == null)
		{
			throw new ArgumentNullException("from");
		}
		if (z == null)
		{
			throw new ArgumentNullException("to");
		}
		this.FindIndices(y, z, out var num, out var num2);
		this.SetValueByIndex(num, num2, aa);
	}

	public void SetValue(int y, int z, double aa)
	{
		this.EnsureStringList();
		this.SetValueByIndex(y, z, aa);
	}

	public double GetValue(string y, string z)
	{
		this.EnsureStringList();
		if (y == null)
		{
			throw new ArgumentNullException("from");
		}
		if (z == null)
		{
			throw new ArgumentNullException("to");
		}
		// Returns the raw stored number in the matrix's unit. Unlike GetValueWithLog, no
		// conversion is done and errors throw rather than return NaN.
		this.FindIndices(y, z, out var num, out var num2);
		return this.GetValueByIndex(num, num2);
	}

	public double GetValue(int y, int z)
	{
		this.EnsureStringList();
		return this.GetValueByIndex(y, z);
	}

	/// <summary>
	/// Bounds come from the list's item count; for example, with 4 items, y = 4 throws for "from".
	/// Writing through the RowItem both updates the matrix and raises that row's PropertyChanged
	/// for bound grids.
	/// </summary>
	private void SetValueByIndex(int y, int z, double aa)
	{
		int count = this.GetStringList().ListData.Count;
		if (y < 0 || y >= count)
		{
			throw new ArgumentOutOfRangeException("from");
		}
		if (z < 0 || z >= count)
		{
			throw new ArgumentOutOfRangeException("to");
		}
		(this.GetRowList() as RowBindingList)[y].SetCellValue(z, aa);
	}

	private double GetValueByIndex(int y, int z)
	{
		int count = this.GetStringList().ListData.Count;
		if (y < 0 || y >= count)
		{
			throw new ArgumentOutOfRangeException("from");
		}
		if (z < 0 || z >= count)
		{
			throw new ArgumentOutOfRangeException("to");
		}
		return this.GetMatrixValue(y, z);
	}

	private void EnsureStringList()
	{
		if (this.GetStringList() == null)
		{
			throw new InvalidOperationException("StringList must be specified");
		}
	}

	private void FindIndices(string y, string z, out int aa, out int ab)
	{
		// Comparison ignores case, and the loop does not stop at a match, so duplicates resolve to
		// the last one. For example, items ["A","B","a"] with "a" give index 2. A name that is
		// absent leaves -1.
		string[] array = this.GetStringList().GetItemValues();
		aa = -1;
		ab = -1;
		for (int i = 0; i < array.Length; i++)
		{
			if (StringExtensions.IsSameIgnoreCaseAlt(array[i], y))
			{
				aa = i;
			}
			if (StringExtensions.IsSameIgnoreCaseAlt(array[i], z))
			{
				ab = i;
			}
		}
	}

	private string GetNameForGrid()
	{
		return this.Name;
	}

	private void SetNameFromGrid(string y)
	{
		this.Name = y;
	}

	private string GetDescriptionForGrid()
	{
		return this.Description;
	}

	private void SetDescriptionFromGrid(string y)
	{
		this.Description = y;
	}

	private string GetTimeUnitName()
	{
		return ComponentExtensions.UnitConversions.UnitName(UnitType.Time, this.GetTimeUnit());
	}

	private void SetTimeUnitName(string y)
	{
		// Stored numbers are not rescaled when the unit changes. Only how they are interpreted on
		// read changes.
		this.SetTimeUnit(ComponentExtensions.UnitConversions.FindUnitId(UnitType.Time, y, false));
	}

	private string[] GetTimeUnitNames()
	{
		// The unit names are filtered by the owner's currency settings passed as the filter
		// provider.
		return ComponentExtensions.UnitConversions.UnitNames(UnitType.Time, (ICurrencyFilterProvider)this.GetOwner().GetCurrencySettings(), ComponentExtensions.UnitConversions.UnitNameStyle.Default);
	}

	/// <summary>
	/// Square storage that is null until first touched. Every array this class creates is square,
	/// so checking one dimension is enough.
	/// </summary>
	private class ChangeoverValues
	{
		private double[,] matrix;

		/// <summary>
		/// The needed size is the larger index plus one, and at least 1. Storage only grows,
		/// copying old cells, and new cells start at 0. For example, a 2×2 table accessed at (1,4)
		/// becomes 5×5, with its four old cells kept.
		/// </summary>
		private void EnsureSize(int y, int z)
		{
			int num = Math.Max(1, Math.Max(y, z) + 1);
			if (this.matrix == null || this.matrix.GetLength(0) < num)
			{
				double[,] array = new double[num, num];
				if (this.matrix != null)
				{
					for (int i = 0; i < this.matrix.GetLength(0) && i < array.GetLength(0); i++)
					{
						for (int j = 0; j < this.matrix.GetLength(1) && j < array.GetLength(1); j++)
						{
							array[i, j] = this.matrix[i, j];
						}
					}
				}
				this.matrix = array;
			}
		}

		/// <summary>
		/// Reading an index past the current size also grows the array.
		/// </summary>
		public double GetItem(int y, int z)
		{
			this.EnsureSize(y, z);
			return this.matrix[y, z];
		}

		public void SetItem(int y, int z, double aa)
		{
			this.EnsureSize(y, z);
			this.matrix[y, z] = aa;
		}

		public void Clear()
		{
			this.matrix = null;
		}

		/// <summary>
		/// Cloning an array of doubles copies every value, so later edits do not affect the
		/// snapshot.
		/// </summary>
		public object Snapshot()
		{
			return this.matrix?.Clone();
		}

		/// <summary>
		/// Assigns the given array itself, not a copy. Anything that is not a double[,], null
		/// included, is ignored.
		/// </summary>
		public void Restore(object y)
		{
			if (y is double[,] array)
			{
				this.matrix = array;
			}
		}

		public void RemoveRowAndColumn(int y, int z)
		{
			// Nothing happens when storage is empty, or when either index lies past the stored
			// size. Otherwise an array one smaller in each dimension is built, skipping row y and
			// column z and shifting later cells up and left. For example, removing (1,1) from 3×3
			// moves cell (2,2) to (1,1) and cell (0,2) to (0,1).
			if (this.matrix != null && y < this.matrix.GetLength(0) && z < this.matrix.GetLength(1))
			{
				double[,] array = new double[this.matrix.GetLength(0) - 1, this.matrix.GetLength(1) - 1];
				int num = 0;
				int num2 = 0;
				for (; num < this.matrix.GetLength(0); num++)
				{
					if (num != y)
					{
						int num3 = 0;
						int num4 = 0;
						for (; num3 < this.matrix.GetLength(1); num3++)
						{
							if (num3 != z)
							{
								array[num2, num4] = this.matrix[num, num3];
								num4++;
							}
						}
						num2++;
					}
				}
				this.matrix = array;
			}
		}
	}

	/// <summary>
	/// The list-name grid item reads and writes StringListName on the matrix. Its drop-down is the
	/// sorted names of the owner's ListType 0 lists, and its error text comes from
	/// GetStringListError.
	/// </summary>
	private class StringListPropertyItem : DelegatedProperty<string>
	{
		private readonly ChangeoverMatrix matrix;

		public StringListPropertyItem(ChangeoverMatrix y)
			: base((Func<string>)null, (Action<string>)null, (NameValidatorHandler<string>)null, (Func<string[]>)null, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<System.Drawing.Color>)null)
		{
			this.matrix = y;
		}

		protected override string GetPropertyValue()
		{
			return this.matrix.StringListName;
		}

		protected override void SetPropertyValue(string y)
		{
			this.matrix.StringListName = y;
		}

		public override string[] DisplayedValuesNeeded()
		{
			return this.matrix.GetStringListNames();
		}

		public override string ErrorText => this.matrix.GetStringListError();
	}

	/// <summary>
	/// Holds one RowItem per list item, with grid columns supplied at runtime through ITypedList.
	/// Users may edit cells, but the grid may not add or remove rows; row changes come only from
	/// the linked list.
	/// </summary>
	private class RowBindingList : BindingList<RowBindingList.RowItem>, ITypedList, IDisposable
	{
		private readonly ChangeoverMatrix matrix;

		public RowBindingList(ChangeoverMatrix y)
		{
			this.matrix = y;
			base.AllowEdit = true;
			base.AllowNew = false;
			base.AllowRemove = false;
			// The row count is taken from the list at construction time. The ListChanged
			// subscription stays until Dispose, which SetRowList calls when this list is replaced.
			int num = this.matrix.GetRowCount();
			for (int i = 0; i < num; i++)
			{
				this.Add(new RowItem(this.matrix));
			}
			if (this.matrix.GetStringList() != null)
			{
				this.matrix.GetStringList().ListData.ListChanged += this.OnListItemsChanged;
			}
		}

		private void OnListItemsChanged(object y, ListChangedEventArgs z)
		{
			// Mirrors the linked list. An added item inserts a row and announces a new column,
			// then ResetBindings makes grids rebuild their columns. A changed item refreshes that
			// row and its column header.
			switch (z.ListChangedType)
			{
			case ListChangedType.ItemAdded:
				this.Insert(z.NewIndex, new RowItem(this.matrix));
				this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ColumnDescriptor(this.matrix, z.NewIndex)));
				base.ResetBindings();
				break;
			case ListChangedType.ItemChanged:
				this.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, z.NewIndex));
				this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ColumnDescriptor(this.matrix, z.NewIndex)));
				break;
			case ListChangedType.ItemDeleted:
				// BindingList refuses RemoveItem while AllowRemove is false, so removal is enabled
				// just for this call. The matrix then drops the same row and column, keeping cells
				// aligned with the remaining items.
				base.AllowRemove = true;
				this.RemoveItem(z.NewIndex);
				base.AllowRemove = false;
				this.matrix.RemoveRowAndColumn(z.NewIndex, z.NewIndex);
				this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ColumnDescriptor(this.matrix, z.NewIndex)));
				break;
			case ListChangedType.Reset:
				// Rebuilds one row per current list item and announces each column. Stored values
				// are kept.
				this.Clear();
				if (this.matrix.GetStringList() != null)
				{
					for (int i = 0; i < this.matrix.GetStringList().ListData.Count; i++)
					{
						this.Insert(i, new RowItem(this.matrix));
						this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ColumnDescriptor(this.matrix, i)));
					}
				}
				break;
			}
		}

		/// <summary>
		/// Detaches from the ListData of the list the matrix links at the time of this call.
		/// </summary>
		public void Dispose()
		{
			if (this.matrix.GetStringList() != null)
			{
				this.matrix.GetStringList().ListData.ListChanged -= this.OnListItemsChanged;
			}
		}

		/// <summary>
		/// The first column holds the row labels, followed by one column per list item. The
		/// argument is not used.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] y)
		{
			PropertyDescriptorCollection propertyDescriptorCollection = new PropertyDescriptorCollection(null);
			propertyDescriptorCollection.Add(new ItemNameDescriptor());
			int num = this.matrix.GetRowCount();
			for (int i = 0; i < num; i++)
			{
				propertyDescriptorCollection.Add(new ColumnDescriptor(this.matrix, i));
			}
			return propertyDescriptorCollection;
		}

		public string GetListName(PropertyDescriptor[] y)
		{
			return string.Empty;
		}

		/// <summary>
		/// A read-only corner column showing each row's label.
		/// </summary>
		private class ItemNameDescriptor : PropertyDescriptor
		{
			public ItemNameDescriptor()
				: base(ResourceStrings.ChangeoverMatrixGridCornerHeading, null)
			{
			}

			public override bool CanResetValue(object y)
			{
				return false;
			}

			public override Type ComponentType => typeof(RowItem);

			public override bool IsReadOnly => true;

			public override Type PropertyType => typeof(string);

			public override void ResetValue(object y)
			{
			}

			public override bool ShouldSerializeValue(object y)
			{
				return false;
			}

			public override void SetValue(object y, object z)
			{
			}

			public override object GetValue(object y)
			{
				return (y as RowItem).GetRowName();
			}
		}

		/// <summary>
		/// The column name is "Column" plus its index, for example "Column2". The header shows the
		/// list item's text, "&lt;blank&gt;" for empty text, or the column name when the index has
		/// no label.
		/// </summary>
		private class ColumnDescriptor : PropertyDescriptor
		{
			private readonly ChangeoverMatrix matrix;

			private readonly int columnIndex;

			public ColumnDescriptor(ChangeoverMatrix y, int z)
				: base(GetColumnName(y, z), new Attribute[] { new DisplayNameAttribute(GetColumnDisplayName(y, z)) })
			{
				this.matrix = y;
				this.columnIndex = z;
			}

			private static string GetColumnName(ChangeoverMatrix y, int z)
			{
				return "Column" + z;
			}

			public override Type ComponentType => typeof(RowItem);

			public override bool CanResetValue(object y)
			{
				return false;
			}

			public override void ResetValue(object y)
			{
			}

			public override bool IsReadOnly => false;

			public override Type PropertyType => typeof(double);

			public override bool ShouldSerializeValue(object y)
			{
				return false;
			}

			public override string Name => GetColumnName(this.matrix, this.columnIndex);

			public override string DisplayName => GetColumnDisplayName(this.matrix, this.columnIndex);

			public override object GetValue(object y)
			{
				return (y as RowItem).GetCellValue(this.columnIndex);
			}

			public override void SetValue(object y, object z)
			{
				RowItem obj = y as RowItem;
				double result;
				// Double values are stored as given. Anything else is parsed from its text with
				// the current culture, and a failed parse leaves result at 0, so "abc" stores 0.
				if (z is double)
				{
					result = (double)z;
				}
				else
				{
					double.TryParse(z.ToString(), out result);
				}
				obj.SetCellValue(this.columnIndex, result);
			}

			private static string GetColumnDisplayName(ChangeoverMatrix y, int z)
			{
				return y.GetRowLabel(z) ?? GetColumnName(y, z);
			}
		}

		/// <summary>
		/// A row keeps no index. Each call finds its position with IndexOf in the matrix's current
		/// row list, so rows stay correct after inserts and deletes but each lookup scans the list.
		/// </summary>
		public class RowItem : INotifyPropertyChanged
		{
			private readonly ChangeoverMatrix matrix;

			public string GetRowName()
			{
				int index = this.matrix.GetRowList().IndexOf(this);
				return this.matrix.GetRowLabel(index);
			}

			public double GetCellValue(int y)
			{
				int index = this.matrix.GetRowList().IndexOf(this);
				return this.matrix.GetMatrixValue(index, y);
			}

			public void SetCellValue(int y, double z)
			{
				int num = this.matrix.GetRowList().IndexOf(this);
				this.matrix.SetMatrixValue(num, y, z);
				// The event's property name is the list item text at column y, from the first
				// property of that list row, not the "ColumnN" descriptor name.
				if (this.PropertyChanged != null)
				{
					string value = this.matrix.StringList.Rows[y].Properties[0].Value;
					this.PropertyChanged(this, new PropertyChangedEventArgs(value));
				}
			}

			public RowItem(ChangeoverMatrix y)
			{
				this.matrix = y;
			}

			public event PropertyChangedEventHandler PropertyChanged;
		}
	}

	/// <summary>
	/// Carries state across the XmlFormatter callbacks of one ReadXml call. Attributes come first,
	/// and by the time the body starts the list has been linked, so rowNames can be captured.
	/// </summary>
	private sealed class XmlReadContext
	{
		public ChangeoverMatrix owner;

		public global::Xml.XmlReadContext mode;

		public XmlReader reader;

		public string[] rowNames;

		public Action<string> descriptionSetter;

		public XmlFormatter.ReadAttributesHandler changeoverReader;

		internal void ReadAttributes(XmlReader y)
		{
			string attribute = y.GetAttribute("Name");
			// A name is applied only when present and different ignoring case. When pasting into
			// an owner, a unique name derived from it is used so the copy does not clash with the
			// original.
			if (!string.IsNullOrEmpty(attribute) && !StringExtensions.IsSameIgnoreCaseAlt(this.owner.Name, attribute))
			{
				if (this.mode.GetImportMode() == global::Xml.XmlReadContext.ImportMode.Paste && this.owner.GetOwner() != null)
				{
					this.owner.Name = this.owner.GetOwner().GetUniqueName(attribute, false);
				}
				else
				{
					this.owner.Name = attribute;
				}
			}
			XmlFormatter.ReadBoolAttribute(this.reader, "Description", this.descriptionSetter ?? (this.descriptionSetter = this.SetDescription));
			string attribute2 = y.GetAttribute("List");
			if (!string.IsNullOrEmpty(attribute2))
			{
				this.owner.StringListName = attribute2;
			}
			string attribute3 = y.GetAttribute("TimeUnits");
			if (!string.IsNullOrEmpty(attribute3))
			{
				this.owner.SetTimeUnit(ComponentExtensions.UnitConversions.FindUnitId(UnitType.Time, attribute3, false));
			}
		}

		internal void SetDescription(string y)
		{
			this.owner.Description = y;
		}

		internal IDisposable BeginMatrix(XmlReader y)
		{
			// Captures the item texts used to map From/To names to indices. This stays null when
			// no list is linked, and the null return means there is no scope to end.
			if (this.owner.GetStringList() != null)
			{
				this.rowNames = this.owner.GetStringList().GetItemValues();
			}
			return null;
		}

		internal bool ReadChangeover(XmlReader y)
		{
			return XmlFormatter.ReadSimpleElement(y, "Changeover", this.changeoverReader ?? (this.changeoverReader = this.ReadChangeoverEntry), null);
		}

		internal void ReadChangeoverEntry(XmlReader y)
		{
			// A missing From or To attribute means index 0. Names are matched with Array.IndexOf,
			// which is case-sensitive with the first match winning, unlike FindIndices, which
			// ignores case and takes the last match.
			ChangeoverEntryContext entry = new ChangeoverEntryContext();
			entry.readContext = this;
			string attribute = y.GetAttribute("From");
			entry.fromIndex = 0;
			if (!string.IsNullOrEmpty(attribute))
			{
				entry.fromIndex = Array.IndexOf(this.rowNames, attribute);
			}
			string attribute2 = y.GetAttribute("To");
			entry.toIndex = 0;
			if (!string.IsNullOrEmpty(attribute2))
			{
				entry.toIndex = Array.IndexOf(this.rowNames, attribute2);
			}
			XmlFormatter.ReadBoolAttribute(this.reader, "Value", (Action<double>)entry.StoreValue);
		}
	}

	/// <summary>
	/// Per-cell state for one Changeover element. StoreValue writes straight into the value store,
	/// so loading raises no change notifications.
	/// </summary>
	private sealed class ChangeoverEntryContext
	{
		public int fromIndex;

		public int toIndex;

		public XmlReadContext readContext;

		internal void StoreValue(double y)
		{
			this.readContext.owner.values.SetItem(this.fromIndex, this.toIndex, y);
		}
	}

	/// <summary>
	/// Used as a search key by identity; its text plays no part in matching.
	/// </summary>
	private static readonly object SearchKeyListName = "ListName";

	private readonly Storage.ObjectDefinition owner;

	private string name;

	private string description;

	private string stringListName;

	/// <summary>
	/// The resolved list, or null; changed only through SetStringList.
	/// </summary>
	private ObjectList stringList;

	/// <summary>
	/// The time unit id of the stored numbers. It defaults to 0, which WriteXml omits.
	/// </summary>
	private int timeUnit;

	private RowBindingList rowList;

	private readonly ChangeoverValues values = new ChangeoverValues();

	public Storage.ObjectDefinition GetOwner()
	{
		return this.owner;
	}

	internal ObjectList GetStringList()
	{
		return this.stringList;
	}

	private void SetStringList(ObjectList y)
	{
		this.stringList = y;
	}

	private string[] GetStringListNames()
	{
		// Empty when there is no owner. Otherwise it holds the instance names of the owner's
		// ListType 0 lists, sorted.
		List<string> list = new List<string>();
		if (this.GetOwner() != null)
		{
			foreach (ObjectList item in this.GetOwner().GetProcessHelper())
			{
				if (item.ListType == 0)
				{
					list.Add(item.InstanceName);
				}
			}
		}
		list.Sort();
		return list.ToArray();
	}

	private string GetStringListError()
	{
		// An error exists only when a name is stored but nothing resolved. An empty name, or
		// "null" in any case, means the matrix is intentionally unlinked. For example, an
		// unresolved "Products" produces the formatted message naming "Products".
		if (this.GetStringList() == null && !string.IsNullOrEmpty(this.stringListName) && !StringExtensions.IsSameIgnoreCase(this.stringListName, "null"))
		{
			return string.Format(ResourceStrings.ErrorChangeoverMatrixInvalidOrUndefinedStringList(), this.stringListName);
		}
		return null;
	}

	private int GetRowCount()
	{
		if (this.GetStringList() == null)
		{
			return 0;
		}
		return this.GetStringList().ListData.Count;
	}

	private string[] GetRowNames()
	{
		// Null both when no list is linked and when the linked list is empty.
		if (this.GetRowCount() == 0)
		{
			return null;
		}
		return this.GetStringList().GetItemValues();
	}

	public string GetRowLabel(int y)
	{
		// Returns null when there are no rows or the index is out of range, and "<blank>" for
		// empty item text. For items ["X",""], label 1 is "<blank>" and label 2 is null.
		string[] array = this.GetRowNames();
		if (array == null)
		{
			return null;
		}
		if (y < 0 || y > array.Length - 1)
		{
			return null;
		}
		if (!string.IsNullOrEmpty(array[y]))
		{
			return array[y];
		}
		return "<blank>";
	}

	public int GetTimeUnit()
	{
		return this.timeUnit;
	}

	public void SetTimeUnit(int y)
	{
		this.timeUnit = y;
	}

	private void SetRowList(RowBindingList y)
	{
		// The previous list is disposed only when a different instance replaces it, so re-setting
		// the same one keeps its event subscription.
		if ((object)this.rowList != y)
		{
			if (this.rowList != null)
			{
				this.rowList.Dispose();
			}
			this.rowList = y;
		}
	}

	private void RaisePropertyChanged(string y)
	{
		// Every property setter that reports a change also flags the owner's changeover matrices
		// as changed.
		this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(y));
		this.GetOwner()?.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.ChangeoverMatrices);
	}

	public void WriteXml(XmlWriter y)
	{
		// Writes the list name only when non-empty and the time unit only when it is not 0. Then,
		// when a list is linked, it writes a full n×n set of Changeover elements keyed by item
		// text, with invariant-culture values; two items give four elements.
		y.WriteStartElement("ChangeoverMatrix");
		XmlFormatter.WriteAttribute(y, "Name", this.Name);
		XmlFormatter.WriteAttributeIfNotEmpty(y, "Description", this.Description);
		if (!string.IsNullOrEmpty(this.StringListName))
		{
			XmlFormatter.WriteAttribute(y, "List", this.StringListName);
		}
		if (this.GetTimeUnit() != 0)
		{
			XmlFormatter.WriteAttribute(y, "TimeUnits", ComponentExtensions.UnitConversions.UnitName(UnitType.Time, this.GetTimeUnit()));
		}
		if (this.GetStringList() != null)
		{
			string[] array = this.GetStringList().GetItemValues();
			for (int i = 0; i < array.Length; i++)
			{
				for (int j = 0; j < array.Length; j++)
				{
					y.WriteStartElement("Changeover");
					XmlFormatter.WriteAttribute(y, "From", array[i]);
					XmlFormatter.WriteAttribute(y, "To", array[j]);
					XmlFormatter.WriteAttribute(y, "Value", this.values.GetItem(i, j).ToString(CultureInfo.InvariantCulture));
					y.WriteEndElement();
				}
			}
		}
		y.WriteEndElement();
	}

	public void ReadXml(XmlReader y, global::Xml.XmlReadContext z)
	{
		// Each call gets a fresh context. Attributes are read first, then BeginMatrix, then one
		// ReadChangeover per child element.
		XmlReadContext context = new XmlReadContext();
		context.owner = this;
		context.mode = z;
		context.reader = y;
		context.rowNames = null;
		XmlFormatter.ReadElementWithoutEmptyBody(context.reader, "ChangeoverMatrix", context.ReadAttributes, context.BeginMatrix, context.ReadChangeover, null);
	}

	public static ChangeoverMatrix ReadChangeoverMatrix(XmlReader y, global::Xml.XmlReadContext z, Storage.ObjectDefinition aa)
	{
		// Acts only when the reader sits on a ChangeoverMatrix element. The new matrix comes from
		// the owner's AddPlacement and is then filled from the XML. Otherwise it returns null
		// without reading.
		if (y.Name == "ChangeoverMatrix")
		{
			ChangeoverMatrix y2 = aa.AddPlacement();
			y2.ReadXml(y, z);
			return y2;
		}
		return null;
	}
}
