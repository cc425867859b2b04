/*
 * TimeInProcess is a zero-argument expression function. It subtracts the task's CachedEvaluation
 * from the model context's current hours. It then converts that difference from base units into
 * the unit type and subtype the caller requested.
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


internal class TimeInProcessFunction : ParameterizedFunction
{
    public TimeInProcessFunction(int columnNum) : base(columnNum) { }

    protected override string FunctionName => "TimeInProcess";

    public override int NumberRequiredParameters => 0;

    protected override ExpressionValue GetValue(TaskNode taskNode, ExpressionValue parentData, ObjectRunSpace objectRunSpace, ExecutionContext tokenRunSpace, DorvetecEnums.UnitType unitBase, int unitSubType, UnitConversions unitConversions, IErrorReporter errorReporter)
    {
        Dorvetec.DorvetecEnums.UnitType tmpUnitBase = unitBase;
        int tmpUnitSubType = unitSubType;
        // The cast requires the passed conversions object to implement ICurrencyAware, otherwise
        // an InvalidCastException is thrown.
        ICurrencyAware conversions = (ICurrencyAware)unitConversions;
        // CachedEvaluation is subtracted from CurrentHours, so both must share a unit. For
        // example, 10.5 minus 8 gives 2.5 base units before FromBaseUnits converts it.
        double valueAM = objectRunSpace.GetModelContext().CurrentHours() - taskNode.CachedEvaluation;

        return ComponentExtensions.UnitConversions.FromBaseUnits(tmpUnitBase, tmpUnitSubType, conversions, valueAM);
    }
}
