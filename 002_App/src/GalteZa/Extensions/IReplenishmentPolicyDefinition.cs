namespace GalteZa.Extensions
{
    public interface IReplenishmentPolicyDefinition
    {
    }
}
