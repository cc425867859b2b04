namespace ValueProviders;

using System;
using Calendars;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using ModelHelpers;
using Properties;
using Storage;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;

/// <summary>
/// Provides the value of a table property of an element.
/// </summary>
internal class TableColumnReference : Operation {
    /// <summary>
    /// The table property to read.
    /// </summary>
    private readonly TableDefinition2 tableDefinition;

    /// <summary>
    /// Creates a table column reference instance.
    /// </summary>
    /// <param name="table">The table property to read.</param>
    /// <param name="precedence">The expression precedence.</param>
    public TableColumnReference(TableDefinition2 table, Int32 precedence)
    {
        tableDefinition = table;
        // The argument count uses the function form, while the result count of 0 means the element
        // on top of the stack is replaced in place.
        SetArgumentCount(10 * precedence + 9);
        SetResultCount(0);
    }

    /// <summary>
    /// Executes the expression and places the result in the value stack.
    /// </summary>
    /// <param name="objectRunSpace">The RunSpace of the executing object.</param>
    /// <param name="tokenRunSpace">The ObjectRunSpace for the owner of the index token.</param>
    /// <param name="tableElementRunSpace">The parent RunSpace for the runspace that deals with tables.</param>
    /// <param name="parentRunSpace">The RunSpace of the owning parent.</param>
    /// <param name="valueStackIndex">The pointer to the top element in the value stack.</param>
    /// <param name="valueStack">The stack of expression values.</param>
    /// <param name="defaultBaseUnitType">The base unit type used by default if no type is specified by the property.</param>
    /// <param name="defaultBaseDisplayType">The default base display type which defaults to default base unit type.</param>
    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace parentRunSpace, ref Int32 valueStackIndex, ExpressionValue[] valueStack,
		Dorvetec.DorvetecEnums.UnitType defaultBaseUnitType, Int32 defaultBaseDisplayType,
		Calendars.UnitConversions facilityElement, Boolean requiresRunSpaceArgument, IErrorReporter errorReporter)
    {
        var pointer = valueStackIndex - 1;
        // The top of the stack must hold an element. A null element goes to the null-reference
        // error.
        ElementRunSpace r = valueStack[pointer].GetElement();
        if (r != null)
        {
            // The column is read from the element's own definition, so it uses that element's
            // property group and not the executing object's.
            ChoiceArgument table = (ChoiceArgument)r.ElementDefinition.propertyGroup[tableDefinition.PropertyIndex];
            ItemReference lkRef = table.ResolveItem(tokenRunSpace, r.ParentRunSpace ?? r as ObjectRunSpace);
            if (lkRef.IsTable())
            {
                // A repeat group takes priority over a plain table when the reference carries
                // both.
                if (lkRef.Group != null)
                {
                    valueStack[pointer] = (ExpressionValue)(double)lkRef.Group.LocateRow(tokenRunSpace, tableElementRunSpace, objectRunSpace);
                }
                else if (lkRef.Table != null)
                {
                    // A plain table is turned into its repeating property definition and evaluated
                    // against the executing object.
                    valueStack[pointer] = (ExpressionValue)((RepeatingPropertyDefinition)lkRef.Table.GetDefinition()).EvaluateToken(tokenRunSpace, objectRunSpace);
                }
                else
                {
                    errorReporter.ReportError("Invalid table reference", tokenRunSpace, objectRunSpace, parentRunSpace);
                }
            }
            else
            {
                errorReporter.ReportError("Invalid table reference", tokenRunSpace, objectRunSpace, parentRunSpace);
            }
        }
        else
        {
            errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), tokenRunSpace, objectRunSpace, parentRunSpace);
        }
		// On every error path the element value stays on the stack unchanged.
		return Token2.Zero;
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
    /// Displays current instruction as infix string.
    /// </summary>
    /// <param name="childNodeInfix">Expression for the first child node.</param>
    /// <returns>Expression infix string.</returns>
    public override String ToInfixString(Func<String> popFunc, Operation childNodeInfix)
    {
        return this.JoinNames(popFunc, TableProperty);
    }
    private String TableProperty()
    {
        // The shown name is the table name followed by the same keyword that the reference nodes
        // use.
        return string.Format("{0}.{1}", this.tableDefinition.Name, ReferenceNames.AvailableRowCountKeyword);
    }
}
