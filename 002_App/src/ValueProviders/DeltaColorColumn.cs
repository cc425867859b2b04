/*
 * Hidden background-color property for a target's probability-change text. Its name is
 * DeltaTextColumn's name plus "Color", which is where that column's inherited color attribute
 * points.
 */
namespace ValueProviders;

using System;

using System.ComponentModel;

using ModelHelpers;

using Dorvetec.Containers;

internal class DeltaColorColumn : ColumnDescriptorBase
{
    /// <summary>
    /// Previous-run target and cache, stored as protected fields for this type and its subclasses.
    /// </summary>
    protected readonly TableTarget deltaTarget;

    protected readonly PerformanceRowCache deltaContainer;

    public DeltaColorColumn(TableTarget tableTarget, PerformanceRowCache cache, TableTarget previousTarget, PerformanceRowCache previousCache) : base(tableTarget.Name + ComponentExtensions.ColumnSuffixes.RiskProbabilitySuffix + "DeltaColor", tableTarget, cache)
    {
        this.deltaTarget = previousTarget;
        this.deltaContainer = previousCache;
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

    public override object GetValue(object component)
    {
        // The color depends only on the target's list position: position 0 gives DarkGray and
        // position 1 gives Empty, whatever the row.
        return ResolveColor(System.Drawing.Color.Empty);
    }
    public override Type PropertyType
    {
        get
        {
            return typeof(System.Drawing.Color);
        }
    }
}
