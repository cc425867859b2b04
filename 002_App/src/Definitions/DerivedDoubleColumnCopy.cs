/*
 * Rebuilds a DerivedDoubleColumn on the same target and cache, and uses its property name as the
 * header.
 */
namespace Definitions;

using ModelHelpers;
using Tables;

internal class DerivedDoubleColumnCopy : DerivedDoubleColumn
{
    public DerivedDoubleColumnCopy(DerivedDoubleColumn column) : base(((ColumnDescriptorBase)column).GetTarget(), column.GetContainer())
    {
    }

    public override string DisplayName
    {
        get
        {
            return this.Name;
        }
    }
}
