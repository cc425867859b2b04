/*
 * SequenceNumber is a zero-argument expression function. Its value is the task's Time turned into
 * text with ToString, so expressions receive a string, not a number.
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


internal class SequenceNumberFunction : ParameterizedFunction
{
    public SequenceNumberFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "SequenceNumber";

    public override int NumberRequiredParameters => 0;

    /// <summary>
    /// The parentData and unit arguments are not used. Only the task found by the base class
    /// matters.
    /// </summary>
    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        return taskNode.Time.ToString();
    }
}
