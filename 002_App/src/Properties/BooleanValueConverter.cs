/*
 * Maps boolean state values to and from the numbers the expression engine works with, using 1.0
 * for true and 0.0 for false. BooleanValueConverter gives the generic state bases their
 * conversions, display text, initial value and equality. BooleanColumn holds a single stored
 * value, and BooleanArrayInitializer supplies numeric initial values to an array state.
 */
namespace Properties;

using System.Collections.Generic;
using AllocationModel;
using Bindings;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using Properties2;
using Storage;
using Tables;

internal class BooleanValueConverter : IExpressionValueConverter<bool>, IEqualityComparer<bool>
{
    public bool FromExpressionResult(bool current, ExpressionValue result, int index, StateInstance state)
    {
        double number = (double) result;
        // Any number other than 0 or 1 goes to the run space's error handler, stamped with the
        // current model hours. If the handler returns, only 1.0 yields true, so values such as 2.0
        // or 0.5 become false.
        if (number != 0.0 && number != 1.0)
        {
            var runSpace = state.GetRunSpace();
            runSpace.runtimeErrorHandler(runSpace.GetModelContext().CurrentHours(), state.GetRunSpace(), runSpace.ElementDefinition, null, string.Format(ResourceStrings.ErrorBooleanStateAssigningNonBoolean(), number, state.Name), null);
        }

        return number == 1.0;
    }

    public ExpressionValue ToExpressionResult(bool value, int index, StateInstance state)
    {
        // False becomes 0.0 and true becomes 1.0, the inverse of FromExpressionResult.
        return !value ? 0.0 : 1.0;
    }

    public string FormattedValue(IStatisticsSettings settings, bool value, int index, StateInstance state)
    {
        // The text is fixed English and does not depend on the settings.
        return value ? "True" : "False";
    }

    public bool GetInitialValue(StateInstance state, ObjectRunSpace runSpace)
    {
        // The state variable's expression is evaluated in the given run space, and only exactly
        // 1.0 counts as true.
        return state.GetStateVariable().EvaluateValue(runSpace) == 1.0;
    }

    public bool Equals(bool left, bool right)
    {
        return left == right;
    }

    public int GetHashCode(bool value)
    {
        return value.GetHashCode();
    }
}

internal class BooleanColumn : ExpressionStateBase<bool, BooleanValueConverter>
{
    public BooleanColumn(StateVariable2 stateVariable, LogExpressions.ElementRunSpace runSpace)
        : base(stateVariable, runSpace)
    {
    }

    public bool GetValue()
    {
        return StoredValue;
    }

    public void SetValue(bool value)
    {
        StoredValue = value;
        // Setting the value directly raises a change notification with index -1, for the whole
        // value, while SetTableValue below stores the value without notifying.
        NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    public override object TableValue(IStatisticsSettings settings)
    {
        return StoredValue;
    }

    public override void SetTableValue(object value, IStatisticsSettings settings)
    {
        // A null or non-bool object makes this unboxing cast throw.
        StoredValue = (bool) value;
    }
}

internal class BooleanArrayInitializer : ArrayStateBase<bool, BooleanValueConverter>
{
    public BooleanArrayInitializer(StateVariable2 stateVariable, LogExpressions.ElementRunSpace runSpace)
        : base(stateVariable, runSpace)
    {
    }

    protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace)
    {
        var value = (ExpressionValue) property.Evaluate(null, runSpace);
        // A non-numeric property result falls back to 0.0, which is the false value.
        if (value.ResultType == Dorvetec.ExpressionResultType.Number)
            return value;
        return 0.0;
    }

    protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ElementHandle<PropertyInstance> prop, int index, ObjectRunSpace runSpace)
    {
        // The same rule applies to each repeat-group row: index selects the row, and non-numbers
        // become 0.0.
        var value = prop.Resolve(null, runSpace, index);
        if (value.ResultType == Dorvetec.ExpressionResultType.Number)
            return (ExpressionValue) value;
        return 0.0;
    }
}
