namespace Definitions;

using System;
using ComponentExtensions;
using Instructions;
using ModelElements;
using Properties2;

/// <summary>
/// Represents a Table column which is not a property.
/// </summary>
internal abstract class ColumnTableFunction : TableFunction {
    /// <summary>
    /// The column used to hold values to be aggregated.
    /// </summary>
    protected NumericProperty Column;

    /// <summary>
    /// Creates a Column object instance.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <param name="precedence">Operator precedence for the expression.</param>
    public ColumnTableFunction(NumericProperty column, Int32 precedence)
        : base(precedence)
    {
        // The column supplies both the weights and the name used in error messages; the
        // constructor does not check it for null.
        Column = column;
    }

    /// <summary>
    /// Returns the name of this table column.
    /// </summary>
    /// <returns>Name of the table column.</returns>
    protected override String GetTableColumnName()
    {
        return Column.Name;
    }

    /// <summary>
    /// Returns true if this property makes a reference to the table column.
    /// </summary>
    /// <param name="lk">Table column to test.</param>
    /// <returns>True if the instruction references the property.</returns>
    public override Boolean MakesPropertyReference(PropertyDefinition lk)
    {
        // This compares by reference to the weighting column, not to the table itself.
        return this.Column == lk;
    }

    /// <summary>
    /// Returns true if this property makes a reference to the table matching the name and type.
    /// </summary>
    /// <param name="s">Property column name to test.</param>
    /// <param name="t">Property type to test.</param>
    /// <returns>True if the instruction references the property.</returns>
    public override Boolean MakesPropertyReference(String s, Type t)
    {
        // The name is compared ignoring case, and the type must match exactly, without
        // inheritance.
        return this.Column != null && StringExtensions.IsSameIgnoreCaseAlt(s, Column.Name) && this.Column.GetType() == t;
    }

    /// <summary>
    /// The dynamic field index used to look up the data on the object once a context is found.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    protected int ArgumentCount() => Column.PropertyIndex;
}
