/*
 * Evaluates a table or repeat-group reference written as a bare name, as Name[row] or as
 * Name[row,column] inside a stack-based expression. Evaluate finds the row-set value just below
 * any index values on the value stack and pops the indices. It then overwrites the row-set slot
 * with the result of one of three abstract hooks, which subclasses supply along with the row set's
 * name, counts and scope object. IncrementParameterCount is called once per index while parsing,
 * and its count must agree with the pops in Evaluate; ToInfixString rebuilds the source text from
 * that same parameter count.
 */
using System;
using System.Linq;
using Calendars;
using ComponentExtensions;
using DataTable2;
using Expressions2;
using Localization;
using ModelHelpers;
using Properties;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Storage;
using ValueProviders;
using ExecutionContext = Calendars.ExecutionContext;
using BoundTable = Tables.BoundTable;

namespace LogExpressions
{
    abstract class RowReferenceInstruction : ParameterizedNode
    {
        /// <summary>
        /// Zero required parameters lets the bare row-set name stand alone; each index raises the
        /// count through IncrementParameterCount.
        /// </summary>
        protected RowReferenceInstruction(int i) : base(i)
        {
            this.RequiredParameterCount = 0;
        }

        protected abstract object ScopeObject { get; }

        protected abstract string RowSetName { get; }

        protected abstract int RowCount(ExecutionContext context, ElementRunSpace scopeRunSpace, ObjectRunSpace rowSet);

        protected abstract int ColumnCount();

        protected abstract ExpressionValue DoRowSetReferenceOrImplicitRowReference(ObjectRunSpace rowSet, ElementRunSpace elementRunSpace);

        protected abstract ExpressionValue DoExplicitRowReference(ObjectRunSpace rowSet, ElementRunSpace elementRunSpace, int rowIndex, int rowCount);

        protected abstract ExpressionValue DoExplicitRowAndColumnReference(ObjectRunSpace rowSet, ElementRunSpace elementRunSpace, int rowIndex, int rowCount, int columnIndex, ExecutionContext context, ObjectRunSpace objectRunSpace, ElementRunSpace scopeRunSpace, bool strictValueTypeExpressions, IErrorReporter errorReporter);

        /// <summary>
        /// Returns null on success, or an error text once a third index is added. Each new index
        /// beyond the required count lowers the result count by one. This matches Evaluate, which
        /// pops one stack value per index and reuses the row-set slot; for example, Name[r,c] ends
        /// at a required count of 2 and a result count two below where it started.
        /// </summary>
        public override string IncrementParameterCount()
        {
            this.CurrentParameterCount++;

            if (this.CurrentParameterCount > 2)
            {
                return ResourceStrings.ErrorInvalidNumberOfParameters();
            }

            if (this.CurrentParameterCount > this.RequiredParameterCount)
            {
                this.RequiredParameterCount = this.CurrentParameterCount;
                int resultCount = this.ResultCount;
                this.SetResultCount(resultCount - 1);
            }

            return null;
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, ElementRunSpace scopeRunSpace, ElementRunSpace elementRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int depth, Calendars.UnitConversions unitConversions, bool strictValueTypes, IErrorReporter errorReporter)
        {
            // The row set's value stays on the stack and is replaced in place, so with no indices
            // the stack height does not change.
            if (this.ParameterCount == 0)
            {
                int rowSetIndex = stackIndex - 1;
                ObjectRunSpace rowSet = valueStack[rowSetIndex].GetElement() as ObjectRunSpace;

                valueStack[rowSetIndex] = this.DoRowSetReferenceOrImplicitRowReference(rowSet, elementRunSpace);
            }
            else if (this.ParameterCount == 1)
            {
                // A non-number index is reported and evaluation goes on with index 0. A number is
                // truncated toward zero, so 2.9 becomes 2 and -0.5 becomes 0.
                int rowIndex = 0;
                ExpressionValue rowValue = valueStack[--stackIndex];
                if (rowValue.ResultType == ExpressionResultType.Number)
                {
                    rowIndex = (int)(double)rowValue;
                }
                else
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorTableIndexRowIndexOfIncorrectType(), rowValue.ToString(), ExpressionResultType.Number, rowValue.ResultType), context, objectRunSpace, elementRunSpace);
                }

                // With the index popped, stackIndex - 1 is the row set's own slot. A value there
                // that is not an ObjectRunSpace reaches the hook as null.
                int rowSetIndex = stackIndex - 1;
                ObjectRunSpace rowSet = valueStack[rowSetIndex].GetElement() as ObjectRunSpace;

                BoundTable.TraceResolution(context, scopeRunSpace, ((ElementRunSpace)objectRunSpace)?.GetRunContext(), this.RowSetName, false, $"Row index {rowIndex} for table/repeat group '{this.RowSetName}'");
                // No range check is made in this branch; the row count is handed to
                // DoExplicitRowReference together with the index.
                int rowCount = this.RowCount(context, scopeRunSpace, rowSet);
                valueStack[rowSetIndex] = this.DoExplicitRowReference(rowSet, elementRunSpace, rowIndex, rowCount);
            }
            else if (this.ParameterCount == 2)
            {
                // The column index was written last, so it is on top of the stack and is popped
                // before the row index.
                int columnIndex = 0;
                ExpressionValue columnValue = valueStack[--stackIndex];

                if (columnValue.ResultType == ExpressionResultType.Number)
                {
                    columnIndex = (int)(double)columnValue;
                }
                else
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorTableIndexColumnIndexOfIncorrectType(), columnValue.ToString(), ExpressionResultType.Number, columnValue.ResultType), context, objectRunSpace, elementRunSpace);
                }

                int rowIndex = 0;
                ExpressionValue rowValue = valueStack[--stackIndex];
                if (rowValue.ResultType == ExpressionResultType.Number)
                {
                    rowIndex = (int)(double)rowValue;
                }
                else
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorTableIndexRowIndexOfIncorrectType(), rowValue.ToString(), ExpressionResultType.Number, rowValue.ResultType), context, objectRunSpace, elementRunSpace);
                }

                int rowSetIndex = stackIndex - 1;
                ObjectRunSpace rowSet = valueStack[rowSetIndex].GetElement() as ObjectRunSpace;

                BoundTable.TraceResolution(context, scopeRunSpace, ((ElementRunSpace)objectRunSpace)?.GetRunContext(), this.RowSetName, false, $"Row index {rowIndex} for table/repeat group '{this.RowSetName}'");
                int rowCount = this.RowCount(context, scopeRunSpace, rowSet);
                // Indices are one-based: a three-row set accepts rows 1 to 3, so row 0, which is
                // what a mistyped index becomes, is reported here.
                if (rowIndex < 1 || rowIndex > rowCount)
                {
                    errorReporter.ReportError(ResourceStrings.RuntimeErrorIndexOutOfRange(), context, objectRunSpace, elementRunSpace);
                }

                // The column bound comes from ColumnCount, with no row set or context, while the
                // row bound above depends on the row set at hand.
                if (columnIndex < 1 || columnIndex > this.ColumnCount())
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorTableIndexColumnIndexOutOfRange(),
                                                  columnIndex, this.RowSetName, this.ColumnCount()), context, objectRunSpace, elementRunSpace);
                }
                // No branch above skips this call; whether a reported type or range error stops
                // evaluation is left to the error reporter.
                valueStack[rowSetIndex] = this.DoExplicitRowAndColumnReference(rowSet, elementRunSpace, rowIndex, rowCount, columnIndex, context, objectRunSpace, scopeRunSpace, strictValueTypes, errorReporter);
            }
            return Token2.Zero;
        }

        /// <summary>
        /// Each supported parameter count maps to its own operand kind. Any other count throws,
        /// although IncrementParameterCount already returns an error text for more than two.
        /// </summary>
        public override Operand Scope => this.ParameterCount switch
        {
            0 => Operand.FromObject(this.ScopeObject),
            1 => Operand.FromObjectAlt(this.ScopeObject),
            2 => Operand.Unassigned(),
            _ => throw new ReportFailedException("Invalid number of parameters"),
        };

        /// <summary>
        /// Subclasses override this to put text before the row-set name in the rebuilt infix form.
        /// </summary>
        protected virtual string InfixPrefix => string.Empty;

        public override string ToInfixString(Func<string> popFunc, Operation instruction)
        {
            return this.JoinNames(popFunc, () =>
            {
                // Popping returns the last-written index first, so the list is reversed: for
                // RowSetName Orders with row 2 and column 3, the result is Orders[2,3].
                if (this.ParameterCount > 0)
                {
                    return $"{this.InfixPrefix}{this.RowSetName}[{string.Join(",", Enumerable.Reverse(CollectionHelper.Generate(() => popFunc(), this.ParameterCount)))}]";
                }
                else
                {
                    if (this.InfixPrefix == string.Empty)
                    {
                        return this.RowSetName;
                    }
                    return $"{this.InfixPrefix}{this.RowSetName}";
                }
            });
        }
    }
}
