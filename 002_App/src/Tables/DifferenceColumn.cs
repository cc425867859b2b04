/*
 * Shows, per row, how the target's PlanValue changed from the previous run (other target and
 * cache) to this one. It is headed "Change" under the plan category. The difference is current
 * minus previous, and the data format decides whether it comes back as a converted number, a
 * truncated int, a DurationValue or a "Same"/"Now True"/"Now False" string.
 */
namespace Tables;

using System;
using Bindings;
using ModelHelpers;
using ValueProviders;

internal class DifferenceColumn : DoubleColumnBase
{
    private readonly TableTarget otherTarget;

    private readonly PerformanceRowCache otherContainer;

    /// <summary>
    /// The property name is the target name plus "Difference"; the previous target and cache are
    /// the baseline.
    /// </summary>
    public DifferenceColumn(TableTarget tableTarget, PerformanceRowCache cache, TableTarget previousTarget, PerformanceRowCache previousCache) : base(tableTarget, cache, "Difference")
    {
        this.otherTarget = previousTarget;
        this.otherContainer = previousCache;
    }

    public override string Category
    {
        get
        {
            return string.Format(Localization.ResourceStrings.TableTargetPlanCategoryFormat(), this.target.GetShortName());
        }
    }

    public override string DisplayName
    {
        get
        {
            return "Change";
        }
    }

    protected override double GetValueFrom(TargetResult result)
    {
        return result.PlanValue;
    }

    public override object GetValue(object component)
    {
        TableRow row = component as TableRow;
        if (row != null)
        {
            // Both sides read the same row index from their own caches. For example, 12.5 now and
            // 10 before give 2.5, and NaN on either side makes the difference NaN.
            double valueFrom = this.GetValueFrom(this.container.GetResult(row.RowIndex, this.target));
            double num = this.GetValueFrom(this.otherContainer.GetResult(row.RowIndex, this.otherTarget));
            double num2 = valueFrom - num;
            switch (this.target.GetDataFormat())
            {
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Number:
                    // Converts the difference from base units with the target's unit type, its
                    // unit code, and its statistics settings cast to ICurrencyAware.
                    return ComponentExtensions.UnitConversions.FromBaseUnits(this.target.GetUnitType(), this.target.valueExpression.GetUnitCode(), (ComponentExtensions.ICurrencyAware)GetStatisticsSettings(), num2);
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer:
                    {
                        if (double.IsNaN(num2))
                        {
                            // An int cannot hold NaN, so int.MinValue marks a missing change.
                            // Otherwise the converted value is truncated toward zero, so 2.7 gives
                            // 2.
                            return int.MinValue;
                        }

                        return (int)ComponentExtensions.UnitConversions.FromBaseUnits(this.target.GetUnitType(), this.target.valueExpression.GetUnitCode(), (ComponentExtensions.ICurrencyAware)GetStatisticsSettings(), num2);
                    }
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.DateTime:
                    {
                        double num3 = valueFrom - num;
                        if (double.IsNaN(num3))
                        {
                            return DurationValue.NoValue;
                        }
                        // The difference goes through HoursToTimeSpan into a new DurationValue;
                        // NaN returns the shared NoValue.
                        return new DurationValue(Support.TimeConversion.HoursToTimeSpan(num3));
                    }
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean:
                    {
                        if (double.IsNaN(num2))
                        {
                            return null;
                        }
                        // Only the sign is used: 1 now and 0 before give "Now True", 0 and 1 give
                        // "Now False", and equal values give "Same".
                        if (num2 == 0.0)
                        {
                            return "Same";
                        }
                        if (num2 > 0.0)
                        {
                            return "Now True";
                        }
                        return "Now False";
                    }
            }
        }
        // Other formats and non-TableRow components give null.
        return null;
    }

    public override Type PropertyType
    {
        get
        {
            // Must match what GetValue returns for each format, which is why DateTime and Boolean
            // differ from DoubleColumnBase here.
            switch (this.target.GetDataFormat())
            {
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer:
                    return typeof(int);
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.DateTime:
                    return typeof(DurationValue);
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean:
                    return typeof(string);
                default:
                    return typeof(double);
            }
        }
    }
}
