/*
 * Hidden background-color property for any column called name; appending "Color" lets that
 * column's inherited color attribute find it.
 */
namespace ValueProviders;

using System;
using ModelHelpers;
using Dorvetec.Containers;

internal class ColorColumnDescriptor : ColumnDescriptorBase
{
    public ColorColumnDescriptor(string name, TableTarget tableTarget, PerformanceRowCache cache) : base(name + "Color", tableTarget, cache) {
    }

    protected override System.Attribute[] AttributeArray {
        get {
            return new System.Attribute[]
            {
                new System.ComponentModel.BrowsableAttribute(false)
            };
        }
        set {
            base.AttributeArray = value;
        }
    }

    public override object GetValue(object component) {
        // The row is ignored: only the target's list position counts, giving DarkGray at even
        // positions and Empty otherwise.
        return this.ResolveColor(System.Drawing.Color.Empty);
    }

    public override Type PropertyType {
        get {
            return typeof(System.Drawing.Color);
        }
    }
}
