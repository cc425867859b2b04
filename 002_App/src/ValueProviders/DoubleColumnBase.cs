/*
 * Base for the numeric columns: the name is the target name plus a suffix, and a subclass picks
 * which TargetResult field to read. GetValue passes that raw double to the target's
 * GetTargetValue. The property type follows the target's data format, and Number columns also get
 * a display format attribute.
 */
namespace ValueProviders;

using System;
using Bindings;
using ModelHelpers;

internal abstract class DoubleColumnBase : ColumnDescriptorBase
{
    protected abstract double GetValueFrom(TargetResult result);

    protected DoubleColumnBase(TableTarget tableTarget, PerformanceRowCache cache, string suffix) : base(tableTarget.Name + suffix, tableTarget, cache)
    {
    }

    public override string DisplayName => Localization.ResourceStrings.TableTargetValueHeader() + target.GetUnitsSuffix();

    protected override System.Attribute[] AttributeArray
    {
        get
        {
            var list = new System.Collections.Generic.List<System.Attribute>(base.AttributeArray);

            if (this.target.GetDataFormat() == Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Number)
            {
                // The target's own DisplayFormat wins; a null or blank one falls back to "N4", so
                // 3.14159 shows as 3.1416.
                string str = this.target.DisplayFormat;
                if (string.IsNullOrWhiteSpace(str))
                {
                    str = "N4";
                }
                list.Add(new System.ComponentModel.DataAnnotations.DisplayFormatAttribute { DataFormatString = str });
            }

            return list.ToArray();
        }
        set
        {
            base.AttributeArray = value;
        }
    }
    /// <summary>
    /// The target's statistics settings, which DifferenceColumn and RiskDeltaColumn cast to
    /// ICurrencyAware for unit conversion.
    /// </summary>
    protected Calendars.UnitConversions GetStatisticsSettings() {
        // A null target gives null settings rather than an exception.
        return this.target?.GetStatisticsSettings();
    }

    public override object GetValue(object component) {
        TableRow row = component as TableRow;
        if (row != null) {
            double valueFrom = this.GetValueFrom(this.container.GetResult(row.RowIndex, this.target));
            // The row index selects the cached result; a component that is not a TableRow gives
            // null.
            return this.target.GetTargetValue(valueFrom);
        }
        return null;
    }

    public override Type PropertyType {
        get {
            // Integer, DateTime and Boolean map to int, DateTime and bool; every other format
            // reports double.
            switch (this.target.GetDataFormat()) {
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer:
                    return typeof(int);
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.DateTime:
                    return typeof(DateTime);
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Boolean:
                    return typeof(bool);
                default:
                    return typeof(double);
            }
        }
    }
}
