/*
 * Lets callers write costCenter.EnumerateAncestors() to walk the parent chain with foreach.
 */
namespace Expressions2
{
    internal static class CostCenterExtensions
    {
        public static CostCenterEnumerable EnumerateAncestors(this ICostCenter costCenter)
        {
            return new CostCenterEnumerable(costCenter);
        }
    }
}
