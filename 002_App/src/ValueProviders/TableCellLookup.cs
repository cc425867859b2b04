namespace ValueProviders;

using System;
using Calendars;
using Expressions2;
using ModelElements;
using Properties;
using Properties2;
using Storage;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;

/// <summary>
/// The run-time side of a table lookup (<see cref="TableLookupNode"/>): the cell at a row and
/// column of a table, or of a repeat group's rows, evaluated for a run. Rows and columns count
/// from 1, as expressions write them.
/// </summary>
internal struct TableCellLookup
{
    /// <summary>
    /// The table looked in, when the reference names a table.
    /// </summary>
    public BoundTable Table;

    /// <summary>
    /// The object run space that holds the table or the repeat group.
    /// </summary>
    public ObjectRunSpace Owner;

    /// <summary>
    /// The definition of the repeat group looked in, when the reference names a repeat group.
    /// </summary>
    public RepeatingPropertyDefinition RepeatGroup;

    /// <summary>
    /// The repeat group looked in (its rows), when the reference names a repeat group.
    /// </summary>
    public RepeatGroup RepeatGroupInstance;

    /// <summary>
    /// Evaluates the cell at <paramref name="rowIndex"/>, <paramref name="columnIndex"/>. A row or
    /// column outside the table, or no table at all, is reported and gives NaN.
    /// </summary>
    public TableCellResult Evaluate(ExecutionContext context, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, ElementRunSpace parentRunSpace, bool requiresRunSpaceArgument, IErrorReporter errorReporter, int rowIndex, int columnIndex)
    {
        ObjectRunSpace runSpace = Owner ?? objectRunSpace;
        if (requiresRunSpaceArgument && runSpace == null)
        {
            errorReporter?.ReportError("Table lookup needs an object to run in", context, objectRunSpace, parentRunSpace);
            return TableCellResult.NotANumber;
        }
        Bindings.TableRow row = GetRow(rowIndex);
        if (row == null)
        {
            errorReporter?.ReportError(string.Format("Row {0} is out of range for table '{1}'", rowIndex, GetName()), context, objectRunSpace, parentRunSpace);
            return TableCellResult.NotANumber;
        }
        if (columnIndex < 1 || columnIndex > row.Count)
        {
            errorReporter?.ReportError(string.Format("Column {0} is out of range for table '{1}'", columnIndex, GetName()), context, objectRunSpace, parentRunSpace);
            return TableCellResult.NotANumber;
        }
        PropertyInstance cell = row[columnIndex - 1];
        ExpressionValue value = cell.Evaluate(context, runSpace, tableElementRunSpace, parentRunSpace, true, rowIndex - 1);
        // Unitized numbers are held in base units; the caller converts them to its display unit.
        return new TableCellResult(cell is UnitizedNumericProperty, value);
    }

    private Bindings.TableRow GetRow(int rowIndex)
    {
        if (rowIndex < 1)
        {
            return null;
        }
        if (Table != null)
        {
            var rows = Table.GetTableInfo().Rows;
            return rowIndex <= rows.Count ? rows[rowIndex - 1] : null;
        }
        if (RepeatGroupInstance != null)
        {
            var rows = RepeatGroupInstance.Rows;
            return rowIndex <= rows.Count ? rows[rowIndex - 1] : null;
        }
        return null;
    }

    private string GetName()
    {
        return Table?.Name ?? RepeatGroupInstance?.Name ?? RepeatGroup?.Name ?? string.Empty;
    }
}

/// <summary>
/// The value of a looked-up table cell, and whether it is a unitized number in base units.
/// </summary>
internal struct TableCellResult
{
    private bool inBaseUnits;
    private ExpressionValue value;

    public static TableCellResult NotANumber => new TableCellResult(false, new ExpressionValue(double.NaN));

    public TableCellResult(bool inBaseUnits, ExpressionValue value)
    {
        this.inBaseUnits = inBaseUnits;
        this.value = value;
    }

    public bool IsInBaseUnits() => inBaseUnits;

    public ExpressionValue GetValue() => value;

    public void SetValue(ExpressionValue newValue)
    {
        value = newValue;
        inBaseUnits = false;
    }
}
