/*
 * SeizedResources.Contains is a one-argument expression function. It returns 1 when the argument
 * object is found among the task's seize records and 0 otherwise.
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


internal class SeizedResourcesContainsFunction : ParameterizedFunction
{
    public SeizedResourcesContainsFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "SeizedResources.Contains";

    public override int NumberRequiredParameters => 1;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        ObjectRunSpace obj = parentData.GetElement() as ObjectRunSpace;
        // A negative index from FindOriginIndex counts as not found. A non-object argument also
        // gives 0, and short-circuiting skips the search in that case.
        return obj == null || SeizeRecordQueries.FindOriginIndex(obj, taskNode.GetAvailableTokens()) < 0 ? 0 : 1;
    }
}
