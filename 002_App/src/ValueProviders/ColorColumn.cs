/*
 * Hidden background-color property for a target's probability column. Its name, the PercentColumn
 * name plus "Color", is where PercentColumn's inherited color attribute points.
 */
namespace ValueProviders;

using System;
using Bindings;
using ModelHelpers;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

internal class ColorColumn : ColumnDescriptorBase
{
    public ColorColumn(TableTarget tableTarget, PerformanceRowCache cache) : base(tableTarget.Name + ComponentExtensions.ColumnSuffixes.RiskProbabilitySuffix + "Color", tableTarget, cache) { }

    protected override System.Attribute[] AttributeArray
    {
        get
        {
            return new System.Attribute[]
            {
                new System.ComponentModel.BrowsableAttribute(false)
            };
        }
        set
        {
            base.AttributeArray = value;
        }
    }

    public override object GetValue(object component)
    {
        TableRow row = component as TableRow;
        if (row != null)
        {
            // Takes the row's cached result for this target and asks it for a color using the
            // target's confidence interval type and WithinBounds. An Empty answer gets the
            // alternating shading.
            return ResolveColor(container.GetResult(row.RowIndex, target).ColorFor(target.GetConfidenceIntervalType(), BoundsType.WithinBounds));
        }
        return null;
    }
    public override Type PropertyType
    {
        get
        {
            return typeof(System.Drawing.Color);
        }
    }
}
