namespace GalteZa.Extensions
{
    /// <summary>
    /// Add-in replenishment policy of an inventory.
    /// </summary>
    public interface IReplenishmentPolicy
    {
        bool CheckPolicy(IReplenishmentPolicyContext context, out double orderQuantity);
    }
}
