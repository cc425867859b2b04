/*
 * SeizedResources.LastItem is a zero-argument expression function. It yields, as an element, the
 * origin of the task's last seize record. Its Scope is built from the object definition in the
 * service container.
 */
namespace Visuals;

using AddInLoading;
using Routing;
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
using System.Collections.Generic;


internal class SeizedResourcesLastItemFunction : ParameterizedFunction
{
    private readonly ServiceContainer serviceContainer;
    public SeizedResourcesLastItemFunction(int columnNum, ServiceContainer services) : base(columnNum)
    {
        serviceContainer = services;
    }

    protected override string FunctionName => "SeizedResources.LastItem";

    public override int NumberRequiredParameters => 0;

    public override Operand Scope => Operand.FromSource(ObjectDefinition.GetDefinition(serviceContainer));

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        List<SeizeRecord> items = taskNode.GetAvailableTokens();
        // Count minus 1 picks the last record, for example index 2 of three. A null or empty list
        // is checked first, so the index is never -1; that case yields an element value wrapping
        // null.
        return new ExpressionValue((ElementRunSpace)(items != null && items.Count > 0 ? items[items.Count - 1].GetOrigin() : null));
    }
}
