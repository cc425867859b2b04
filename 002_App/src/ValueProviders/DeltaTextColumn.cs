/*
 * Text column that shows how a target's within-bounds probability changed from the previous run to
 * this one for each row, under the risk category. Each side computes its probability with its own
 * target's confidence interval type.
 */
namespace ValueProviders;

using System;
using Bindings;
using ModelHelpers;

internal class DeltaTextColumn : ColumnDescriptorBase
{
    private readonly TableTarget otherTarget;
    private readonly PerformanceRowCache otherContainer;

    public DeltaTextColumn(TableTarget tableTarget, PerformanceRowCache cache, TableTarget previousTarget, PerformanceRowCache previousCache) : base(tableTarget.Name + ComponentExtensions.ColumnSuffixes.RiskProbabilitySuffix + "Delta", tableTarget, cache) {
        this.otherTarget = previousTarget;
        this.otherContainer = previousCache;
    }

    public override string Category {
        get {
            return string.Format(Localization.ResourceStrings.TableTargetRiskCategoryFormat(), target.GetShortName());
        }
    }

    public override string DisplayName {
        get {
            return Localization.ResourceStrings.TableTargetProbabilityChangeHeader();
        }
    }

    public override string Description {
        get {
            return Localization.ResourceStrings.TableTargetProbabilityChangeDescription();
        }
    }

    protected override System.Attribute[] AttributeArray {
        get {
            var attributes = new System.Collections.Generic.List<System.Attribute>(base.AttributeArray);
            // Keeps the base attributes, including the pointer to the DeltaColorColumn named this
            // Name plus "Color", and adds a display format.
            var attr = new System.ComponentModel.DataAnnotations.DisplayFormatAttribute { DataFormatString = "{n}" };
            attributes.Add(attr);
            return attributes.ToArray();
        }
        set {
            base.AttributeArray = value;
        }
    }

    public override object GetValue(object component) {
        TableRow row = component as TableRow;
        if (row != null) {
            double num = this.container.GetResult(row.RowIndex, this.target).ComputeInBoundsConfidence(this.target.GetConfidenceIntervalType());
            double num2 = this.otherContainer.GetResult(row.RowIndex, this.otherTarget).ComputeInBoundsConfidence(this.otherTarget.GetConfidenceIntervalType());
            // A NaN probability prints "(No value)". Other values use the "p" format, so 0.25
            // prints as 25 percent with the current culture's decimals and symbol.
            string text = double.IsNaN(num) ? "(No value)" : num.ToString("p");
            string text2 = double.IsNaN(num2) ? "(No value)" : num2.ToString("p");
            // Compares the raw doubles, not the text. NaN never equals NaN, so two missing values
            // print "(No value) → (No value)".
            if (num == num2) {
                return string.Format("Still {0}", text);
            }
            // The previous value comes first: 0.2 then 0.25 prints the 20 percent text, an arrow,
            // then the 25 percent text.
            return string.Format("{0} → {1}", text2, text);
        }
        return null;
    }

    public override Type PropertyType {
        get {
            return typeof(string);
        }
    }
}
