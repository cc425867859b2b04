/*
 * AssociatedObject is an expression function that takes no arguments. It yields the element two
 * ownership levels above the task on the stack: the task's Owner, then that owner's Owner().
 * ParameterizedFunction.Evaluate finds the task and writes this result back into the task's slot.
 */
namespace EntityTokens;

using AddInLoading;
using Constraints;
using Properties;
using ModelHelpers;
using Calendars;
using Expressions;
using Storage;
using Expressions2;
using LogExpressions;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;


internal class AssociatedObjectFunction : ParameterizedFunction
{
    private readonly ServiceContainer serviceContainer;
    public AssociatedObjectFunction(int columnNum, ServiceContainer services) : base(columnNum)
    {
        serviceContainer = services;
    }

    protected override string FunctionName => "AssociatedObject";

    public override int NumberRequiredParameters => 0;

    /// <summary>
    /// Scope is built from the object definition fetched through the service container stored by
    /// the constructor.
    /// </summary>
    public override Operand Scope => Operand.FromSource(ObjectDefinition.GetDefinition(serviceContainer));

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        // The cast to ElementRunSpace selects that type's conversion to ExpressionValue.
        return (ElementRunSpace)taskNode.Owner.Owner();
    }
}
