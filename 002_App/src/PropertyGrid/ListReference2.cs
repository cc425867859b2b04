/*
 * Represents a value that names a list: either an ObjectList in a runspace, or a column or state
 * variable of a bound table read under a root parameter, optionally limited to chosen rows. Names,
 * list type, counts and key lookup branch on which of the two forms is set. RowValueEnumerable
 * yields the first cell of each list row. ColumnValueEnumerable yields a ColumnValue for each list
 * row or each selected table row, resolved to a runspace. ListReferenceComparer plugs the struct
 * into expression values and equality-based collections, starting from Empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bindings;
using Calendars;
using Descriptors;
using Expressions2;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using Scheduling;
using Dorvetec;
using Storage;
using Tables;
using ExecutionContext = Calendars.ExecutionContext;

namespace PropertyGrid
{
    internal struct ListReference2 : IEquatable<ListReference2>
    {
        private readonly ObjectList _list;
        private readonly ObjectRunSpace _tableOrParameterOrState;
        private readonly TableColumnInfo _tableColumnInfo;
        /// <summary>
        /// Both fields are null, so IsEmpty is true and GetQualifiedName gives the nothing keyword.
        /// </summary>
        public static readonly ListReference2 Empty = new ListReference2(null, null);

        public ListReference2(ObjectList lst, ObjectRunSpace tableOrParameterOrState)
        {
            _list = lst;
            _tableOrParameterOrState = tableOrParameterOrState;
            _tableColumnInfo = null;
        }

        /// <summary>
        /// The table forms keep the root parameter both in this struct and inside the column info.
        /// </summary>
        public ListReference2(BoundTable table, Properties2.PropertyDefinition tcol, ObjectRunSpace rootParam, int[] indexes)
        {
            _list = null;
            _tableOrParameterOrState = rootParam;
            _tableColumnInfo = new TableColumnInfo(table, rootParam, tcol, indexes);
        }

        public ListReference2(BoundTable table, StateVariableDefinition tstate, ObjectRunSpace rootParam, int[] indexes)
        {
            _list = null;
            _tableOrParameterOrState = rootParam;
            _tableColumnInfo = new TableColumnInfo(table, rootParam, tstate, indexes);
        }

        public readonly ObjectList GetList() => _list;

        private readonly TableColumnInfo ColumnInfo => _tableColumnInfo;

        /// <summary>The table of a table-column reference; null for a list reference.</summary>
        public readonly BoundTable GetTable() => _tableColumnInfo?.GetTable();

        public readonly ObjectRunSpace GetValue() => _tableOrParameterOrState;

        public string GetInstanceName() => GetList()?.InstanceName ?? ColumnInfo?.GetQualifiedName();
        public string GetDisplayName() => GetList()?.DisplayName ?? ColumnInfo?.GetDisplayName();
        /// <summary>
        /// A column reference counts as empty when its info carries no table.
        /// </summary>
        public bool IsEmpty() => GetList() == null && (ColumnInfo == null || ColumnInfo.GetTable() == null);
        public string GetDescription() => GetList()?.Description ?? ColumnInfo?.GetDescription();

        /// <summary>
        ///  If null is returned, then it is not a List.
        /// </summary>
        public ListType? GetListType()
        {
            ObjectList list = GetList();
            if (list == null)
            {
                if (ColumnInfo != null)
                {
                    // The column's list type is used first; the state's type is used only when
                    // there is no column or the column has no list type.
                    ListType? col = ColumnInfo.GetColumn()?.TableColumnListType;
                    return col ?? ColumnInfo.GetState()?.TableColumnListType;
                }
            }
            else
            {
                return list.ListType;
            }

            return null;
        }

        /// <summary>
        /// Example: a list type value X gives "XList", and no list type gives just "List".
        /// </summary>
        public string GetListTypeName() => (GetListType()?.ToString() ?? string.Empty) + "List";

        public RowValueEnumerable<T> GetValues<T>(ExecutionContext context, ObjectRunSpace runSpace) where T : CollectionArgument
        {
            // The error is reported through the context. If reporting returns, the enumerable gets
            // null rows and yields nothing.
            if (GetList() == null)
            {
                ErrorReporter.ReportErrorInContext(context, "Table columns as lists are not supported here.");
            }

            return new RowValueEnumerable<T>(GetList()?.GetRowTable().Rows);
        }

        /// <summary>
        /// Without a list, the enumerator gets null rows and walks the table column or state
        /// instead, using the column info and this reference's runspace.
        /// </summary>
        public ColumnValueEnumerable EnumerateColumnInfos(ExecutionContext context, ObjectRunSpace runSpace) => new ColumnValueEnumerable(GetList()?.GetRowTable().Rows, ColumnInfo, context, GetValue());

        public int Count(ExecutionContext context, ObjectRunSpace runSpace)
        {
            if (GetList() == null)
            {
                // A restricted reference counts its chosen rows; otherwise it counts every table
                // row under the root parameter. ColumnInfo must be set on this path.
                if (ColumnInfo.GetIndices() is int[] indices)
                {
                    return indices.Length;
                }

                return ColumnInfo.GetTable().CountTableRows(ColumnInfo.GetValue());
            }
            else
            {
                return GetList().GetRowTable().Rows.Count;
            }
        }

        /// <summary>
        /// Checks whether the chosen rows are exactly the rows related to one key row. Example:
        /// with chosen rows {4, 7}, row 4's key cell resolves to row 2 of the key table, and the
        /// rows related to row 2 through that key are {4, 7}, so the result is a TableReference to
        /// the key table and row 2. With no chosen rows, or no match on any key column, it returns
        /// false and the reference keeps null and -1.
        /// </summary>
        public bool TryGetKey(out TableReference indexProps)
        {
            indexProps = new TableReference((string)null, -1);

            if (ColumnInfo?.GetIndices()?.Length > 0)
            {
                if (ColumnInfo?.GetTable() != null)
                {
                    var table = ColumnInfo.GetTable();
                    foreach (var index in table.GetModel().GetKeyColumns())
                    {
                        // Only the first chosen row supplies the candidate key row; the count and
                        // item checks below confirm that all chosen rows match.
                        var row = (table.GetTableInfo().Rows[ColumnInfo.GetIndices()[0]][index.PropertyIndex] as IReferenceSupport)?.GetResolvedRow();
                        if (row != null)
                        {
                            ReadOnlySetView<int> indexes = ColumnInfo.GetTable().GetRelatedRows(row.RowIndex, index);
                            if (indexes.IsNullSet == false && indexes.Count == ColumnInfo.GetIndices().Length)
                            {
                                if (indexes.EqualsItems(ColumnInfo.GetIndices()))
                                {
                                    indexProps = new TableReference(index.KeyTable, row.RowIndex);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        public string GetQualifiedName()
        {
            // An empty reference yields the nothing keyword here.
            if (IsEmpty())
            {
                return ReferenceNames.NothingKeyword;
            }
            else if (GetValue() == null)
            {
                return GetInstanceName();
            }
            else if (((ElementRunSpace)GetValue()).IsRoot())
            {
                return GetInstanceName();
            }
            else if (ColumnInfo != null)
            {
                return GetInstanceName();
            }
            else
            {
                // Reached only by a list reference held in a non-root runspace. For example,
                // runspace A.B with list L gives "A.B.L". The other forms return the bare instance
                // name above.
                return GetValue().HierarchicalName + "." + GetInstanceName();
            }
        }

        /// <summary>
        /// Uses the same 17 and 23 folding as the other hashes, skipping null parts, so it agrees
        /// with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            if (GetList() != null)
                hash = hash * 23 + GetList().GetHashCode();
            if (GetValue() != null)
                hash = hash * 23 + GetValue().GetHashCode();
            if (ColumnInfo != null)
                hash = hash * 23 + ColumnInfo.GetHashCode();
            return hash;
        }

        /// <summary>
        /// The list and runspace must be equal under ==, and the column infos must be either both
        /// null or equal by value.
        /// </summary>
        public bool Equals(ListReference2 other)
        {
            if (GetList() == other.GetList() && GetValue() == other.GetValue())
            {
                if (ColumnInfo == null && other.ColumnInfo == null)
                    return true;
                if (ColumnInfo != null && other.ColumnInfo != null && ColumnInfo.Equals(other.ColumnInfo))
                    return true;
            }

            return false;
        }

        public override bool Equals(object obj) => obj is ListReference2 other && Equals(other);

        /// <summary>
        /// Yields cell 0 of each row, cast through object to T0. The index starts at -1 so that the
        /// first MoveNext reads row 0. Reset is not supported, so restarting needs a fresh
        /// enumerator.
        /// </summary>
        public struct RowValueEnumerator<T0> : IEnumerator<T0> where T0 : CollectionArgument
        {
            private T0 m_value;
            private int _index;
            private readonly RowBindingList _list;

            public RowValueEnumerator(RowBindingList list)
            {
                _list = list;
                m_value = default(T0);
                _index = -1;
            }

            public T0 Current => m_value;

            object IEnumerator.Current => m_value;

            public bool MoveNext()
            {
                // A null row list, as passed for a table-column reference, yields no items.
                if (_list == null)
                    return false;
                _index++;
                if (_index >= _list.Count)
                    return false;
                TableRow row = _list[_index];
                m_value = (T0)(object)row[0];
                return true;
            }

            public void Reset() => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }

        public struct RowValueEnumerable<T0> : IEnumerable<T0> where T0 : CollectionArgument
        {
            private readonly RowBindingList _list;

            public RowValueEnumerable(RowBindingList list)
            {
                _list = list;
            }

            public RowValueEnumerator<T0> GetEnumerator() => new RowValueEnumerator<T0>(_list);

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            IEnumerator<T0> IEnumerable<T0>.GetEnumerator() => GetEnumerator();
        }

        public struct ColumnValueEnumerator : IEnumerator<ColumnValue>
        {
            private ColumnValue m_value;
            private int _index;
            private readonly RowBindingList _list;
            private readonly ObjectRunSpace _rootParameter;
            private readonly TableColumnInfo _tableColumnInfo;
            private readonly ExecutionContext _context;

            public ColumnValueEnumerator(RowBindingList list, TableColumnInfo tableColumnInfo, ExecutionContext context, ObjectRunSpace rootParam)
            {
                _list = list;
                _tableColumnInfo = tableColumnInfo;
                _context = context;
                _rootParameter = rootParam;
                m_value = ColumnValue.Empty;
                _index = -1;
            }

            public ColumnValue Current => m_value;

            object IEnumerator.Current => m_value;

            /// <summary>
            /// In list mode each item is cell 0 of the next row, and the stored index stays -1. In
            /// table mode the position runs over the chosen rows, or over all rows under the root
            /// parameter, and the stored index is the table row.
            /// </summary>
            public bool MoveNext()
            {
                _index++;
                int colIndex = -1;
                PropertyInstance cv = null;
                ObjectRunSpace res = null;
                if (_list != null)
                {
                    if (_index >= _list.Count)
                        return false;
                    else
                        cv = _list[_index][0];
                }
                else
                {
                    // Table mode needs a TableColumnInfo; list mode works without one.
                    int[] tableIndexes = _tableColumnInfo.GetIndices();
                    var count = tableIndexes != null ? tableIndexes.Length : _tableColumnInfo.GetTable().CountTableRows(_tableColumnInfo.GetValue());
                    if (_index >= count)
                        return false;
                    colIndex = _index;
                    // Example: chosen rows {3, 8} map positions 0 and 1 to rows 3 and 8.
                    if (tableIndexes != null)
                        colIndex = tableIndexes[_index];

                    if (_tableColumnInfo.GetState() != null)
                    {
                        // For a state, the row's state runspace at the state's sort order supplies
                        // the element. A missing row state leaves the result null, but an item is
                        // still yielded.
                        var state = _tableColumnInfo.GetTable().GetRowState(_tableColumnInfo.GetValue(), colIndex);
                        if (state != null)
                        {
                            res = state.StateRunSpaces[_tableColumnInfo.GetState().SortOrder].ExpressionValue.GetElement() as ObjectRunSpace;
                        }
                    }
                    else
                    {
                        cv = _tableColumnInfo.GetTable().GetTableInfo().Rows[colIndex][_tableColumnInfo.GetColumn().PropertyIndex];
                    }
                }

                if (cv != null)
                {
                    // Cells are resolved under the column info's root parameter when there is one,
                    // otherwise under the enumerable's root parameter. A state result skips this
                    // step because no cell was read.
                    res = ElementResolver.ResolveSpecificElementInRunSpace<ObjectRunSpace>(_context, cv, _tableColumnInfo?.GetValue() ?? _rootParameter, true, false);
                }

                m_value = new ColumnValue(res, _tableColumnInfo, colIndex);
                return true;
            }

            public void Reset() => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }

        public struct ColumnValueEnumerable : IEnumerable<ColumnValue>
        {
            private readonly RowBindingList _list;
            private readonly TableColumnInfo _tableColumnInfo;
            private readonly ExecutionContext _context;
            private readonly ObjectRunSpace _rootParameter;

            public ColumnValueEnumerable(RowBindingList list, TableColumnInfo tableColumnInfo, ExecutionContext context, ObjectRunSpace rootParam)
            {
                _list = list;
                _tableColumnInfo = tableColumnInfo;
                _context = context;
                _rootParameter = rootParam;
            }

            public ColumnValueEnumerator GetEnumerator() => new ColumnValueEnumerator(_list, _tableColumnInfo, _context, _rootParameter);

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            IEnumerator<ColumnValue> IEnumerable<ColumnValue>.GetEnumerator() => GetEnumerator();
        }
    }

    /// <summary>
    /// Converts between ListReference2 and expression values and supplies equality. Formatting uses
    /// the qualified name.
    /// </summary>
    internal class ListReferenceComparer : IExpressionValueConverter<ListReference2>, IEqualityComparer<ListReference2>
    {
        public bool Equals(ListReference2 x, ListReference2 y) => x.Equals(y);

        public string FormattedValue(IStatisticsSettings settings, ListReference2 value, int index, StateInstance state) => value.GetQualifiedName();

        /// <summary>
        /// The current value is ignored, and the list carried by the result replaces it.
        /// </summary>
        public ListReference2 FromExpressionResult(ListReference2 current, ExpressionValue result, int index, StateInstance state) => result.GetList();

        public ExpressionValue ToExpressionResult(ListReference2 value, int index, StateInstance state) => new ExpressionValue(value);

        public int GetHashCode(ListReference2 obj) => obj.GetHashCode();

        /// <summary>
        /// Every state starts with the empty reference.
        /// </summary>
        public ListReference2 GetInitialValue(StateInstance state, ObjectRunSpace runSpace) => ListReference2.Empty;
    }
}
