/*
 * Numeric column that shows each row's PlanValue, named with PlanValueSuffix, under the plan
 * category built from the localized format and the target's short name.
 */
namespace Tables;

using ModelHelpers;
using ValueProviders;

internal class FormattedDoubleColumn : DoubleColumnBase
{
    public FormattedDoubleColumn(TableTarget tableTarget, PerformanceRowCache cache) : base(tableTarget, cache, ComponentExtensions.ColumnSuffixes.PlanValueSuffix)
    {
    }

    public override string Category
    {
        get
        {
            return string.Format(Localization.ResourceStrings.TableTargetPlanCategoryFormat(), this.target.GetShortName());
        }
    }

    protected override double GetValueFrom(TargetResult result)
    {
        return result.PlanValue;
    }
}
