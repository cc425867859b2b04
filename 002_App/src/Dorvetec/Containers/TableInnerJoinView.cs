/*
 * Presents a table's row list to data-binding consumers as a bindable, typed list, adding
 * placeholder rows and extra columns reached by following key relations to other tables. Most list
 * and binding members forward to the wrapped inner list. GetItemProperties takes the inner list's
 * columns, keeps those allowed for the view's format, and swaps several kinds for replacement
 * descriptors. It then appends prefixed columns found by walking the relation graph from the root
 * table. When read, each joined column follows its stored relation path row by row to the target
 * row. Child-list columns return a nested view that keeps the parent's format.
 */
using Bindings;
using Definitions;
using Descriptors;
using ModelElements;
using Properties2;
using Tables;
using ValueProviders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Dorvetec.Containers
{
	/// <summary>
	/// Wraps an IBindingList; the row-count and state-value delegates must be assigned before
	/// binding for placeholder rows and state-based joins to appear.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal class TableInnerJoinView : IBindingList, IList, ITypedList
	{
		/// <summary>
		/// Null for the parameterless and nested-list constructors, so those views only get joined
		/// columns through a foreign-key list accessor.
		/// </summary>
		readonly BoundTable _table;
		readonly StatisticsFormat _type;
		readonly IBindingList _innerList;

		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public TableInnerJoinView() : this((IBindingList)null, StatisticsFormat.Format0)
		{

		}

		/// <summary>
		/// Used when no row list is available, so every member can forward to _innerList without
		/// null checks; this one instance is shared by all such views.
		/// </summary>
		static readonly BindingList<object> EMPTY_LIST = new BindingList<object>();

		/// <summary>
		/// Rows is cast to IBindingList here; a null Rows falls back to the empty list.
		/// </summary>
		public TableInnerJoinView(BoundTable table, StatisticsFormat type)
		{
			_table = table;
			_type = type;
			_innerList = (IBindingList)_table.GetTableInfo().Rows ?? EMPTY_LIST;
		}

		/// <summary>
		/// Used for child lists reached through a foreign-key column; no bound table is stored.
		/// </summary>
		private TableInnerJoinView(IBindingList innerList, StatisticsFormat type)
		{
			_table = null;
			_type = type;
			_innerList = innerList ?? EMPTY_LIST;
		}

		public void AddIndex(PropertyDescriptor property)
		{
			_innerList.AddIndex(property);
		}

		public object AddNew()
		{
			return _innerList.AddNew();
		}

		public bool AllowEdit => _innerList.AllowEdit;

		public bool AllowNew => _innerList.AllowNew;

		public bool AllowRemove => _innerList.AllowRemove;

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			_innerList.ApplySort(property, direction);
		}

		public int Find(PropertyDescriptor property, object key)
		{
			return _innerList.Find(property, key);
		}

		public bool IsSorted => _innerList.IsSorted;

		/// <summary>
		/// Handlers are attached to the inner list, so its change events reach subscribers
		/// directly, with this view not as sender.
		/// </summary>
		public event ListChangedEventHandler ListChanged
		{
			add { _innerList.ListChanged += value; }
			remove { _innerList.ListChanged -= value; }
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
			_innerList.RemoveIndex(property);
		}

		public void RemoveSort()
		{
			_innerList.RemoveSort();
		}

		public ListSortDirection SortDirection => _innerList.SortDirection;

		public PropertyDescriptor SortProperty => _innerList.SortProperty;

		public bool SupportsChangeNotification => _innerList.SupportsChangeNotification;

		public bool SupportsSearching => _innerList.SupportsSearching;

		public bool SupportsSorting => _innerList.SupportsSorting;

		public int Add(object value)
		{
			return _innerList.Add(value);
		}

		public void Clear()
		{
			_innerList.Clear();
		}

		public bool Contains(object value)
		{
			return _innerList.Contains(value);
		}

		public int IndexOf(object value)
		{
			return _innerList.IndexOf(value);
		}

		public void Insert(int index, object value)
		{
			_innerList.Insert(index, value);
		}

		public bool IsFixedSize => _innerList.IsFixedSize;

		public bool IsReadOnly => _innerList.IsReadOnly;

		public void Remove(object value)
		{
			_innerList.Remove(value);
		}

		public void RemoveAt(int index)
		{
			_innerList.RemoveAt(index);
		}

		// Proxy object for deferred state generation for dashboards to enable new rows.
		internal class GetStateValueProxyObject
		{
			/// <summary>
			/// Stands in for a row index at or past the inner list's count but below
			/// GetStateRowsCount, so bound grids can show rows whose values come only from
			/// GetStateValueFunc.
			/// </summary>
			public GetStateValueProxyObject(int row)
			{
				Row = row;
			}

			public int Row { get; }
		}

		public object this[int index]
		{
			get
			{
				// Example: 3 inner rows and GetStateRowsCount returning 5 give proxies for indices
				// 3 and 4; other indices, including out-of-range ones, go to the inner list.
				if(GetStateRowsCount != null && index >= _innerList.Count && index < GetStateRowsCount())
				{
					return new GetStateValueProxyObject(index);
				}
				return _innerList[index];
			}
			set
			{
				_innerList[index] = value;
			}
		}

		public void CopyTo(Array array, int index)
		{
			_innerList.CopyTo(array, index);
		}

		/// <summary>
		/// The larger of the inner count and the state row count; with no delegate set this is just
		/// the inner count.
		/// </summary>
		public virtual int Count => Math.Max(_innerList.Count, GetStateRowsCount?.Invoke() ?? 0);

		public bool IsSynchronized => _innerList.IsSynchronized;

		public object SyncRoot => _innerList.SyncRoot;

		/// <summary>
		/// The state row count is read once before enumeration starts; inner rows come first, then
		/// proxies numbered from the inner row count upward.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			int getStateRowsCount = GetStateRowsCount?.Invoke() ?? 0;

			int rowIndex = 0;
			foreach (var i in _innerList)
			{
				yield return i;
				++rowIndex;
			}

			while (rowIndex < getStateRowsCount)
			{
				yield return new GetStateValueProxyObject(rowIndex++);
			}
		}

		/// <summary>
		/// Row and table-list descriptors are always kept; other columns are kept only if their
		/// descriptor kind is on the list for this view's format, and any other format keeps none
		/// of them.
		/// </summary>
		private bool IsValidTableColumnForDashboard(PropertyDescriptor propDesc)
		{
			if (propDesc is RowPropertyDescriptor || propDesc is TableListDescriptor) return true;

			switch (_type)
			{
				case StatisticsFormat.Format0:
					return propDesc is DefaultValueDescriptor || propDesc is DefaultViewDescriptor || propDesc is DoubleValueColumn || propDesc is StringValueColumn || propDesc is DerivedDoubleColumn || propDesc is PercentColumn;
				case StatisticsFormat.Format1:
					return propDesc is PlanValueDescriptor || propDesc is PlanSuffixedViewDescriptor || propDesc is FormattedDoubleColumn || propDesc is FormattedStringColumn || propDesc is DerivedDoubleColumn || propDesc is PercentColumn;
				default:
					return false;
			}
		}

		/// <summary>
		/// Passed into replacement plan-value descriptors and joined descriptors; takes a row index
		/// and a state definition.
		/// </summary>
		public Func<int, StateVariableDefinition, object> GetStateValueFunc { get; set; }
		public Func<int> GetStateRowsCount { get; set; }

		/// <summary>
		/// With no accessors, the inner list's own columns are the base set. When the last accessor
		/// is a foreign-key list descriptor, the child list's columns are used, with the child
		/// table as join root. Any other accessor leaves the result null, which returns an empty
		/// collection.
		/// </summary>
		public virtual PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			PropertyDescriptorCollection result = null;
			BoundTable[] excludeList = null;

			var rootTableMetadata = _table;

			if (listAccessors != null && listAccessors.Length > 0)
			{
				// Handle the FK direction case
				TableInnerJoinViewForeignKeyListPropertyDescriptor listPropertyDescriptor = listAccessors[listAccessors.Length - 1] as TableInnerJoinViewForeignKeyListPropertyDescriptor;
				if (listPropertyDescriptor != null)
				{
					ChildListDescriptor foreignKey = listPropertyDescriptor.Inner;
					result = foreignKey.GetChildProperties();
					// Joins are then computed from the child table instead of this view's table.
					rootTableMetadata = foreignKey.Table;
					if (_table != null)
					{
						// Tables already on the accessor chain, plus this view's table, are
						// excluded so joined columns do not lead back along the path just
						// followed.
						var listOfTables = new List<BoundTable>() { _table };
						for (int i = 0; i < listAccessors.Length - 1; i++)
						{
							TableInnerJoinViewForeignKeyListPropertyDescriptor listAccessor = listAccessors[i] as TableInnerJoinViewForeignKeyListPropertyDescriptor;
							listOfTables.Add(listAccessor.Inner.Table);
						}
						excludeList = listOfTables.ToArray();
					}
				}
			}
			else
			{
				var typedList = _innerList as ITypedList;
				if (typedList != null)
					result = typedList.GetItemProperties(listAccessors);
			}

			if (result == null)
			{
				return new PropertyDescriptorCollection(null);
			}
			else
			{
				// Runs backwards so RemoveAt does not shift indices still to be visited.
				for (int i = result.Count - 1; i >= 0; i--)
				{
					if (!IsValidTableColumnForDashboard(result[i]))
					{
						result.RemoveAt(i);
					}
				}

				// Each replacement is inserted at the same index, so column order is preserved;
				// later checks in the same pass read the newly inserted descriptor.
				for (int i = 0; i < result.Count; ++i)
				{
					if (result[i] is PlanValueDescriptor planDesc)
					{
						result.RemoveAt(i);
						// Plan values are then read through GetStateValueFunc instead of the
						// original descriptor.
						result.Insert(i, new FunctionValueDescriptor(planDesc, GetStateValueFunc));
					}
					if (result[i] is PlanSuffixedViewDescriptor suffixedDesc)
					{
						result.RemoveAt(i);
						result.Insert(i, new PlanViewDescriptor(suffixedDesc.GetIndexProperty()));
					}
					if (result[i] is ChildListDescriptor fkDesc)
					{
						result.RemoveAt(i);
						// Wrapping the child list lets GetValue return a nested
						// TableInnerJoinView, and lets a later GetItemProperties call recognise
						// the accessor.
						result.Insert(i, new TableInnerJoinViewForeignKeyListPropertyDescriptor(fkDesc, this));
					}
					if (result[i] is DoubleValueColumn doubleDesc)
					{
						result.RemoveAt(i);
						result.Insert(i, new NamedDoubleColumn(doubleDesc));
					}
					if (result[i] is StringValueColumn stringDesc)
					{
						result.RemoveAt(i);
						result.Insert(i, new StringValueColumnCopy(stringDesc));
					}
					if (result[i] is FormattedDoubleColumn formattedDoubleDesc)
					{
						result.RemoveAt(i);
						result.Insert(i, new FormattedDoubleColumnCopy(formattedDoubleDesc));
					}
					if (result[i] is FormattedStringColumn formattedStringDesc)
					{
						result.RemoveAt(i);
						result.Insert(i, new FormattedStringColumnCopy(formattedStringDesc));
					}
					if (result[i] is DerivedDoubleColumn derivedDesc)
					{
						result.RemoveAt(i);
						result.Insert(i, new DerivedDoubleColumnCopy(derivedDesc));
					}
					if (result[i] is PercentColumn percentDesc)
					{
						result.RemoveAt(i);
						result.Insert(i, new PercentColumnCopy(percentDesc));
					}
				}

				if (rootTableMetadata != null)
				{
					// calculated extra joined columns for the root table

					var innerPropsSource = GetInnerJoinProperties(rootTableMetadata, excludeList, listAccessors, _type, GetStateValueFunc);

					// Seeded with the root columns, so a joined column whose name matches an
					// existing one is dropped and the first occurrence wins.
					HashSet<string> existingPropertyNames = new HashSet<string>(
						result.Cast<PropertyDescriptor>().Select(pd => pd.Name),
						StringComparer.Ordinal); // exact, case-sensitive

					foreach (PropertyDescriptor innerProp in innerPropsSource)
					{
						if (existingPropertyNames.Add(innerProp.Name)) // true if not already present
						{
							result.Add(innerProp);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Uses the first format, with no exclusions, accessors or state delegate.
		/// </summary>
		public static IEnumerable<PropertyDescriptor> InnerJoinDescriptorsFor(BoundTable table)
		{
			return GetInnerJoinProperties(table, null, null, StatisticsFormat.Format0, null);
		}

		/// <summary>
		/// Depth-first walk that records every path of relations from the root to each reachable
		/// table, one list entry per path. A table is always recorded, but the walk continues
		/// through it only if it is not the root and no earlier step of the current path targets
		/// it. This ends cycles, but a table may still appear under several paths.
		/// </summary>
		private static void HarvestRelatedTablesCore<TTableRef, TRelation>(TTableRef t, List<Tuple<TTableRef, List<TRelation>>> relatedTableList, Func<TTableRef, IEnumerable<TRelation>> getRelationsFromTableFunc, Func<TRelation, TTableRef> getToTableRef, List<TRelation> incomingPath = null, TTableRef root = default(TTableRef))
		{
			foreach (TRelation fk in getRelationsFromTableFunc(t))
			{
				List<TRelation> lastPath = new List<TRelation>();
				if (incomingPath != null)
				{
					lastPath.AddRange(incomingPath);
				}
				lastPath.Add(fk);

				var refTable = getToTableRef(fk);
				if (refTable != null)
				{
					relatedTableList.Add(Tuple.Create(refTable, lastPath));
					// On the first level incomingPath is null and t is the root, so root is passed
					// down for deeper levels.
					bool onPath = EqualityComparer<TTableRef>.Default.Equals(refTable, incomingPath == null ? t : root) || (incomingPath != null && incomingPath.Any(r => EqualityComparer<TTableRef>.Default.Equals(getToTableRef(r), refTable)));
					if (!onPath)
						HarvestRelatedTablesCore(refTable, relatedTableList, getRelationsFromTableFunc, getToTableRef, lastPath, incomingPath == null ? t : root);
				}
			}
		}

		/// <summary>
		/// Collects all relation paths from the root, removes excluded target tables, and groups
		/// the paths by target table. It then asks generateReturnValue for the columns of each path
		/// under a name prefix. The prefix is the table name alone when the path is unambiguous,
		/// and grows with relation names only as far as needed to tell the paths apart.
		/// </summary>
		public static IEnumerable<TReturn> GetInnerJoinPropertiesCore<TReturn, TTableRef, TRelation>(TTableRef rootTable, TTableRef[] excludeInnerJoins, Func<TTableRef, List<TRelation>, string, IEnumerable<TReturn>> generateReturnValue, Func<TTableRef, IEnumerable<TRelation>> getRelationsFromTableFunc, Func<TRelation, TTableRef> getToTableRef, Func<TRelation, TTableRef> getFromTableRef, Func<TTableRef, string> getTableName, Func<TRelation, string> getRelationColName, Func<TTableRef, TTableRef, bool> areEqualTableRef)
		{
			var tblRelList = new List<Tuple<TTableRef, List<TRelation>>>();
			HarvestRelatedTablesCore(rootTable, tblRelList, getRelationsFromTableFunc, getToTableRef);

			if (excludeInnerJoins != null)
			{
				// Excluding a table removes every path that ends at it, but still-listed paths may
				// pass through it.
				tblRelList.RemoveAll(t => excludeInnerJoins.Contains(t.Item1));
			}

			var relatedTableLookup = tblRelList.GroupBy(t => t.Item1, t => t.Item2).ToDictionary(g => g.Key, g => g.ToList());
			foreach (var relatedTableInfo in relatedTableLookup)
			{
				var table = relatedTableInfo.Key;
				var paths = relatedTableInfo.Value;

				// If we have only one way to get to a table, simplify the prop names
				if (paths.Count == 1)
				{
					var firstFK = paths[0];
					// Example: a single path from the root to a table named Customer gives the
					// prefix "Customer.".
					foreach (var innerJoinedProp in generateReturnValue(table, firstFK, getTableName(table) + "."))
						yield return innerJoinedProp;
					continue;
				}

				// if we've more than one way to reach this table, include all extra props
				// if the table is only referenced once by any steps in this graph, only qualify it by the reference as if coming from the table it is directly referenced from. This shortens long chains of prop names.

				bool bMultipleRootTableReferences = paths.Count(p => p.Count == 1) > 1;

				// For the paths to this table, counts how many relations target each table. Each
				// path ends at this table, so its count is at least the number of paths, at least
				// 2 here.
				var incomingReferenceCountMap = paths.SelectMany(p => p).GroupBy(t => getToTableRef(t)).ToDictionary(g => g.Key, g => g.Count());

				// For each table reached by a first step, counts the distinct first relations from
				// the root that target it.
				var numberRootTableRefs = paths.Where(p => p.Count >= 1).Select(p => p[0]).Distinct().GroupBy(r => getToTableRef(r)).ToDictionary(g => g.Key, g => g.Count());

				foreach (var FKs in paths)
				{
					string sPrefix = null;
					if (FKs.Count == 1 && !bMultipleRootTableReferences)
					{
						sPrefix = getTableName(getToTableRef(FKs[0])) + ".";
					}
					else
					{
						int iFirstMulitpleRefIndex = 0;
						// Skips leading steps into tables reached only once. Because the last
						// step's target count is at least 2, the loop always stops at or before
						// the last step.
						while (iFirstMulitpleRefIndex < FKs.Count && incomingReferenceCountMap[getToTableRef(FKs[iFirstMulitpleRefIndex])] <= 1)
						{
							++iFirstMulitpleRefIndex;
						}
						System.Text.StringBuilder prefixBuilder = new System.Text.StringBuilder();
						for (int i = iFirstMulitpleRefIndex; i < FKs.Count; ++i)
						{
							var fk = FKs[i];
							bool bStartWithRootTableRel = areEqualTableRef(getFromTableRef(fk), rootTable);
							if (!bStartWithRootTableRel)
							{
								prefixBuilder.Append(getTableName(getFromTableRef(fk)) + ".");
							}

							int iRootTableLastPathRefs;
							// A relation name is added for steps not starting at the root, when
							// the root has several direct relations here, or when several distinct
							// root relations target the same table. Example: root relations ShipTo
							// and BillTo both to Address give "ShipTo.Address." and
							// "BillTo.Address.".
							if (!bStartWithRootTableRel || bMultipleRootTableReferences || (bStartWithRootTableRel && numberRootTableRefs.TryGetValue(getToTableRef(fk), out iRootTableLastPathRefs) && iRootTableLastPathRefs > 1))
							{
								var sRelName = getRelationColName(fk);
								if (!String.IsNullOrEmpty(sRelName))
								{
									prefixBuilder.Append(sRelName + ".");
								}
							}
						}
						// The prefix always ends with the name of the path's final table.
						prefixBuilder.Append(getTableName(getToTableRef(FKs[FKs.Count - 1])) + ".");
						sPrefix = prefixBuilder.ToString();

					}

					foreach (var innerJoinedProp in generateReturnValue(table, FKs, sPrefix))
						yield return innerJoinedProp;
				}
			}
		}

		/// <summary>
		/// One step in a join path. Equality uses the reference identity of both tables, the
		/// relation kind and the ordinal name; Definition itself is not compared.
		/// </summary>
		internal readonly struct JoinRelation : IEquatable<JoinRelation>
		{
			public JoinRelation(BoundTable from, BoundTable to, string name, object definition)
			{
				From = from;
				To = to;
				Name = name;
				Definition = definition;

				switch (definition)
				{
					// The kind follows the definition's runtime type, and GetRowFrom handles only
					// these two types.
					case TableKeyProperty: Kind = JoinRelationKind.Property; break;
					case TableIndexProperty: Kind = JoinRelationKind.State; break;
					default: Kind = JoinRelationKind.Other; break;
				}
			}

			public BoundTable From { get; }
			public BoundTable To { get; }
			public string Name { get; }
			public object Definition { get; }
			private enum JoinRelationKind : byte
			{
				Other = 0,
				Property = 1,
				State = 2,
			}
			private JoinRelationKind Kind { get; }

			public bool Equals(JoinRelation other)
				=> ReferenceEquals(From, other.From) && ReferenceEquals(To, other.To) && Kind == other.Kind && string.Equals(Name, other.Name, StringComparison.Ordinal);

			public override bool Equals(object obj) => obj is JoinRelation other && Equals(other);

			/// <summary>
			/// Uses identity hashes for the tables, matching the ReferenceEquals comparison in
			/// Equals; a null name hashes like an empty one.
			/// </summary>
			public override int GetHashCode()
			{
				// classic prime multiply-xor hash
				int h = 17;
				h = (h * 23) ^ RuntimeHelpers.GetHashCode(From);
				h = (h * 23) ^ RuntimeHelpers.GetHashCode(To);
				h = (h * 23) ^ (byte)Kind;
				h = (h * 23) ^ StringComparer.Ordinal.GetHashCode(Name ?? string.Empty);
				return h;
			}

			public static bool operator ==(JoinRelation left, JoinRelation right) => left.Equals(right);
			public static bool operator !=(JoinRelation left, JoinRelation right) => !left.Equals(right);
		}

		/// <summary>
		/// A joined column: the value is read from the row found by following _fkDefPath from the
		/// bound row, using the source property passed to the base.
		/// </summary>
		class InnerJoinPropertyDescriptor : PropertyDescriptorBase
		{
			readonly List<JoinRelation> _fkDefPath;
			readonly string _name;
			readonly StatisticsFormat _viewType;
			readonly Func<int, StateVariableDefinition, object> _getStateValueFunc;

			public InnerJoinPropertyDescriptor(string name, List<JoinRelation> fkDefPath, PropertyDefinition tableProp, StatisticsFormat viewType, Func<int, StateVariableDefinition, object> getStateValueFunc) : base(tableProp, name, false, true, false)
			{
				_name = name;
				_fkDefPath = fkDefPath;
				_viewType = viewType;
				_getStateValueFunc = getStateValueFunc;
			}

			public override string DisplayName => _name;

			public override string Name => _name;

			public override Type ComponentType => typeof(TableRow);

			/// <summary>
			/// Returns null as soon as any step fails to resolve, so the column reads through a
			/// null row group.
			/// </summary>
			protected override TableRow GetPropertyGroup(object component)
			{
				var pgi = component as TableRow;
				foreach (var fkRel in _fkDefPath)
				{
					pgi = GetRowFrom(pgi, fkRel);
					if (pgi == null) break;
				}
				return pgi;
			}

			private TableRow GetRowFrom(TableRow pgi, JoinRelation fkRel)
			{
				if (pgi == null) return null;
				// Key properties store a reference object in the row; its resolved row is the next
				// row on the path.
				if (fkRel.Definition is TableKeyProperty p1)
				{
					var refRow = pgi[p1.PropertyIndex] as IReferenceSupport;
					return refRow?.GetResolvedRow();
				}
				if(fkRel.Definition is TableIndexProperty p2)
				{
					var fkFrom = fkRel.From;
					if (fkFrom == null)
					{
						return null;
					}
					// The order is: the supplied delegate first, then the change tracker's plan
					// values for the second format, and its interactive values otherwise.
					var fkFromPropValue = _getStateValueFunc != null ? _getStateValueFunc(pgi.RowIndex, p2) : _viewType == StatisticsFormat.Format1 ? fkFrom.GetChangeTracker().GetPlanValue(pgi.RowIndex, p2) : fkFrom.GetChangeTracker().GetInteractiveValue(pgi.RowIndex, p2);
					if (fkFromPropValue == null) return null;

					var refRow = p2.KeyTable;
					if (refRow == null)
					{
						return null;
					}

					// An integer state value is treated as a row index into the key table, and an
					// index out of range gives null.
					if (fkFromPropValue is int refRowRow)
					{
						// is this still valid?
						if (refRowRow < 0 || refRowRow >= refRow.GetTableInfo().Rows.Count)
							return null;

						return refRow.GetTableInfo().Rows[refRowRow];
					}

					// Otherwise the value is matched as an invariant-culture string against the
					// first key column of the key table, scanning rows in order and returning the
					// first ordinal match.
					var descriptor = refRow.GetModel()?.GetKeyColumns()?.FirstOrDefault();
					if (descriptor == null) return null;
					string sPropName = descriptor.Name;
					string sPropValue = Convert.ToString(fkFromPropValue, CultureInfo.InvariantCulture) ?? string.Empty;
					for (int i = 0; i < refRow.GetTableInfo().Rows.Count; ++i)
					{
						var udaValue = refRow.GetTableInfo().Rows[i].GetReferenceStringValueFor(sPropName);
						if (string.Equals(Convert.ToString(udaValue, CultureInfo.InvariantCulture) ?? string.Empty, sPropValue, StringComparison.Ordinal))
							return refRow.GetTableInfo().Rows[i];
					}

					return null;
				}
				return null;
			}
		}

		class TableInnerJoinViewForeignKeyListPropertyDescriptor : PropertyDescriptor
		{
			readonly ChildListDescriptor _inner;
			readonly TableInnerJoinView _parent;

			public TableInnerJoinViewForeignKeyListPropertyDescriptor(ChildListDescriptor inner, TableInnerJoinView parent)
				: base(inner.Name, null)
			{
				_inner = inner;
				_parent = parent;
			}

			public ChildListDescriptor Inner => _inner;

			public override bool CanResetValue(object component)
			{
				return _inner.CanResetValue(component);
			}

			public override Type ComponentType => _inner.ComponentType;

			public override object GetValue(object component)
			{
				// The nested view has no state delegates of its own, so it shows only the child
				// list's rows.
				return new TableInnerJoinView(_inner.GetValue(component) as IBindingList, _parent._type);
			}

			public override bool IsReadOnly => _inner.IsReadOnly;

			public override Type PropertyType => _inner.PropertyType;

			public override void ResetValue(object component)
			{
				_inner.ResetValue(component);
			}

			public override void SetValue(object component, object value)
			{
				_inner.SetValue(component, value);
			}

			public override bool ShouldSerializeValue(object component)
			{
				return _inner.ShouldSerializeValue(component);
			}
		}

		/// <summary>
		/// Yields one prefixed joined descriptor per PropertyDescriptorBase column of the target
		/// table; other descriptor kinds are skipped and the path list is shared by all of them.
		/// </summary>
		static IEnumerable<InnerJoinPropertyDescriptor> GetInnerJoinPropertiesForThisTable(BoundTable table, List<JoinRelation> path, string prefix, PropertyDescriptor[] listAccessors, StatisticsFormat viewType, Func<int, StateVariableDefinition, object> getStateValueFunc)
		{
			var typedList = table.GetTableInfo().Rows as ITypedList;
			if (typedList == null)
				yield break;
			var props = typedList.GetItemProperties(listAccessors);
			foreach (var prop in props.OfType<PropertyDescriptorBase>())
			{
				if(prefix != null)
					yield return new InnerJoinPropertyDescriptor(prefix + prop.Name, path, prop.GetSource(), viewType, getStateValueFunc);
			}
		}

		private static IEnumerable<PropertyDescriptor> GetInnerJoinProperties(BoundTable rootTable, BoundTable[] excludeInnerJoins, PropertyDescriptor[] listAccessors, StatisticsFormat viewType, Func<int, StateVariableDefinition, object> getStateValueFunc)
		{
			// Fills the generic walk with BoundTable and JoinRelation: relations come from a
			// table's key properties and state properties, and tables are compared by reference.
			return GetInnerJoinPropertiesCore<PropertyDescriptor, BoundTable, JoinRelation>(rootTable, excludeInnerJoins, (table, path, prefix) => GetInnerJoinPropertiesForThisTable(table, path, prefix, listAccessors, viewType, getStateValueFunc), table =>
			{
				var rels = new List<JoinRelation>();
				// Get property-based FKs
				foreach (var fk in table.GetModel().GetProperties().OfType<TableKeyProperty>())
				{
					BoundTable fromTable = fk?.OwnerTable;
					BoundTable refTable = fk?.KeyTable;
					// Relations missing either end are skipped, so the graph walk never meets null
					// tables from these.
					if (fromTable != null && refTable != null)
					{
						rels.Add(new JoinRelation(fromTable, refTable, fk.Name, fk));
					}
				}

				// Get state-based FKs
				foreach (var fk in table.GetModel().GetStates().OfType<TableIndexProperty>())
				{
					BoundTable fromTable = fk?.GetOwner();
					BoundTable refTable = fk?.KeyTable;
					if (fromTable != null && refTable != null)
					{
						rels.Add(new JoinRelation(fromTable, refTable, fk.Name, fk));
					}
				}

				// When a property and a state share a name, the property-based relation is used
				return rels
					.GroupBy(r => new { r.From, r.To, r.Name })
					.Select(g => g.OrderByDescending(r => r.Definition is TableKeyProperty).First());
			}, rel => rel.To, rel => rel.From, t => t.Name, rel => rel.Name, (left, right) => ReferenceEquals(left, right));
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			// Falls back to an empty name when the inner list is not typed.
			return (_innerList as ITypedList)?.GetListName(listAccessors) ?? string.Empty;
		}
	}
}
