/*
 * Keeps an ordered list of PropertyRow name/value pairs that belongs to a
 * Storage.ObjectDefinition. The list serves the property grid, comparisons between collections,
 * merges and table export. Rows are found by name with linear scans, and the merge and update
 * methods build dictionaries that throw if this collection holds duplicate names. AddNew, Insert,
 * Remove and Swap raise row events, and AddNew and CellValue changes mark the owner dirty. Direct
 * list operations such as ClearRows, AddRange and the merges raise no row events. Names offered
 * for new rows come from the property group definition returned by the constructor's getter.
 */
#pragma warning disable IDE0001
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Localization;
using PropertyGrid2;
namespace Properties2
{
	internal partial class PropertyRowCollection: IGridObjectCollection, System.Collections.Generic.IEnumerable<IGridObject>, System.Collections.IEnumerable, GalteZa.IElementReferenceInitialValuesCollection, GalteZa.INamedDorvetecCollection<GalteZa.IProperty>, GalteZa.IDorvetecCollection<GalteZa.IProperty>, System.Collections.Generic.IEnumerable<GalteZa.IProperty>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IProperty>, GalteZa.IMutableDorvetecCollection<GalteZa.IProperty>
	{
		/// <summary>
		/// The old value is this collection's value and the new value is the compared collection's
		/// value, as FindFirstDifference fills them.
		/// </summary>
		public struct PropertyDifference
		{
			private readonly string nameField;
			private readonly string aValueField;
			private readonly string bValueField;
			public PropertyDifference(string name, string aValue, string bValue)
			{
				nameField = name;
				aValueField = aValue;
				bValueField = bValue;
			}
			[System.Runtime.CompilerServices.SpecialName]
			public readonly string GetName() => nameField;
			[System.Runtime.CompilerServices.SpecialName]
			public readonly string GetOldValue() => aValueField;
			[System.Runtime.CompilerServices.SpecialName]
			public readonly string GetNewValue() => bValueField;
		}
		/// <summary>
		/// List order is the display order. The indexes passed to Insert and Swap and reported in
		/// row events refer to positions in this list.
		/// </summary>
		private List<PropertyRow> _list = new List<PropertyRow>();
		private readonly bool anyObjectAllowed;
		private readonly Func<Bindings.ContextFlags> propertyGroupDefinitionGetter;
		private readonly System.Func<string> parentName;
		private Storage.ObjectDefinition eprocess;
		public event System.EventHandler CollectionNameChanged;
		public event System.EventHandler Deleted;
		public event System.EventHandler<RowInsertedEventArgs> RowInserted;
		public event System.EventHandler<RowRemovedEventArgs> RowRemoved;
		public event System.EventHandler<RowsSwappedEventArgs> RowsSwapped;
		[System.Runtime.CompilerServices.SpecialName]
		protected List<PropertyRow> GetRows()
		{
			return _list;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public IEnumerable<PropertyRow> GetRowsView()
		{
			return GetRows();
		}
		public void ClearRows()
		{
			GetRows().Clear();
		}
		public bool HasDifferences(PropertyRowCollection collectionB)
		{
			// Join pairs only rows whose names appear in both collections, so names present on one
			// side are ignored. For example, A {x=1, y=2} against B {x=1, y=3, z=0} compares x and
			// y, traces "y: 2 != 3" and returns true.
			foreach (var nameValueA in GetRowsView().OrderBy(p => p.GetName()).Join(collectionB.GetRowsView().OrderBy(p => p.GetName()), p => p.GetName(), p => p.GetName(), (p1, p2) => new {ValuesNotEqual = (p1.CellValue != p2.CellValue), Name = p1.GetName(), ValueA = p1.CellValue, ValueB = p2.CellValue}))
			{
				if (nameValueA.ValuesNotEqual)
				{
					Trace.WriteLine((nameValueA.Name + ": " + nameValueA.ValueA) + " != " + nameValueA.ValueB);
					return true;
				}
			}
			return false;
		}
		/// <summary>Return the first inequality of values from like named properties, or null if none.</summary>
		public PropertyDifference? FindFirstDifference(PropertyRowCollection collectionB)
		{
			var dictB = new Dictionary<string, PropertyRow>();
			foreach (PropertyRow p in collectionB.GetRowsView())
			{
				// If B holds a name twice, its last row wins. Differences are reported in this
				// collection's row order.
				dictB[p.GetName()] = p;
			}
			foreach (PropertyRow p in GetRows())
			{
				if (dictB.TryGetValue(p.GetName(), out PropertyRow pB) && (p.CellValue != pB.CellValue))
				{
					return new PropertyDifference(p.GetName(), p.CellValue, pB.CellValue);
				}
			}
			return null;
		}
		/// <summary>Copy items in collectionB that aren't already present in this collection into this collection.</summary>
		///<remarks>Note that if this collection's property is marked as Required, this can still be a blank, null value, possibly causing errors.</remarks>
		public void MergeMissingRows(PropertyRowCollection collectionB)
		{
			// ToDictionary throws ArgumentException if this collection holds a name twice, so
			// names must be unique here.
			var dictA = GetRows().ToDictionary(p => p.GetName());
			foreach (PropertyRow pB in collectionB.GetRowsView())
			{
				if (!dictA.ContainsKey(pB.GetName()))
				{
					var newProperty = new PropertyRow(this);
					// The row is added directly, so no RowInserted is raised. The CellValue setter
					// below still marks the owner dirty.
					GetRows().Add(newProperty);
					newProperty.SetName(pB.GetName());
					newProperty.CellValue = pB.CellValue;
					// Recording the new row means a name that appears twice in B is added only
					// once, with the first row's value.
					dictA[newProperty.GetName()] = newProperty;
				}
			}
		}
		/// <summary>Copy corresponding items in collectionB to collection A.  Skip items in collectionB that don't match those in A.  Creates no new items in A.</summary>
		public void UpdateValues(IEnumerable<PropertyRow> iterB)
		{
			var dictA = GetRows().ToDictionary(p => p.GetName());
			foreach (PropertyRow pB in iterB)
			{
				if (dictA.TryGetValue(pB.GetName(), out PropertyRow pA))
				{
					// Each matched row goes through the CellValue setter and marks the owner
					// dirty. If iterB repeats a name, its last value wins.
					pA.CellValue = pB.CellValue;
				}
			}
		}
		public void AddRange(PropertyRow[] range)
		{
			GetRows().AddRange(range);
		}
		public PropertyRowCollection(Storage.ObjectDefinition process, bool allowAnyObject, Func<Bindings.ContextFlags> propertyGroupDefinitionGetter, System.Func<string> parentName = null)
		{
			eprocess = process;
			anyObjectAllowed = allowAnyObject;
			this.propertyGroupDefinitionGetter = propertyGroupDefinitionGetter;
			this.parentName = parentName;
		}
		internal bool ContainsName(string name)
		{
			foreach (PropertyRow p in GetRows())
			{
				if (p.GetName() == name)
				{
					return true;
				}
			}
			return false;
		}
		internal Storage.ObjectDefinition Owner
		{
			get
			{
				return eprocess;
			}
			private set
			{
				eprocess = value;
			}
		}
		/// <summary>
		/// Return the value associated with the specified key, which for this dictionary is the property name.  If there's no
		/// property by that name, return null.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public string GetValueByName(string key)
		{
			// Returns the first exact match. Null means no such row, which callers can tell apart
			// from a row whose value is empty.
			PropertyRow p = GetRows().FirstOrDefault(e => e.GetName() == key);
			if (p != null)
			{
				return p.CellValue ;
			}
			else
			{
				return null;
			}
		}
		/// <summary>Set the associated value in this collection corresponding to the key, which is the property name.</summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void SetValueByName(string key, string value)
		{
			PropertyRow p = GetRows().FirstOrDefault(e => e.GetName() == key);
			if (p== null)
			{
				// AddNew raises RowInserted and marks the owner dirty, and setting the value below
				// marks it dirty again.
				p = (this.AddNew()) as PropertyRow;
				p.SetName(key);
			}
			p.CellValue = value;
		}
		/// <summary>
		/// Return the names of the defined properties that are not yet used in this collection.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal IEnumerable<string> GetAvailableNames()
		{
			// Without a getter there is no definition to draw from, so no names are suggested.
			if (propertyGroupDefinitionGetter == null)
			{
				return Enumerable.Empty<string>();
			}
			Bindings.ContextFlags propertyGroupDefinition = propertyGroupDefinitionGetter();
			IEnumerable<PropertyDefinition> propertyDefinitions = propertyGroupDefinition?.GetProperties();
			var propertyNames = from pd in propertyDefinitions where pd.IsVisibleIn(propertyGroupDefinition) && !(pd is ModelElements.RepeatingPropertyDefinition) select pd.Name;
			var orderedPropertyNames = propertyNames.OrderBy(s => s);
			IEnumerable<string> combinedList;
			if (anyObjectAllowed)
			{
				// Each visible repeating definition contributes its own name plus "Name.Sub" for
				// each sub-definition. These names are sorted separately and appended after the
				// plain names. For example, plain A and B plus repeating L with sub X give A, B,
				// L, L.X.
				var moreNames = from lpd in propertyDefinitions.OfType<ModelElements.RepeatingPropertyDefinition>() where (lpd.IsVisibleIn(propertyGroupDefinition)) from colName in Enumerable.Repeat(lpd.Name, 1).Concat(lpd.Definitions.Select(listPd => lpd.Name + "." + listPd.Name)) select colName;
				var orderedMoreNames = moreNames.OrderBy(s => s);
				combinedList = Enumerable.Concat(orderedPropertyNames, orderedMoreNames);
			}
			else
			{
				combinedList = orderedPropertyNames;
			}
			var orgPropertyNames = (from p in GetRowsView() where !string.IsNullOrWhiteSpace(p.GetName()) select p.GetName());
			// Except is deferred and also drops duplicates, so the used names are read when the
			// result is enumerated. Continuing the example, a row named B leaves A, L, L.X.
			var combinedNames = combinedList.Except(orgPropertyNames);
			return combinedNames;
		}
		/// <summary>
		/// This function adds the properties in this collection to the specified property table.
		/// </summary>
		public void ExportRows(Bindings.TableRow propTable, Bindings.TableRow.ContextReason tableType)
		{
			// Rows with blank names are not exported.
			foreach (PropertyRow p in System.Linq.Enumerable.Where(GetRowsView(), p => !string.IsNullOrWhiteSpace(p.GetName())))
			{
				propTable.ApplyInitialPropertyValue(p, null, tableType);
			}
		}
		internal void CopyRowsTo(PropertyRowCollection propertiesCollection)
		{
			// The target is cleared without RowRemoved events. Each copied row then goes through
			// SetValueByName and AddNew, so RowInserted fires once per row and the target's owner
			// is marked dirty. Repeated source names collapse into one row holding the last value.
			propertiesCollection.GetRows().Clear();
			foreach (PropertyRow p in GetRows().Where(p => !string.IsNullOrWhiteSpace(p.GetName())))
			{
				propertiesCollection.SetValueByName(p.GetName(), p.CellValue);
			}
		}
		public IGridObject AddNew()
		{
			var p = new PropertyRow(this);
			GetRows().Add(p);
			if (Owner != null)
			{
				Owner.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.Dirty);
			}
			// The reported index is the appended row's position, which is Count - 1 after the add.
			RowInserted?.Invoke(this, new RowInsertedEventArgs(p, _list.Count - 1));
			return p;
		}
		/// <summary>
		/// Unlike AddNew, this does not mark the owner dirty, and it always returns null.
		/// </summary>
		public object Insert(int index, IGridObject row, object parameter)
		{
			GetRows().Insert(index, row as PropertyRow);
			RowInserted?.Invoke(this, new RowInsertedEventArgs(row, index));
			return null;
		}
		public object Remove(IGridObject row, object parameter)
		{
			// RowRemoved is raised whether or not the row was in the list.
			GetRows().Remove(row as PropertyRow);
			RowRemoved?.Invoke(this, new RowRemovedEventArgs(row));
			return null;
		}
		public void Swap(int index1, int index2)
		{
			var prop = _list[index1];
			_list[index1] = _list[index2];
			_list[index2] = prop;
			RowsSwapped?.Invoke(this, new RowsSwappedEventArgs(index1, index2));
		}
		public int Count
		{
			get
			{
				return GetRows().Count;
			}
		}
		public string CollectionNameFormat
		{
			get
			{
				if (parentName != null)
				{
					// parentName is invoked on every read. The trailing " {0}" is left for the
					// caller to fill with its own string.Format.
					return string.Format(ResourceStrings.InitialPropertyValuesWithParentCollectionName(), parentName?.Invoke()) + " {0}";
				}
				return ResourceStrings.InitialPropertyValuesCollectionName() + " {0}";
			}
		}
		public void RaiseCollectionNameChanged()
		{
			CollectionNameChanged?.Invoke(this, EventArgs.Empty);
		}
		public IGridObject this[int index]
		{
			get
			{
				return GetRows()[index];
			}
		}
		public void FinishEdits()
		{
		}
		public bool CanAdd
		{
			get
			{
				return true;
			}
		}
		public bool CanRemove
		{
			get
			{
				return true;
			}
		}
		public object KeyObject
		{
			get
			{
				// The collection itself serves as its key.
				return this;
			}
		}
		public void RaiseDeleted()
		{
			Deleted?.Invoke(this, EventArgs.Empty);
		}
		public IEnumerator<IGridObject> GetEnumerator()
		{
			return ((IEnumerable<IGridObject>)GetRows()).GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetRows().GetEnumerator();
		}
	}
}
