namespace Tables;

using System;
using Calendars;
using Expressions2;
using Hosting;
using Localization;
using ModelHelpers;
using Properties;
using Storage;
using ValueProviders;

/// <summary>
/// An expression for getting the value of a repeat group referenced by a table reference.
/// </summary>
internal class ReferenceValueFunction : ParameterizedNode {

    /// <summary>
    /// Creates a reference value instance.
    /// </summary>
    /// <param name="precedence">Operator precedence for the expression.</param>
    public ReferenceValueFunction(int precedence)
        : base(precedence)
    {
    }

    /// <summary>
    /// Executes the function expression and places the result in the value stack.
    /// </summary>
    /// <param name="objectRunSpace">The RunSpace of the executing object.</param>
    /// <param name="tokenRunSpace">The ObjectRunSpace for the owner of the index token.</param>
    /// <param name="tableElementRunSpace">The parent RunSpace for the runspace that deals with tables.</param>
    /// <param name="parentRunSpace">The RunSpace of the owning parent.</param>
    /// <param name="valueStackIndex">The pointer to the top element in the value stack.</param>
    /// <param name="valueStack">The stack of expression values.</param>
    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace parentRunSpace, ref Int32 valueStackIndex, ExpressionValue[] valueStack,
		Dorvetec.DorvetecEnums.UnitType defaultBaseUnitType, Int32 defaultBaseDisplayType,
		Calendars.UnitConversions facilityElement, Boolean requiresRunSpaceArgument, IErrorReporter errorReporter)
    {
        var pointer = valueStackIndex - 1;
        ResolvedReference reference = valueStack[pointer].GetTableRow();
        // A reference is accepted only if it has a repeat group part, B(). A plain table reference
        // fails here.
        if (reference == null || reference.GetRepeatGroupProperty() == null)
        {
            errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveRepeatGroupReference(), tokenRunSpace, objectRunSpace, parentRunSpace);
            return Token2.Zero;
        }

        var groupRunSpace = reference.GetTableOwnerRunSpace();
        // Both the group and its parent run space are needed; each missing piece gets its own
        // error.
        if (groupRunSpace == null)
        {
            errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveRepeatGroupParent(), tokenRunSpace, objectRunSpace, parentRunSpace);
            return Token2.Zero;
        }

        // The reference on top of the stack is replaced by the group's evaluated value, so the
        // stack size does not change.
        valueStack[pointer] = (ExpressionValue)reference.GetRepeatGroupProperty().EvaluateToken(tokenRunSpace, groupRunSpace);
        return Token2.Zero;
    }

    /// <summary>
    /// Instructs caller this expression requires a reference to a run space argument to execute/evaluate.
    /// </summary>
    /// <returns>True always.</returns>
    public override Boolean RequiresRunSpaceToEvaluate()
    {
        // This always returns true, because the evaluation reads the group's parent run space.
        return true;
    }

    /// <summary>
    /// Displays the reference as an infix string.
    /// </summary>
    /// <returns>Expression infix string.</returns>
    public override String ToInfixString(Func<String> popFunc, Operation childNodeInfix)
    {
        return this.JoinNames(popFunc, () => ReferenceNames.AvailableRowCountKeyword);
    }
}
