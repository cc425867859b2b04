/*
 * Stores nullable date-time state values and turns them into expression numbers, measured as hours
 * from the model's start time, with NaN standing for no value. NullableDateTimeValueConverter does
 * the conversions, range checks and equality. NullableDateTimeColumn keeps a single value as
 * DateTime?, and NullableDateTimeArrayInitializer supplies numeric initial values for array
 * states, replacing non-numbers with 0.0.
 */
namespace Properties;

using System;
using System.Collections.Generic;
using AllocationModel;
using Bindings;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using Properties2;
using Storage;
using Support;
using Tables;

internal class NullableDateTimeValueConverter : IExpressionValueConverter<DateTime?>, IEqualityComparer<DateTime?>
{
    public DateTime? FromExpressionResult(DateTime? current, ExpressionValue result, int index, StateInstance state)
    {
        double number = (double) result;
        // NaN is the expression form of no value, so it maps to null without any error.
        if (double.IsNaN(number))
            return new DateTime?();
        if (double.IsInfinity(number))
        {
            var runSpace1 = state.GetRunSpace();
            // Infinity is reported here, and if the handler returns, it is still passed to
            // HoursToDateTime below, where a range failure is caught and reported again.
            runSpace1.runtimeErrorHandler(runSpace1.GetModelContext().CurrentHours(), state.GetRunSpace(), runSpace1.ElementDefinition, null, string.Format(ResourceStrings.ErrorDateTimeStateAssigningNonDateTime(), number, state.Name), null);
        }

        // The result starts as null, so a conversion that throws leaves it null once the error has
        // been reported.
        DateTime? nullable = new DateTime?();
        try
        {
            nullable = state.GetRunSpace().GetModelContext().HoursToDateTime(number);
        }
        catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is OverflowException || ex is ArgumentException)
        {
            // Only range, overflow and argument exceptions from the conversion are reported here,
            // and other exception types propagate to the caller.
            var runSpace2 = state.GetRunSpace();
            runSpace2.runtimeErrorHandler(runSpace2.GetModelContext().CurrentHours(), state.GetRunSpace(), runSpace2.ElementDefinition, null, string.Format(ResourceStrings.ErrorDateTimeStateAssigningOutOfRangeDateTime(), number, state.Name), null);
        }

        return nullable;
    }

    public ExpressionValue ToExpressionResult(DateTime? value, int index, StateInstance state)
    {
        // Null becomes NaN, matching the NaN-to-null rule in FromExpressionResult.
        if (!value.HasValue)
            return double.NaN;

        DateTime startTime = state.GetRunSpace().GetModelContext().StartTime();
        // The date is expressed as its offset from the model start time, converted to hours, so a
        // date before the start time gives a negative span.
        return TimeConversion.TimeSpanToHours(value.Value - startTime);
    }

    public string FormattedValue(IStatisticsSettings settings, DateTime? value, int index, StateInstance state)
    {
        if (!value.HasValue)
            return "[None]";

        // Uses the current culture's default DateTime format.
        return value.Value.ToString();
    }

    public DateTime? GetInitialValue(StateInstance state, ObjectRunSpace runSpace)
    {
        // The initial value is read straight from the definition, and unlike the boolean converter
        // no expression is evaluated.
        return state.GetStateVariable().Definition.GetInitialDateTime();
    }

    public bool Equals(DateTime? left, DateTime? right)
    {
        DateTime? nullable1 = left;
        DateTime? nullable2 = right;
        // Two nulls are equal, and a null never equals a value. Otherwise the DateTime == operator
        // compares ticks and ignores Kind.
        if (nullable1.HasValue != nullable2.HasValue)
            return false;
        if (!nullable1.HasValue)
            return true;

        return nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault();
    }

    public int GetHashCode(DateTime? value)
    {
        return value.GetHashCode();
    }
}

internal class NullableDateTimeColumn : ExpressionStateBase<DateTime?, NullableDateTimeValueConverter>
{
    public NullableDateTimeColumn(StateVariable2 stateVariable, LogExpressions.ElementRunSpace runSpace)
        : base(stateVariable, runSpace)
    {
    }

    public DateTime? GetValue()
    {
        return StoredValue;
    }

    public void SetValue(DateTime? value)
    {
        StoredValue = value;
        // Notifies with index -1 after storing, while SetTableValue stores without notifying.
        NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    public override object TableValue(IStatisticsSettings settings)
    {
        return StoredValue;
    }

    public override void SetTableValue(object value, IStatisticsSettings settings)
    {
        // A null object unboxes to an empty DateTime?, and an object of another type throws.
        StoredValue = (DateTime?) value;
    }
}

internal class NullableDateTimeArrayInitializer : ArrayStateBase<DateTime?, NullableDateTimeValueConverter>
{
    public NullableDateTimeArrayInitializer(StateVariable2 stateVariable, LogExpressions.ElementRunSpace runSpace)
        : base(stateVariable, runSpace)
    {
    }

    protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace)
    {
        var value = (ExpressionValue) property.Evaluate(null, runSpace);
        // Non-numeric property results become 0.0.
        if (value.ResultType == Dorvetec.ExpressionResultType.Number)
            return value;
        return 0.0;
    }

    protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ElementHandle<PropertyInstance> prop, int index, ObjectRunSpace runSpace)
    {
        // For each repeat-group row, index selects the row, and a non-number becomes 0.0.
        var value = (ExpressionValue) prop.Resolve(null, runSpace, index);
        if (value.ResultType == Dorvetec.ExpressionResultType.Number)
            return value;
        return 0.0;
    }
}
