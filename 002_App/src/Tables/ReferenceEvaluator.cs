namespace Tables;

using System;
using App.Experiments;
using Calendars;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using ModelHelpers;
using Nodes;
using Properties;
using Storage;
using Textures;
using ValueProviders;

/// <summary>
/// An expression for getting the value referenced by a table reference.
/// </summary>
internal class ReferenceEvaluator : ParameterizedNode {
    
    /// <summary>
    /// Creates a reference evaluator instance.
    /// </summary>
    /// <param name="precedence">Operator precedence for the expression.</param>
    public ReferenceEvaluator(int precedence)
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
    /// <param name="defaultBaseUnitType">The base unit type used by default if no type is specified by the property.</param>
    /// <param name="defaultBaseDisplayType">The default base display type which defaults to default base unit type.</param>
    public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace parentRunSpace, ref Int32 valueStackIndex, ExpressionValue[] valueStack,
		Dorvetec.DorvetecEnums.UnitType defaultBaseUnitType, Int32 defaultBaseDisplayType,
		Calendars.UnitConversions facilityElement, Boolean requiresRunSpaceArgument, IErrorReporter errorReporter)
    {
        var pointer = valueStackIndex - 1;
        // The reference is read from the top of the stack, and that slot is overwritten by the
        // result on every successful path.
        ResolvedReference tableColumnRef = valueStack[pointer].GetTableRow();
        if (tableColumnRef == null || tableColumnRef.GetTable() == null)
        {
            errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveTableReference(), tokenRunSpace, objectRunSpace, parentRunSpace);
            return Token2.Zero;
        }

        var tableRunSpace = tableColumnRef.GetTableOwnerRunSpace();
        if (tableRunSpace == null)
        {
            errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveTableParent(), tokenRunSpace, objectRunSpace, parentRunSpace);
            return Token2.Zero;
        }

        // The lookupOwner result decides which branch runs below; when it is null, the first
        // branch is taken.
        ModelRun lookupOwner = RandomStreamLocator.GetRandomStream(objectRunSpace, tokenRunSpace);
        if (tableColumnRef.GetPreferredTableRowReferences() != null)
        {
            if (lookupOwner == null || lookupOwner.SearchAssociatedObjectsOfCandidateObjectsForTableReferences())
            {
                // The reference table's own cached row data is preferred. The comparison with true
                // is needed because the null-conditional call can return null.
                if (tableColumnRef.GetPreferredTableRowReferences()?.tableRowReferences.ContainsTable(tableColumnRef.GetTable(), objectRunSpace, StatisticsLevel.Level0) == true)
                {
                    valueStack[pointer] = (ExpressionValue)(double)tableColumnRef.GetPreferredTableRowReferences().tableRowReferences.CountRows(tableColumnRef.GetTable(), tableRunSpace);
					return Token2.Zero;
                }
                else if ((tableColumnRef.GetPreferredTableRowReferences() as TransferNode)?.GetNodeInput()?.GetContext() is FixedObjectRunSpace options && options.tableRowReferences.ContainsTable(tableColumnRef.GetTable(), objectRunSpace, StatisticsLevel.Level0))
                {
                    valueStack[pointer] = (ExpressionValue)(double)options.tableRowReferences.CountRows(tableColumnRef.GetTable(), tableRunSpace);
					return Token2.Zero;
                }

                // When neither cache applies, the value is read straight from the table's run
                // space.
                valueStack[pointer] = (ExpressionValue)(double)tableColumnRef.GetTable().CountTableRows(tableRunSpace);
            }
            else
            {
                // Inside this outer block C() is already known to be non-null, so this test always
                // passes.
                if (tableColumnRef.GetPreferredTableRowReferences() != null)
                    tableElementRunSpace = tableColumnRef.GetPreferredTableRowReferences();
                valueStack[pointer] = (ExpressionValue)(double)tableColumnRef.GetTable().LocateRow(tokenRunSpace, tableElementRunSpace, tableRunSpace);
            }
            return Token2.Zero;
        }
        
        // Without C(), the table element run space passed in by the caller is kept.
        if (tableColumnRef.GetPreferredTableRowReferences() != null)
            tableElementRunSpace = tableColumnRef.GetPreferredTableRowReferences();

        valueStack[pointer] = (ExpressionValue)(double)tableColumnRef.GetTable().LocateRow(tokenRunSpace, tableElementRunSpace, tableRunSpace);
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
    /// Displays the reference as an infix string.
    /// </summary>
    /// <param name="childNodeInfix">Expression for the first child node.</param>
    /// <returns>Expression infix string.</returns>
    public override String ToInfixString(Func<String> popFunc, Operation childNodeInfix)
    {
        return this.JoinNames(popFunc, () => ReferenceNames.AvailableRowCountKeyword);
    }
}
