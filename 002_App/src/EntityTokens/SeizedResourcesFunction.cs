/*
 * SeizedResources is a zero-argument expression function. It counts the seize records that the
 * task returns from GetAvailableTokens.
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


internal class SeizedResourcesFunction : ParameterizedFunction
{
    public SeizedResourcesFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "SeizedResources";

    public override int NumberRequiredParameters => 0;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        List<SeizeRecord> seizeReferences = taskNode.GetAvailableTokens();
        // A null list counts as 0, so a task holding nothing yields 0 instead of failing.
        // SeizedResources.NumberItems computes the same count.
        return seizeReferences?.Count ?? 0;
    }
}
