/*
 * SeizedResources.NumberItems is a zero-argument expression function. It gives the number of seize
 * records the task returns from GetAvailableTokens.
 */
namespace EntityTokens;

using System.Collections.Generic;
using AddInLoading;
using Routing;
using Properties;
using ModelHelpers;
using Calendars;
using Expressions;
using Storage;
using Expressions2;
using LogExpressions;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;


internal class SeizedResourcesNumberItemsFunction : ParameterizedFunction
{
    public SeizedResourcesNumberItemsFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "SeizedResources.NumberItems";

    public override int NumberRequiredParameters => 0;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        List<SeizeRecord> items = taskNode.GetAvailableTokens();
        // A list of three records gives 3, and a null list gives 0 rather than throwing, matching
        // SeizedResources.
        return items?.Count ?? 0;
    }
}
