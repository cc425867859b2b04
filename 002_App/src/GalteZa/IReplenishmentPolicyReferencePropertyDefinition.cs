namespace GalteZa
{
    /// <summary>
    /// Adds nothing to IPropertyDefinition; only the type tells it apart.
    /// </summary>
    public interface IReplenishmentPolicyReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
