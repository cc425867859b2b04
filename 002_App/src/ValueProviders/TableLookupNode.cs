namespace ValueProviders;

using System;
using System.Linq;
using Calendars;
using ComponentExtensions;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using ModelHelpers;
using Properties;
using Properties2;
using Storage;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;

/// <summary>
/// An expression for looking up a value in a table by row and column.
/// </summary>
internal class TableLookupNode : Operation, IParameterCountable {
    /// <summary>
    /// The parameter count encountered so far.
    /// </summary>
    private int parameterCount;
    /// <summary>
    /// The property to lookup.
    /// </summary>
    private readonly TableDefinition2 tableDefinition;

    /// <summary>
    /// Creates a table lookup expression instance.
    /// </summary>
    /// <param name="lp">The table property to look up.</param>
    /// <param name="precedence">Operator precedence for the expression.</param>
    public TableLookupNode(TableDefinition2 lp, Int32 precedence)
    {
        tableDefinition = lp;
        // The argument count uses the function form, 10 * precedence + 9, just like
        // ParameterizedNode does.
        SetArgumentCount(10 * precedence + 9);
        // The result count is -2 because three values are consumed (the reference, the row and the
        // column) and one is left behind.
        SetResultCount(-2);
    }

    /// <summary>
    /// Executes the expression and places the result in the value stack.
    /// </summary>
    /// <param name="objectRunSpace">The RunSpace of the executing object.</param>
    /// <param name="tableElementRunSpace">The RunSpace for the table element.</param>
    /// <param name="parentRunSpace">The RunSpace of the the owning parent.</param>
    /// <param name="valueStack">The stack of expression values.</param>
    /// <param name="valueStackIndex">The pointer to the top element in the value stack.</param>
    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace parentRunSpace, ref Int32 valueStackIndex, ExpressionValue[] valueStack,
		Dorvetec.DorvetecEnums.UnitType defaultBaseUnitType, Int32 defaultBaseDisplayType,
		Calendars.UnitConversions facilityElement, Boolean requiresRunSpaceArgument, IErrorReporter errorReporter)
    {
        var pointer = valueStackIndex - 1;
        // The stack holds, from the bottom up, the table reference, the row and the column. The
        // reference sits at pointer - 2 and sets up a scope that is disposed once the value is
        // read.
        using (ArgumentScope scope = valueStack[pointer - 2].ResolveRowRun(tokenRunSpace, objectRunSpace, tableElementRunSpace, this.tableDefinition.PropertyIndex, errorReporter))
        {
            // The row and column are cut to whole numbers; 2.7 becomes row 2.
            int rowIndex = (int)valueStack[pointer - 1].GetNumber();
            int columnIndex = (int)valueStack[pointer].GetNumber();

            if (scope.PropertyGroup != null)
            {
                // If the scope gives no run space, the executing object is used as the fallback
                // for resolving the argument.
                ItemReference value = ((ChoiceArgument)scope.PropertyGroup[tableDefinition.PropertyIndex]).ResolveItem(tokenRunSpace, scope.PropertyParentRunSpace ?? objectRunSpace);

                if (value.IsTable())
                {
                    var result = new TableCellLookup
                    {
                        Table = value.Group,
                        Owner = value.Parent,
                        RepeatGroup = value.Table != null ? value.Table.GetDefinition() as RepeatingPropertyDefinition : null,
                        RepeatGroupInstance = value.Table
                    }.Evaluate(tokenRunSpace, objectRunSpace, tableElementRunSpace, parentRunSpace, requiresRunSpaceArgument, errorReporter, rowIndex, columnIndex);

                    // A numeric result is converted from base units to the display unit. If there
                    // is no object run space, the conversion gets null for its currency context.
                    if (result.IsInBaseUnits() && result.GetValue().ResultType == 0)
                    {
                        var converted = result;
                        converted.SetValue((ExpressionValue)ComponentExtensions.UnitConversions.FromBaseUnits(defaultBaseUnitType, defaultBaseDisplayType,
                            (ICurrencyAware)(objectRunSpace == null ? null : ((ElementRunSpace)objectRunSpace).GetRunContext().UnitConversions()), (Double)result.GetValue()));
                        result = converted;
                    }
                    var rvalue = result.GetValue();
                    // The value is written into the slot that held the table reference: with the
                    // index at 3, the slot is 3 - (2 + 1) = 0.
                    valueStack[valueStackIndex - (NumberRequiredParameters + 1)] = rvalue;
                    // The index drops by 2, from 3 to 1, so only the result is left on the stack.
                    valueStackIndex = valueStackIndex - NumberRequiredParameters;
                    return Token2.Zero;
                }

                // This point is reached only when the argument is not a table, and the stack index
                // is not moved.
                errorReporter.ReportError("Invalid table reference", tokenRunSpace, objectRunSpace, parentRunSpace);
            }
            else
            {
                errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), tokenRunSpace, objectRunSpace, parentRunSpace);
            }
            // On either error path the three inputs are left on the stack, and the index is not
            // adjusted.
            return Token2.Zero;
        }        
    }

    /// <summary>
    /// Returns true if this property makes a reference to the table column.
    /// </summary>
    /// <param name="lk">Table column to test.</param>
    /// <returns>True if the instruction references the property.</returns>
    public override Boolean MakesPropertyReference(PropertyDefinition lk)
    {
        return this.tableDefinition == lk;
    }

    /// <summary>
    /// Returns true if this property makes a reference to the table with the specified name.
    /// </summary>
    /// <param name="s">Property column name to test.</param>
    /// <param name="t">Property type to test.</param>
    /// <returns>True if the instruction references the property.</returns>
    public override Boolean MakesPropertyReference(String s, Type t)
    {
        // All three tests must hold: a definition exists, the name matches ignoring case, and the
        // runtime type matches exactly rather than by inheritance.
        return this.tableDefinition != null && StringExtensions.IsSameIgnoreCaseAlt(s, tableDefinition.Name) && this.tableDefinition.GetType() == t;
    }

    /// <summary>
    /// Instructs caller this expression requires a reference to a run space argument to execute/evaluate.
    /// </summary>
    /// <returns>True if the instruction (including its children) will require a current run space argument.  False by default.</returns>
    public override Boolean RequiresRunSpaceToEvaluate()
    {
        return true;
    }

    /// <summary>
    /// The number of parameters encountered in the expression string.
    /// </summary>
    public int ParameterCount
    {
        get
        {
            return parameterCount;
        }
    }

    /// <summary>
    /// For functions, the minimum number of expected parameters.
    /// </summary>
    public int NumberRequiredParameters
    {
        get
        {
            // The count is fixed at 2, for the row and the column, so a third parameter produces
            // the error.
            return 2;
        }
    }

    /// <summary>
    /// Counts another parameter of the lookup.
    /// </summary>
    /// <returns>An error message if there are too many parameters; otherwise null.</returns>
    public string IncrementParameterCount() {
        parameterCount += 1;
        // The count is raised before the check, so the third call is the first to fail.
        return (parameterCount <= NumberRequiredParameters) ? null : ResourceStrings.ErrorInvalidNumberOfParameters();
    }

    /// <summary>
    /// Displays current instruction as infix string.
    /// </summary>
    /// <param name="childNodeInfix">Expression for the first child node.</param>
    /// <returns>Expression infix string.</returns>
    public override String ToInfixString(Func<String> popFunc, Operation childNodeInfix)
    {
        // Only the parameters that were counted are popped, then put back into source order;
        // JoinNames decides how the prefix is joined on.
        return this.JoinNames(popFunc, () => string.Format("{0}[{1}]", tableDefinition.Name, String.Join(",", Enumerable.Reverse(CollectionHelper.Generate(popFunc, ParameterCount)))));
    }
}
