/*
 * SeizedResources.IndexOfItem is a one-argument expression function. It gives the 1-based position
 * of the argument object among the task's seize records.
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


internal class SeizedResourcesIndexOfItemFunction : ParameterizedFunction
{
    public SeizedResourcesIndexOfItemFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "SeizedResources.IndexOfItem";

    public override int NumberRequiredParameters => 1;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        ObjectRunSpace wv = parentData.GetElement() as ObjectRunSpace;
        // FindOriginIndex is 0-based, so an index of 2 becomes 3. An index of -1 becomes 0, the
        // same result as a non-object argument.
        return wv == null ? 0 : SeizeRecordQueries.FindOriginIndex(wv, taskNode.GetAvailableTokens()) + 1;
    }
}
