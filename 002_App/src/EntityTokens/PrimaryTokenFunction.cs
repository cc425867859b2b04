/*
 * PrimaryToken is a zero-argument expression function that yields the task's Token as an element
 * value. Its Scope is built from the token definition held in the service container passed to the
 * constructor.
 */
using Definitions;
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
using Resources2;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;


internal class PrimaryTokenFunction : ParameterizedFunction
{
    private readonly ServiceContainer serviceContainer;
    public PrimaryTokenFunction(int columnNum, ServiceContainer services) : base(columnNum)
    {
        serviceContainer = services;
    }

    protected override string FunctionName => "PrimaryToken";

    public override int NumberRequiredParameters => 0;

    public override Operand Scope => Operand.FromSource(TokenDefinition.GetDefinition(serviceContainer));

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        // Token is cast to ElementRunSpace so the element conversion to ExpressionValue applies.
        // The base class then stores the result in the task's stack slot.
        return (ElementRunSpace)taskNode.Token;
    }
}
