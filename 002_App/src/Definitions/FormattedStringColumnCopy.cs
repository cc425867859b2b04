/*
 * Makes a plan-status column from a FormattedStringColumn's target and cache on the
 * StringValueColumn base. Name and DisplayName are both the target name plus StatusSuffix, and the
 * value is PlanStatus.
 */
namespace Definitions;

using System.ComponentModel;
using ModelHelpers;
using Tables;

internal class FormattedStringColumnCopy : StringValueColumn
{
    public FormattedStringColumnCopy(FormattedStringColumn column) : base(column.GetTarget(), column.GetContainer())
    {
    }

    protected override string GetValueFrom(TargetResult result)
    {
        return result.PlanStatus;
    }

    public override string DisplayName
    {
        get
        {
            return this.GetTarget().Name + ComponentExtensions.ColumnSuffixes.StatusSuffix;
        }
    }
}
