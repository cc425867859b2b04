/*
 * Feeds a column table function with every row of the referenced table: the count is the table's
 * full row count, and each row's numeric cell is evaluated and passed to the callback in table
 * order. It also renders itself back to infix text as the column name joined to the random-row
 * keyword, followed by its arguments when it has any.
 */
using System;
using System.Linq;

namespace Nodes
{
    class ColumnAggregate : Definitions.ColumnTableFunction
    {
        public ColumnAggregate(ModelElements.NumericProperty column, int argumentCount) : base(column, argumentCount) { }
        protected override int RowCount(Localization.ResolvedReference self, Calendars.ExecutionContext tokenRunSpace, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace tableElementRunSpace, bool isQuery)
        {
            return self.GetTable().GetTableInfo().Rows.Count;
        }
        protected override void ForEachRow(System.Action<double> action, Localization.ResolvedReference self, Calendars.ExecutionContext tokenRunSpace, Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace tableElementRunSpace, bool isQuery)
        {
            foreach (Bindings.TableRow e in self.GetTable().GetTableInfo().Rows)
            {
                // The cell is chosen by the index ArgumentCount() returns, and the cast throws if
                // that cell is not a UnitizedNumericProperty. The evaluated result is then cast to
                // double for the callback.
                ModelElements.UnitizedNumericProperty att = (ModelElements.UnitizedNumericProperty)e[this.ArgumentCount()];
                action((double)att.Evaluate(tokenRunSpace, runSpace, tableElementRunSpace, (LogExpressions.ElementRunSpace)null, isQuery, -1));
            }
        }

        protected override string GetTableName(Localization.ResolvedReference self)
        {
            return self.GetTable().Name;
        }

        public override string ToInfixString(Func<string> popFunc, ModelHelpers.Operation context)
        {
            return this.JoinNames(popFunc, () =>
            {
                this.InfixText = string.Format("{0}.{1}", this.Column.Name, Expressions2.ReferenceNames.RandomRowKeyword);
                if (this.ParameterCount <= 0)
                {
                    return this.InfixText;
                }
                // Pops ParameterCount argument texts and reverses their order before joining them
                // with commas. If two pops yield "b" then "a", the text becomes Name.keyword(a,b).
                return string.Format("{0}({1})", this.InfixText, string.Join(",", Enumerable.Reverse(ComponentExtensions.CollectionHelper.Generate(popFunc, this.ParameterCount))));
            });
        }
    }
}
