/*
 * Makes a plan-value column from a FormattedDoubleColumn's target and cache, but on the
 * DoubleValueColumn base. Its property name and its header are therefore the same string: the
 * target name plus ValueSuffix.
 */
namespace Definitions;

using System.ComponentModel;
using ModelHelpers;
using Tables;

internal class FormattedDoubleColumnCopy : DoubleValueColumn
{
    public FormattedDoubleColumnCopy(FormattedDoubleColumn column) : base(((ColumnDescriptorBase)column).GetTarget(), column.GetContainer())
    {
    }

    protected override double GetValueFrom(TargetResult result)
    {
        return result.PlanValue;
    }

    public override string DisplayName
    {
        get
        {
            return this.target.Name + ComponentExtensions.ColumnSuffixes.ValueSuffix;
        }
    }
}
