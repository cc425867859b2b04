/*
 * SeizedResources.ItemAtIndex is a one-argument expression function. It returns, as an element,
 * the origin of the seize record at a 1-based position. Positions outside the list return
 * ExpressionValue.ElementValue. An error is reported only when the run context asks for one.
 */
namespace Visuals;

using System;
using AddInLoading;
using Routing;
using Constraints;
using Localization;
using Properties;
using ModelHelpers;
using Calendars;
using Expressions;
using Storage;
using Expressions2;
using LogExpressions;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using System.Collections.Generic;


internal class SeizedResourcesItemAtIndexFunction : ParameterizedFunction
{
    private readonly ServiceContainer serviceContainer;
    public SeizedResourcesItemAtIndexFunction(int columnNum, ServiceContainer services) : base(columnNum)
    {
        serviceContainer = services;
    }

    protected override string FunctionName => "SeizedResources.ItemAtIndex";

    public override int NumberRequiredParameters => 1;

    public override Operand Scope => Operand.FromSource(ObjectDefinition.GetDefinition(serviceContainer));

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        // The position is truncated toward zero, so 2.7 reads item 2 and 0.5 becomes 0, which is
        // out of range.
        int itemNumber = (int)parentData.GetNumber();
        List<SeizeRecord> items = taskNode.GetAvailableTokens();
        // With three records the valid positions are 1 to 3. Positions 0 or 4, or a null list,
        // take the out-of-range path.
        if (items == null || items.Count < itemNumber || itemNumber < 1)
        {
            // Whether an out-of-range position is an error depends on the run context reached
            // through the evaluating object. Without that setting the function quietly returns an
            // empty element.
            if (((ElementRunSpace)objectRunSpace).GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
            {
                errorReporter.ReportError(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), FunctionName),
                    tokenRunSpace, objectRunSpace, null);
            }

            return ExpressionValue.ElementValue;
        }
        else
        {
            // Position 1 maps to list index 0, so with three records position 3 reads index 2.
            return (ElementRunSpace)items[itemNumber - 1].GetOrigin();
        }
    }
}
