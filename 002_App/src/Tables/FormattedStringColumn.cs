/*
 * Status column that shows each row's PlanStatus under the plan category. Its name, the target
 * name plus PlanStatusSuffix, is the name ColorChangeColumn extends with "Color".
 */
namespace Tables;

using ModelHelpers;
using ValueProviders;

internal class FormattedStringColumn : StringColumnBase
{
    public FormattedStringColumn(TableTarget tableTarget, PerformanceRowCache cache) : base(tableTarget, cache, ComponentExtensions.ColumnSuffixes.PlanStatusSuffix)
    {
    }

    public override string Category
    {
        get
        {
            return string.Format(Localization.ResourceStrings.TableTargetPlanCategoryFormat(), this.target.GetShortName());
        }
    }

    protected override string GetValueFrom(TargetResult result)
    {
        return result.PlanStatus;
    }
}
