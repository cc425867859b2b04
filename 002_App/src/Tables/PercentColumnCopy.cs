/*
 * Rebuilds a PercentColumn on the same target and cache, with its property name as the header.
 */
namespace Tables;

using ValueProviders;

internal class PercentColumnCopy : PercentColumn
{
    public PercentColumnCopy(PercentColumn column) : base(column.GetTarget(), column.GetContainer())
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
