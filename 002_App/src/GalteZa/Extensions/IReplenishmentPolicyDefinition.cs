using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Add-in definition of a replenishment policy: names the policy, defines the properties it
    /// reads and creates the policy from their values.
    /// </summary>
    public interface IReplenishmentPolicyDefinition
    {
        string Name { get; }
        string Description { get; }
        Guid UniqueID { get; }
        void DefineSchema(IPropertyDefinitions schema);
        IReplenishmentPolicy CreateReplenishmentPolicy(IPropertyReaders properties);
    }
}
