/*
 * Supplies the hidden background color for a target's plan-status cell by comparing this run's
 * PlanStatus with the previous run's for the same row. Its name, the status column name plus
 * "Color", is the sibling that the inherited color attribute points to.
 */
namespace Tables;

using System;

using System.ComponentModel;

using System.Drawing;

using Bindings;
using ComponentExtensions;
using ModelHelpers;
using ValueProviders;

internal class ColorChangeColumn : StringColumnBase
{
    private readonly TableTarget otherTarget;

    private readonly PerformanceRowCache otherContainer;

    public ColorChangeColumn(TableTarget tableTarget, PerformanceRowCache cache, TableTarget previousTarget, PerformanceRowCache previousCache) : base(tableTarget, cache, ColumnSuffixes.PlanStatusSuffix + "Color")
    {
        this.otherTarget = previousTarget;
        this.otherContainer = previousCache;
    }

    protected override System.Attribute[] AttributeArray
    {
        get
        {
            return new System.Attribute[]
            {
                new BrowsableAttribute(false)
            };
        }
        set
        {
            base.AttributeArray = value;
        }
    }

    protected override string GetValueFrom(TargetResult result)
    {
        return result.PlanStatus;
    }

    public override object GetValue(object component)
    {
        TableRow row = component as TableRow;
        if (row != null)
        {
            // valueFrom is the current status and valueFrom2 the previous one. Label checks use
            // IsSameIgnoreCaseAlt, while the other tests are exact string comparisons.
            string valueFrom = this.GetValueFrom(this.container.GetResult(row.RowIndex, this.target));
            string valueFrom2 = this.GetValueFrom(this.otherContainer.GetResult(row.RowIndex, this.otherTarget));
            // When the previous status was within bounds, a current NoValueLabel gives Yellow and
            // any other differing status gives Red; identical strings fall through.
            if (StringExtensions.IsSameIgnoreCaseAlt(valueFrom2, this.target.WithinBoundsLabel))
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(valueFrom, this.target.NoValueLabel))
                {
                    return Color.Yellow;
                }
                if (valueFrom != valueFrom2)
                {
                    return Color.Red;
                }
            }
            // Moving into the within-bounds state from a different status gives LightGreen.
            if (StringExtensions.IsSameIgnoreCaseAlt(valueFrom, this.target.WithinBoundsLabel) && valueFrom2 != valueFrom)
            {
                return Color.LightGreen;
            }
        }
        // Unchanged rows and non-TableRow components get the alternating shading rather than null.
        return ResolveColor(Color.Empty);
    }
    public override Type PropertyType
    {
        get
        {
            return typeof(System.Drawing.Color);
        }
    }
}
