namespace Tables;

using System;
using Calendars;
using Expressions2;
using Hosting;
using ModelHelpers;
using Properties;
using Storage;
using ValueProviders;

/// <summary>
///  An expression for looking up a value in a lookup table.
/// </summary>
internal class LookupTableFunction : ParameterizedNode {
    /// <summary>
    /// The lookup table.
    /// </summary>
    private readonly LookupTable lookupTable;

    /// <summary>
    /// Creates a Lookup object instance.
    /// </summary>
    /// <param name="precedence">Operator precedence for the expression.</param>
    /// <param name="hsTable">The lookup table used for the value.</param>
    public LookupTableFunction(int precedence, LookupTable hsTable)
        : base(precedence)
    {
        lookupTable = hsTable;
        // Exactly one parameter is allowed, the input value. A second call to
        // IncrementParameterCount returns the error.
        RequiredParameterCount = 1;
        // The result count is 0 because the input on top of the stack is replaced in place: one
        // value is popped and one is pushed.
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
        // The top of the stack is read as a number, then overwritten with the interpolated value,
        // so the stack index does not move.
        valueStack[pointer] = (ExpressionValue)this.lookupTable.Interpolate((Double)valueStack[pointer]);
		return Token2.Zero;
    }

    /// <summary>
    /// Tests if this instruction makes a reference to the lookup table.
    /// </summary>
    /// <param name="tTable">The lookup table to test.</param>
    /// <returns>true if the expression references tTable, false otherwise.</returns>
    public override Boolean MakesLookupTableReference(LookupTable tTable)
    {
        // This compares by reference, so a different table object with the same name does not
        // match.
        return this.lookupTable == tTable;
    }

    /// <summary>
    /// Displays current instruction as infix string.
    /// </summary>
    /// <param name="childNodeInfix">Expression for the first child node.</param>
    /// <returns>Expression infix string.</returns>
    public override String ToInfixString(Func<string> popFunc, Operation childNodeInfix)
    {
        // Only one popped parameter is shown, inside brackets after the table name.
        return string.Format("{0}[{1}]", this.lookupTable.Name, popFunc());
    }
}
