/*
 * Base for the string columns: the name is the target name plus a suffix, and GetValue reads the
 * row's cached result for the target. The subclass picks the string field, and non-TableRow
 * components give null. The header defaults to the localized status header.
 */
namespace ValueProviders;

using System;
using Bindings;
using ModelHelpers;

internal abstract class StringColumnBase : ColumnDescriptorBase
{
    protected abstract string GetValueFrom(TargetResult result);

    public StringColumnBase(TableTarget tableTarget, PerformanceRowCache cache, string suffix) : base(tableTarget.Name + suffix, tableTarget, cache)
    {
    }

    public override string DisplayName
    {
        get
        {
            return Localization.ResourceStrings.TableTargetStatusHeader();
        }
    }

    public override object GetValue(object component)
    {
        var row = component as TableRow;
        if (row != null)
        {
            return this.GetValueFrom(this.container.GetResult(row.RowIndex, this.target));
        }
        return null;
    }
    public override Type PropertyType
    {
        get
        {
            return typeof(string);
        }
    }
}
