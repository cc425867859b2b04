/*
 * SeizedResources.CapacitySeizedOf is a one-argument expression function. It uses
 * SeizeRecordQueries.SumSequences to total the task's seize records against the object given as
 * the argument.
 */
namespace Visuals;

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


internal class SeizedResourcesCapacitySeizedOfFunction : ParameterizedFunction
{
    public SeizedResourcesCapacitySeizedOfFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "SeizedResources.CapacitySeizedOf";

    public override int NumberRequiredParameters => 1;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        // The as cast yields null when the argument's element is not an ObjectRunSpace.
        ObjectRunSpace obj = parentData.GetElement() as ObjectRunSpace;
        // A missing or non-object argument gives 0.0 without querying the records.
        return obj == null ? 0.0 : SeizeRecordQueries.SumSequences(obj, taskNode.GetAvailableTokens());
    }
}
