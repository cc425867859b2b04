/*
 * Name is a zero-argument expression function returning the Name of the task that
 * ParameterizedFunction.Evaluate pulls from the stack. When that slot holds no task, the base
 * reports an error and this class is never asked for a value.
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


internal class NameFunction : ParameterizedFunction
{
    public NameFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "Name";

    public override int NumberRequiredParameters => 0;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        return taskNode.Name;
    }
}
