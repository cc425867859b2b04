/*
 * Value types that identify one element of a list or table column during evaluation. ColumnValue
 * pairs a resolved runspace with its transfer node, the TableColumnInfo it came from and a row
 * index. TableColumnInfo names a table together with either a column or a state variable, the root
 * parameter the table is read under and an optional set of row indexes. Both types implement value
 * equality with matching hash codes.
 */
using System;
using Bindings;
using Nodes;
using Storage;
using Tables;

namespace PropertyGrid
{
    internal struct ColumnValue : IEquatable<ColumnValue>
    {
        private readonly ObjectRunSpace _tableOrParameterOrState;
        private readonly TransferNode _table;
        private readonly TableColumnInfo _tableColumnInfo;
        private readonly int _index;

        /// <summary>
        /// Index -1 marks no row. Because the null members are skipped, its hash is 17 * 23 + (-1)
        /// = 390.
        /// </summary>
        public readonly static ColumnValue Empty = new ColumnValue(null, null, -1);

        public ColumnValue(ObjectRunSpace tableOrParameterOrState, TableColumnInfo tci = null, int index = -1)
        {
            _tableOrParameterOrState = tableOrParameterOrState;
            // The transfer node is the runspace itself when it is a TransferNode, otherwise its
            // first node slot. It is null when there is no runspace or no slots.
            _table = tableOrParameterOrState is TransferNode node ? node : (tableOrParameterOrState?.NodeSlots?.Length > 0 ? tableOrParameterOrState.NodeSlots[0] : null);

            _tableColumnInfo = tci;
            _index = index;
        }

        public readonly ObjectRunSpace GetValue() => _tableOrParameterOrState;

        public readonly TransferNode GetExpression() => _table;

        public readonly TableColumnInfo GetColumnInfo() => _tableColumnInfo;

        public readonly int GetIndex() => _index;

        public override bool Equals(object obj) => obj is ColumnValue other && Equals(other);

        /// <summary>
        /// Members are compared with ==. _table is derived from the runspace, so equal runspaces
        /// give equal transfer nodes.
        /// </summary>
        public bool Equals(ColumnValue other) => GetValue() == other.GetValue() && GetExpression() == other.GetExpression() && GetColumnInfo() == other.GetColumnInfo() && GetIndex() == other.GetIndex();

        /// <summary>
        /// Each non-null member and then the index are folded in as hash * 23 + part, starting from
        /// 17.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 17;
            if (GetValue() != null)
                hash = hash * 23 + GetValue().GetHashCode();
            if (GetExpression() != null)
                hash = hash * 23 + GetExpression().GetHashCode();
            if (GetColumnInfo() != null)
                hash = hash * 23 + GetColumnInfo().GetHashCode();
            hash = hash * 23 + GetIndex().GetHashCode();
            return hash;
        }
    }

    internal class TableColumnInfo : IEquatable<TableColumnInfo>
    {
        private readonly BoundTable _referencedTable;

        private readonly ObjectRunSpace _rootParameter;

        private readonly Properties2.PropertyDefinition _columnInState;

        private readonly StateVariableDefinition _state;

        /// <summary>
        /// Row indexes the reference is limited to. When null, readers in ListReference2 count and
        /// walk every table row under the root parameter.
        /// </summary>
        private readonly int[] _tableColumnRollUpIndexes;

        /// <summary>
        /// Column form: the state stays null.
        /// </summary>
        public TableColumnInfo(BoundTable referencedTable, ObjectRunSpace rootParam, Properties2.PropertyDefinition col, int[] tableColumnRollUpIndexes)
        {
            _referencedTable = referencedTable;
            _rootParameter = rootParam;
            _columnInState = col;
            _state = null;
            _tableColumnRollUpIndexes = tableColumnRollUpIndexes;
        }

        /// <summary>
        /// State form: the column stays null.
        /// </summary>
        public TableColumnInfo(BoundTable referencedTable, ObjectRunSpace rootParam, StateVariableDefinition state, int[] tableColumnRollUpIndexes)
        {
            _referencedTable = referencedTable;
            _rootParameter = rootParam;
            _columnInState = null;
            _state = state;
            _tableColumnRollUpIndexes = tableColumnRollUpIndexes;
        }

        public BoundTable GetTable() => _referencedTable;

        public ObjectRunSpace GetValue() => _rootParameter;

        public Properties2.PropertyDefinition GetColumn() => _columnInState;

        public StateVariableDefinition GetState() => _state;

        public int[] GetIndices() => _tableColumnRollUpIndexes;

        /// <summary>
        /// Missing parts print as [Nothing], and the column name is used before the state name.
        /// </summary>
        public string GetQualifiedName() => (_referencedTable?.Name ?? "[Nothing]") + "." + (_columnInState?.Name ?? _state?.Name ?? "[Nothing]");

        public string GetDisplayName() => (_referencedTable?.DisplayName ?? "[Nothing]") + "." + (_columnInState?.DisplayName ?? _state?.DisplayName ?? "[Nothing]");

        public string GetDescription() => _columnInState?.Description ?? _state?.Description;

        public bool Equals(TableColumnInfo other)
        {
            // Equality compares the root parameter, as GetHashCode includes it.
            if (GetTable() == other.GetTable() && GetValue() == other.GetValue() && GetColumn() == other.GetColumn() && GetState() == other.GetState())
            {
                if (GetIndices() == null && other.GetIndices() == null)
                    return true;
                // Index arrays match only when both are null, or both hold the same numbers in the
                // same order. One null array and one set array differ.
                if (GetIndices() != null && other.GetIndices() != null && GetIndices().Length == other.GetIndices().Length)
                {
                    for (int i = 0; i < GetIndices().Length; i++)
                    {
                        if (GetIndices()[i] != other.GetIndices()[i])
                            return false;
                    }

                    return true;
                }
            }

            return false;
        }

        public override bool Equals(object obj) => obj is TableColumnInfo other && Equals(other);

        public override int GetHashCode()
        {
            var hash = 17;
            if (GetTable() != null)
                hash = hash * 23 + GetTable().GetHashCode();
            if (GetValue() != null)
                hash = hash * 23 + GetValue().GetHashCode();
            if (GetColumn() != null)
                hash = hash * 23 + GetColumn().GetHashCode();
            if (GetState() != null)
                hash = hash * 23 + GetState().GetHashCode();
            // Indexes are hashed in order, matching the ordered comparison in Equals.
            if (GetIndices() != null)
            {
                foreach (int i in GetIndices())
                    hash = hash * 23 + i.GetHashCode();
            }

            return hash;
        }
    }
}
