/*
 * Two row-reference instructions turn a reference into a row set, a whole row, or the value of one
 * cell. TableRowSet works over a repeating property stored in the running object's property group.
 * NamedTableRowSet works over a bound table and an optional keyword. Both override the hooks of
 * RowReferenceInstruction. The cell hooks treat row and column numbers as one-based and subtract
 * one before indexing. They return ExpressionValue.Any when a cell is out of range or cannot be
 * resolved.
 */
using Dorvetec.DorvetecEnums;
using System;
using System.Linq;

namespace Visuals
{
    /// <summary>
    /// A reference to the rows of a repeating property.
    /// </summary>
    internal class TableRowSet : LogExpressions.RowReferenceInstruction
    {
        private readonly ModelElements.RepeatingPropertyDefinition repeatingProperty;

        public TableRowSet(ModelElements.RepeatingPropertyDefinition property, int numPrecedingInstructions)
            : base(numPrecedingInstructions)
        {
            repeatingProperty = property;
        }

        protected override object ScopeObject => repeatingProperty;

        protected override string RowSetName => repeatingProperty.Name;

        protected override int RowCount(Calendars.ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace, Storage.ObjectRunSpace runSpace)
        {
            // The repeat group is taken from the original run space's definition, using the
            // property's index. Only after that is runSpace swapped for its parent, when it has
            // one. So the count is read against the parent run space, not the one that owns the
            // definition.
            Tables.RepeatGroup repeatGroup = (Tables.RepeatGroup)runSpace.ElementDefinition.propertyGroup[repeatingProperty.PropertyIndex];
            runSpace = runSpace.ParentRunSpace ?? runSpace;
            return repeatGroup.GetRowCount(context, runSpace, null); // returns row count.
        }

        protected override int ColumnCount()
        {
            return repeatingProperty.Definitions.Count;
        }

        protected override Expressions2.ExpressionValue DoRowSetReferenceOrImplicitRowReference(Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace callerRunSpace)
        {
            return (Expressions2.ExpressionValue)new Localization.ResolvedReference(null, repeatingProperty, runSpace, null);
        }

        protected override Expressions2.ExpressionValue DoExplicitRowReference(Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace callerRunSpace, int rowNumber, int sheet)
        {
            Localization.ResolvedReference reference = new Localization.ResolvedReference(null, repeatingProperty, runSpace, null);
            // this is just a query by row, so we'll return the whole row
            return new Expressions2.ExpressionValue(new Localization.ExpressionRowSetRowReference(rowNumber, sheet, false, reference));
        }

        protected override Expressions2.ExpressionValue DoExplicitRowAndColumnReference(Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace callerRunSpace, int rowNumber, int sheet, int column, Calendars.ExecutionContext context, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tokenRunSpace, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            Tables.RepeatGroup repeatGroup = (Tables.RepeatGroup)runSpace.ElementDefinition.propertyGroup[repeatingProperty.PropertyIndex];
            runSpace = runSpace.ParentRunSpace ?? runSpace;
            // rowNumber is one-based, so row 3 opens a scope on zero-based row 2. The using block
            // disposes the scope on every exit path, including the early return.
            using (var scope = repeatGroup.CreateRowScope(rowNumber - 1, context, runSpace, null, Descriptors.StatisticsOption.Option0))
            {
                var primaryKeyColumns = repeatingProperty.Definitions;
                var convertedZeroBaseColumn = column - 1;

                // Only columns within the property's definitions are evaluated. For example, with
                // 4 definitions, column 5 becomes index 4, fails this test, and reports an error
                // that shows column 5 and the count 4.
                if (convertedZeroBaseColumn < primaryKeyColumns.Count)
                {
                    var cell = scope.CreateHandle<Properties2.PropertyInstance>(convertedZeroBaseColumn);
                    // A cell with no target reports no error; it falls through to Any.
                    if (cell.HasTarget())
                    {
                        // The cell is evaluated against the parent-or-self run space, with the
                        // zero-based row index.
                        return (Expressions2.ExpressionValue)cell.GetTarget().Evaluate(context, runSpace, tokenRunSpace, callerRunSpace, reviewing, rowNumber - 1);
                    }
                }
                else
                {
                    errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorRepeatGroupIndexColumnIndexOutOfRange(), convertedZeroBaseColumn + 1, repeatGroup.Name, primaryKeyColumns.Count), context, runSpace, callerRunSpace);
                }
            }

            return Expressions2.ExpressionValue.Any;
        }

        /// <summary>
        /// This matches by reference equality against the single repeating property this instance
        /// was built with.
        /// </summary>
        public override bool MakesPropertyReference(Properties2.PropertyDefinition property)
        {
            return repeatingProperty == property;
        }
    }

    /// <summary>
    /// An internal reference to a row in a table.
    /// </summary>
    internal class NamedTableRowSet : LogExpressions.RowReferenceInstruction
    {
        private readonly Tables.BoundTable table;

        /// <summary>
        /// When non-null, this keyword is placed before the infix text. It also makes every
        /// resolved reference carry the caller run space; when null, the caller run space is passed
        /// as null.
        /// </summary>
        private readonly string candidateKeyword;

        public NamedTableRowSet(Tables.BoundTable table, string candidateKeyword, int numPrecedingInstructions)
            : base(numPrecedingInstructions)
        {
            this.table = table;
            this.candidateKeyword = candidateKeyword;
        }

        protected override object ScopeObject => table;

        protected override string RowSetName => table.Name;

        protected override int RowCount(Calendars.ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace, Storage.ObjectRunSpace runSpace)
        {
            return table.LocateRow(context, elementRunSpace, runSpace);
        }

        protected override int ColumnCount()
        {
            // Column numbers cover the table's regular columns first and then its states. For
            // example, 5 columns and 2 states give 7.
            return table.GetModel().GetColumnCount() + table.GetModel().GetStateCount();
        }

        protected override Expressions2.ExpressionValue DoRowSetReferenceOrImplicitRowReference(Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace callerRunSpace)
        {
            return (Expressions2.ExpressionValue)new Localization.ResolvedReference(table, null, runSpace, candidateKeyword != null ? callerRunSpace : null);
        }

        protected override Expressions2.ExpressionValue DoExplicitRowReference(Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace callerRunSpace, int rowNumber, int sheetID)
        {
            // this is just a query by row, so we'll return the whole row
            var ch = new Localization.ResolvedReference(table, null, runSpace, candidateKeyword != null ? callerRunSpace : null);
            return new Expressions2.ExpressionValue(new Localization.ExpressionRowSetRowReference(rowNumber, sheetID, false, ch));
        }

        protected override Expressions2.ExpressionValue DoExplicitRowAndColumnReference(Storage.ObjectRunSpace runSpace, LogExpressions.ElementRunSpace callerRunSpace, int rowNumber, int sheetID, int column, Calendars.ExecutionContext context, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tokenRunSpace, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            var ch = new Localization.ResolvedReference(table, null, runSpace, candidateKeyword != null ? callerRunSpace : null);
            var rowRef = new Localization.ExpressionRowSetRowReference(rowNumber, sheetID, false, ch);
            var zeroColumn = column - 1;
            // With 5 columns and 2 states, columns 1 to 5 (zero-based 0 to 4) read a cell through
            // the resolved row. Columns 6 to 7 (zero-based 5 to 6) read a state. Column 8 or
            // higher returns Any.
            if (zeroColumn < table.GetModel().GetColumnCount())
            {
                // The resolved handle is disposed when the block ends, whether a value is returned
                // or an error is reported.
                using (var i = rowRef.ResolveRowSetRowReference(context, objectRunSpace, tokenRunSpace, zeroColumn, errorReporter))
                {
                    var row = i.PropertyGroup;
                    if (row != null)
                    {
                        // The property group is indexed by the zero-based column. The cell is
                        // evaluated with the row index reported by the handle, not the caller's
                        // rowNumber.
                        return (Expressions2.ExpressionValue)row[zeroColumn].Evaluate(context, runSpace, tokenRunSpace, callerRunSpace, reviewing, i.RGRowIndex);
                    }

                    // This is reached only when the handle has no property group. After reporting,
                    // control leaves the using block and returns Any.
                    errorReporter.ReportError($"Could not resolve row {rowNumber} to a valid row in table '{table.Name}'", context, objectRunSpace, callerRunSpace);
                }
            }
            else if (zeroColumn < table.GetModel().GetColumnCount() + table.GetModel().GetStateCount() && runSpace != null)
            {
                // State columns are read only when runSpace is non-null. If the row fails to load
                // or the state run space is null, the result is Any.
                var realRow = rowRef.LoadTableRow(context, objectRunSpace, tokenRunSpace, errorReporter);
                // States are indexed after the regular columns. For example, zero-based column 6
                // with 5 regular columns gives state index 1.
                var ix = zeroColumn - table.GetModel().GetColumnCount();
                var cell = realRow?.StateRunSpaces[ix];
                return cell == null ? Expressions2.ExpressionValue.Any : cell.ExpressionValue;
            }

            return Expressions2.ExpressionValue.Any;
        }

        /// <summary>
        /// Gets the table type reference that is being made. Defaults to null if this row reference doesn't require any arguments.
        /// </summary>
        internal Tables.BoundTable TableWithoutKeyword
        {
            get
            {
                // The table is exposed only for a bare reference that has no parameters and no
                // keyword. Any other form returns null.
                if (ParameterCount == 0 && candidateKeyword == null)
                {
                    return table;
                }

                return null;
            }
        }

        public override bool MakesTableReference(Tables.BoundTable otherTable) => table == otherTable;

        protected override string InfixPrefix
        {
            get
            {
                // With a keyword, the prefix is the keyword followed by a dot, replacing the base
                // prefix.
                return candidateKeyword == null ? base.InfixPrefix : candidateKeyword + ".";
            }
        }
    }
}
