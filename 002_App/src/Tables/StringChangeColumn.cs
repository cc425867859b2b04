/*
 * Text column that describes how a row's PlanStatus moved between the previous run and this one.
 * It shares FormattedStringColumn's name (target name plus PlanStatusSuffix), so ColorChangeColumn
 * is its background color as well.
 */
namespace Tables;

using System.ComponentModel;

using Bindings;
using ModelHelpers;
using ValueProviders;

internal class StringChangeColumn : StringColumnBase
{
    private readonly TableTarget otherTarget;

    private readonly PerformanceRowCache otherContainer;

    public StringChangeColumn(TableTarget tableTarget, PerformanceRowCache cache, TableTarget previousTarget, PerformanceRowCache previousCache) : base(tableTarget, cache, ComponentExtensions.ColumnSuffixes.PlanStatusSuffix)
    {
        this.otherTarget = previousTarget;
        this.otherContainer = previousCache;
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

    public override object GetValue(object component)
    {
        TableRow row = component as TableRow;
        if (row != null)
        {
            string valueFrom = this.GetValueFrom(this.container.GetResult(row.RowIndex, this.target));
            string valueFrom2 = this.GetValueFrom(this.otherContainer.GetResult(row.RowIndex, this.otherTarget));

            // Uses exact comparison. Equal statuses give "Still " plus the status, and different
            // ones give the previous status, an arrow, then the current one (P then C gives "P →
            // C"). A null status concatenates as empty text.
            if (valueFrom == valueFrom2) {
                return "Still " + valueFrom;
            }

            return valueFrom2 + " → " + valueFrom;
        }
        return null;
    }

    /// <summary>
    /// The header and the description both come from localized resources, replacing the base status
    /// header.
    /// </summary>
    public override string DisplayName { get { return Localization.ResourceStrings.TableTargetStatusChangeHeader(); } }

    public override string Description { get { return Localization.ResourceStrings.TableTargetStatusChangeDescription(); } }
}
