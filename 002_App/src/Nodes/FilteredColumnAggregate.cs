/*
 * Feeds a column table function with the numeric cells of a referenced table, but limits which
 * rows take part unless the run context says to ignore primary and foreign key relationships. When
 * that flag is set, it scans the whole table. Otherwise, the number of rows comes from the
 * preferred row references or from locating the row against the current element, and each row is
 * reached through a fence rented from the run context's pool. RowCount and ForEachRow repeat the
 * same branching, so a change to one must be mirrored in the other, or the counts and the values
 * will disagree. Infix rendering matches the unfiltered aggregate.
 */
using System;
using System.Linq;
using Localization;
using Bindings;
using ModelElements;
using Storage;
using Expressions2;
using Descriptors;
using Calendars;
using LogExpressions;
using ModelHelpers;
using ComponentExtensions;
using Tables;
using Definitions;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;

namespace Nodes
{
    class FilteredColumnAggregate : ColumnTableFunction
    {
        public FilteredColumnAggregate(NumericProperty column, int argumentCount) : base(column, argumentCount) { }
        protected override int RowCount(ResolvedReference self, ExecutionContext tokenRunSpace, ObjectRunSpace runSpace, ElementRunSpace tableElementRunSpace, bool isQuery)
        {
            // The runSpace cast requires the runtime object to be an ElementRunSpace, or it throws
            // InvalidCastException. When the flag is set, every row of the table counts.
            if (((ElementRunSpace)runSpace).GetRunContext().IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction())
            {
                return self.GetTable().GetTableInfo().Rows.Count;
            }
            else
            {
                // When preferred row references are present, GetRowIndex decides the count from
                // them. Otherwise LocateRow works it out from the token and element run spaces.
                if (self.GetPreferredTableRowReferences() != null)
                {
                    return self.GetTable().GetRowIndex(self.GetPreferredTableRowReferences().tableRowReferences, self.GetTableOwnerRunSpace());
                }
                else
                {
                    return self.GetTable().LocateRow(tokenRunSpace, tableElementRunSpace, self.GetTableOwnerRunSpace());
                }
            }
        }
        protected override void ForEachRow(System.Action<double> action, ResolvedReference self, ExecutionContext tokenRunSpace, ObjectRunSpace runSpace, ElementRunSpace tableElementRunSpace, bool isQuery)
        {
            if (((ElementRunSpace)runSpace).GetRunContext().IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction())
            {
                foreach (TableRow e in self.GetTable().GetTableInfo().Rows)
                {
                    UnitizedNumericProperty att = (UnitizedNumericProperty)e[this.ArgumentCount()];
                    // Unlike the unfiltered aggregate, cells are evaluated in the table owner's
                    // run space rather than in the caller's runSpace.
                    action((double)att.Evaluate(tokenRunSpace, self.GetTableOwnerRunSpace(), tableElementRunSpace, (ElementRunSpace)null, isQuery, -1));
                }
            }
            else
            {
                int rowCount;
                if (self.GetPreferredTableRowReferences() != null)
                {
                    rowCount = self.GetTable().GetRowIndex(self.GetPreferredTableRowReferences().tableRowReferences, self.GetTableOwnerRunSpace());
                }
                else
                {
                    rowCount = self.GetTable().LocateRow(tokenRunSpace, tableElementRunSpace, self.GetTableOwnerRunSpace());
                }
                // The filter run space stays null unless the run context asks to always use the
                // property's parent table references. In that case the current element run space
                // is passed to the fence.
                ElementRunSpace filterRunSpace = null;
                if (((ElementRunSpace)runSpace).GetRunContext().AlwaysUsePropertyParentTableReferences())
                {
                    filterRunSpace = tableElementRunSpace;
                }
                // The loop index runs from 1 to rowCount while the fence token is zero-based. With
                // a rowCount of 3 the tokens are 0, 1 and 2, and with a rowCount of zero or less
                // the action is never called.
                for (int index = 1; index <= rowCount; index++)
                {
                    using (RowSetFence fence = ((ElementRunSpace)runSpace).GetRunContext().GetFencePool().RentRowSetFull(tokenRunSpace, self.GetPreferredTableRowReferences(), self.GetPreferredTableRowReferences() != null, self.GetTable(), runSpace, filterRunSpace, (RepeatGroup)null, (FenceToken)(index - 1)))
                    {
                        // The row read is the one the fence reports through CurrentIndex, not the
                        // loop index itself. The using block disposes the fence before the next
                        // one is rented.
                        UnitizedNumericProperty att = (UnitizedNumericProperty)self.GetTable().GetTableInfo().Rows[fence.CurrentIndex()][this.ArgumentCount()];
                        action((double)att.Evaluate(tokenRunSpace, self.GetTableOwnerRunSpace(), tableElementRunSpace, (ElementRunSpace)null, isQuery, -1));
                    }
                }
            }
        }

        protected override string GetTableName(ResolvedReference self)
        {
            return self.GetTable().Name;
        }

        public override string ToInfixString(Func<string> popFunc, Operation context)
        {
            return this.JoinNames(popFunc, () =>
            {
                this.InfixText = string.Format("{0}.{1}", this.Column.Name, ReferenceNames.RandomRowKeyword);
                if (this.ParameterCount <= 0)
                {
                    return this.InfixText;
                }
                return string.Format("{0}({1})", this.InfixText, string.Join(",", Enumerable.Reverse(CollectionHelper.Generate(popFunc, this.ParameterCount))));
            });
        }
    }
}
