/*
 * TimeStarted is a zero-argument expression function that returns the task's CachedEvaluation.
 * This is the same value TimeInProcess subtracts from the current hours, converted from base units
 * into the requested unit type and subtype.
 */
namespace EntityTokens;

using AddInLoading;
using Properties;
using ModelHelpers;
using ComponentExtensions;
using Calendars;
using Expressions;
using Storage;
using Expressions2;
using LogExpressions;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using UnitConversions = Calendars.UnitConversions;


internal class TimeStartedFunction : ParameterizedFunction
{
    public TimeStartedFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "TimeStarted";

    public override int NumberRequiredParameters => 0;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        Dorvetec.DorvetecEnums.UnitType tmpUnitBase = unitBase;
        int tmpUnitSubType = unitSubType;
        // The cast requires the passed conversions object to implement ICurrencyAware, otherwise
        // an InvalidCastException is thrown.
        ICurrencyAware conversions = (ICurrencyAware)unitConversions;
        // The cached value passes through unchanged before conversion, so a stored 8 is reported
        // as 8 base units expressed in unitBase.
        double valueAM = taskNode.CachedEvaluation;

        return ComponentExtensions.UnitConversions.FromBaseUnits(tmpUnitBase, tmpUnitSubType, conversions, valueAM);
    }
}
