/*
 * Risk column that gives each row's within-bounds probability as a double. The value is computed
 * from the cached result with the target's confidence interval type.
 */
namespace ValueProviders;

using System;
using Bindings;
using ModelHelpers;

internal class PercentColumn : ColumnDescriptorBase
{
    public PercentColumn(TableTarget tableTarget, PerformanceRowCache cache) : base(tableTarget.Name + ComponentExtensions.ColumnSuffixes.RiskProbabilitySuffix, tableTarget, cache)
    {
    }

    protected override System.Attribute[] AttributeArray {
        get {
            var attributes = new System.Collections.Generic.List<System.Attribute>(base.AttributeArray);
            // Shows the fraction as a percentage, so 0.25 shows as 25 percent. The inherited
            // attributes still point to ColorColumn, which is named this Name plus "Color".
            var attr = new System.ComponentModel.DataAnnotations.DisplayFormatAttribute {
                DataFormatString = "{0:p}"
            };
            attributes.Add(attr);
            return attributes.ToArray();
        }
        set {
            base.AttributeArray = value;
        }
    }

    public override string DisplayName {
        get {
            // Fills the localized header format with the target's within-bounds text.
            return string.Format(Localization.ResourceStrings.TableTargetProbabilityHeader(), target.GetWithinBoundsText());
        }
    }
    public override string Category {
        get {
            return string.Format(Localization.ResourceStrings.TableTargetRiskCategoryFormat(), target.GetShortName());
        }
    }

    public override object GetValue(object component) {
        TableRow row = component as TableRow;
        if (row != null) {
            return this.container.GetResult(row.RowIndex, this.target).ComputeInBoundsConfidence(this.target.GetConfidenceIntervalType());
        }
        // Components that are not TableRows give null.
        return null;
    }

    public override Type PropertyType {
        get {
            return typeof(double);
        }
    }
}
