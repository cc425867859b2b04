/*
 * SeizedResources.AggregateEfficiency is a one-argument expression function. It aggregates the
 * task's seize records using the aggregation mode its argument selects.
 */
namespace Visuals;

using AddInLoading;
using Routing;
using Properties;
using ModelHelpers;
using Calendars;
using Expressions;
using Dorvetec;
using Storage;
using Expressions2;
using LogExpressions;
using DorvetecEnums = Dorvetec.DorvetecEnums;


internal class SeizedResourcesAggregateEfficiencyFunction : ParameterizedFunction
{
    public SeizedResourcesAggregateEfficiencyFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "SeizedResources.AggregateEfficiency";

    public override int NumberRequiredParameters => 1;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        // The numeric argument is truncated to int and cast to AggregateEfficiencyType. An enum
        // cast accepts any integer, including values with no named member.
        DorvetecEnums.AggregateEfficiencyType enumData = (DorvetecEnums.AggregateEfficiencyType)parentData.GetNumber();
        // The record list from GetAvailableTokens, which other functions treat as possibly null,
        // is passed unchanged to SeizeRecordQueries.Aggregate.
        return SeizeRecordQueries.Aggregate(taskNode.GetAvailableTokens(), enumData);
    }
}
