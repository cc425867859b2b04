namespace Instructions;

using System;
using Calendars;
using Expressions2;
using Hosting;
using Localization;
using ModelHelpers;
using Properties;
using Storage;
using ValueProviders;
using ElementRunSpace = LogExpressions.ElementRunSpace;

/// <summary>
/// Base class for functions that pick a random row of a table, weighted by the values of a column.
/// </summary>
internal abstract class TableFunction : ParameterizedNode {
    /// <summary>
    /// Gets the number of rows of the referenced table.
    /// </summary>
    protected abstract int RowCount(ResolvedReference reference, ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, bool requiresRunSpaceArgument);

    /// <summary>
    /// Passes the column value of each row of the referenced table to <paramref name="addValue"/>.
    /// </summary>
    protected abstract void ForEachRow(Action<double> addValue, ResolvedReference reference, ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, bool requiresRunSpaceArgument);

    /// <summary>
    /// Gets the name of the referenced table.
    /// </summary>
    protected abstract string GetTableName(ResolvedReference reference);

    /// <summary>
    /// Gets the name of the column whose values weight the rows.
    /// </summary>
    protected abstract string GetTableColumnName();

    /// <summary>
    /// Creates the function.
    /// </summary>
    /// <param name="precedence">Operator precedence for the expression.</param>
    public TableFunction(int precedence)
        : base(precedence)
    {
        // By default no stream parameter is given, so the table reference on top of the stack is
        // replaced in place.
        SetResultCount(0);
    }

    /// <summary>
    /// Counts the optional random number stream parameter.
    /// </summary>
    /// <returns>An error message if there are too many parameters; otherwise null.</returns>
    public override string IncrementParameterCount()
    {
        // Only one parameter is allowed, the random stream, and a second one returns the error.
        CurrentParameterCount++;
        if (CurrentParameterCount > 1)
        {
            return ResourceStrings.ErrorInvalidNumberOfParameters();
        }
        // Once the stream parameter is present, two values go in and one comes out, so the result
        // count becomes -1.
        SetResultCount(-1);
        return null;
    }

    /// <summary>
    /// Picks a random row and places its one-based index in the value stack.
    /// </summary>
    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace parentRunSpace, ref Int32 valueStackIndex, ExpressionValue[] valueStack,
        Dorvetec.DorvetecEnums.UnitType defaultBaseUnitType, Int32 defaultBaseDisplayType,
        Calendars.UnitConversions facilityElement, Boolean requiresRunSpaceArgument, IErrorReporter errorReporter)
    {
        int stream = 0;
        if (ParameterCount == 1)
        {
            // The stream sits above the table reference, so it is popped first. A value of 2.9 is
            // cut to stream 2.
            valueStackIndex--;
            stream = (int)(double)valueStack[valueStackIndex];
            // A negative stream is reported, but the evaluation goes on and still uses that value.
            if (stream < 0)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), stream), tokenRunSpace, objectRunSpace, parentRunSpace);
            }
        }

        int pointer = valueStackIndex - 1;
        ResolvedReference reference = valueStack[pointer].GetTableRow();
        if (reference == null)
        {
            errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveTableReference(), tokenRunSpace, objectRunSpace, parentRunSpace);
            return Token2.Zero;
        }

        int rowCount = RowCount(reference, tokenRunSpace, objectRunSpace, tableElementRunSpace, requiresRunSpaceArgument);
        // An empty table is reported but not returned from, so the code below still runs with zero
        // rows.
        if (rowCount == 0)
        {
            string columnName = GetTableName(reference) + "." + GetTableColumnName();
            errorReporter.ReportError(string.Format(ResourceStrings.ErrorTableOrRepeatGroupFunctionUnableToFindARowIndex(), columnName, ReferenceNames.RandomRowKeyword, GetTableName(reference)), tokenRunSpace, objectRunSpace, parentRunSpace);
        }

        // The object run space is cast without a check, so a null value here throws.
        var runContext = ((ElementRunSpace)objectRunSpace).GetRunContext();
        // The buffer comes from the run context and is handed back at the end, so it must be
        // cleared because it can hold older sums.
        double[] cumulativeValues = runContext.RentDoubleArray(rowCount);
        Array.Clear(cumulativeValues, 0, cumulativeValues.Length);
        int rowIndex = -1;
        double currentSum = 0d;
        ForEachRow(value =>
        {
            rowIndex++;
            if (rowIndex > 0)
            {
                // Each entry holds the running total: weights 2, 0, 3 give the sums 2, 2, 5.
                currentSum = value + cumulativeValues[rowIndex - 1];
            }
            else
            {
                currentSum = value;
            }
            cumulativeValues[rowIndex] = currentSum;
        }, reference, tokenRunSpace, objectRunSpace, tableElementRunSpace, requiresRunSpaceArgument);

        double row;
        // A total of zero means every weight is zero, so a row is picked uniformly: a draw of 0.6
        // with 5 rows gives row (int)3.0 + 1 = 4.
        if (currentSum == 0d)
        {
            // No weights: every row is equally likely.
            row = (int)(runContext.EventRegistry().GetStream(stream).Uniform(0d, 1d, requiresRunSpaceArgument) * rowCount) + 1d;
        }
        else
        {
            // The threshold is a fraction of the total: a draw of 0.5 against the sums 2, 2, 5
            // gives 2.5.
            double threshold = cumulativeValues[rowIndex] * runContext.EventRegistry().GetStream(stream).Uniform(0d, 1d, requiresRunSpaceArgument);
            int index = 0;
            // The loop skips every entry at or below the threshold, so rows with zero weight are
            // never chosen. For a threshold of 2.5 it stops at index 2, which gives row 3.
            while (index <= rowIndex && cumulativeValues[index] <= threshold)
            {
                index++;
            }
            // The index is capped at the last row, since a threshold equal to the full total would
            // go one past it. The result is one-based.
            row = Math.Min(index, rowIndex) + 1d;
        }

        valueStack[pointer] = (ExpressionValue)row;
        // The buffer is returned to the run context only after the row has been written to the
        // stack.
        runContext.ReturnDoubleArray(cumulativeValues);
        return Token2.Zero;
    }

    /// <summary>
    /// Instructs caller this expression requires a reference to a run space argument to execute/evaluate.
    /// </summary>
    /// <returns>True always.</returns>
    public override Boolean RequiresRunSpaceToEvaluate()
    {
        return true;
    }
}
