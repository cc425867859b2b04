/*
 * ExecutionID is a zero-argument expression function. Its value is the InstanceId of the task that
 * ParameterizedFunction.Evaluate takes from the stack, and the result replaces that task's slot.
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


internal class ExecutionIdFunction : ParameterizedFunction
{
    /// <summary>
    /// columnNum passes straight to the base constructor, which derives the argument count from it.
    /// </summary>
    public ExecutionIdFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "ExecutionID";

    public override int NumberRequiredParameters => 0;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        return taskNode.InstanceId;
    }
}
