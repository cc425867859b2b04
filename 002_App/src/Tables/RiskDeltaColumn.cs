/*
 * Shows, per row, how the target's Mean changed from the previous run (other target and cache) to
 * this one, headed "Change" under the risk category. The raw difference is current minus previous.
 * The data format turns it into a converted number, a truncated int, a DurationValue or a status
 * string.
 */
namespace Tables;

using System;
using Bindings;
using ModelHelpers;
using ValueProviders;

internal class RiskDeltaColumn : DoubleColumnBase
{
    private readonly TableTarget otherTarget;

    private readonly PerformanceRowCache otherContainer;

    /// <summary>
    /// Named as the target name plus "RiskDelta"; the previous target and cache form the baseline
    /// side.
    /// </summary>
    public RiskDeltaColumn(TableTarget tableTarget, PerformanceRowCache cache, TableTarget previousTarget, PerformanceRowCache previousCache) : base(tableTarget, cache, "RiskDelta")
    {
        this.otherTarget = previousTarget;
        this.otherContainer = previousCache;
    }

    public override string Category
    {
        get
        {
            return string.Format(Localization.ResourceStrings.TableTargetRiskCategoryFormat(), this.target.GetShortName());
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
        return result.Mean;
    }

    public override object GetValue(object component)
    {
        TableRow row = component as TableRow;
        if (row != null)
        {
            // Each Mean comes from the same row index in its own cache. For example, 4.0 now and
            // 5.5 before give -1.5, and NaN on either side gives NaN.
            double valueFrom = this.GetValueFrom(this.container.GetResult(row.RowIndex, this.target));
            double num = this.GetValueFrom(this.otherContainer.GetResult(row.RowIndex, this.otherTarget));
            double num2 = valueFrom - num;
            switch (this.target.GetDataFormat())
            {
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Number:
                    // Reports the difference in display units using the target's unit type, unit
                    // code and statistics settings.
                    return ComponentExtensions.UnitConversions.FromBaseUnits(this.target.GetUnitType(), this.target.valueExpression.GetUnitCode(), (ComponentExtensions.ICurrencyAware)GetStatisticsSettings(), num2);
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer:
                    {
                        if (double.IsNaN(num2))
                        {
                            // int.MinValue stands in for NaN, which an int cannot hold. Other
                            // values are converted and then truncated toward zero, so -1.5 gives
                            // -1.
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
                        // The hours difference becomes a DurationValue through HoursToTimeSpan;
                        // NaN returns DurationValue.NoValue.
                        return new DurationValue(Support.TimeConversion.HoursToTimeSpan(num3));
                    }
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean:
                    {
                        if (double.IsNaN(num2))
                        {
                            return null;
                        }
                        // Only the sign counts: positive gives "Now True", negative gives "Now
                        // False", zero gives "Same", and NaN gives null.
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
        // Formats outside these four cases, and non-TableRow components, give null.
        return null;
    }

    public override Type PropertyType
    {
        get
        {
            // Declares the type GetValue actually returns per format, so DateTime maps to
            // DurationValue and Boolean to string here.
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
