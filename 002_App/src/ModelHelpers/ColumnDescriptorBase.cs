/*
 * Serves as the base for the read-only table columns, each binding one TableTarget to a
 * PerformanceRowCache and computing a value per TableRow. Attributes come from the Category and
 * DisplayName a subclass overrides, plus a pointer to a sibling color property named this Name
 * plus "Color". ResolveColor supplies the alternating shading that the color columns fall back to.
 */
using System;
using System.ComponentModel;

namespace ModelHelpers;

internal abstract class ColumnDescriptorBase : PropertyDescriptor
{
    protected readonly ValueProviders.TableTarget target;

    protected readonly PerformanceRowCache container;

    public ColumnDescriptorBase(string name, ValueProviders.TableTarget tableTarget, PerformanceRowCache cache) : base(name, null)
    {
        this.target = tableTarget;
        this.container = cache;
    }

    public ValueProviders.TableTarget GetTarget()
    {
        return this.target;
    }

    public PerformanceRowCache GetContainer()
    {
        return this.container;
    }

    protected override Attribute[] AttributeArray
    {
        get
        {
            // Rebuilt on every read, so Category and DisplayName overrides are always current.
            return new Attribute[]
            {
                new CategoryAttribute(this.Category),
                new DisplayNameAttribute(this.DisplayName),
                new Dorvetec.Containers.DynamicDisplayBackgroundColorPropertyAttribute(this.Name + "Color")
            };
        }
        set
        {
            base.AttributeArray = value;
        }
    }
    public override bool CanResetValue(object component)
    {
        return false;
    }
    public override Type ComponentType
    {
        get
        {
            return typeof(Bindings.TableRow);
        }
    }
    public override bool IsReadOnly
    {
        get
        {
            return true;
        }
    }
    public override void ResetValue(object component)
    {
    }
    /// <summary>
    /// Values are computed from the cache, so writes are ignored and IsReadOnly reports true.
    /// </summary>
    public override void SetValue(object component, object value)
    {
    }

    public override bool ShouldSerializeValue(object component)
    {
        return false;
    }
    protected System.Drawing.Color ResolveColor(System.Drawing.Color color)
    {
        // Only Empty is replaced: targets at even positions in the model's list (0, 2, 4) get
        // DarkGray and odd ones keep Empty. A target missing from the list has IndexOf -1, and -1
        // % 2 is -1, so it keeps Empty too.
        if (color == System.Drawing.Color.Empty && (this.target.GetOwner().GetModel().GetTargets().IndexOf(this.target) % 2 == 0))
        {
            return System.Drawing.Color.DarkGray;
        }
        return color;
    }
}
