/*
 * Numeric risk column that shows each row's Mean for the target, named with RiskAverageSuffix. It
 * is headed by the localized average header plus the target's units, under the risk category.
 */
namespace Tables;

using ModelHelpers;
using ValueProviders;

internal class DerivedDoubleColumn : DoubleColumnBase
{
    public DerivedDoubleColumn(TableTarget tableTarget, PerformanceRowCache cache) : base(tableTarget, cache, ComponentExtensions.ColumnSuffixes.RiskAverageSuffix)
    {
    }

    public override string DisplayName
    {
        get
        {
            return Localization.ResourceStrings.TableTargetAverageHeader() + this.target.GetUnitsSuffix();
        }
    }

    public override string Category
    {
        get
        {
            return string.Format(Localization.ResourceStrings.TableTargetRiskCategoryFormat(), this.target.GetShortName());
        }
    }

    protected override double GetValueFrom(TargetResult result)
    {
        return result.Mean;
    }
}
