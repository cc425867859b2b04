/*
 * IDNumber is a zero-argument expression function that evaluates to the task's Priority. The base
 * class locates the task on the stack and replaces it with this result.
 */
namespace EntityTokens;

using AddInLoading;
using Properties;
using ModelHelpers;
using Calendars;
using Expressions;
using Storage;
using Expressions2;
using LogExpressions;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;


internal class IdNumberFunction : ParameterizedFunction
{
    public IdNumberFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "IDNumber";

    public override int NumberRequiredParameters => 0;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        // The value is Priority itself, so whatever Priority holds is exactly what IDNumber
        // reports.
        return taskNode.Priority;
    }
}
