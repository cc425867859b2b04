/*
 * Evaluates a column function over the rows of a repeat-group table. It fetches the table from the
 * owner run space's property values, counts its rows, and for each row opens a row scope, resolves
 * a numeric handle and passes the value to the base class's reduce callback. Both counting and
 * iteration run in the owner's parent run space when there is one.
 */
using System;
using System.Linq;
using Localization;
using ModelHelpers;
using Calendars;
using ModelElements;
using Storage;
using Expressions2;
using AllocationModel;
using Descriptors;
using ComponentExtensions;
using LogExpressions;
using Tables;
using Definitions;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;

namespace Nodes
{
    internal class TableRowSource : ColumnTableFunction
    {
        public TableRowSource(NumericProperty parent, int parameterCount) : base(parent, parameterCount) { }

        protected override int RowCount(ResolvedReference context, ExecutionContext tokenRunSpace, ObjectRunSpace model, ElementRunSpace tableElementRunSpace, bool innerWhere)
        {
            // Uses the same table lookup and scope fallback as ForEachRow, so the count matches
            // the rows it visits.
            return ((RepeatGroup)context.GetTableOwnerRunSpace().ElementDefinition.PropertyValues[context.GetRepeatGroupProperty().PropertyIndex]).GetRowCount(tokenRunSpace, context.GetTableOwnerRunSpace().ParentRunSpace ?? context.GetTableOwnerRunSpace(), tableElementRunSpace);
        }

        protected override void ForEachRow(Action<double> reduce, ResolvedReference context, ExecutionContext tokenRunSpace, ObjectRunSpace model, ElementRunSpace tableElementRunSpace, bool innerWhere)
        {
            var table = (RepeatGroup)context.GetTableOwnerRunSpace().ElementDefinition.PropertyValues[context.GetRepeatGroupProperty().PropertyIndex];
            // The caller's model is replaced by the owner's parent, or the owner itself when it
            // has no parent.
            model = context.GetTableOwnerRunSpace().ParentRunSpace ?? context.GetTableOwnerRunSpace();
            var count = table.GetRowCount(tokenRunSpace, model, tableElementRunSpace);
            for (int row = 0; row < count; row++)
            {
                // Each row scope is disposed before the next row is opened.
                using (var rowRef = table.CreateRowScope(row, tokenRunSpace, model, tableElementRunSpace, StatisticsOption.Option0))
                {
                    var d = rowRef.CreateHandle<UnitizedNumericProperty>(ArgumentCount());
                    reduce((double)d.Resolve(tokenRunSpace, model, row));
                }
            }
        }

        protected override string GetTableName(ResolvedReference context) { return context.GetRepeatGroupProperty().Name; }

        public override string ToInfixString(Func<string> popFunc, Operation optimizationInformation)
        {
            return JoinNames(popFunc, () =>
            {
                InfixText = string.Format("{0}.{1}", Column.Name, ReferenceNames.RandomRowKeyword);
                // Arguments come off the stack last-first, so they are reversed: popping "b" then
                // "a" yields "(a,b)".
                return ParameterCount > 0
                            ? string.Format("{0}({1})", InfixText, string.Join(",", CollectionHelper.Generate(() => popFunc(), ParameterCount).Reverse()))
                            : InfixText;
            });
        }
    }
}
