/*
 * Status column that shows the target's InteractiveStatus per row, named with StatusSuffix. It is
 * grouped under the short name alone, with the base's localized status header.
 */
namespace Tables;

using System.ComponentModel;
using ModelHelpers;
using ValueProviders;

internal class StringValueColumn : StringColumnBase
{
    public StringValueColumn(TableTarget tableTarget, PerformanceRowCache cache) : base(tableTarget, cache, ComponentExtensions.ColumnSuffixes.StatusSuffix)
    {
    }

    public override string Category
    {
        get
        {
            return this.target.GetShortName();
        }
    }

    protected override string GetValueFrom(TargetResult result)
    {
        return result.InteractiveStatus;
    }
}
