/*
 * Exposes a table's rows at run time, bound to one ItemReference whose Group is the table and
 * whose Parent is the owning run space. Indexes from callers are positions among the rows visible
 * in the current execution context. GetCount and ToAbsoluteIndex use FenceLookup to get that view
 * and map a position to the absolute row index used by the table's row list and row state. Adding
 * and removing rows is refused for input tables. Each returned row pairs the table's property
 * readers at that index with its run-space states.
 */
namespace Descriptors
{
    using System;
    using Dorvetec;
    using GalteZa;
    using Calendars;
    using Expressions2;
    using Storage;

    internal class TableRuntimeData : ITableRuntimeData
    {
        private ItemReference itemReference;
        /// <summary>
        /// Captured once in the constructor; GetCount reads this copy, while the other members read
        /// itemReference.Parent.
        /// </summary>
        private ObjectRunSpace parentRunSpace;

        public TableRuntimeData(ItemReference reference)
        {
            this.itemReference = reference;
            this.parentRunSpace = reference.Parent;
        }

        public ITable Table
        {
            get
            {
                return this.itemReference.Group;
            }
        }

        /// <summary>
        /// The key must match the table: a table with a key column needs a non-empty key, and one
        /// without refuses any key. So AddRow without a key works only on tables with no key
        /// column.
        /// </summary>
        private ITableRuntimeDataRow AddRowCore(IExecutionContext context, ExpressionValue key)
        {
            if (this.itemReference.Group.GetModel().IsInputTable())
            {
                throw new InvalidOperationException("Cannot modify row collection at runtime for a data table.");
            }
            if (!key.IsEmpty() && this.itemReference.Group.GetModel().GetKeyState() == null)
            {
                throw new InvalidOperationException("Cannot provide a key value for a table that does not have a key column.");
            }
            if (key.IsEmpty() && this.itemReference.Group.GetModel().GetKeyState() != null)
            {
                throw new InvalidOperationException("Cannot add a row without a key value for a table that has a key column.");
            }
            // A context that is not an ExecutionContextBase gives a null token.
            Definitions.TokenRunSpace2 token = (context as ExecutionContextBase)?.GetIntelligentObject();
            LogExpressions.ElementRunSpace elementRunSpace;
            // Finds the element run space the new row belongs under. It is passed with the token
            // to AddOutputRow, which returns the new row's absolute index.
            FenceLookup.FindFenceOut(this.itemReference.Group, this.itemReference.Parent, token, null, ((LogExpressions.ElementRunSpace)this.itemReference.Parent).GetRunContext(), out elementRunSpace, StatisticsLevel.Level0, "AddRowCore");
            int rowIndex = this.itemReference.Group.AddOutputRow(token, elementRunSpace, this.itemReference, key);
            Properties2.RowBindingList rows = this.itemReference.Group.GetTableInfo().Rows;
            IPropertyReaders properties = null;
            // Readers exist only for indexes inside the row list; otherwise the row has null
            // Properties.
            if (rowIndex < rows.Count)
            {
                properties = rows[rowIndex];
            }
            LogExpressions.ElementRunSpace rowState = this.itemReference.Group.GetRowState(this.itemReference.Parent, rowIndex);
            // States is null when the table has no row state for this parent and index.
            return new TableRuntimeDataRow(properties, rowState?.GetElementData().States);
        }

        public ITableRuntimeDataRow AddRow(IExecutionContext context)
        {
            return this.AddRowCore(context, ExpressionValue.NothingValue);
        }

        /// <summary>
        /// Only int, double and string keys are converted. Any other value, including null, counts
        /// as no key, and AddRowCore then accepts or rejects it by the key-column rule.
        /// </summary>
        public ITableRuntimeDataRow AddRow(IExecutionContext context, object key)
        {
            ExpressionValue value = ExpressionValue.NothingValue;
            if (key is int)
            {
                int intKey = (int)key;
                value = intKey;
            }
            else if (key is double)
            {
                double doubleKey = (double)key;
                value = doubleKey;
            }
            else
            {
                var stringKey = key as string;
                if (stringKey != null)
                {
                    value = stringKey;
                }
            }
            return this.AddRowCore(context, value);
        }

        public int GetCount(IExecutionContext context)
        {
            // Any other context type sees zero rows, so GetRow and RemoveRow reject every index
            // for it.
            if ((context == null) || (context is ExecutionContextBase))
            {
                return this.itemReference.Group.LocateRow((ExecutionContext)((context as ExecutionContextBase)?.GetIntelligentObject()), null, this.parentRunSpace);
            }
            return 0;
        }

        /// <summary>
        /// Maps a position among the visible rows to an absolute row index. For example, if the
        /// visible rows are [2, 5, 9], index 1 maps to 5 and index 3 throws. When FenceLookup finds
        /// no row set, the index comes back unchanged.
        /// </summary>
        private int ToAbsoluteIndex(int index, IExecutionContext context)
        {
            if ((context == null) || (context is ExecutionContextBase))
            {
                int[] rowIndexes = FenceLookup.FindFenceOut(this.itemReference.Group, this.itemReference.Parent, (ExecutionContext)((context as ExecutionContextBase)?.GetIntelligentObject()), null, ((LogExpressions.ElementRunSpace)this.itemReference.Parent).GetRunContext(), StatisticsLevel.Level0, "GetAbsoluteIndexFromRelativeIndex")?.GetRowIndexes(this.itemReference.Group, this.itemReference.Parent);
                if (rowIndexes != null)
                {
                    if (index < rowIndexes.Length)
                    {
                        index = rowIndexes[index];
                    }
                    else
                    {
                        throw new IndexOutOfRangeException();
                    }
                }
            }
            return index;
        }

        public ITableRuntimeDataRow GetRow(int index, IExecutionContext context)
        {
            // Checked against the visible count before the index is translated.
            if ((index < 0) || (index >= this.GetCount(context)))
            {
                throw new IndexOutOfRangeException();
            }
            if ((context == null) || (context is ExecutionContextBase))
            {
                index = this.ToAbsoluteIndex(index, context);
                Properties2.RowBindingList rows = this.itemReference.Group.GetTableInfo().Rows;
                IPropertyReaders properties = null;
                if (index < rows.Count)
                {
                    properties = rows[index];
                }
                LogExpressions.ElementRunSpace rowState = this.itemReference.Group.GetRowState(this.itemReference.Parent, index);
                return new TableRuntimeDataRow(properties, rowState?.GetElementData().States);
            }
            return null;
        }

        public void RemoveAllRows(IExecutionContext context)
        {
            if (this.itemReference.Group.GetModel().IsInputTable())
            {
                throw new InvalidOperationException("Cannot modify row collection at runtime for a data table.");
            }
            if (context is ExecutionContextBase)
            {
                int[] rowIndexes = FenceLookup.FindFenceOut(this.itemReference.Group, this.itemReference.Parent, (ExecutionContext)((context as ExecutionContextBase)?.GetIntelligentObject()), null, ((LogExpressions.ElementRunSpace)this.itemReference.Parent).GetRunContext(), StatisticsLevel.Level0, "RemoveAllRows")?.GetRowIndexes(this.itemReference.Group, this.itemReference.Parent);
                if (rowIndexes != null)
                {
                    // Removes only the rows visible in this context, walking the index array from
                    // its last element to its first.
                    for (int i = rowIndexes.Length - 1; i >= 0; i--)
                    {
                        this.itemReference.Group.RemoveRuntimeRow(this.itemReference.Parent, rowIndexes[i]);
                    }

                    return;
                }
            }
            // Reached for a null or other context type, or when no visible row set is found. In
            // that case every runtime row under the parent is cleared.
            this.itemReference.Group.ClearRuntimeRows(this.itemReference.Parent);
        }

        public void RemoveRow(int index, IExecutionContext context)
        {
            if (this.itemReference.Group.GetModel().IsInputTable())
            {
                throw new InvalidOperationException("Cannot modify row collection at runtime for a data table.");
            }
            if ((index < 0) || (index >= this.GetCount(context)))
            {
                throw new IndexOutOfRangeException();
            }
            index = this.ToAbsoluteIndex(index, context);
            this.itemReference.Group.RemoveRuntimeRow(this.itemReference.Parent, index);
        }
    }
}
