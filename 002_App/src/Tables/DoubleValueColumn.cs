/*
 * Numeric column that shows the target's InteractiveValue per row, named with ValueSuffix. It is
 * grouped under the short name alone and uses the base value header.
 */
namespace Tables;

using ModelHelpers;
using ValueProviders;

internal class DoubleValueColumn : DoubleColumnBase
{
    public DoubleValueColumn(TableTarget tableTarget, PerformanceRowCache cache) : base(tableTarget, cache, ComponentExtensions.ColumnSuffixes.ValueSuffix)
    {
    }

    public override string Category
    {
        get
        {
            return this.target.GetShortName();
        }
    }

    protected override double GetValueFrom(TargetResult result)
    {
        return result.InteractiveValue;
    }
}
