/*
 * Keeps a nullable date-time state as a double? count of hours from the model's start time, and
 * turns it into DateTime? only where it is read or written from outside.
 * NullableDoubleValueConverter checks incoming expression numbers against the date-time range and
 * otherwise passes them through unchanged. NullableDoubleColumn converts the stored hours to
 * DateTime? for GetValue, SetValue and the table accessors. NullableDoubleArrayInitializer
 * supplies numeric initial values for array states, and null and NaN stand for each other
 * throughout.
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

internal class NullableDoubleValueConverter : IExpressionValueConverter<double?>, IEqualityComparer<double?>
{
    public double? FromExpressionResult(double? current, ExpressionValue result, int index, StateInstance state)
    {
        double number = (double) result;
        if (double.IsNaN(number))
            return new double?();
        if (double.IsInfinity(number))
        {
            var runSpace1 = state.GetRunSpace();
            runSpace1.runtimeErrorHandler(runSpace1.GetModelContext().CurrentHours(), state.GetRunSpace(), runSpace1.ElementDefinition, null, string.Format(ResourceStrings.ErrorDateTimeStateAssigningNonDateTime(), number, state.Name), null);
        }

        try
        {
            // The converted date is discarded. The call only checks that the hours map to a
            // representable date, and the raw number is returned either way.
            state.GetRunSpace().GetModelContext().HoursToDateTime(number);
        }
        catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is OverflowException || ex is ArgumentException)
        {
            var runSpace2 = state.GetRunSpace();
            runSpace2.runtimeErrorHandler(runSpace2.GetModelContext().CurrentHours(), state.GetRunSpace(), runSpace2.ElementDefinition, null, string.Format(ResourceStrings.ErrorDateTimeStateAssigningOutOfRangeDateTime(), number, state.Name), null);
        }

        // If the error handler returns, infinite and out-of-range numbers are still stored as they
        // are.
        return number;
    }

    public ExpressionValue ToExpressionResult(double? value, int index, StateInstance state)
    {
        // Stored hours pass through unchanged, and null becomes NaN.
        if (value.HasValue)
            return value.Value;
        return double.NaN;
    }

    public string FormattedValue(IStatisticsSettings settings, double? value, int index, StateInstance state)
    {
        if (!value.HasValue)
            return "[None]";

        // Displays the date reached by adding the hours to the model start time, in the current
        // culture's default format.
        return (state.GetRunSpace().GetModelContext().StartTime() + TimeConversion.HoursToTimeSpan(value.Value)).ToString();
    }

    public double? GetInitialValue(StateInstance state, ObjectRunSpace runSpace)
    {
        // The definition's initial date becomes its offset in hours from the start time of the run
        // space passed in, or null if the definition has none.
        DateTime? nullable = state.GetStateVariable().Definition.GetInitialDateTime();
        if (!nullable.HasValue)
            return new double?();

        DateTime startTime = runSpace.GetModelContext().StartTime();
        return TimeConversion.TimeSpanToHours(nullable.Value - startTime);
    }

    public bool Equals(double? left, double? right)
    {
        double? nullable1 = left;
        double? nullable2 = right;
        // The non-short-circuit & evaluates both tests. Two nulls compare 0 == 0 with equal
        // HasValue, so they match, while null and 0.0 pass the first test but fail the second.
        // FromExpressionResult maps NaN to null.
        return nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue;
    }

    public int GetHashCode(double? value)
    {
        return value.GetHashCode();
    }
}

internal class NullableDoubleColumn : ExpressionStateBase<double?, NullableDoubleValueConverter>
{
    public NullableDoubleColumn(StateVariable2 stateVariable, LogExpressions.ElementRunSpace runSpace)
        : base(stateVariable, runSpace)
    {
    }

    /// <summary>
    /// Returns a date rather than the stored hours: the start time plus the hours, or null.
    /// </summary>
    public DateTime? GetValue()
    {
        if (!StoredValue.HasValue)
            return new DateTime?();

        return GetRunSpace().GetModelContext().StartTime() + TimeConversion.HoursToTimeSpan(StoredValue.Value);
    }

    public void SetValue(DateTime? value)
    {
        // This is the inverse of GetValue: a date becomes its offset in hours from the start time.
        // No range check runs on this path.
        if (!value.HasValue)
            StoredValue = new double?();
        else
            StoredValue = TimeConversion.TimeSpanToHours(value.Value - GetRunSpace().GetModelContext().StartTime());

        // Notifies once, after either branch has stored its value.
        NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    public override object TableValue(IStatisticsSettings settings)
    {
        // Tables see the DateTime? form rather than the raw hours.
        return GetValue();
    }

    public override void SetTableValue(object value, IStatisticsSettings settings)
    {
        // The table object is unboxed as DateTime?, converted back to hours and stored without a
        // change notification.
        DateTime? nullable = (DateTime?) value;
        if (!nullable.HasValue)
        {
            StoredValue = new double?();
        }
        else
        {
            StoredValue = TimeConversion.TimeSpanToHours(nullable.Value - GetRunSpace().GetModelContext().StartTime());
        }
    }
}

internal class NullableDoubleArrayInitializer : ArrayStateBase<double?, NullableDoubleValueConverter>
{
    public NullableDoubleArrayInitializer(StateVariable2 stateVariable, LogExpressions.ElementRunSpace runSpace)
        : base(stateVariable, runSpace)
    {
    }

    protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace)
    {
        // Non-numeric results fall back to 0.0, which is zero hours.
        var value = (ExpressionValue) property.Evaluate(null, runSpace);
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
